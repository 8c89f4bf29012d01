/*
 * Builds the video archive page: four counters from SQL over the video table, a two-tab strip and
 * one tab body. The archive tab offers a candidate search, the videos of one session, and the
 * latest performance sessions with an upload-consistency badge. The retention tab lists expired
 * videos, all preselected, for a draft destruction record, along with the latest records. Tab,
 * search text and session id live in b's parameters; the tab, search and session clicks write them
 * and call b.Yenile. Both video lists use one table routine with a per-row verify button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace JaltaLio;

public static class VideoArsivSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Any value other than "imha" shows the archive tab.
        var sekme = b.Al("sekme") ?? "arsiv";
        // The session comes from a numeric "oturum" parameter, otherwise from b.Id when the page
        // was opened for an "oturum" entity (a null Id gives 0), otherwise 0. A value of 0 hides
        // the session card.
        var q = Br.M(b.Al("q")); var oturum = Cevir.SayisalMi(b.Al("oturum")) ? Cevir.Tam(b.Al("oturum")) : b.Varlik == "oturum" ? b.Id.GetValueOrDefault() : 0L;
        // These totals skip destroyed rows. The size sum is in MB, with COALESCE giving 0 on an
        // empty table, and is shown divided by 1024, so 2048 MB reads as 2 GB.
        var toplam = app.Db.DegerTam("SELECT COUNT(*) FROM `video` WHERE `durum` <> 'imha_edildi'");
        var boyut = app.Db.DegerOndalik("SELECT COALESCE(SUM(`boyut_mb`),0) FROM `video` WHERE `durum` <> 'imha_edildi'");
        var sorunlu = app.Db.DegerTam("SELECT COUNT(*) FROM `video` WHERE `durum` IN ('hash_uyusmuyor','eksik')");
        // Computed once and used by both the expiry counter and the retention tab, so they show
        // the same set.
        var adaylar = Br.ImhaAdaylari(app);
        var icerik = Ui.Dikey(16,
            Ui.DengeliIzgara(
                Ui.Istatistik("Arşivdeki kayıt", Br.N(toplam), "goz"),
                Ui.Istatistik("Depolama", Tr.SayiKisa(boyut / 1024, 1) + " GB", "veri", "mor"),
                Ui.Istatistik("Özet uyuşmuyor / eksik", Br.N(sorunlu), "uyari", sorunlu > 0 ? "kirmizi" : "gri"),
                Ui.Istatistik("Saklama süresi doldu", Br.N(adaylar.Count), "sil", adaylar.Count > 0 ? "turuncu" : "gri", "imha listesi", () => b.Parametre("sekme", "imha").Yenile())),
            Ui.Segment(("Arşiv ve doğrulama", sekme != "imha", () => b.Parametre("sekme", "arsiv").Yenile()),
                ("Saklama ve imha", sekme == "imha", () => b.Parametre("sekme", "imha").Yenile())),
            sekme == "imha" ? ImhaSekmesi(app, b, adaylar) : ArsivSekmesi(app, b, q, oturum));
        return new SayfaIcerigi(icerik, "Video arşivi") { AltBaslik = "Oturum, istasyon, kamera ve aday eşleşmesi · SHA-256 bütünlük · saklama ve imha takvimi" };
    }

    private static UIElement VideoTablosu(Uygulama app, SayfaBaglami b, List<Kayit> videolar, string bos)
    {
        var yazabilir = app.Kimlik.Izin("video", "yaz");
        // Each row runs its own query for oturum_no. The digest cell shows the first 12 characters
        // plus an ellipsis, or a dash when shorter. The verify button is left out for destroyed
        // videos and for users without video write permission. Its notice is "uyari" when the
        // returned message contains "uyuşmuyor" or "erişilemedi", otherwise "basari".
        return Ui.Tablo(new[] { new TabloSutunu("Kayıt"), new TabloSutunu("Oturum"), new TabloSutunu("İst.", true), new TabloSutunu("Adaylar", false, "1.5*"), new TabloSutunu("Süre", true), new TabloSutunu("Özet"), new TabloSutunu("Durum"), new TabloSutunu() }, videolar.Select(v => new object[]
        {
            v.Metin("kayit_no"), app.Db.DegerMetin("SELECT `oturum_no` FROM `oturum` WHERE `id` = ?", v.Tam("oturum_id")), Br.N(v.Tam("istasyon_no")), Tr.Kisalt(Br.KapsananAdaylar(app, v), 60),
            v.Tam("sure_dk") > 0 ? Br.N(v.Tam("sure_dk")) + " dk" : "—", Br.M(v["sha256"]).Length >= 12 ? v.Metin("sha256")[..12] + "…" : "—", Ui.SecimRozeti(app, "video", "durum", v["durum"]),
            yazabilir && v.Metin("durum") != "imha_edildi" ? Ui.Buton("Doğrula", "hayalet", "kalkan", () => { string? m = null; if (KayitIslemleri.Dene(app, () => m = Br.VideoDogrula(app, v.Id))) { KayitIslemleri.Duyur("video"); app.Bildir(m!.Contains("uyuşmuyor") || m.Contains("erişilemedi") ? "uyari" : "basari", v.Metin("kayit_no") + ": " + m); b.Yenile(); } }) : null
        }).ToList(), null, i => Gezgin.Ac("video", videolar[i].Id), bos, true,
        i => videolar[i].Metin("durum") is "hash_uyusmuyor" or "eksik" ? "kirmizi" : null, true);
    }

    private static UIElement ArsivSekmesi(Uygulama app, SayfaBaglami b, string q, long oturum)
    {
        var ara = Ui.Metin(null, q, "Aday adı, soyadı ya da TC kimlik no");
        ara.Width = 360;
        ara.Kutu.KeyDown += (_, e) => { if (e.Key == Key.Enter) b.Parametre("q", Br.M(ara.Deger)).Yenile(); };
        var kartlar = new List<UIElement>
        {
            Ui.Yatay(8, ara, Ui.Buton("Ara", "ana", "ara", () => b.Parametre("q", Br.M(ara.Deger)).Yenile())),
        };
        // The search runs only for two or more characters; a shorter or empty q shows just the
        // search bar.
        if (q.Length >= 2)
        {
            // The lowered text is wrapped in % for a substring LIKE on "ad soyad", while tckn and
            // yabanci_kimlik_no must equal the raw q.
            var aranan = "%" + Tr.TrKucuk(q) + "%";
            var adaylar = app.Db.KolonTam("SELECT `id` FROM `aday` WHERE tr_kucuk(`ad` || ' ' || `soyad`) LIKE ? OR `tckn` = ? OR `yabanci_kimlik_no` = ?", aranan, q, q);
            // With no matched ids the query is skipped, which also avoids an empty IN list. Videos
            // join through oturum_aday on both session and station, so a candidate only gets
            // videos of their own station; DISTINCT keeps one row per video when several matched
            // candidates share a station.
            var sonuclar = adaylar.Count == 0 ? new List<Kayit>()
                : app.Db.Satirlar("SELECT DISTINCT v.* FROM `video` v JOIN `oturum_aday` oa ON oa.`oturum_id` = v.`oturum_id` AND oa.`istasyon_no` = v.`istasyon_no` WHERE oa.`aday_id` IN (" + string.Join(",", adaylar) + ") ORDER BY v.`baslangic_zamani` DESC");
            kartlar.Add(Ui.Kart(VideoTablosu(app, b, sonuclar, "Bu adaya ait video kaydı bulunamadı."), "Arama sonucu — " + q, aciklama: Br.N(adaylar.Count) + " aday eşleşti"));
        }
        if (oturum > 0)
        {
            var o = app.Bul("oturum", oturum);
            var videolar = app.Listele("video", new Kosul { ["oturum_id"] = oturum }, "istasyon_no ASC, baslangic_zamani ASC");
            // When the session record is missing, the title falls back to "#" plus the number and
            // the description is left out.
            kartlar.Add(Ui.Kart(VideoTablosu(app, b, videolar, "Bu oturuma video eklenmemiş."), "Oturum videoları — " + (o?.Metin("oturum_no") ?? "#" + Br.N(oturum)),
                aksiyon: app.Kimlik.Izin("video", "yaz") ? Ui.Buton("Video ekle", "ana", "ekle", () => { if (Gezgin.YeniKayit("video", new { oturum_id = oturum }) != null) b.Yenile(); }) : null,
                aciklama: o == null ? null : "Beklenen " + Br.N(o.Tam("video_beklenen")) + " · yüklenen " + Br.N(o.Tam("video_yuklenen"))));
        }
        // Takes the last 30 sessions dated up to today that have a performance component and are
        // not cancelled; hatali counts each session's videos in "hash_uyusmuyor" or "eksik".
        var oturumlar = app.Db.Satirlar("SELECT o.`id`, o.`oturum_no`, o.`tarih`, o.`video_beklenen`, o.`video_yuklenen`, o.`durum`, (SELECT COUNT(*) FROM `video` v WHERE v.`oturum_id` = o.`id` AND v.`durum` IN ('hash_uyusmuyor','eksik')) AS `hatali` FROM `oturum` o WHERE o.`bilesen` IN ('performans','teorik_ve_performans') AND o.`durum` <> 'iptal' AND o.`tarih` <= ? ORDER BY o.`tarih` DESC LIMIT 30", Tr.Bugun());
        kartlar.Add(Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Oturum"), new TabloSutunu("Tarih"), "Yeterlilik", new TabloSutunu("Beklenen", true), new TabloSutunu("Yüklenen", true), new TabloSutunu("Uyum") },
            oturumlar.Select(o =>
            {
                var tamam = o.Tam("video_yuklenen") >= o.Tam("video_beklenen") && o.Tam("hatali") == 0;
                var imhaEdilen = app.Db.DegerTam("SELECT COUNT(*) FROM `video` WHERE `oturum_id` = ? AND `durum` = 'imha_edildi'", o.Id);
                // Destroyed videos with no uploads give "İmha edildi". Otherwise uploads at least
                // equal to the expected count with hatali 0 give "Tamam", hatali above 0 gives
                // "Özet sorunu", and anything else gives "Eksik": expected 4, uploaded 4, hatali 1
                // gives "Özet sorunu"; expected 4, uploaded 2 gives "Eksik".
                return new object[] { o.Metin("oturum_no"), Tr.TarihBicim(o["tarih"]), Tr.Kisalt(app.GorunumAdi("yeterlilik", app.Db.DegerTam("SELECT `yeterlilik_id` FROM `oturum` WHERE `id` = ?", o.Id)), 34),
                    Br.N(o.Tam("video_beklenen")), Br.N(o.Tam("video_yuklenen")),
                    imhaEdilen > 0 && o.Tam("video_yuklenen") == 0 ? Ui.Rozet("İmha edildi", "gri") : Ui.Rozet(tamam ? "Tamam" : o.Tam("hatali") > 0 ? "Özet sorunu" : "Eksik", tamam ? "yesil" : "kirmizi") };
            }).ToList(), bosMetin: "Performans oturumu yok.", aksiyon: i => b.Parametre("oturum", oturumlar[i].Id).Yenile()),
        "Performans oturumları", aciklama: "Video kaydı eksik ya da özeti uyuşmayan oturum belgelendirme kararına geçemez."));
        return Ui.Dikey(16, [.. kartlar]);
    }

    private static UIElement ImhaSekmesi(Uygulama app, SayfaBaglami b, List<Kayit> adaylar)
    {
        var yetkili = app.Kimlik.Izin("imha", "yaz");
        // Every candidate starts selected, matching the checkboxes, which start checked. Without
        // imha write permission the boxes and the button are disabled, so the full set is what a
        // permitted user would submit.
        var secilen = new HashSet<long>(adaylar.Select(v => v.Id));
        var satirlar = adaylar.Select(v =>
        {
            var onay = new CheckBox { IsChecked = true, IsEnabled = yetkili };
            onay.Checked += (_, _) => secilen.Add(v.Id);
            onay.Unchecked += (_, _) => secilen.Remove(v.Id);
            return new object[] { onay, v.Metin("kayit_no"), app.Db.DegerMetin("SELECT `oturum_no` FROM `oturum` WHERE `id` = ?", v.Tam("oturum_id")),
                Tr.TarihBicim(v["saklama_bitis"]), v.OndalikVeyaNull("boyut_mb") is { } bt ? Tr.SayiKisa(bt, 1) + " MB" : "—" };
        }).ToList();
        var hazirla = Ui.Buton("İmha tutanağı hazırla", "ana", "sil", () =>
        {
            // An empty selection only warns; nothing is saved.
            if (secilen.Count == 0) { app.Bildir("uyari", "Tutanağa eklenecek kaydı seçin."); return; }
            long id = 0;
            // One header (today, "guvenli_silme", "taslak") and one item per selected video_id are
            // saved together; on success the new record opens so the commission can be entered.
            if (KayitIslemleri.Dene(app, () => id = app.Kaydet("imha", new Kayit { ["tarih"] = Tr.Bugun(), ["yontem"] = "guvenli_silme", ["durum"] = "taslak",
                ["aciklama"] = "Saklama süresi dolan performans sınavı video kayıtları." }, null, secilen.Select(x => new Kayit { ["video_id"] = x }).ToList())))
            { KayitIslemleri.Duyur("imha"); app.Bildir("basari", app.GorunumAdi("imha", id) + " taslak olarak hazırlandı; komisyonu yazıp onaylayın."); Gezgin.Ac("imha", id); }
        }); hazirla.IsEnabled = yetkili;
        var tutanaklar = app.Listele("imha", new Kosul { }, "tarih DESC", limit: 10);
        return Ui.Dikey(16,
            Ui.Kart(Ui.Dikey(10, Ui.Tablo(new[] { new TabloSutunu(genislik: "34"), new TabloSutunu("Kayıt"), new TabloSutunu("Oturum"), new TabloSutunu("Saklama bitişi"), new TabloSutunu("Boyut", true) }, satirlar, bosMetin: "Saklama süresi dolmuş, imha bekleyen kayıt yok."), hazirla),
                "Saklama süresi dolan kayıtlar", aciklama: "KVKK saklama ve imha politikası: süre dolmadan imha yapılamaz; tutanak onaylanınca dosya silinir, meta veri kalır."),
            Ui.Kart(Ui.Tablo(new[] { new TabloSutunu("Tutanak"), new TabloSutunu("Tarih"), new TabloSutunu("Kayıt", true), new TabloSutunu("Durum"), new TabloSutunu() },
                tutanaklar.Select(t => new object[] { t.Metin("tutanak_no"), Tr.TarihBicim(t["tarih"]), Br.N(t.Tam("kayit_sayisi")), Ui.SecimRozeti(app, "imha", "durum", t["durum"]),
                    Ui.Buton("Tutanak", "hayalet", "pdf", () => Gezgin.Yazdir("imha", t.Id, "imha-tutanagi")) }).ToList(), aksiyon: i => Gezgin.Ac("imha", tutanaklar[i].Id), bosMetin: "İmha tutanağı yok."),
            "İmha tutanakları"));
    }
}
