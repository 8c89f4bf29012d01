/*
 * Checks that each named print, rendered with Gezgin.Yazdir for a record picked from the shared
 * sample data, writes an HTML file holding that record's own values. Ornek maps a print key to a
 * table, a record id found by SQL and the strings the file must contain. The theory runs once per
 * key: it renders the print, reads the file and checks the doctype, the print's title and every
 * expected string.
 */
using CY.Arayuz;
using CY.Veri;
using JaltaLio;
using Xunit;

namespace JaltaLio.Testler;

/// <summary>Her baskı, Gezgin.Yazdir ile örnek verideki bir kaydı için yazılır; dosya o kaydın kendi değerlerini taşır.</summary>
[Collection("OrnekVeri")]
public sealed class BaskiTestleri(OrnekVeri veri)
{
    readonly Uygulama app = veri.App;

    string Ad(long aday) => Br.AdayAdi(app, aday);

    /// <summary>Baskının tablosu, örnek kayıt ve dosyada geçmesi gereken değerler.</summary>
    (string Tablo, long Id, string[] Beklenen) Ornek(string anahtar)
    {
        // If the query finds no row, the null is passed on and the first member access on it
        // throws, so missing sample data fails that key's case.
        Kayit S(string sql) => app.Db.Satir(sql)!;
        switch (anahtar)
        {
            case "basvuru-formu":
            {
                // A positive total and scope 'tam' keep the amount fields nonzero; amounts are
                // expected in ParaBicim form, so the print must write money in that same form.
                var b = S("SELECT * FROM `basvuru` WHERE `toplam` > 0 AND `kapsam` = 'tam' ORDER BY `id` LIMIT 1");
                return ("basvuru", b.Id, [b.Metin("basvuru_no"), Ad(b.Tam("aday_id")), b.Ondalik("toplam").ParaBicim(), b.Ondalik("kdv").ParaBicim()]);
            }
            case "giris-belgesi":
            {
                // The join to sessions with status 'planlandi' makes sure there is a session
                // number to show; the last two strings need an element with class karekod and an
                // alt text that starts with BR|, the application number and a bar.
                var b = S("SELECT b.`id`, b.`basvuru_no`, b.`aday_id`, o.`oturum_no` FROM `basvuru` b JOIN `oturum_aday` oa ON oa.`basvuru_id` = b.`id` JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE o.`durum` = 'planlandi' LIMIT 1");
                return ("basvuru", b.Id, [b.Metin("basvuru_no"), b.Metin("oturum_no"), Ad(b.Tam("aday_id")), "class=\"karekod\"", "alt=\"BR|" + b.Metin("basvuru_no") + "|"]);
            }
            case "kurum-ekstresi":
            {
                var f = S("SELECT * FROM `firma` WHERE `kisa_ad` = 'Bursa Metal'");
                // The ! assumes this firm has at least one payment; the first receipt number and
                // the Kalan of Br.KurumBakiye must both appear.
                return ("firma", f.Id, [f.Metin("unvan"), Br.KurumBakiye(app, f.Id).Kalan.ParaBicim(), app.Db.DegerMetin("SELECT `makbuz_no` FROM `tahsilat` WHERE `firma_id` = ? ORDER BY `id` LIMIT 1", f.Id)!]);
            }
            case "kvkk-riza":
            {
                var a = S("SELECT * FROM `aday` ORDER BY `id` LIMIT 1");
                return ("aday", a.Id, [a.Metin("aday_no"), Ad(a.Id), Br.TcknMaske(a.Metin("tckn"))]);
            }
            case "yoklama-listesi" or "tarafsizlik-beyani" or "giris-belgeleri":
            {
                // Three prints share the latest session with participants; every item row's
                // candidate name must appear, and with no item rows only the session number is
                // checked.
                var o = S("SELECT * FROM `oturum` WHERE `katilimci_sayisi` > 0 ORDER BY `tarih` DESC LIMIT 1");
                var kalemler = app.Kalemler("oturum", o.Id);
                return ("oturum", o.Id, [o.Metin("oturum_no"), .. kalemler.Select(k => Ad(k.Tam("aday_id")))]);
            }
            case "gorevlendirme":
            {
                var o = S("SELECT * FROM `oturum` WHERE `gozetmen_id` IS NOT NULL ORDER BY `id` LIMIT 1");
                return ("oturum", o.Id, [o.Metin("oturum_no"), o.Metin("kitapcik_no"), Br.PersonelAdi(app, o.Tam("degerlendirici_id")), Br.PersonelAdi(app, o.Tam("gozetmen_id"))]);
            }
            case "teorik-tutanak":
            {
                var o = S("SELECT o.* FROM `oturum` o WHERE EXISTS (SELECT 1 FROM `sonuc` s WHERE s.`oturum_id` = o.`id` AND s.`bilesen` = 'T1') ORDER BY o.`id` LIMIT 1");
                // The first query only proves that some T1 result exists, while this one also
                // needs dogru_sayisi; a score of 85.5 is expected as "%85,5", with the percent
                // sign first.
                var s = S("SELECT * FROM `sonuc` WHERE `oturum_id` = " + o.Id + " AND `bilesen` = 'T1' AND `dogru_sayisi` IS NOT NULL LIMIT 1");
                return ("oturum", o.Id, [o.Metin("oturum_no"), o.Metin("kitapcik_no"), Ad(s.Tam("aday_id")), "%" + Tr.SayiKisa(s["puan_yuzde"], 2)]);
            }
            case "karar-formu" or "sonuc-bildirim":
            {
                var k = S("SELECT * FROM `karar` WHERE `karar` = 'eksik_birim_bekleniyor' ORDER BY `id` LIMIT 1");
                // The last string is a label, not the stored value eksik_birim_bekleniyor, so the
                // print must show the label.
                return ("karar", k.Id, [k.Metin("karar_no"), Ad(k.Tam("aday_id")), k.Metin("basarili_birimler"), "Eksik birim bekleniyor"]);
            }
            case "teslim-tutanagi":
            {
                var b = S("SELECT * FROM `belge` WHERE `teslim_sekli` = 'kargo' LIMIT 1");
                return ("belge", b.Id, [b.Metin("myk_belge_no"), b.Metin("kargo_takip_no"), Ad(b.Tam("aday_id")), Tr.TarihBicim(b["gecerlilik_bitis"])]);
            }
            case "itiraz-formu":
            {
                var i = S("SELECT * FROM `itiraz` WHERE `karar` = 'kabul' LIMIT 1");
                return ("itiraz", i.Id, [i.Metin("kayit_no"), Ad(i.Tam("aday_id")), Br.PersonelAdi(app, i.Tam("inceleyen_id")), i.Metin("duzeltici_faaliyet")]);
            }
            case "imha-tutanagi":
            {
                var t = S("SELECT * FROM `imha` LIMIT 1");
                // Each item row must name its video by kayit_no; the ! assumes every video_id
                // points to an existing video.
                return ("imha", t.Id, [t.Metin("tutanak_no"), .. app.Kalemler("imha", t.Id).Select(x => app.Db.DegerMetin("SELECT `kayit_no` FROM `video` WHERE `id` = ?", x.Tam("video_id"))!)]);
            }
            case "hakedis-raporu":
            {
                var h = S("SELECT * FROM `hakedis` WHERE `durum` = 'kismi_odendi' LIMIT 1");
                return ("hakedis", h.Id, [h.Metin("hakedis_no"), h.Ondalik("toplam_tesvik").ParaBicim(), h.Ondalik("fark").ParaBicim(), h.Ondalik("toplam_sinav_ucreti").ParaBicim()]);
            }
            case "makbuz":
            {
                var t = S("SELECT * FROM `tahsilat` WHERE `basvuru_id` IS NOT NULL AND `iade` = 0 ORDER BY `id` LIMIT 1");
                // The amount must also appear in words; for example, 2150.20 is expected as
                // "Yalnız iki bin yüz elli Türk lirası yirmi kuruş.".
                return ("tahsilat", t.Id, [t.Metin("makbuz_no"), t.Ondalik("tutar").ParaBicim(), "Yalnız " + Tr.Yaziyla(t.Ondalik("tutar")) + ".", Ad(t.Tam("aday_id"))]);
            }
            case "denetim-dizini":
            {
                var y = S("SELECT * FROM `yeterlilik` WHERE `uy_kodu` = '11UY0011-3'");
                var b = S("SELECT * FROM `basvuru` WHERE `yeterlilik_id` = " + y.Id + " AND `durum` <> 'iptal' ORDER BY `basvuru_tarihi` DESC LIMIT 1");
                return ("yeterlilik", y.Id, [y.Metin("uy_kodu"), b.Metin("basvuru_no"), Ad(b.Tam("aday_id"))]);
            }
            case "ucret-cizelgesi":
            {
                var u = S("SELECT * FROM `ucret_hakedis` WHERE `durum` = 'odendi' LIMIT 1");
                return ("ucret_hakedis", u.Id, [Br.PersonelAdi(app, u.Tam("degerlendirici_id")), u.Ondalik("toplam").ParaBicim(), u.Metin("ucret_modeli")]);
            }
            case "kontrol-listesi":
            {
                var s = S("SELECT * FROM `sonuc` WHERE `bilesen` = 'P1' AND `kritik_adim_basarisiz` = 1 LIMIT 1");
                // Indexing [0] throws when the result has no item rows, and that fails the case.
                var madde = app.Kalemler("sonuc", s.Id)[0];
                return ("sonuc", s.Id, [Ad(s.Tam("aday_id")), madde.Metin("aciklama"), "Kritik adımda başarısız", "%" + Tr.SayiKisa(s["puan_yuzde"], 2)]);
            }
            // A key listed in InlineData that has no case here fails with this exception before
            // anything is printed.
            default: throw new ArgumentException(anahtar);
        }
    }

