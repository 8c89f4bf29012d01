/*
 * Builds read-only report pages over application, exam, payment, session, video and certificate
 * records. Each public report reads through app, computes counts, sums and rates in memory, and
 * returns a vertical layout of a filter bar, a grid of stat cards and one or more tables. Most
 * reports take their period from Aralik and pass it to Filtre. Filtre's Göster button writes the
 * picked dates back into the page parameters and reloads, which runs the report again. Excel
 * exports the same row arrays shown on screen, and P and Oran format money and percentages.
 * Nothing is kept between calls, so every reload queries again.
 */
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static CY.Arayuz.Ui;
using static JaltaLio.Br;
namespace JaltaLio;

/// <summary>Raporlar. Hiçbiri kendi verisini tutmaz; okur, hesaplar, gösterir, Excel'e verir.</summary>
public static class BrRaporlar
{
    /// <summary>Gelir ve tahsilat: dönemin yeterlilik bazında başvuru/tahakkuk/tahsilat dökümü, kurum bakiyeleri ve kesilecek
    /// faturalar.</summary>
    public static object GelirTahsilat(Uygulama app, SayfaBaglami b)
    {
        // Without explicit bas/bit parameters this report covers the last three months up to
        // today.
        var (bas, bit) = Aralik(b, 3);
        // Cancelled applications are left out. Rows are grouped per qualification and sorted by
        // the summed total, largest first, so the top revenue qualification leads both the table
        // and the export.
        var yeterlilik = app.Db.Satirlar(@"SELECT y.`uy_kodu`, y.`ad`, COUNT(*) AS `n`, SUM(b.`brut_ucret`) AS `brut`,
SUM(b.`indirim`) AS `ind`, SUM(b.`kdv`) AS `kdv`, SUM(b.`toplam`) AS `top`, SUM(b.`tahsil_edilen`) AS `tah`, SUM(b.`kalan`) AS `kal`
FROM `basvuru` b JOIN `yeterlilik` y ON y.`id` = b.`yeterlilik_id`
WHERE b.`durum` <> 'iptal' AND b.`basvuru_tarihi` BETWEEN ? AND ?
GROUP BY y.`id` ORDER BY `top` DESC", bas, bit);
        // Refund rows count negatively. For one payment type, a 1000 payment plus a 200 refund
        // sums to 800, while n still counts both rows as 2.
        var tahsilat = app.Db.Satirlar(@"SELECT `odeme_turu`, COUNT(*) AS `n`, SUM(CASE WHEN `iade` = 1 THEN -`tutar` ELSE `tutar` END) AS `t`
FROM `tahsilat` WHERE `tarih` BETWEEN ? AND ? GROUP BY `odeme_turu` ORDER BY `t` DESC", bas, bit);
        // KurumBakiye runs once per firm, so the query cost grows with the firm count. Only firms
        // whose first balance component is above zero are kept. They are ordered by overdue amount
        // and then by remaining balance, and table clicks and row colours index back into this
        // same list.
        var kurumlar = app.Listele("firma", orderBy: "kisa_ad ASC").Select(f => (f, b: KurumBakiye(app, f.Id))).Where(x => x.b.Item1 > 0)
            .OrderByDescending(x => x.b.Vadesi).ThenByDescending(x => x.b.Kalan).ToList();
        // This invoice list has no date condition, so it holds every matching receipt regardless
        // of the chosen period. Refunds and incentive-fund payments are excluded.
        var kesilecek = app.Listele("tahsilat", new Kosul { ["efatura_durumu"] = "kesilecek", ["iade"] = 0, ["odeme_turu !="] = "tesvik_fon" }, "tarih ASC");

        // The on-screen table and the Excel export share these nine headers. Each row array built
        // below must keep the same cell order.
        string[] basliklar = { "UY kodu", "Yeterlilik", "Başvuru", "Brüt", "İndirim", "KDV", "Toplam", "Tahsil", "Kalan" };
        // COALESCE makes an empty period sum to 0 rather than NULL. The `?? new()` fallback covers
        // the case where no row comes back at all.
        var ozet = app.Db.Satir("SELECT COALESCE(SUM(`toplam`),0) AS `top`, COALESCE(SUM(`tahsil_edilen`),0) AS `tah`, COALESCE(SUM(`kalan`),0) AS `kal` FROM `basvuru` WHERE `durum` <> 'iptal' AND `basvuru_tarihi` BETWEEN ? AND ?", bas, bit) ?? new();
        // The yeterlilik row projection is written twice, once for Excel and once for the table,
        // so a change to one must be mirrored in the other. The invoice export shows the firm name
        // and VKN when firma_id is positive, and otherwise the candidate name and TCKN. Each
        // exported receipt costs its own lookup query.
        return Dikey(16,
            Filtre(b, bas, bit, Excel(app, "gelir-tahsilat", "Yeterlilik", basliklar,
                yeterlilik.Select(r => new object[] { r.Metin("uy_kodu"), Tr.Kisalt(r.Metin("ad"), 30), N(r.Tam("n")),
                    P(r.Ondalik("brut")), P(r.Ondalik("ind")), P(r.Ondalik("kdv")), P(r.Ondalik("top")), P(r.Ondalik("tah")), P(r.Ondalik("kal")) })),
                Buton("Kesilecek faturalar (Excel)", "hayalet", "excel", () =>
                    DisaAktar.Tablo(app, "kesilecek-faturalar-" + Tr.Bugun(), "Faturalar",
                        new[] { "Makbuz", "Tarih", "Ödeyen", "VKN / TCKN", "Tutar", "Ödeme türü" },
                        kesilecek.Select(t => (IReadOnlyList<object>)[t.Metin("makbuz_no"), Tr.TarihBicim(t["tarih"]),
                            t.Tam("firma_id") > 0 ? app.GorunumAdi("firma", t.Tam("firma_id")) : AdayAdi(app, t.Tam("aday_id")),
                            t.Tam("firma_id") > 0 ? app.Db.DegerMetin("SELECT `vkn` FROM `firma` WHERE `id` = ?", t.Tam("firma_id")) : app.Db.DegerMetin("SELECT `tckn` FROM `aday` WHERE `id` = ?", t.Tam("aday_id")),
                            t.Ondalik("tutar"), app.Goster("tahsilat", "odeme_turu", t["odeme_turu"])])))),
            DengeliIzgara(new UIElement[] { Istatistik("Tahakkuk", P(ozet.Ondalik("top")), "hesap", "mavi"),
                Istatistik("Tahsil edilen", P(ozet.Ondalik("tah")), "cuzdan", "yesil"),
                Istatistik("Kalan", P(ozet.Ondalik("kal")), "para", "turuncu"),
                Istatistik("Kesilecek fatura", N(kesilecek.Count), "fis", kesilecek.Count > 0 ? "sari" : "gri", "e-Fatura entegratörüne aktarılacak") }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i < 2 ? new TabloSutunu(x, false, i == 0 ? "Auto" : "*") : new TabloSutunu(x, true)), yeterlilik.Select(r => new object[] { r.Metin("uy_kodu"), Tr.Kisalt(r.Metin("ad"), 30), N(r.Tam("n")),
                P(r.Ondalik("brut")), P(r.Ondalik("ind")), P(r.Ondalik("kdv")), P(r.Ondalik("top")), P(r.Ondalik("tah")), P(r.Ondalik("kal")) }), null, null, "Dönemde başvuru yok.", true, null, true), "Yeterlilik bazında tahakkuk ve tahsilat"),
            Kolonlar(16, (Kart(Tablo(new TabloSutunu[] { "Ödeme türü", new TabloSutunu("Adet", true), new TabloSutunu("Tutar", true) },
                    tahsilat.Select(r => new object[] { app.Goster("tahsilat", "odeme_turu", r["odeme_turu"]), N(r.Tam("n")), P(r.Ondalik("t")) }), null, null, "Tahsilat yok.", true, null, false), "Ödeme türüne göre"), 1.0),
                (Kart(Tablo(new TabloSutunu[] { "Kurum", new TabloSutunu("Bakiye", true), new TabloSutunu("Vadesi geçen", true) },
                    kurumlar.Select(x => new object[] { x.f.Metin("kisa_ad"), P(x.b.Kalan), P(x.b.Vadesi) }), null,
                    i => Gezgin.Ac("firma", kurumlar[i].f.Id), "Kurum bakiyesi yok.", true,
                    i => kurumlar[i].b.Vadesi > 0 ? "kirmizi" : null, false), "Kurum bakiyeleri"), 1.2)));
    }

