/*
 * Builds the results and certification-decision page, and runs its bulk actions. Ciz reads the
 * session, application and date parameters and selects candidate applications. For each of the
 * first 80 it computes a result summary, a pre-check list, any separation-of-duties violations and
 * the latest decision. It then renders the table, the counters and an optional detail card. The
 * buttons call TopluKarar, Detay's actions or TopluEksikBirim, and each ends with b.Yenile(), so
 * the page is rebuilt from the database after every change. SonucBildirimGonder runs after each
 * bulk decision and returns a status text instead of throwing when mail cannot be sent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace JaltaLio;

/// <summary>
/// Toplu karar akışı: sonuçlanmış adayları listeler, sonuç özetini ve birim geçerliliğini gösterir,
/// seçilenlere ÖNERİLEN KARARI toplu yazar, sonuç bildirimlerini gönderir, eksik birim başvurusu açar.
/// Görev ayrılığı ihlali olan başvurulara bu sayfadan karar yazılamaz (Br.GorevAyriligiIhlali).
/// </summary>
public static class SonucKararSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // A missing or non-numeric "oturum" parameter gives 0, which means no session is selected
        // and the list falls back to the date range.
        long seciliOturum = Cevir.SayisalMi(b.Al("oturum")) ? Cevir.Tam(b.Al("oturum")) : 0;
        // The "basvuru" parameter takes priority. If it is absent and the page was opened on an
        // application entity, that entity's Id is used instead.
        long seciliBasvuru = Cevir.SayisalMi(b.Al("basvuru")) ? Cevir.Tam(b.Al("basvuru"))
            : b.Varlik == "basvuru" ? b.Id ?? 0 : 0;
        // With no parameters the range runs from 90 days before today to today. The session picker
        // below reaches back 180 days, so a picked session can lie outside this range; in that
        // case the range is ignored.
        var bas = Tr.TarihCoz(b.Al("bas")) ?? Saat.Bugun.AddDays(-90);
        var bit = Tr.TarihCoz(b.Al("bit")) ?? Saat.Bugun;
        // Used as the current user's staff id for violation checks and as the decision maker in
        // bulk decisions. A value of 0 or less disables both.
        long benim = Br.KullaniciPersoneli(app);
        // Rol ve izinlere göre kullanılamayan işlem gösterilmez.
        bool kararVerebilir = app.Kimlik.Izin("karar", "yaz") && Br.RolMu(app, "karar_verici");
        // Son oturumlar + tarih aralığı.
        var oturumlar = app.Listele("oturum", new Kosul
        {
            ["durum"] = new[] { "sonuc_girildi", "kapandi", "yapildi" },
            ["tarih >="] = Br.T(Saat.Bugun.AddDays(-180)),
        }, "tarih DESC", 60);
        var oSec = Ui.Secim("Oturum", oturumlar.Select(o => new SecimOgesi(Br.N(o.Id),
            o.Metin("oturum_no") + " · " + Tr.TarihBicim(o["tarih"]) + " · " + Tr.Kisalt(app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")), 30))),
            seciliOturum > 0 ? Br.N(seciliOturum) : null, "Tüm oturumlar (tarih aralığı)");
        oSec.Width = 360;
        var tBas = Ui.Tarih("Başlangıç", bas);
        var tBit = Ui.Tarih("Bitiş", bit);
        tBas.Width = 150;
        tBit.Width = 150;
        var kapsam = Ui.Yatay(10, oSec, tBas, tBit, Ui.Buton("Hesapla", "ana", "hesap", () =>
        {
            // Clearing all parameters before setting new ones also drops "basvuru", so a
            // recalculation closes any open detail card.
            b.Parametreler.Clear();
            if (Cevir.SayisalMi(oSec.SeciliDeger)) b.Parametreler["oturum"] = oSec.SeciliDeger;
            b.Parametreler["bas"] = Br.T(tBas.Deger ?? Saat.Bugun.AddDays(-90));
            b.Parametreler["bit"] = Br.T(tBit.Deger ?? Saat.Bugun);
            b.Yenile();
        }));
        // Both queries keep only applications in the exam-taken, resulted or decided states. An
        // application attached to several sessions appears once because of DISTINCT.
        List<long> basvurular;
        if (seciliOturum > 0)
            basvurular = app.Db.KolonTam(
                "SELECT DISTINCT b.`id` FROM `basvuru` b JOIN `oturum_aday` oa ON oa.`basvuru_id` = b.`id` "
                + "WHERE oa.`oturum_id` = ? AND b.`durum` IN ('sinava_girdi','sonuclandi','karar_verildi')", seciliOturum);
        else
            basvurular = app.Db.KolonTam(
                "SELECT DISTINCT b.`id` FROM `basvuru` b JOIN `oturum_aday` oa ON oa.`basvuru_id` = b.`id` "
                + "JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE o.`tarih` BETWEEN ? AND ? "
                + "AND b.`durum` IN ('sinava_girdi','sonuclandi','karar_verildi') ORDER BY b.`id`", Br.T(bas), Br.T(bit));
        // An explicitly selected application is put first even if it is outside the filter, so its
        // detail card can still open.
        if (seciliBasvuru > 0 && !basvurular.Contains(seciliBasvuru)) basvurular.Insert(0, seciliBasvuru);

        // Sonuç özeti + ön kontrol + görev ayrılığı (satırlık; tüm hesap aynı Br).
        var satirlar = new List<Satir>();
        // Only the first 80 applications are evaluated. Applications past that cap get no row, no
        // counter contribution and no detail card.
        foreach (long bid in basvurular.Take(80))
        {
            // Ids whose record can no longer be found are skipped silently.
            if (app.Bul("basvuru", bid) is not { } ba) continue;
            var ozet = Br.BasariHesapla(app, bid);
            var karar = app.Listele("karar", new Kosul { ["basvuru_id"] = bid }, "id DESC", 1).FirstOrDefault();
            // The pre-check list is stored as Eksikler, which is separate from the summary's
            // missing units (Ozet.Eksik). Violations are checked only when the user is linked to
            // staff; otherwise the list is empty and never blocks.
            satirlar.Add(new Satir(ba, ozet, Br.OnKontrol(app, ba, ozet, false), benim > 0
                ? Br.GorevAyriligiIhlali(app, bid, benim) : new List<string>(), karar));
        }
        // Filled and emptied by the checkbox events, so it holds exactly the ticked application
        // ids when the bulk button is pressed.
        var secilen = new HashSet<long>();
        var tablo = Ui.Tablo(
            [new TabloSutunu("", false, "34"), new TabloSutunu("Aday / başvuru", false, "1.4*"),
             new TabloSutunu("Yeterlilik", false, "1.2*"), new TabloSutunu("Özet", false, "Auto"),
             new TabloSutunu("Birim geçerlilik", false, "Auto"), new TabloSutunu("Ön kontrol", false, "1.3*"),
             new TabloSutunu("Karar", false, "Auto")],
            satirlar.Select(s =>
            {
                // A row needs a decision only if it has no decision record yet and its status is
                // "sonuclandi".
                bool kararVerilecek = s.Karar == null && s.Basvuru.Metin("durum") == "sonuclandi";
                // A row is selectable only if the user may decide, it needs a decision and it has
                // no violation. A "belge_verilsin" proposal with open pre-check items is also
                // blocked, whereas failing or missing-unit proposals stay selectable despite
                // pre-check items.
                bool seciliYapilabilir = kararVerebilir && kararVerilecek && s.Ihlal.Count == 0
                    && !(s.Ozet.OnerilenKarar == "belge_verilsin" && s.Eksikler.Count > 0);
                var chk = new CheckBox { IsEnabled = seciliYapilabilir,
                    ToolTip = s.Ihlal.Count > 0 ? "Görev ayrılığı: " + string.Join(", ", s.Ihlal) : null };
                chk.Checked += (_, _) => secilen.Add(s.Basvuru.Id);
                chk.Unchecked += (_, _) => secilen.Remove(s.Basvuru.Id);
                // A certification right gives a green badge. Otherwise a "eksik_birim_bekleniyor"
                // proposal shows the missing unit codes in yellow, and every other case is shown
                // in red as failed.
                var ozetRozet = s.Ozet.BelgeHakki ? Ui.Rozet("Belge hakkı", "yesil")
                    : s.Ozet.OnerilenKarar == "eksik_birim_bekleniyor" ? Ui.Rozet("Eksik: " + Br.BirimKodlari(s.Ozet.Eksik), "sari")
                    : Ui.Rozet("Başarısız", "kirmizi");
                // The order of the cells must match the seven column definitions above.
                return new object[]
                {
                    chk,
                    Ui.IkiSatir(Br.AdayAdi(app, s.Basvuru.Tam("aday_id")), s.Basvuru.Metin("basvuru_no")),
                    Tr.Kisalt(app.GorunumAdi("yeterlilik", s.Basvuru.Tam("yeterlilik_id")), 34),
                    ozetRozet,
                    s.Ozet.GecerlilikBitis == null ? "—" : Tr.TarihBicim(s.Ozet.GecerlilikBitis) + (s.Ozet.SuresiDoldu ? " (doldu)" : string.Empty),
                    s.Eksikler.Count == 0 ? Ui.Rozet("Tamam", "yesil") : Ui.IkiSatir(Br.N(s.Eksikler.Count) + " eksik", Tr.Kisalt(s.Eksikler[0], 60), false, "WarnBrush"),
                    s.Karar != null ? Ui.SecimRozeti(app, "karar", "karar", s.Karar["karar"])
                        : (s.Ihlal.Count > 0 ? Ui.Rozet("Görev ayrılığı", "gri") : Ui.Rozet("Bekliyor", "sari")),
                };
            }).ToList(),
            null,
            i => b.Parametre("basvuru", satirlar[i].Basvuru.Id).Yenile(),
            "Bu filtrede sonuçlanmış başvuru yok.",
            true,
            i => satirlar[i].Basvuru.Id == seciliBasvuru ? "mavi" : (satirlar[i].Ihlal.Count > 0 ? "gri" : null),
            true);

        // Seçilenlere önerilen kararı ver + sonuç bildirimlerini hazırla.
        var toplu = Ui.Yatay(8,
            kararVerebilir ? Ui.Buton("Seçilenlere önerilen kararı ver", "ana", "terazi", () => TopluKarar(app, b, satirlar.Where(s => secilen.Contains(s.Basvuru.Id)).ToList(), benim)) : null,
            Br.RolMu(app, "belgelendirme_sorumlusu", "basvuru_ofisi") ? Ui.Buton("Eksik birim başvurularını aç", "ikincil", "ekle", () => TopluEksikBirim(app, b, satirlar)) : null,
            Ui.Ipucu(kararVerebilir
                ? "Görev ayrılığı ihlali olan ya da ön kontrolü eksik 'belge hakkı' satırları seçilemez."
                : "Karar yalnızca karar verici rolündedir; sorumlu sonuçları ve ön kontrolü izler."));

        // Özet istatistik + detay.
        var ozetler = Ui.DengeliIzgara(new UIElement[]
        {
            Ui.Istatistik("Belge hakkı", Br.N(satirlar.Count(s => s.Ozet.BelgeHakki)), "sertifika", "yesil"),
            Ui.Istatistik("Eksik birim", Br.N(satirlar.Count(s => !s.Ozet.BelgeHakki && s.Ozet.OnerilenKarar == "eksik_birim_bekleniyor")), "katman", "sari"),
            Ui.Istatistik("Başarısız", Br.N(satirlar.Count(s => s.Ozet.OnerilenKarar == "belge_verilmesin")), "uyari", "kirmizi"),
            Ui.Istatistik("Karar bekleyen", Br.N(satirlar.Count(s => s.Karar == null && s.Basvuru.Metin("durum") == "sonuclandi")), "terazi", "mavi"),
        }, 4);
        var icerik = new List<UIElement> { Ui.Kart(kapsam, "Kapsam"), ozetler, Ui.Kart(Ui.Dikey(10, tablo, toplu), "Başvurular") };
        // The detail card appears only when the selected application produced a row, which means
        // it must be among the first 80.
        if (satirlar.FirstOrDefault(s => s.Basvuru.Id == seciliBasvuru) is { } det) icerik.Add(Detay(app, b, det, kararVerebilir));
        return new SayfaIcerigi(Ui.Dikey(16, icerik.ToArray()), "Sonuç hesaplama ve belgelendirme kararı")
        {
            // The subtitle names the session when one is selected, and otherwise shows the date
            // range actually used.
            AltBaslik = seciliOturum > 0 ? app.GorunumAdi("oturum", seciliOturum) : Tr.TarihBicim(Br.T(bas)) + " – " + Tr.TarihBicim(Br.T(bit)) + " arasındaki oturumlar",
        };
    }

    private static UIElement Detay(Uygulama app, SayfaBaglami b, Satir s, bool kararVerebilir)
    {
        // The pre-check is recomputed here with the last argument true, whereas the table rows
        // were built with false.
        var kontrol = Br.OnKontrol(app, s.Basvuru, s.Ozet, true);
        // The validity period in months is read directly from the application's qualification row
        // for the hint text.
        var sol = Ui.Dikey(10, BrArayuz.BirimTablosu(app, s.Ozet),
            Ui.Ipucu("Birim geçerlilik bitişi: ilk başarılı bileşen + " + Br.N(app.Db.DegerTam(
                "SELECT `birim_gecerlilik_ay` FROM `yeterlilik` WHERE `id` = ?", s.Basvuru.Tam("yeterlilik_id"))) + " ay. Süre dolarsa önceki başarılar belge hesabında sayılmaz."));
        var sag = Ui.Dikey(10,
            kontrol.Count == 0 ? Ui.Uyari("Ön kontrol tamam; belge verilsin kararı verilebilir.", "basari")
                : Ui.Uyari(string.Join("\n", kontrol.Select(x => "• " + x)), "uyari", "Ön kontrol"),
            s.Ihlal.Count > 0 ? Ui.Uyari("Görev ayrılığı: " + string.Join(", ", s.Ihlal) + ". Bu başvuruya başka bir karar verici karar vermelidir.", "hata") : null,
            Ui.Yatay(8,
                kararVerebilir && s.Karar == null && s.Ihlal.Count == 0 ? Ui.Buton("Karar ver", "ana", "terazi", () =>
                {
                    // Opens a new decision prefilled with the proposed decision and today's date.
                    // The page is refreshed only if YeniKayit returns a non-null result.
                    if (Gezgin.YeniKayit("karar", new { basvuru_id = s.Basvuru.Id, karar = s.Ozet.OnerilenKarar, karar_tarihi = Tr.Bugun() })
                        is not null) b.Yenile();
                }) : null,
                s.Karar != null ? Ui.Buton("Kararı aç", "ikincil", "goz", () => Gezgin.Ac("karar", s.Karar.Id)) : null,
                !s.Ozet.BelgeHakki && s.Ozet.Eksik.Count > 0 && !s.Ozet.SuresiDoldu
                    && s.Basvuru.Metin("durum") is "sonuclandi" or "karar_verildi"
                    && Br.RolMu(app, "belgelendirme_sorumlusu", "basvuru_ofisi")
                        ? Ui.Buton("Eksik birim başvurusu", "ikincil", "ekle", () =>
                        {
                            long yeni = 0;
                            // yeni is assigned inside the lambda and read only after Dene reports
                            // success. When Dene returns false, no announcement, message or
                            // refresh happens.
                            if (KayitIslemleri.Dene(app, () => yeni = Br.EksikBirimBasvurusuAc(app, s.Basvuru.Id)))
                            {
                                KayitIslemleri.Duyur("basvuru");
                                app.Bildir("basari", "Eksik birim başvurusu açıldı: " + app.GorunumAdi("basvuru", yeni) + " (" + Br.BirimKodlari(s.Ozet.Eksik) + ")");
                                b.Yenile();
                            }
                        }) : null,
                Ui.Buton("Başvuruyu aç", "hayalet", "belge", () => Gezgin.Ac("basvuru", s.Basvuru.Id))));
        return Ui.Kart(Ui.Kolonlar(16, (sol, 1.2), (sag, 1)),
            Br.AdayAdi(app, s.Basvuru.Tam("aday_id")) + " — " + s.Basvuru.Metin("basvuru_no"));
    }

    /// <summary>
    /// The checks run in order: nothing selected, then user not linked to staff, then user
    /// confirmation. Any of them returns before anything is written.
    /// </summary>
    private static void TopluKarar(Uygulama app, SayfaBaglami b, List<Satir> secilen, long kararVerici)
    {
        if (secilen.Count == 0) { app.Bildir("uyari", "Karar verilecek başvuruyu seçin."); return; }
        if (kararVerici <= 0) { app.Bildir("uyari", "Kullanıcınız bir karar verici personel kaydına bağlı değil; toplu karar kendi adınıza verilemez."); return; }
        if (!Ileti.Sor(Br.N(secilen.Count) + " başvuruya önerilen karar verilecek ve sonuç bildirimi hazırlanacak. Devam edilsin mi?", "Toplu karar", "Karar ver", "Vazgeç")) return;
        int say = 0;
        var hatalar = new List<string>();
        var bildirimler = new List<string>();
        // Each failure that surfaces as Hata becomes one "basvuru_no: message" line, and the loop
        // goes on with the next row.
        foreach (var s in secilen)
        {
            try
            {
                long karar = 0;
                // Her karar ayrı kayıt noktasında: biri düşerse öncekiler kalır, diğerleri sürer.
                app.Db.KayitNoktasi(() => karar = app.Kaydet("karar", new Kayit
                {
                    ["basvuru_id"] = s.Basvuru.Id,
                    ["karar_verici_id"] = kararVerici,
                    ["karar_tarihi"] = Tr.Bugun(),
                    ["karar"] = s.Ozet.OnerilenKarar,
                    ["sonuc_bildirim_tarihi"] = Tr.Bugun(),
                    ["gerekce"] = s.Ozet.OnerilenKarar == "belge_verilsin" ? null
                        : "Başarısız / eksik birimler: " + (s.Ozet.Eksik.Count > 0 ? Br.BirimKodlari(s.Ozet.Eksik) : "—")
                          + (s.Ozet.SuresiDoldu ? " (birim geçerlilik süresi doldu)" : string.Empty),
                }));
                // The counter rises before the notification is attempted, so a Hata thrown while
                // notifying still leaves the decision counted and adds an error line as well.
                say++;
                bildirimler.Add(SonucBildirimGonder(app, karar));
            }
            catch (Hata ex) { hatalar.Add(s.Basvuru.Metin("basvuru_no") + ": " + ex.Message); }
        }
        // The audit entry is written even when no decision was saved, and then reports 0.
        app.KayitEkle("toplu_karar", "karar", null, Br.N(say) + " başvuruya toplu belgelendirme kararı verildi.");
        KayitIslemleri.Duyur("karar"); KayitIslemleri.Duyur("basvuru");
        // Only the first distinct notification message is shown. For example, if two sends were
        // queued and one recipient had no e-mail, only the message of the first row processed is
        // displayed.
        Ileti.Bilgi(Br.N(say) + " karar kaydedildi." + (bildirimler.Count > 0 ? "\n" + bildirimler.Distinct().First() : string.Empty)
            + (hatalar.Count > 0 ? "\n\nKaydedilemeyenler:\n" + string.Join("\n", hatalar) : string.Empty), "Toplu karar");
        b.Yenile();
    }

    /// <summary>Sonuç bildirimini adaya (ve paylaşım izni varsa firmasına) e-postayla gönderir;
    /// alıcı yoksa ya da e-posta ayarları hazır değilse nedenini döndürür.</summary>
    public static string SonucBildirimGonder(Uygulama app, long karar)
    {
        // Returns an empty string when the decision record is not found.
        var k = app.Bul("karar", karar); if (k == null) return string.Empty;
        // A missing candidate becomes an empty record, so the lookups below find no e-mail address
        // and the function returns the no-recipient message.
        var aday = app.Bul("aday", k.Tam("aday_id")) ?? new Kayit();
        var alicilar = new List<string>();
        if (Br.M(aday["eposta"]).Length > 0) alicilar.Add(aday.Metin("eposta"));
        // The company's address is added only when the candidate allows sharing and has a company
        // id. An empty or null company e-mail is skipped.
        if (aday.Bool("firma_ile_sonuc_paylasim") && aday.Tam("firma_id") > 0)
        {
            string firmaEposta = app.Db.DegerMetin("SELECT `eposta` FROM `firma` WHERE `id` = ?", aday.Tam("firma_id"));
            if (firmaEposta != null && firmaEposta.Length > 0) alicilar.Add(firmaEposta);
        }
        // Recipients are checked before mail settings, so the no-address message wins when both
        // conditions apply.
        if (alicilar.Count == 0) return "Adayın e-posta adresi yok; sonuç bildirim yazısını yazdırın.";
        if (!app.Posta.HazirMi()) return "E-posta ayarları tamamlanmadığından bildirim gönderilmedi; sonuç bildirim yazısını yazdırın (Ayarlar › E-posta).";
        // Each value inserted into the HTML goes through Tr.H. The unit lists fall back to "—"
        // when empty, and the objection period defaults to 15 days through Br.AyarTam.
        string govde = "<p>Sayın " + Tr.H(aday.Metin("ad") + " " + aday.Metin("soyad")) + ",</p>"
            + "<p>" + Tr.H(app.GorunumAdi("yeterlilik", k.Tam("yeterlilik_id"))) + " sınavınızın belgelendirme kararı: <b>"
            + Tr.H(app.Goster("karar", "karar", k["karar"])) + "</b>.</p>"
            + "<p>Başarılı birimler: " + Tr.H(Br.M(k["basarili_birimler"]).Length > 0 ? k.Metin("basarili_birimler") : "—")
            + "<br>Eksik / başarısız birimler: " + Tr.H(Br.M(k["basarisiz_birimler"]).Length > 0 ? k.Metin("basarisiz_birimler") : "—") + "</p>"
            + "<p>Sonuca " + Br.N(Br.AyarTam(app, "itiraz_basvuru_gun", 15)) + " gün içinde itiraz edebilirsiniz.</p>";
        // Sending is queued in the background, so the returned text says the mails are being sent,
        // not that they were delivered.
        app.Posta.GonderArkaPlanda(alicilar, "Sınav sonuç bildirimi — " + k.Metin("karar_no"),
            app.Posta.Sablon("Sınav sonuç bildirimi", govde), "sonuc_bildirim");
        return "Sonuç bildirimleri e-postayla gönderiliyor.";
    }

    /// <summary>Eksik birimi kalan ve en az bir birimi başarılı adaylar için eksik birim başvurusu açar.</summary>
    private static void TopluEksikBirim(Uygulama app, SayfaBaglami b, List<Satir> satirlar)
    {
        // These are the same conditions as the detail button, plus at least one passed unit.
        var adaylar = satirlar.Where(s => !s.Ozet.BelgeHakki && s.Ozet.Eksik.Count > 0 && !s.Ozet.SuresiDoldu
            && s.Basvuru.Metin("durum") is "sonuclandi" or "karar_verildi"
            && s.Ozet.Birimler.Any(x => x.Basarili)).ToList();
        if (adaylar.Count == 0) { app.Bildir("bilgi", "Eksik birim başvurusu açılacak başvuru yok."); return; }
        if (!Ileti.Sor(Br.N(adaylar.Count) + " aday için yalnızca eksik birimleri kapsayan başvuru açılacak (ana başvurular tamamlanır). Devam edilsin mi?", "Eksik birim başvuruları", "Aç", "Vazgeç")) return;
        int say = 0;
        // Each opening runs through its own Dene call, so failures are skipped and only successes
        // are counted.
        foreach (var s in adaylar)
            if (KayitIslemleri.Dene(app, () => { Br.EksikBirimBasvurusuAc(app, s.Basvuru.Id); })) say++;
        KayitIslemleri.Duyur("basvuru");
        app.Bildir("basari", Br.N(say) + " eksik birim başvurusu açıldı.");
        b.Yenile();
    }

    /// <summary>
    /// One table row. Karar is the newest decision record, or null if none exists, and Ihlal is
    /// empty when no staff id is linked.
    /// </summary>
    private sealed record Satir(Kayit Basvuru, Br.BasariOzeti Ozet, List<string> Eksikler, List<string> Ihlal, Kayit Karar);
}