    [Theory]
    [InlineData("basvuru-formu")] [InlineData("giris-belgesi")] [InlineData("kurum-ekstresi")] [InlineData("kvkk-riza")]
    [InlineData("yoklama-listesi")] [InlineData("gorevlendirme")] [InlineData("tarafsizlik-beyani")] [InlineData("giris-belgeleri")]
    [InlineData("teorik-tutanak")] [InlineData("karar-formu")] [InlineData("sonuc-bildirim")] [InlineData("teslim-tutanagi")]
    [InlineData("itiraz-formu")] [InlineData("imha-tutanagi")] [InlineData("hakedis-raporu")] [InlineData("makbuz")]
    [InlineData("denetim-dizini")] [InlineData("ucret-cizelgesi")] [InlineData("kontrol-listesi")]
    public void Baski_kaydin_kendi_degerleriyle_yazilir(string anahtar)
    {
        var (tablo, id, beklenen) = Ornek(anahtar);
        var yol = Gezgin.Yazdir(tablo, id, anahtar);
        var html = File.ReadAllText(yol);
        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains(Gezgin.Baskilar[anahtar].Baslik, html);
        // Expected strings are matched as raw substrings, so each must appear in the file exactly
        // as built here, without HTML escaping.
        foreach (var b in beklenen) Assert.Contains(b, html);
    }
}