    /// <summary>Teşvik ve alacak: hak edişlerin dönemi, tutarları, ödeme süresi ve bekleyen (henüz hak edişe girmemiş) uygun
    /// başvurular.</summary>
    public static object TesvikAlacak(Uygulama app, SayfaBaglami b)
    {
        // No date range applies here: every hak ediş record is loaded, newest period first. The
        // table's click handler indexes this list, so the row order in satirlar must match it.
        var hakedisler = app.Listele("hakedis", orderBy: "donem_baslangic DESC");
        // The payment-duration cell is the day difference from the MYK notification date to the
        // payment date. It is filled only when both dates exist, otherwise it shows "—".
        var satirlar = hakedisler.Select(h => new object[] { h.Metin("hakedis_no"), Tr.TarihBicim(h["donem_baslangic"]) + " – " + Tr.TarihBicim(h["donem_bitis"]),
            N(h.Tam("kalem_sayisi")), P(h.Ondalik("toplam_tesvik")), P(h.Ondalik("reddedilen_tutar")), P(h.Ondalik("odenen_tutar")), P(h.Ondalik("fark")),
            app.Goster("hakedis", "durum", h["durum"]), M(h["odeme_tarihi"]).Length > 0 && M(h["myk_bildirim_tarihi"]).Length > 0 ? N(Tr.GunFarki(h["myk_bildirim_tarihi"], h["odeme_tarihi"])) + " gün" : "—" }).ToList();
        // The fixed early lower bound makes the search cover all eligible applications up to
        // today, not the selected period.
        var bekleyen = HakedisAdaylari(app, "2000-01-01", Tr.Bugun());
        var bekleyenKalemler = HakedisKalemleri(app, bekleyen);
        // Each pending item is estimated as exam fee plus document cost, capped by azami_tutar
        // when that is positive. For example, 1500 + 300 with a cap of 1600 gives 1600, and the
        // same fees with a cap of 0 give 1800. The table cell below repeats this formula and must
        // stay identical.
        decimal tahmin = bekleyenKalemler.Sum(k => k.Ondalik("azami_tutar") > 0 ? Math.Min(k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"), k.Ondalik("azami_tutar")) : k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"));
        // Averaging uses only records that have both dates, so unpaid hak ediş do not pull the
        // figure toward zero. With none, the average is 0.
        var odenenler = hakedisler.Where(h => M(h["odeme_tarihi"]).Length > 0 && M(h["myk_bildirim_tarihi"]).Length > 0).ToList();
        double ort = odenenler.Count == 0 ? 0 : odenenler.Average(h => Tr.GunFarki(h["myk_bildirim_tarihi"], h["odeme_tarihi"]));
        // This takes every item not in status 'kabul' across all hak ediş, not only rejected ones,
        // so incomplete items appear too.
        var kalemler = app.Db.Satirlar(@"SELECT hk.*, h.`hakedis_no` FROM `hakedis_kalem` hk JOIN `hakedis` h ON h.`id` = hk.`hakedis_id` WHERE hk.`kalem_durumu` <> 'kabul' ORDER BY h.`donem_baslangic` DESC");
        // Columns 2 to 6 are the numeric ones, as the column setup below assumes.
        string[] basliklar = { "Hak ediş", "Dönem", "Aday", "Teşvik", "Reddedilen", "Ödenen", "Kalan", "Durum", "Ödeme süresi" };
        // The remaining-receivable card sums fark only over hak ediş whose status is not
        // 'reddedildi'. The pending card shows the count of eligible applications along with the
        // rounded estimate.
        return Dikey(16,
            Yatay(8, Excel(app, "tesvik-alacak", "Hak edişler", basliklar, satirlar)),
            DengeliIzgara(new UIElement[] { Istatistik("Toplam teşvik", P(hakedisler.Sum(h => h.Ondalik("toplam_tesvik"))), "hesap", "mavi"),
                Istatistik("Ödenen", P(hakedisler.Sum(h => h.Ondalik("odenen_tutar"))), "cuzdan", "yesil"),
                Istatistik("Kalan alacak", P(hakedisler.Where(h => h.Metin("durum") != "reddedildi").Sum(h => h.Ondalik("fark"))), "para", "turuncu", "ort. ödeme " + Tr.SayiKisa((decimal)ort, 0) + " gün"),
                Istatistik("Hak edişe girmemiş", N(bekleyen.Count), "kullanicilar", "mor", "tahmini " + P(Yuvarla(tahmin, 2))) }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i is >= 2 and <= 6 ? new TabloSutunu(x, true) : new TabloSutunu(x, false, i == 1 ? "*" : "Auto")),
                satirlar, null, i => Gezgin.Ac("hakedis", hakedisler[i].Id), "Hak ediş yok.", true, null, true), "Hak ediş dosyaları"),
            Kolonlar(16
                , (Kart(Tablo(new TabloSutunu[] { "Aday", "Yeterlilik", new TabloSutunu("Karar"), new TabloSutunu("Tahmini", true) },
                        bekleyenKalemler.Select(k => new object[] { AdayAdi(app, k.Tam("aday_id")), Tr.Kisalt(app.GorunumAdi("yeterlilik", k.Tam("yeterlilik_id")), 28), Tr.TarihBicim(k["sonuc_tarihi"]),
                            P(k.Ondalik("azami_tutar") > 0 ? Math.Min(k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"), k.Ondalik("azami_tutar")) : k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi")) }),
                        null, null, "Hak edişe girmemiş uygun başvuru yok.", true, null, false), "Hak edişe girmemiş uygun başvurular"), 1.2),
                (Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Hak ediş"), "Aday", new TabloSutunu("Durum"), "Gerekçe" },
                    kalemler.Select(r => new object[] { r.Metin("hakedis_no"), AdayAdi(app, r.Tam("aday_id")), app.Goster("hakedis_kalem", "kalem_durumu", r["kalem_durumu"]), Tr.Kisalt(r.Metin("ret_gerekcesi"), 40) }),
                    null, null, "Reddedilen kalem yok.", true, null, false), "Reddedilen / eksik bilgili kalemler"), 1.0)));
    }

    /// <summary>Video arşiv uyumu. Performans oturumlarının beklenen/yüklenen video sayısı ve özet sorunları; imha bekleyenler
    /// ve imha tutanakları.</summary>
    public static object VideoUyum(Uygulama app, SayfaBaglami b)
    {
        // Video compliance defaults to a twelve-month window.
        var (bas, bit) = Aralik(b, 12);
        // hatali counts a session's videos whose status is hash mismatch or missing. mb sums the
        // sizes of videos that are not yet destroyed. Only performance-type sessions that took
        // place or reached results are listed.
        var oturumlar = app.Db.Satirlar(@"SELECT o.*, (SELECT COUNT(*) FROM `video` v WHERE v.`oturum_id` = o.`id` AND v.`durum` IN ('hash_uyusmuyor','eksik')) AS `hatali`,
(SELECT COALESCE(SUM(v.`boyut_mb`),0) FROM `video` v WHERE v.`oturum_id` = o.`id` AND v.`durum` <> 'imha_edildi') AS `mb`
FROM `oturum` o WHERE o.`bilesen` IN ('performans','teorik_ve_performans') AND o.`durum` IN ('yapildi','sonuc_girildi','kapandi') AND o.`tarih` BETWEEN ? AND ? ORDER BY o.`tarih` DESC", bas, bit);
        // A session is compliant when uploaded ≥ expected and no video is faulty. Expected 4,
        // uploaded 4, faulty 0 gives "Uyumlu". Uploaded 5 with one faulty gives "Eksik / hatalı".
        // The stat cards and the row colouring repeat this same test.
        var satirlar = oturumlar.Select(o => new object[] { o.Metin("oturum_no"), Tr.TarihBicim(o["tarih"]), Tr.Kisalt(app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")), 30),
            N(o.Tam("video_beklenen")), N(o.Tam("video_yuklenen")), N(o.Tam("hatali")), Tr.SayiKisa(o.Ondalik("mb"), 0) + " MB",
            o.Tam("video_yuklenen") >= o.Tam("video_beklenen") && o.Tam("hatali") == 0 ? "Uyumlu" : "Eksik / hatalı" }).ToList();
        string[] basliklar = { "Oturum", "Tarih", "Yeterlilik", "Beklenen", "Yüklenen", "Özet sorunu", "Boyut", "Uyum" };
        // The count of pending destruction candidates feeds only the "İmha bekleyen" card.
        var imha = ImhaAdaylari(app);
        // Only the ten most recent destruction records are shown.
        var tutanak = app.Listele("imha", orderBy: "tarih DESC", limit: 10);
        // Storage is summed in MB and divided by 1024, so 2560 MB shows as 2.5 GB. With no
        // sessions, Oran returns "—", and the compliance card is green because 0 equals 0. A row
        // click opens the video archive page filtered to that session.
        return Dikey(16,
            Filtre(b, bas, bit, Excel(app, "video-uyum", "Video", basliklar, satirlar)),
            DengeliIzgara(new UIElement[] { Istatistik("Performans oturumu", N(oturumlar.Count), "takvim", "mavi"),
                Istatistik("Uyum oranı", Oran(oturumlar.Count(o => o.Tam("video_yuklenen") >= o.Tam("video_beklenen") && o.Tam("hatali") == 0), oturumlar.Count), "kalkan",
                    oturumlar.Count(o => o.Tam("video_yuklenen") >= o.Tam("video_beklenen") && o.Tam("hatali") == 0) == oturumlar.Count ? "yesil" : "turuncu"),
                Istatistik("Toplam depolama", Tr.SayiKisa(oturumlar.Sum(o => o.Ondalik("mb")) / 1024m, 1) + " GB", "veri", "mor"),
                Istatistik("İmha bekleyen", N(imha.Count), "sil", imha.Count > 0 ? "turuncu" : "gri") }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i >= 3 && i <= 6 ? new TabloSutunu(x, true) : new TabloSutunu(x, false, i == 2 ? "*" : "Auto")),
                satirlar, null, i => Gezgin.Sayfa("video-arsiv", new { oturum = oturumlar[i].Id }), "Dönemde performans oturumu yok.", true,
                i => oturumlar[i].Tam("video_yuklenen") >= oturumlar[i].Tam("video_beklenen") && oturumlar[i].Tam("hatali") == 0 ? null : "kirmizi", true), "Oturum bazında video uyumu"),
            Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Tutanak"), new TabloSutunu("Tarih"), new TabloSutunu("Kayıt", true), "Komisyon", new TabloSutunu("Durum") },
                    tutanak.Select(t => new object[] { t.Metin("tutanak_no"), Tr.TarihBicim(t["tarih"]), N(t.Tam("kayit_sayisi")), Tr.Kisalt(t.Metin("komisyon"), 50), SecimRozeti(app, "imha", "durum", t["durum"]) }),
                    null, i => Gezgin.Ac("imha", tutanak[i].Id), "İmha tutanağı yok.", true, null, false), "İmha tutanakları"));
    }

    /// <summary>İtiraz ve şikâyet: tür, konu, karar, cevap süresi, süresi aşılanlar ve düzeltici faaliyet.</summary>
    public static object ItirazSikayet(Uygulama app, SayfaBaglami b)
    {
        // Complaints and appeals default to a twelve-month window.
        var (bas, bit) = Aralik(b, 12);
        // Both bounds are inclusive on the receipt date.
        var kayitlar = app.Listele("itiraz", new Kosul { ["alinma_tarihi >="] = bas, ["alinma_tarihi <="] = bit }, "alinma_tarihi DESC");
        // Grouping uses the displayed type and topic labels, not the stored codes, so two codes
        // with the same label merge into one row. The last cell counts records still in 'alindi'
        // or 'incelemede'.
        var satirlar = kayitlar.GroupBy(i => (app.Goster("itiraz", "tur", i["tur"]), app.Goster("itiraz", "konu", i["konu"]))).Select(g => new object[]
            { g.Key.Item1, g.Key.Item2, N(g.Count()), N(g.Count(x => x.Metin("karar") == "kabul")), N(g.Count(x => x.Metin("karar") == "kismi_kabul")), N(g.Count(x => x.Metin("karar") == "ret")), N(g.Count(x => x.Metin("durum") is "alindi" or "incelemede")) }).ToList();
        // The average response time uses only answered records. With none, it stays 0.
        var cevaplanan = kayitlar.Where(i => M(i["cevap_tarihi"]).Length > 0).ToList();
        double ortCevap = cevaplanan.Count == 0 ? 0 : cevaplanan.Average(i => Tr.GunFarki(i["alinma_tarihi"], i["cevap_tarihi"]));
        // An answered record is late when its response date text sorts after its deadline text
        // under ordinal comparison. An unanswered one is late only if the deadline has passed and
        // it is still open. The conditional operator binds last, so each branch is evaluated
        // whole.
        int asilan = kayitlar.Count(i => M(i["cevap_tarihi"]).Length > 0 ? string.CompareOrdinal(i.Metin("cevap_tarihi"), i.Metin("son_cevap_tarihi")) > 0
            : TarihGecti(i["son_cevap_tarihi"]) && i.Metin("durum") is "alindi" or "incelemede");
        // Only the first ten characters of the timestamp are compared. This way an entry logged
        // with a time of day on the end date still falls inside the range.
        long sonucDegisti = app.Db.DegerTam("SELECT COUNT(*) FROM `sistem_kayit` WHERE `islem` = 'sonuc_duzeltme' AND substr(`tarih`,1,10) BETWEEN ? AND ?", bas, bit);
        // Only records that have corrective-action text are listed, truncated to 90 characters.
        var duzeltici = kayitlar.Where(i => M(i["duzeltici_faaliyet"]).Length > 0).Select(i => new object[] { i.Metin("kayit_no"), app.Goster("itiraz", "konu", i["konu"]), Tr.Kisalt(i.Metin("duzeltici_faaliyet"), 90) }).ToList();
        string[] basliklar = { "Tür", "Konu", "Adet", "Kabul", "Kısmi kabul", "Ret", "Açık" };
        return Dikey(16,
            Filtre(b, bas, bit, Excel(app, "itiraz-sikayet", "Dağılım", basliklar, satirlar)),
            DengeliIzgara(new UIElement[] { Istatistik("Kayıt", N(kayitlar.Count), "uyari", "mavi", N(kayitlar.Count(i => i.Metin("tur") == "itiraz")) + " itiraz · " + N(kayitlar.Count(i => i.Metin("tur") == "sikayet")) + " şikâyet"),
                Istatistik("Ortalama cevap", Tr.SayiKisa((decimal)ortCevap, 1) + " gün", "saat", "mor"),
                Istatistik("Süresi aşılan", N(asilan), "takvim", asilan > 0 ? "kirmizi" : "gri"),
                Istatistik("Sonucu değişen", N(sonucDegisti), "terazi", "turuncu", "kabul edilen itirazla") }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i < 2 ? new TabloSutunu(x, false, "*") : new TabloSutunu(x, true)), satirlar, null, null, "Dönemde itiraz / şikâyet yok.", true, null, false), "Tür, konu ve karara göre"),
            Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Kayıt"), new TabloSutunu("Konu"), "Düzeltici faaliyet" },
                duzeltici, null, null, "Düzeltici faaliyet kaydı yok.", true, null, false), "Düzeltici faaliyetler (YGG girdisi)"));
    }

    /// <summary>Yetki kapsamı, yeterlilik başına: yetki durumu ve bitişi, dönemdeki başvuru, oturum, belge ve yenileme sayıları.
    /// Dönemde sınav yapılmayan yeterlilikler işaretlenir.</summary>
    public static object YetkiKapsami(Uygulama app, SayfaBaglami b)
    {
        // Authorisation scope defaults to a twelve-month window.
        var (bas, bit) = Aralik(b, 12);
        // Each qualification triggers four COUNT queries: applications, sessions held,
        // certificates issued and renewal applications, all within the period.
        var satirlar = app.Listele("yeterlilik", orderBy: "uy_kodu ASC").Select(y =>
        {
            long basvuru = app.Db.DegerTam("SELECT COUNT(*) FROM `basvuru` WHERE `yeterlilik_id` = ? AND `basvuru_tarihi` BETWEEN ? AND ? AND `durum` <> 'iptal'", y.Id, bas, bit);
            long oturum = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `yeterlilik_id` = ? AND `tarih` BETWEEN ? AND ? AND `durum` IN ('yapildi','sonuc_girildi','kapandi')", y.Id, bas, bit);
            long belge = app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `yeterlilik_id` = ? AND `duzenleme_tarihi` BETWEEN ? AND ?", y.Id, bas, bit);
            long yenileme = app.Db.DegerTam("SELECT COUNT(*) FROM `basvuru` WHERE `yeterlilik_id` = ? AND `basvuru_turu` = 'belge_yenileme' AND `basvuru_tarihi` BETWEEN ? AND ?", y.Id, bas, bit);
            // The tuple keeps the source record and the session count next to the display row. The
            // stat cards, row highlight and click handler then work without parsing formatted
            // text.
            return (y, dizi: new object[] { y.Metin("uy_kodu"), Tr.Kisalt(y.Metin("ad"), 30), app.Goster("yeterlilik", "yetki_durumu", y["yetki_durumu"]), Tr.TarihBicim(y["yetki_bitis"]),
                N(basvuru), N(oturum), N(belge), N(yenileme), oturum == 0 ? "Sınav yapılmadı" : string.Empty }, oturum);
        }).ToList();
        string[] basliklar = { "UY kodu", "Yeterlilik", "Yetki", "Yetki bitişi", "Başvuru", "Oturum", "Belge", "Yenileme", "Not" };
        // An empty setting makes the accreditation card show "—" in green.
        var akreditasyon = AyarMetin(app, "akreditasyon_bitis", "");
        // The sixty-day card counts any qualification whose end date is at most 60 days from
        // today. An end date already passed gives a negative difference and is counted as well.
        return Dikey(16,
            Filtre(b, bas, bit, Excel(app, "yetki-kapsami", "Yetki kapsamı", basliklar, satirlar.Select(s => s.dizi))),
            DengeliIzgara(new UIElement[] { Istatistik("Yetkili yeterlilik", N(satirlar.Count(s => s.y.Metin("yetki_durumu") == "yetkili")), "sertifika", "mavi"),
                Istatistik("Sınav yapılmayan", N(satirlar.Count(s => s.oturum == 0)), "uyari", satirlar.Any(s => s.oturum == 0) ? "turuncu" : "gri"),
                Istatistik("Yetkisi 60 gün içinde biten", N(satirlar.Count(s => M(s.y["yetki_bitis"]).Length > 0 && Tr.GunFarki(Tr.Bugun(), s.y["yetki_bitis"]) <= 60)), "takvim", "kirmizi"),
                Istatistik("TÜRKAK akreditasyonu", akreditasyon.Length > 0 ? Tr.TarihBicim(akreditasyon) : "—", "kalkan", akreditasyon.Length > 0 && Tr.GunFarki(Tr.Bugun(), akreditasyon) <= 60 ? "kirmizi" : "yesil") }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i is >= 4 and <= 7 ? new TabloSutunu(x, true) : new TabloSutunu(x, false, i == 1 ? "*" : "Auto")),
                satirlar.Select(s => s.dizi), null, i => Gezgin.Ac("yeterlilik", satirlar[i].y.Id), "Yeterlilik tanımı yok.", true,
                i => satirlar[i].oturum == 0 ? "sari" : null, true), "Yetki kapsamındaki yeterlilikler"));
    }

    /// <summary>Personel ücret hakedişi dönem raporu; dönem verilmezse önceki ay. Tüm değerlendiricilerin tablosu.</summary>
    public static object PersonelUcret(Uygulama app, SayfaBaglami b)
    {
        // With no bas/bit, the period is the previous calendar month. If today falls in March,
        // ayBasi is the first of March, so the range runs from the first to the last day of
        // February. Unlike Aralik, the dates are not swapped when given in reverse.
        var bugun = Saat.Bugun;
        var ayBasi = new DateTime(bugun.Year, bugun.Month, 1);
        string basS = Tr.TarihCoz(M(b.Al("bas"))) is { } bs ? T(bs) : T(ayBasi.AddMonths(-1)), bitS = Tr.TarihCoz(M(b.Al("bit"))) is { } bt ? T(bt) : T(ayBasi.AddDays(-1));
        // When Erisim returns null, an empty condition lists all evaluators.
        var personel = app.Listele("degerlendirici", Erisim(app, "degerlendirici") ?? new Kosul(), orderBy: "ad_soyad ASC");
        var satirlar = new List<object[]>();
        decimal toplam = 0;
        foreach (var p in personel)
        {
            // Staff with no pay items in the period get no row and add nothing to the total.
            var kalemler = UcretHesapla(app, p.Id, basS, bitS);
            if (kalemler.Count == 0)
            {
                continue;
            }
            // Each item is rounded to two decimals before summing. For example, 1.5 × 333.333 =
            // 499.9995 becomes 500.00, so the total equals the sum of the rounded item amounts.
            decimal tutar = kalemler.Sum(k => Yuvarla(k.Ondalik("miktar") * k.Ondalik("birim_ucret"), 2));
            toplam += tutar;
            // A recorded hak ediş counts when its period overlaps the report period, meaning it
            // starts on or before bitS and ends on or after basS. A record spanning two months is
            // therefore counted in both monthly reports.
            decimal kayitli = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam`),0) FROM `ucret_hakedis` WHERE `degerlendirici_id` = ? AND `donem_baslangic` <= ? AND `donem_bitis` >= ?", p.Id, bitS, basS);
            // The session cell counts distinct session ids and the day cell counts distinct dates.
            // The quantity is shown with up to four decimals, since it can be fractional.
            satirlar.Add(new object[] { p.Metin("ad_soyad"), app.Goster("degerlendirici", "ucret_modeli", p["ucret_modeli"]), N(kalemler.Select(k => k.Tam("oturum_id")).Distinct().Count()),
                N(kalemler.Select(k => M(k["tarih"])).Distinct().Count()), Tr.SayiKisa(kalemler.Sum(k => k.Ondalik("miktar")), 4),
                P(p.Ondalik("birim_ucret")), P(tutar), kayitli > 0 ? P(kayitli) : "—" });
        }
        string[] basliklar = { "Personel", "Model", "Oturum", "Gün", "Miktar", "Birim ücret", "Hesaplanan", "Kayıtlı hak ediş" };
        // The totals row fills only the "Hesaplanan" column, index 6, and leaves the other seven
        // cells null.
        return Dikey(16, Filtre(b, basS, bitS, Excel(app, "personel-ucret", "Ücret", basliklar, satirlar)),
            Istatistik("Dönem hak edişi", P(toplam), "cuzdan", "yesil", N(satirlar.Count) + " personel"),
            Kart(Tablo(basliklar.Select((x, i) => i < 2 ? new TabloSutunu(x, false, i == 0 ? "*" : "Auto") : new TabloSutunu(x, true)), satirlar,
                new object[] { "Toplam", null, null, null, null, null, P(toplam), null }, null, "Dönemde görev alınmış yapılmış oturum yok.", true, null, true), "Personel ve ücret modeli bazında", null,
                "Aday başı: yoklamada gelen aday; oturum başı: oturum; günlük: farklı görev günü × birim ücret"));
    }

    /// <summary>
    /// Money is formatted with the lira sign.
    /// </summary>
    private static string P(decimal x) => Tr.ParaBicim(x, "₺");
    /// <summary>
    /// The percentage is rounded to one decimal, so 1 of 3 gives "%33.3". A zero or negative
    /// denominator yields "—" instead of dividing.
    /// </summary>
    private static string Oran(decimal pay, decimal payda) => payda > 0 ? "%" + Tr.SayiKisa(Yuvarla(pay / payda * 100, 1), 1) : "—";

    /// <summary>Tarih aralığı. Verilmezse bugünden ayGeri ay öncesinden bugüne.</summary>
    public static (string bas, string bit) Aralik(SayfaBaglami b, int ayGeri = 12)
    {
        // A missing or unparseable bas falls back to ayGeri months before today. A missing bit
        // falls back to today.
        var bas = Tr.TarihCoz(M(b.Al("bas"))) is { } x ? T(x) : AyEkle(Tr.Bugun(), -ayGeri);
        var bit = Tr.TarihCoz(M(b.Al("bit"))) is { } y ? T(y) : Tr.Bugun();
        // The date strings are compared ordinally, and a reversed pair is swapped, so callers
        // always receive start ≤ end.
        return string.CompareOrdinal(bit, bas) < 0 ? (bit, bas) : (bas, bit);
    }

    /// <summary>Bütün raporların ortak üst filtresi: tarih aralığı ve Excel'e aktar.</summary>
    public static UIElement Filtre(SayfaBaglami b, string bas, string bit, params UIElement[] ekler)
    {
        // Both pickers start at the range the report actually used, including the defaults, not
        // only at what the user typed.
        var basSecim = Ui.Tarih(null, Tr.TarihCoz(bas)); basSecim.Width = 150; var bitSecim = Ui.Tarih(null, Tr.TarihCoz(bit)); bitSecim.Width = 150;
        var sarici = new WrapPanel();
        var etiket = Ui.Yazi("Dönem", kalin: true, boyut: 13); etiket.VerticalAlignment = VerticalAlignment.Center;
        // Göster stores each picked date in the page parameters, or keeps the current string when
        // a picker is empty, and then reloads. The reload calls the report again, which rereads
        // bas/bit through Aralik. Null extra elements are skipped, so callers may pass optional
        // buttons.
        foreach (var x in new UIElement[] { etiket, basSecim, bitSecim, Ui.Buton("Göster", "ikincil", "filtre", () => { b.Parametreler["bas"] = basSecim.Deger is DateTime a ? T(a) : bas; b.Parametreler["bit"] = bitSecim.Deger is DateTime c ? T(c) : bit; b.Yenile(); }) }.Concat(ekler))
            if (x != null) { if (x is FrameworkElement fe) fe.Margin = new Thickness(0, 4, 10, 4); sarici.Children.Add(x); }
        // The wrapping panel lets the filter controls and export buttons flow onto a second line
        // on narrow pages.
        return sarici;
    }

    /// <summary>
    /// satirlar is enumerated only when the button is clicked, so a lazy query or projection runs
    /// again at that moment. Cells that are UI elements, such as badges, become null because they
    /// cannot go into a spreadsheet.
    /// </summary>
    public static Button Excel(Uygulama app, string ad, string sayfa, string[] basliklar, IEnumerable<object[]> satirlar) =>
        Ui.Buton("Excel", "hayalet", "excel", () => DisaAktar.Tablo(app, ad + "-" + Tr.Bugun(), sayfa, basliklar,
            satirlar.Select(s => s.Select(h => h is UIElement ? null : h).ToList())));

    /// <summary>Yeterlilik, birim ve bileşen bazında sınav sonuçları; kuruluş ortalamasından fark.</summary>
    public static object YeterlilikBasari(Uygulama app, SayfaBaglami b)
    {
        // Exam success uses the default twelve-month window.
        var (bas, bit) = Aralik(b);
        // giren counts passed, failed, invalid and cheating results, but not 'girmedi'. No-shows
        // are reported separately and stay out of every success rate. Rows are per qualification,
        // unit and exam component.
        var satirlar = app.Db.Satirlar(@"SELECT y.`id` AS `yid`, y.`uy_kodu`, y.`ad` AS `yad`, bi.`kisa_kod`, bi.`ad` AS `bad`, s.`bilesen`,
SUM(CASE WHEN s.`sonuc` IN ('basarili','basarisiz','gecersiz','kopya_ihlal') THEN 1 ELSE 0 END) AS `giren`,
SUM(CASE WHEN s.`sonuc` = 'basarili' THEN 1 ELSE 0 END) AS `ok`, SUM(CASE WHEN s.`sonuc` = 'basarisiz' THEN 1 ELSE 0 END) AS `red`,
SUM(CASE WHEN s.`sonuc` = 'girmedi' THEN 1 ELSE 0 END) AS `girmedi`, SUM(CASE WHEN s.`kritik_adim_basarisiz` = 1 THEN 1 ELSE 0 END) AS `kritik`
FROM `sonuc` s JOIN `birim` bi ON bi.`id` = s.`birim_id` JOIN `yeterlilik` y ON y.`id` = bi.`yeterlilik_id`
WHERE s.`sinav_tarihi` BETWEEN ? AND ? GROUP BY y.`id`, bi.`id`, s.`bilesen` ORDER BY y.`uy_kodu`, bi.`sira`, s.`bilesen`", bas, bit);
        long girenler = satirlar.Sum(s => s.Tam("giren"));
        long basarili = satirlar.Sum(s => s.Tam("ok"));
        // The institution rate is total passes over total takers across all rows. With 70 passes
        // out of 100 takers it is 70.
        decimal kurum = girenler > 0 ? 100m * basarili / girenler : 0;
        var liste = satirlar.Select(s =>
        {
            // A row with 8 passes out of 10 takers scores 80. Against an institution rate of 70,
            // the difference cell shows +10. A "+" is added for zero and above, and rows with no
            // takers show "—".
            decimal oran = s.Tam("giren") > 0 ? 100m * s.Tam("ok") / s.Tam("giren") : 0;
            return new object[] { s.Metin("uy_kodu"), Tr.Kisalt(s.Metin("yad"), 26), s.Metin("kisa_kod") + " " + Tr.Kisalt(s.Metin("bad"), 28), s.Metin("bilesen"),
                N(s.Tam("giren")), N(s.Tam("ok")), N(s.Tam("red")), N(s.Tam("girmedi")), N(s.Tam("kritik")), Oran(s.Tam("ok"), s.Tam("giren")),
                s.Tam("giren") > 0 ? (oran - kurum >= 0 ? "+" : string.Empty) + Tr.SayiKisa(Yuvarla(oran - kurum, 1), 1) : "—" };
        }).ToList();
        string[] basliklar = { "UY kodu", "Yeterlilik", "Birim", "Bileşen", "Giren", "Başarılı", "Başarısız", "Girmedi", "Kritik adım", "Başarı", "Ortalamadan fark" };
        // The chart groups by qualification name, so two qualifications with the same name merge
        // into one bar. A bar is 0 when no one took the exam.
        var pano = satirlar.GroupBy(s => s.Metin("yad")).Select(g =>
            (Tr.Kisalt(g.Key, 18), g.Sum(x => x.Tam("giren")) > 0 ? Math.Round(100d * g.Sum(x => x.Tam("ok")) / g.Sum(x => x.Tam("giren")), 1) : 0d)).ToList();
        // The table widths give the first four text columns Auto, 1.2*, 1.6* and default. All
        // later columns use the value flag.
        return Dikey(16,
            Filtre(b, bas, bit, Excel(app, "yeterlilik-basari", "Başarı", basliklar, liste)),
            DengeliIzgara(new UIElement[] { Istatistik("Değerlendirilen bileşen", N(girenler), "liste", "mavi"),
                Istatistik("Başarılı", N(basarili), "onay", "yesil"),
                Istatistik("Kuruluş ortalaması", Oran(basarili, girenler), "grafik", "mor"),
                Istatistik("Kritik adımdan kalan", N(satirlar.Sum(s => s.Tam("kritik"))), "uyari", "kirmizi") }, 4, 16, 200),
            Kart(CubukGrafik(pano, "yuzde", 170, "ana"), "Yeterlilik bazında başarı oranı"),
            Kart(Tablo(basliklar.Select((x, i) => i switch { < 4 => i == 0 ? new TabloSutunu(x, false, "Auto") : i == 1 ? new TabloSutunu(x, false, "1.2*") : i == 2 ? new TabloSutunu(x, false, "1.6*") : new TabloSutunu(x), _ => new TabloSutunu(x, true) }),
                liste, null, null, "Dönemde sınav sonucu yok.", true, null, true), "Birim ve bileşen bazında"));
    }

    /// <summary>Değerlendirici sapması: performans (P1 / P2) başarı oranı ile kuruluş oranı farkı, oturum ve aday sayıları,
    /// tarafsızlık uyarılı atamalar ve izleme tarihleri. Eşik ve asgari kayıt Ayarlar'dan.</summary>
    public static object DegerlendiriciSapma(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Aralik(b);
        // The deviation entries are computed once for the period and then matched to each
        // evaluator by Personel id.
        var sapma = DegerlendiriciSapmalari(app, bas, bit);
        // The threshold defaults to 20 points when the setting is missing. It only affects the
        // badge colour.
        int esik = AyarTam(app, "sapma_esik_puan", 20);
        var satirlar = app.Listele("degerlendirici", new Kosul { ["gorevler ara"] = "degerlendirici" }, "ad_soyad ASC").Select(p =>
        {
            // A session counts when the person is either the first or the second evaluator and the
            // session is not cancelled.
            long oturum = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `tarih` BETWEEN ? AND ? AND `durum` <> 'iptal' AND (`degerlendirici_id` = ? OR `ikinci_degerlendirici_id` = ?)", bas, bit, p.Id, p.Id);
            long aday = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum_aday` oa JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE o.`tarih` BETWEEN ? AND ? AND (o.`degerlendirici_id` = ? OR o.`ikinci_degerlendirici_id` = ?) AND oa.`yoklama` IN ('geldi','gec_kaldi')", bas, bit, p.Id, p.Id);
            // The average covers P1/P2 results that have a percentage score. An average of 0 is
            // shown as "—".
            decimal ort = app.Db.DegerOndalik("SELECT COALESCE(AVG(`puan_yuzde`),0) FROM `sonuc` WHERE `degerlendirici_id` = ? AND `bilesen` IN ('P1','P2') AND `sinav_tarihi` BETWEEN ? AND ? AND `puan_yuzde` IS NOT NULL", p.Id, bas, bit);
            // Only sessions where the person is the primary evaluator and the impartiality check
            // is 'uyari' are counted.
            long atandanSonra = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `degerlendirici_id` = ? AND `tarafsizlik_kontrolu` = 'uyari' AND `tarih` BETWEEN ? AND ?", p.Id, bas, bit);
            // When a person has several qualifications, the one with the largest absolute
            // deviation is shown. Between −25 and +12, −25 is picked.
            var s = sapma.Where(x => x.Personel == p.Id).OrderByDescending(x => Math.Abs(x.Fark)).FirstOrDefault();
            // The badge is red when the entry carries a warning, yellow when the deviation exceeds
            // the threshold, and gray otherwise. Being a UI element, it exports to Excel as an
            // empty cell.
            return new object[] { p.Metin("ad_soyad"), N(oturum), N(aday), s == null ? "—" : "%" + Tr.SayiKisa(s.DegOran, 4), s == null ? "—" : "%" + Tr.SayiKisa(s.KurumOran, 4),
                s == null ? "—" : Ui.Rozet((s.Fark > 0 ? "+" : string.Empty) + Tr.SayiKisa(s.Fark, 4) + (s.Uyari ? " · uyarı" : string.Empty), s.Uyari ? "kirmizi" : Math.Abs(s.Fark) > esik ? "sari" : "gri", true), ort > 0 ? "%" + Tr.SayiKisa(ort, 1) : "—",
                N(atandanSonra), Tr.TarihBicim(p["taahhut_yenileme"]), Tr.TarihBicim(p["sonraki_izleme"]) + (TarihGecti(p["sonraki_izleme"]) ? " (gecikti)" : string.Empty) };
        }).ToList();
        string[] basliklar = { "Değerlendirici", "Oturum", "Aday", "P başarı", "Kuruluş", "Sapma (puan)", "Ort. puan", "Rotasyonlu atama", "Taahhüt yenileme", "Sonraki izleme" };
        // liste follows the order of sapma, so the row colour callback can index sapma with the
        // table row number.
        var liste = sapma.Select(s => new object[] { s.Ad, s.YeterlilikAdi, N(s.Basarili), N(s.Basarisiz), "%" + Tr.SayiKisa(s.DegOran, 4), "%" + Tr.SayiKisa(s.KurumOran, 4), Tr.SayiKisa(s.Fark, 4), s.Uyari ? "Uyarı" : string.Empty }).ToList();
        return Dikey(16, Filtre(b, bas, bit, Excel(app, "degerlendirici-sapma", "Sapma", basliklar, satirlar)),
            Ui.Uyari("Sapma: değerlendiricinin aynı yeterlilikteki performans (P1 / P2) başarı oranı ile kuruluş oranı farkı. Eşik " + N(esik) + " puan, asgari " + N(AyarTam(app, "sapma_asgari_aday", 30)) + " değerlendirilmiş sonuç (Ayarlar). ISO/IEC 17024 yıllık değerlendirici izleme girdisidir.", "bilgi"),
            Kart(Tablo(basliklar.Select((x, i) => i == 0 ? new TabloSutunu(x, false, "1.4*") : new TabloSutunu(x, i is >= 1 and <= 2 or 7, "Auto")),
                satirlar, null, null, "Değerlendirici yok.", true, null, true), "Değerlendirici performansı"),
            Kart(Tablo(new TabloSutunu[] { "Değerlendirici", "Yeterlilik", new TabloSutunu("Başarılı", true), new TabloSutunu("Başarısız", true), new TabloSutunu("Oran", true), new TabloSutunu("Kuruluş", true), new TabloSutunu("Fark", true), new TabloSutunu(string.Empty) },
                liste, null, null, "Dönemde performans sonucu yok.", true, i => sapma[i].Uyari ? "kirmizi" : null, false), "Yeterlilik bazında sapma"));
    }

    /// <summary>Oturum ve kapasite raporu. Planlanan, gelen, iptal edilen; sınav yeri ve ay bazında kapasite kullanımı; MYK
    /// bildirim süresine zamanında uyum.</summary>
    public static object OturumKapasite(Uygulama app, SayfaBaglami b)
    {
        // Session capacity defaults to a six-month window. Cancelled sessions are loaded too so
        // they can be counted.
        var (bas, bit) = Aralik(b, 6);
        var oturumlar = app.Db.Satirlar("SELECT o.*, y.`ad` AS `yer` FROM `oturum` o JOIN `sinav_yeri` y ON y.`id` = o.`sinav_yeri_id` WHERE o.`tarih` BETWEEN ? AND ? ORDER BY y.`ad`, o.`tarih`", bas, bit);
        // Rows are grouped by venue name and by the first seven characters of the date, which is
        // the year-month part.
        var satirlar = oturumlar.GroupBy(o => (o.Metin("yer"), o.Metin("tarih").Substring(0, 7))).Select(g =>
        {
            // Every figure except the cancellation column uses only the non-cancelled sessions of
            // the group.
            var grup = g.Where(o => o.Metin("durum") != "iptal").ToList();
            var idler = grup.Select(o => o.Id).ToList();
            long aday = grup.Sum(o => o.Tam("katilimci_sayisi"));
            // One placeholder is built per session id. The query is skipped when the list is
            // empty, which avoids an empty IN clause.
            long gelen = idler.Count == 0 ? 0 : app.Db.DegerTam("SELECT COUNT(*) FROM `oturum_aday` WHERE `yoklama` IN ('geldi','gec_kaldi') AND `oturum_id` IN (" + string.Join(",", idler.Select(_ => "?")) + ")", idler.Cast<object>().ToArray());
            // Absence is (planned − came) / planned. With 40 planned and 34 present, that gives
            // 6/40 = 15%. Capacity use is planned over total capacity.
            long kap = grup.Sum(o => o.Tam("kapasite"));
            // A notification is on time when its date sorts no later than the deadline. The
            // timeliness rate counts only notified sessions, not all sessions.
            int uyumlu = grup.Count(o => M(o["myk_bildirim_tarihi"]).Length > 0 && string.CompareOrdinal(o.Metin("myk_bildirim_tarihi"), o.Metin("myk_bildirim_son_tarih")) <= 0);
            int bildirilen = grup.Count(o => M(o["myk_bildirim_tarihi"]).Length > 0);
            // The year-month key plus "-01" is parsed back into a date to get the month name. The
            // null-forgiving access assumes the key always parses.
            var ay = Tr.TarihCoz(g.Key.Item2 + "-01")!.Value;
            return new object[] { g.Key.Item1, Tr.AyAdi(ay.Month) + " " + ay.Year.ToString(Inv), N(grup.Count), N(aday), N(gelen), Oran(aday - gelen, aday), Oran(aday, kap),
                N(g.Count(o => o.Metin("durum") == "iptal")), Oran(uyumlu, bildirilen) };
        }).ToList();
        string[] basliklar = { "Sınav yeri", "Ay", "Oturum", "Planlanan aday", "Gelen", "Devamsızlık", "Kapasite kullanımı", "İptal", "MYK bildirimi zamanında" };
        // The summary cards use non-cancelled sessions, except the pending-notification count,
        // which looks at every session in the period.
        long planlanan = oturumlar.Where(o => o.Metin("durum") != "iptal").Sum(o => o.Tam("katilimci_sayisi"));
        long kapasite = oturumlar.Where(o => o.Metin("durum") != "iptal").Sum(o => o.Tam("kapasite"));
        return Dikey(16, Filtre(b, bas, bit, Excel(app, "oturum-kapasite", "Oturumlar", basliklar, satirlar)),
            DengeliIzgara(new UIElement[] { Istatistik("Oturum", N(oturumlar.Count(o => o.Metin("durum") != "iptal")), "takvim", "mavi", N(oturumlar.Count(o => o.Metin("durum") == "iptal")) + " iptal"),
                Istatistik("Planlanan aday", N(planlanan), "kullanicilar", "mor"),
                Istatistik("Kapasite kullanımı", Oran(planlanan, kapasite), "grafik", "turuncu"),
                Istatistik("Bildirim bekleyen", N(oturumlar.Count(o => o.Metin("myk_bildirim_durumu") is "bildirilecek" or "degisiklik_bildirilecek")), "zil", "sari") }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i > 1 ? new TabloSutunu(x, true) : new TabloSutunu(x, false, i == 0 ? "1.4*" : "Auto")),
                satirlar, null, null, "Dönemde oturum yok.", true, null, true), "Sınav yeri ve ay bazında"));
    }

    /// <summary>Başvuru hunisi. Durumlara göre başvuru sayısı, kanal ve kurum kırılımı, başvurudan sınava, sınavdan karara,
    /// karardan teslime ortalama süreler ve en çok reddedilen evrak türleri.</summary>
    public static object BasvuruHunisi(Uygulama app, SayfaBaglami b)
    {
        var (bas, bit) = Aralik(b);
        // The dictionary maps each status code to its count in the period.
        var durumlar = app.Db.Satirlar("SELECT `durum`, COUNT(*) AS `n` FROM `basvuru` WHERE `basvuru_tarihi` BETWEEN ? AND ? GROUP BY `durum`", bas, bit).ToDictionary(r => r.Metin("durum"), r => r.Tam("n"));
        // The funnel order is fixed, and statuses absent from the period show as 0. The total card
        // sums every status in the dictionary, including any not listed here.
        var huni = new[] { "taslak", "evrak_bekliyor", "evrak_tamam", "onaylandi", "oturuma_atandi", "sinava_girdi", "sonuclandi", "karar_verildi", "belge_talep_edildi", "tamamlandi", "iptal" }
            .Select(d => (Br.BasvuruDurumAdi(d), (double)(durumlar.TryGetValue(d, out long n) ? n : 0))).ToList();
        // Each SQL passed to this helper must have exactly two placeholders, bound in the order
        // start, end.
        decimal ortalamaGun(string sql) => app.Db.DegerOndalik(sql, bas, bit);
        // Only attended session assignments count, so no-shows do not shorten or lengthen the
        // average.
        decimal oturuma = ortalamaGun("SELECT COALESCE(AVG(julianday(o.`tarih`) - julianday(b.`basvuru_tarihi`)),0) FROM `basvuru` b JOIN `oturum_aday` oa ON oa.`basvuru_id` = b.`id` JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE b.`basvuru_tarihi` BETWEEN ? AND ? AND oa.`yoklama` IN ('geldi','gec_kaldi')");
        // The decision date is measured from the latest exam date of the same application.
        // Applications without a decision drop out through the join.
        decimal karara = ortalamaGun("SELECT COALESCE(AVG(julianday(k.`karar_tarihi`) - julianday((SELECT MAX(s.`sinav_tarihi`) FROM `sonuc` s WHERE s.`basvuru_id` = b.`id`))),0) FROM `basvuru` b JOIN `karar` k ON k.`basvuru_id` = b.`id` WHERE b.`basvuru_tarihi` BETWEEN ? AND ?");
        // Only delivered certificates count toward decision-to-delivery time.
        decimal teslime = ortalamaGun("SELECT COALESCE(AVG(julianday(be.`teslim_tarihi`) - julianday(k.`karar_tarihi`)),0) FROM `belge` be JOIN `karar` k ON k.`id` = be.`karar_id` JOIN `basvuru` b ON b.`id` = be.`basvuru_id` WHERE b.`basvuru_tarihi` BETWEEN ? AND ? AND be.`teslim_tarihi` IS NOT NULL");
        var red = app.Db.Satirlar(@"SELECT e.`evrak_turu`, COUNT(*) AS `n` FROM `basvuru_evrak` e JOIN `basvuru` b ON b.`id` = e.`basvuru_id`
WHERE e.`durum` = 'reddedildi' AND b.`basvuru_tarihi` BETWEEN ? AND ? GROUP BY e.`evrak_turu` ORDER BY `n` DESC", bas, bit);
        // Applications without a firm are grouped per channel under 'Bireysel'. The Excel button
        // exports only this channel and firm breakdown.
        var kanallar = app.Db.Satirlar(@"SELECT b.`kanal`, COALESCE(f.`kisa_ad`, 'Bireysel') AS `kurum`, COUNT(*) AS `n` FROM `basvuru` b
LEFT JOIN `firma` f ON f.`id` = b.`firma_id` WHERE b.`basvuru_tarihi` BETWEEN ? AND ? GROUP BY b.`kanal`, f.`id` ORDER BY `n` DESC", bas, bit);
        return Dikey(16, Filtre(b, bas, bit, Excel(app, "basvuru-hunisi", "Kanal ve kurum", new[] { "Kanal", "Kurum", "Başvuru" },
                kanallar.Select(k => new object[] { app.Goster("basvuru", "kanal", k["kanal"]), k.Metin("kurum"), N(k.Tam("n")) }))),
            DengeliIzgara(new UIElement[] { Istatistik("Başvuru", N(durumlar.Values.Sum()), "belge", "mavi"),
                Istatistik("Başvurudan sınava", Tr.SayiKisa(Yuvarla(oturuma, 1), 1) + " gün", "takvim", "mor"),
                Istatistik("Sınavdan karara", Tr.SayiKisa(Yuvarla(karara, 1), 1) + " gün", "terazi", "turuncu"),
                Istatistik("Karardan teslime", Tr.SayiKisa(Yuvarla(teslime, 1), 1) + " gün", "sertifika", "yesil") }, 4, 16, 200),
            Kart(CubukGrafik(huni, "sayi", 170, "ana"), "Durumlara göre başvuru"),
            Kolonlar(16, (Kart(Tablo(new TabloSutunu[] { "Evrak", new TabloSutunu("Ret", true) },
                    red.Select(r => new object[] { Br.EvrakAdlari.TryGetValue(r.Metin("evrak_turu"), out string ev) ? ev : r.Metin("evrak_turu"), N(r.Tam("n")) }), null, null, "Reddedilen evrak yok.", true, null, false), "En çok reddedilen evrak"), 1.0),
                (Kart(Tablo(new TabloSutunu[] { new TabloSutunu("Kanal"), "Kurum", new TabloSutunu("Başvuru", true) },
                    kanallar.Select(k => new object[] { app.Goster("basvuru", "kanal", k["kanal"]), k.Metin("kurum"), N(k.Tam("n")) }), null, null, "Başvuru yok.", true, null, false), "Kanal ve kurum"), 1.3)));
    }

    /// <summary>Belge takvimi ve yenileme. Önümüzdeki 3 / 6 / 12 ayda gözetimi ya da geçerliliği dolacak belgeler; gözetim
    /// kanıtı bekleyenler; askıdaki ve iptal edilen belgeler; süresi dolan belgelerin yenilenme oranı.</summary>
    public static object BelgeTakvimi(Uygulama app, SayfaBaglami b)
    {
        // This is called before any read, so the listings and counts below see records after it
        // has run.
        Br.BelgeSureleriniGuncelle(app);
        string bugun = Tr.Bugun();
        var satirlar = new List<object[]>();
        foreach (int ay in new[] { 3, 6, 12 })
        {
            // The windows do not overlap: 3 covers (today, +3], 6 covers (+3, +6], and 12 covers
            // (+6, +12] months. The strict lower bound keeps a date on a boundary in a single
            // window.
            string bas = AyEkle(bugun, ay == 3 ? 0 : ay == 6 ? 3 : 6), bit = AyEkle(bugun, ay);
            // Surveillance entries leave out certificates whose surveillance status is
            // 'tamamlandi' or 'yok'.
            foreach (var x in app.Listele("belge", new Kosul { ["durum"] = "gecerli", ["gozetim_tarihi >"] = bas, ["gozetim_tarihi <="] = bit, ["gozetim_durumu not in"] = new[] { "tamamlandi", "yok" } }, "gozetim_tarihi ASC"))
                satirlar.Add(Satir("Gözetim (" + N(ay) + " ay)", x, x.Metin("gozetim_tarihi")));
            foreach (var x in app.Listele("belge", new Kosul { ["durum"] = "gecerli", ["gecerlilik_bitis >"] = bas, ["gecerlilik_bitis <="] = bit }, "gecerlilik_bitis ASC"))
                satirlar.Add(Satir("Geçerlilik (" + N(ay) + " ay)", x, x.Metin("gecerlilik_bitis")));
        }
        // The local function is declared after the loop that calls it, which C# allows. Remaining
        // days run from today to the listed date.
        object[] Satir(string tur, Kayit x, string tarih) => new object[] { tur, AdayAdi(app, x.Tam("aday_id")), x.Metin("myk_belge_no"), Tr.Kisalt(app.GorunumAdi("yeterlilik", x.Tam("yeterlilik_id")), 30), Tr.TarihBicim(tarih), N(Tr.GunFarki(bugun, tarih)) };
        var kanit = app.Listele("belge", new Kosul { ["gozetim_durumu"] = "kanit_istendi", ["durum"] = "gecerli" }, "gozetim_tarihi ASC");
        var askida = app.Listele("belge", new Kosul { ["durum"] = new[] { "askida", "iptal" } }, "duzenleme_tarihi DESC");
        // The renewal rate is renewed over expired-or-renewed. With 3 renewed and 7 expired, it
        // gives 3/10 = 30%.
        int doldu = app.Say("belge", new Kosul { ["durum"] = new[] { "suresi_doldu", "yenilendi" } });
        int yenilendi = app.Say("belge", new Kosul { ["durum"] = "yenilendi" });
        string[] basliklar = { "Takvim", "Belge sahibi", "Belge no", "Yeterlilik", "Tarih", "Kalan gün" };
        return Dikey(16, Yatay(8, Excel(app, "belge-takvimi", "Takvim", basliklar, satirlar)),
            DengeliIzgara(new UIElement[] { Istatistik("Geçerli belge", N(app.Say("belge", new Kosul { ["durum"] = "gecerli" })), "sertifika", "yesil"),
                Istatistik("Gözetim kanıtı bekleyen", N(kanit.Count), "takvim", kanit.Count > 0 ? "sari" : "gri"),
                Istatistik("Askıda / iptal", N(askida.Count), "uyari", askida.Count > 0 ? "kirmizi" : "gri"),
                Istatistik("Yenileme oranı", Oran(yenilendi, doldu), "yenile", "mavi", N(yenilendi) + " / " + N(doldu) + " süresi dolan") }, 4, 16, 200),
            Kart(Tablo(basliklar.Select((x, i) => i == 5 ? new TabloSutunu(x, true) : new TabloSutunu(x, false, i == 0 || i == 2 || i == 4 ? "Auto" : "*")), satirlar, null, null, "12 ay içinde gözetimi ya da geçerliliği dolan belge yok.", true, null, true), "3 / 6 / 12 ay takvimi"),
            Kolonlar(16, (Kart(Tablo(new TabloSutunu[] { "Belge sahibi", new TabloSutunu("Gözetim") }, kanit.Select(x =>
                new object[] { AdayAdi(app, x.Tam("aday_id")), Tr.TarihBicim(x["gozetim_tarihi"]) }), null, i => Gezgin.Ac("belge", kanit[i].Id), "Yok.", true, null, false), "Gözetim kanıtı (SGK dökümü) bekleyenler"), 1.0),
                (Kart(Tablo(new TabloSutunu[] { "Belge sahibi", new TabloSutunu("Durum"), "Gerekçe" }, askida.Select(x =>
                    new object[] { AdayAdi(app, x.Tam("aday_id")), SecimRozeti(app, "belge", "durum", x["durum"]), Tr.Kisalt(x.Metin("askiya_alma_gerekce"), 50) }), null, i => Gezgin.Ac("belge", askida[i].Id), "Yok.", true, null, false), "Askıdaki ve iptal edilen belgeler"), 1.0)));
    }
}
