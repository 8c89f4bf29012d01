/*
 * Drives the page-level data operations on the shared sample data. The tests write real CSV and
 * xlsx files into the temp folder and delete them in finally, and one reads the .eml file written
 * by the mail step. Each test body runs inside app.Db.GeriAlarak, and results are checked by
 * querying the database directly.
 */
using ClosedXML.Excel;
using CY.Veri;
using JaltaLio;
using Xunit;

namespace JaltaLio.Testler;

/// <summary>Sayfaların veri işleri (toplu yükleme, teorik sonuç aktarımı, sonuç bildirimi) örnek veri üzerinde; her test geri alınır.</summary>
[Collection("OrnekVeri")]
public sealed class SayfaTestleri(OrnekVeri veri)
{
    readonly Uygulama app = veri.App;

    static string GeciciDosya(string uzanti) => Path.Combine(Path.GetTempPath(), "br-test-" + Guid.NewGuid().ToString("N")[..8] + uzanti);

    [Fact]
    public void TopluYukle_iyi_satiri_aday_ve_basvuru_olarak_ekler_hatali_satiri_raporlar() => app.Db.GeriAlarak(() =>
    {
        var firma = app.Db.DegerTam("SELECT `id` FROM `firma` WHERE `kisa_ad` = 'Uludağ MEM'");
        var csv = GeciciDosya(".csv");
        // The semicolon-separated CSV has a header and two rows. The first row is expected to pass
        // the identity-number check, and the second to fail it and be reported.
        File.WriteAllText(csv, "Ad;Soyad;TC kimlik no;Doğum tarihi;Telefon;E-posta;UY kodu;Birimler;Tercih tarihi;Teşvik talebi\n"
            + "Deniz;Örnek;10000000146;1990-04-12;0532 000 00 00;deniz@firma.example;11UY0011-3;;;Evet\n"
            + "Hatalı;Kimlik;12345678901;1991-01-01;;;11UY0011-3;;;Hayır\n");
        try
        {
            var sonuc = AdayPortaliSayfasi.TopluYukle(app, firma, csv);

            // Each result row holds the status at index 2 and the message at index 3, one result
            // per CSV data row in file order.
            Assert.Equal(["Eklendi", "Hatalı"], sonuc.Select(r => (string)r[2]));
            Assert.Contains("TC kimlik", (string)sonuc[1][3]);
            var aday = app.Db.Satir("SELECT * FROM `aday` WHERE `tckn` = '10000000146'")!;
            Assert.Equal(firma, aday.Tam("firma_id"));
            var basvuru = app.Db.Satir("SELECT * FROM `basvuru` WHERE `aday_id` = ?", aday.Id)!;
            Assert.Equal("evrak_bekliyor", basvuru.Metin("durum"));
            // The "Evet" in the incentive column becomes tesvik_talep 1.
            Assert.Equal(1, basvuru.Tam("tesvik_talep"));
            Assert.NotEmpty(app.Kalemler("basvuru", basvuru.Id));
            // The rejected row must leave no candidate behind.
            Assert.Equal(0, app.Db.DegerTam("SELECT COUNT(*) FROM `aday` WHERE `tckn` = '12345678901'"));
        }
        finally { File.Delete(csv); }
    });

    [Fact]
    public void TeorikDosyaAktar_sonuclari_kaydeder_oturumda_olmayan_adayi_raporlar() => app.Db.GeriAlarak(() =>
    {
        // Bugün süren kaynakçı oturumu: yoklaması alınmış, henüz sonucu girilmemiş aday.
        var o = app.Db.Satir("SELECT * FROM `oturum` WHERE `tarih` = ? AND `durum` = 'onaylandi'", Tr.Bugun())!;
        var kalemler = app.Kalemler("oturum", o.Id);
        // A late-arriving candidate has attendance recorded but no result yet, so the import has a
        // row to fill.
        var kalem = kalemler.First(k => k.Metin("yoklama") == "gec_kaldi");
        var adayNo = app.Db.DegerMetin("SELECT `aday_no` FROM `aday` WHERE `id` = ?", kalem.Tam("aday_id"));
        var xlsx = GeciciDosya(".xlsx");
        using (var kitap = new XLWorkbook())
        {
            var ws = kitap.Worksheets.Add("Sonuç");
            ws.Cell(1, 1).Value = "Aday no"; ws.Cell(1, 2).Value = "Birim"; ws.Cell(1, 3).Value = "Doğru"; ws.Cell(1, 4).Value = "Soru";
            ws.Cell(2, 1).Value = adayNo; ws.Cell(2, 2).Value = "A1"; ws.Cell(2, 3).Value = 17; ws.Cell(2, 4).Value = 20;
            // Worksheet row 3 has an unknown candidate number and no question count. The message
            // must report it by sheet row number without blocking row 2.
            ws.Cell(3, 1).Value = "ADY-1900-0001"; ws.Cell(3, 2).Value = "A1"; ws.Cell(3, 3).Value = 12;
            kitap.SaveAs(xlsx);
        }
        try
        {
            var mesaj = SinavGunuSayfasi.TeorikDosyaAktar(app, o, kalemler, xlsx);

            Assert.StartsWith("1 sonuç aktarıldı.", mesaj);
            Assert.Contains("3. satır: aday bu oturumda yok (ADY-1900-0001)", mesaj);
            var s = app.Db.Satir("SELECT s.* FROM `sonuc` s JOIN `birim` b ON b.`id` = s.`birim_id` WHERE s.`oturum_id` = ? AND s.`basvuru_id` = ? AND b.`kisa_kod` = 'A1' AND s.`bilesen` = 'T1'",
                o.Id, kalem.Tam("basvuru_id"))!;
            Assert.Equal(17, s.Tam("dogru_sayisi"));
            // 17 correct out of 20 questions gives 17 / 20 × 100 = 85 percent.
            Assert.Equal(85m, s.Ondalik("puan_yuzde"));
            Assert.Equal("basarili", s.Metin("sonuc"));
        }
        finally { File.Delete(xlsx); }
    });

    [Fact]
    public void SonucBildirimGonder_ayar_yoksa_nedenini_doner_ayarliysa_adaya_eml_yazar() => app.Db.GeriAlarak(() =>
    {
        var karar = app.Db.Satir("SELECT k.`id`, k.`karar_no`, a.`eposta` FROM `karar` k JOIN `aday` a ON a.`id` = k.`aday_id` WHERE a.`eposta` IS NOT NULL ORDER BY k.`id` LIMIT 1")!;
        // Before the mail settings are written, the call returns a reason instead of sending.
        Assert.StartsWith("E-posta ayarları tamamlanmadığından", SonucKararSayfasi.SonucBildirimGonder(app, karar.Id));

        var klasor = Directory.CreateTempSubdirectory("br-posta-").FullName;
        try
        {
            app.AyarYaz("posta_gonderen", "bildirim@kurulus.example");
            app.AyarYaz("posta_klasor", klasor);
            Assert.Equal("Sonuç bildirimleri e-postayla gönderiliyor.", SonucKararSayfasi.SonucBildirimGonder(app, karar.Id));

            string[] dosyalar = [];
            // The mail file may appear after the call returns, so the test polls up to 100 times
            // at 100 ms, about 10 seconds, and stops at the first .eml file.
            for (var i = 0; i < 100 && dosyalar.Length == 0; i++) { Thread.Sleep(100); dosyalar = Directory.GetFiles(klasor, "*.eml"); }
            var eml = File.ReadAllText(Assert.Single(dosyalar));
            Assert.Contains("To: " + karar.Metin("eposta"), eml);
            Assert.Contains("X-CY-Etiket: sonuc_bildirim", eml);
        }
        finally { Directory.Delete(klasor, true); }
    });
}
