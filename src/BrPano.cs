/*
 * Builds the dashboard cards as independent static methods: each public method takes the Uygulama
 * instance, reads records through Listele, Say, Kalemler or raw SQL, and returns the resulting
 * element as object. The class keeps no state, so the cards can be built in any order. The one
 * required order inside a card is in Belgeler, which calls BelgeSureleriniGuncelle before it
 * counts. Two private helpers are shared: Liste picks between the empty-state element and a
 * stacked list, and GunMetni labels a signed day difference. Portal returns null for every role
 * except aday and kurum_temsilcisi.
 */
using CY.Arayuz;
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JaltaLio;

/// <summary>Panonun tek sayılı, modülden bağımsız kartları.</summary>
public static class BrPano
{
    static UIElement Liste(IEnumerable<UIElement> ogeler, string bos, string simge = "onay")
    {
        // The sequence is materialised once so that the count and the array come from the same
        // enumeration. Callers pass lazy Select projections that run a query per item, so
        // enumerating twice would repeat those calls. With no items the result is Ui.Bos(bos,
        // simge); otherwise the items are stacked with Ui.Dikey(6, ...).
        var l = ogeler.ToList();
        return l.Count == 0 ? Ui.Bos(bos, simge) : Ui.Dikey(6, l.ToArray());
    }

    /// <summary>
    /// Zero gives bugün. A negative value is shown by its absolute value as days passed, and a
    /// positive one as days left. For example, -3 gives Br.N(3) + " gün geçti" and 5 gives Br.N(5)
    /// + " gün kaldı".
    /// </summary>
    static string GunMetni(int gun) => gun == 0 ? "bugün" : gun < 0 ? Br.N(-gun) + " gün geçti" : Br.N(gun) + " gün kaldı";

    /// <summary>Bu hafta sınavlar.</summary>
    public static object Oturumlar(Uygulama app)
    {
        // The window runs from Tr.Bugun() to Tr.TarihEkle(Tr.Bugun(), 7) through the tarih >= and
        // tarih <= keys. Sessions with durum iptal are excluded by the not-in key.
        var son = Tr.TarihEkle(Tr.Bugun(), 7);
        var kosul = new Kosul { ["tarih >="] = Tr.Bugun(), ["tarih <="] = son, ["durum not in"] = new[] { "iptal" } };
        var erisim = Br.Erisim(app, "oturum");
        // A null result from Br.Erisim leaves the filter unchanged. Any returned condition is
        // merged in, so the card only lists sessions the access rule allows.
        if (erisim != null) kosul = Kosul.Birlestir(kosul, erisim);
        // Rows are ordered by date and then start time, and capped at 12. The list is kept because
        // the table's click action indexes it by row number.
        var liste = app.Listele("oturum", kosul, "tarih ASC, baslangic ASC", limit: 12);
        var satirlar = liste.Select(o =>
        {
            // There is one Kalemler call per listed session, so up to 12 calls for this card.
            var kalemler = app.Kalemler("oturum", o.Id);
            // An entry counts as arrived when its yoklama text is neither empty nor bekleniyor.
            // For example, 10 entries with 3 still bekleniyor give geldi 7.
            var geldi = kalemler.Count(x => x.Metin("yoklama") is not ("" or "bekleniyor"));
            // The time cell reads Bugün when the formatted session date equals today's formatted
            // date, and the formatted date otherwise. In the last cell, a session with no entries
            // shows a dash. Otherwise it shows geldi / total with a bar at 7/10 = 0.7, coloured
            // yesil only when every entry has arrived.
            return new object[]
            {
                Ui.IkiSatir((Tr.TarihBicim(o["tarih"]) == Tr.TarihBicim(Tr.Bugun()) ? "Bugün " : Tr.TarihBicim(o["tarih"]) + " ") + o.Metin("baslangic"), o.Metin("oturum_no")),
                Ui.IkiSatir(app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")), app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id"))),
                Br.PersonelAdi(app, o.Tam("degerlendirici_id")),
                kalemler.Count == 0 ? "—" : Ui.Dikey(3, Ui.Yazi(Br.N(geldi) + " / " + Br.N(kalemler.Count), boyut: 12), Ui.IlerlemeCubugu(kalemler.Count == 0 ? 0 : (double)geldi / kalemler.Count, geldi == kalemler.Count ? "yesil" : "mavi")),
            };
        }).ToList();
        // The action maps row index i back to liste[i]. This holds only because satirlar was
        // projected from liste in the same order, so sorting or filtering the rows on their own
        // would open the wrong session.
        return Ui.Tablo(new[] { new TabloSutunu("Zaman"), new TabloSutunu("Yeterlilik / yer", genislik: "2*"), "Değerlendirici", new TabloSutunu("Yoklama", genislik: "90") }, satirlar, aksiyon: i => Gezgin.Sayfa("sinav-gunu", new { oturum = liste[i].Id }), bosMetin: "Bu hafta oturum yok.");
    }

    /// <summary>Son bildirim tarihine göre MYK bildirimi bekleyen oturumlar.</summary>
    public static object MykBildirim(Uygulama app)
    {
        // Only sessions dated on or after the bound from Tr.TarihEkle(Tr.Bugun(), -30) are
        // considered, and the status key matches any of the three bildirim values. Unlike
        // Oturumlar, no Br.Erisim condition is applied.
        var son = Tr.TarihEkle(Tr.Bugun(), -30);
        var liste = app.Listele("oturum", new Kosul
        {
            ["myk_bildirim_durumu"] = new[] { "bildirilecek", "degisiklik_bildirilecek", "iptal_bildirilecek" },
            ["tarih >="] = son,
        }, "myk_bildirim_son_tarih ASC", limit: 8);
        return Liste(liste.Select(o =>
        {
            // kaldi is a business-day difference from today to the deadline, and a negative value
            // means the deadline has passed. The item is kirmizi below 0, turuncu from 0 to 2, and
            // mavi otherwise; the badge uses gri instead of mavi. For example, kaldi 2 gives
            // turuncu and the text Br.N(2) + " iş günü".
            var kaldi = Br.IsGunuFarki(app, Tr.Bugun(), Br.M(o["myk_bildirim_son_tarih"]));
            return Ui.ListeOgesi(o.Metin("oturum_no") + " · " + app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")),
                "Sınav " + Tr.TarihBicim(o["tarih"]) + " · " + app.Goster("oturum", "myk_bildirim_durumu", o["myk_bildirim_durumu"]) + " · son gün " + Tr.TarihBicim(o["myk_bildirim_son_tarih"]),
                kaldi < 0 ? "kirmizi" : kaldi <= 2 ? "turuncu" : "mavi", rozet: Ui.Rozet(kaldi < 0 ? "Geçti" : Br.N(kaldi) + " iş günü", kaldi < 0 ? "kirmizi" : kaldi <= 2 ? "turuncu" : "gri"),
                tiklama: () => Gezgin.Sayfa("myk-aktarim", new { sekme = "bildirim" }));
        }), "Bildirim bekleyen oturum yok.");
    }

    /// <summary>Sınav günü girilmemiş sonuç / yoklama var mı?</summary>
    public static object SonucBekleyen(Uygulama app)
    {
        // This selects sessions in onaylandi or yapildi status dated up to today. The access
        // condition is merged in the same way as in Oturumlar.
        var kosul = new Kosul { ["durum"] = new[] { "onaylandi", "yapildi" }, ["tarih <="] = Tr.Bugun() };
        var erisim = Br.Erisim(app, "oturum");
        if (erisim != null) kosul = Kosul.Birlestir(kosul, erisim);
        var liste = app.Listele("oturum", kosul, "tarih ASC", limit: 8);
        return Liste(liste.Select(o =>
        {
            // Kalemler is called twice per session: once here for EksikSonuclar and once for the
            // pending attendance count.
            var eksik = Br.EksikSonuclar(app, o, o.Id, app.Kalemler("oturum", o.Id)).Count;
            // Pending is the complement of the arrived test in Oturumlar, so only empty or
            // bekleniyor entries are counted.
            var bekleyenYoklama = app.Kalemler("oturum", o.Id).Count(x => x.Metin("yoklama") is "" or "bekleniyor");
            // gecti drives both the item colour and the badge: kirmizi with Süre geçti, or sari
            // with the sonuc_giris_son date.
            var gecti = Br.TarihGecti(o["sonuc_giris_son"]);
            // The attendance part of the subtitle is added only when some attendance is pending.
            // For example, 2 pending and 3 missing give "2 yoklama, 3 eksik sonuç", with the
            // numbers passed through Br.N.
            return Ui.ListeOgesi(o.Metin("oturum_no") + " · " + Tr.TarihBicim(o["tarih"]),
                app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")) + " · " + (bekleyenYoklama > 0 ? Br.N(bekleyenYoklama) + " yoklama, " : "") + Br.N(eksik) + " eksik sonuç",
                gecti ? "kirmizi" : "sari",
                rozet: Ui.Rozet(gecti ? "Süre geçti" : "Son " + Tr.TarihBicim(o["sonuc_giris_son"]), gecti ? "kirmizi" : "sari"),
                tiklama: () => Gezgin.Sayfa("sinav-gunu", new { oturum = o.Id }));
        }), "Sonuç girişi bekleyen oturum yok.");
    }

    /// <summary>Değerlendirmesi bitmiş, karar bekleyen başvurular.</summary>
    public static object KararBekleyen(Uygulama app)
    {
        // This selects sonuclandi applications that have no row in karar, ordered by id and capped
        // at 30. The cap also bounds the headline count, which reports sonuclanan.Count.
        var sonuclanan = app.Db.Satirlar("SELECT b.`id`, b.`basvuru_no`, b.`aday_id`, b.`yeterlilik_id` FROM `basvuru` b WHERE b.`durum` = 'sonuclandi' AND b.`id` NOT IN (SELECT `basvuru_id` FROM `karar`) ORDER BY b.`id` LIMIT 30");
        // Up to 5 decisions marked ek_inceleme, oldest decision date first, are appended after the
        // pending applications.
        var ekInceleme = app.Listele("karar", new Kosul { ["karar"] = "ek_inceleme" }, "karar_tarihi ASC", limit: 5);
        // kendim is nonzero only for the karar_verici role. It gates the separation-of-duties
        // check, so other roles never get the Görev ayrılığı marking.
        var kendim = Br.Rol(app) == "karar_verici" ? Br.KullaniciPersoneli(app) : 0;

        // hazir counts every fetched application whose pre-check list is empty, including those
        // beyond the seven displayed rows.
        var hazir = 0;
        var satirlar = new List<UIElement>();
        // All fetched applications go through Bul, BasariHesapla and OnKontrol so that hazir
        // covers them, even though only the first 7 become rows.
        foreach (var b in sonuclanan)
        {
            var kayit = app.Bul("basvuru", b.Id);
            var basari = Br.BasariHesapla(app, b.Id);
            var eksikler = Br.OnKontrol(app, kayit, basari, belgeHakkiDahil: false);
            if (eksikler.Count == 0) hazir++;
            // The check runs only when kendim > 0, and any returned violation marks the row gri.
            var gorevAyriligi = kendim > 0 && Br.GorevAyriligiIhlali(app, b.Id, kendim).Count > 0;
            // The colour is chosen in order: gri for a duty conflict, then sari for any pre-check
            // gap, then yesil for belge hakkı, else turuncu. The badge chain ignores eksikler, so
            // a sari row can still carry a Belge hakkı badge. The subtitle shows only the first
            // gap.
            if (satirlar.Count < 7) satirlar.Add(Ui.ListeOgesi(Br.AdayAdi(app, b.Tam("aday_id")) + " · " + b.Metin("basvuru_no"),
                app.GorunumAdi("yeterlilik", b.Tam("yeterlilik_id")) + (eksikler.Count > 0 ? " · " + eksikler[0] : " · ön kontrol tamam"),
                gorevAyriligi ? "gri" : eksikler.Count > 0 ? "sari" : basari.BelgeHakki ? "yesil" : "turuncu",
                rozet: Ui.Rozet(gorevAyriligi ? "Görev ayrılığı" : basari.BelgeHakki ? "Belge hakkı" : basari.OnerilenKarar == "eksik_birim_bekleniyor" ? "Eksik birim" : "Başarısız",
                    gorevAyriligi ? "gri" : basari.BelgeHakki ? "yesil" : basari.OnerilenKarar == "eksik_birim_bekleniyor" ? "sari" : "kirmizi"),
                tiklama: () => Gezgin.Sayfa("sonuc-karar", new { basvuru = b.Id })));
        }
        // Extra-review rows skip the 7-row cap, so the list can reach 12 items. They open the
        // karar record directly rather than the sonuc-karar page.
        satirlar.AddRange(ekInceleme.Select(k => Ui.ListeOgesi(Br.AdayAdi(app, k.Tam("aday_id")) + " · " + k.Metin("karar_no"), "Ek inceleme: " + Tr.Kisalt(k.Metin("gerekce"), 60), "turuncu", tiklama: () => Gezgin.Ac("karar", k.Id))));

        // The empty state appears only when there is neither a pending application nor an
        // ek_inceleme decision.
        if (satirlar.Count == 0) return Ui.Bos("Karar bekleyen başvuru yok.", "terazi");
        // For example, 12 fetched applications with 9 clean pre-checks read "12 başvuru karar
        // bekliyor · 9 tanesinin ön kontrolü tamam".
        return Ui.Dikey(10, Ui.Yazi(Br.N(sonuclanan.Count) + " başvuru karar bekliyor · " + Br.N(hazir) + " tanesinin ön kontrolü tamam", kalin: true, boyut: 12), Ui.Dikey(6, satirlar.ToArray()));
    }

    /// <summary>MYK'ya gönderilmeyi bekleyen sonuçlar.</summary>
    public static object MykAktarim(Uygulama app)
    {
        // These are four separate counts on karar, and each tile turns gri when its count is zero.
        var bekleyen = app.Say("karar", new Kosul { ["myk_aktarim_durumu"] = "hazirlanacak" });
        var basarisiz = app.Say("karar", new Kosul { ["myk_aktarim_durumu"] = "hata" });
        // This counts belge_verilsin decisions already in aktarildi or duzeltildi whose
        // belge_talep_tarihi key is given null; how Kosul matches null decides the result.
        var belgeTalebi = app.Say("karar", new Kosul { ["karar"] = "belge_verilsin", ["myk_aktarim_durumu"] = new[] { "aktarildi", "duzeltildi" }, ["belge_talep_tarihi"] = null });
        // This counts pending or failed transfers whose aktarim_son_tarih is before today. Its
        // tile has no click action and shows the fixed note karar + 3 gün.
        var sureSonu = app.Say("karar", new Kosul { ["myk_aktarim_durumu"] = new[] { "hazirlanacak", "hata" }, ["aktarim_son_tarih <"] = Tr.Bugun() });
        return Ui.Dikey(10,
            Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Sonuç aktarılacak", Br.N(bekleyen), "yukle", bekleyen > 0 ? "sari" : "gri", tiklama: () => Gezgin.Sayfa("myk-aktarim", new { sekme = "sonuc" })),
                Ui.Istatistik("Portal hatası", Br.N(basarisiz), "uyari", basarisiz > 0 ? "kirmizi" : "gri", tiklama: () => Gezgin.Liste("karar", new { myk_aktarim_durumu = "hata" })),
                Ui.Istatistik("Belge talebi", Br.N(belgeTalebi), "sertifika", belgeTalebi > 0 ? "mavi" : "gri", tiklama: () => Gezgin.Sayfa("myk-aktarim", new { sekme = "belge" })),
                Ui.Istatistik("Süresi geçen", Br.N(sureSonu), "saat", sureSonu > 0 ? "kirmizi" : "gri", "karar + 3 gün"),
            }, 4, 10, 150));
    }

    /// <summary>Video yüklenmemiş ya da karara engel özet uyuşmazlığı olan oturumlar.</summary>
    public static object VideoEksik(Uygulama app)
    {
        // Only sessions with a performance component, in yapildi, sonuc_girildi or kapandi status,
        // and dated on or after Br.AyEkle(Tr.Bugun(), -24) are checked. A session qualifies when
        // fewer videos were uploaded than expected or when any video is hash_uyusmuyor or eksik.
        // The same subquery is repeated in SELECT as hatali for display. Newest sessions come
        // first, capped at 8.
        var satirlar = app.Db.Satirlar(
            "SELECT o.`id`, o.`oturum_no`, o.`tarih`, o.`video_beklenen`, o.`video_yuklenen`, " +
            "(SELECT COUNT(*) FROM `video` v WHERE v.`oturum_id` = o.`id` AND v.`durum` IN ('hash_uyusmuyor','eksik')) AS `hatali` " +
            "FROM `oturum` o WHERE o.`bilesen` IN ('performans','teorik_ve_performans') AND o.`durum` IN ('yapildi','sonuc_girildi','kapandi') AND o.`tarih` >= ? " +
            "AND (o.`video_yuklenen` < o.`video_beklenen` OR (SELECT COUNT(*) FROM `video` v WHERE v.`oturum_id` = o.`id` AND v.`durum` IN ('hash_uyusmuyor','eksik')) > 0) " +
            "ORDER BY o.`tarih` DESC LIMIT 8",
            Br.AyEkle(Tr.Bugun(), -24));
        // Every row is kirmizi with the Karara geçemez badge. The mismatch note is appended only
        // when hatali > 0: 3 of 4 uploaded with 1 bad video gives "Yüklenen 3 / beklenen 4 · 1
        // özet uyuşmuyor / eksik".
        return Liste(satirlar.Select(o => Ui.ListeOgesi(o.Metin("oturum_no") + " · " + Tr.TarihBicim(o["tarih"]),
            "Yüklenen " + Br.N(o.Tam("video_yuklenen")) + " / beklenen " + Br.N(o.Tam("video_beklenen")) +
            (o.Tam("hatali") > 0 ? " · " + Br.N(o.Tam("hatali")) + " özet uyuşmuyor / eksik" : string.Empty),
            "kirmizi", rozet: Ui.Rozet("Karara geçemez", "kirmizi"),
            tiklama: () => Gezgin.Sayfa("video-arsiv", new { oturum = o.Id }))), "Video kaydı eksik performans oturumu yok.", "goz");
    }

    /// <summary>60 gün içinde eksik birim geçerliliği dolacak adaylar.</summary>
    public static object BirimGecerlilik(Uygulama app)
    {
        // The expiry window runs from 30 days back to 60 days ahead, so validity that ended up to
        // a month ago still shows as passed.
        var liste = app.Listele("basvuru", new Kosul
        {
            ["eksik_birim_var"] = 1,
            ["durum"] = new[] { "sonuclandi", "karar_verildi" },
            ["birim_gecerlilik_bitis <="] = Tr.TarihEkle(Tr.Bugun(), 60),
            ["birim_gecerlilik_bitis >="] = Tr.TarihEkle(Tr.Bugun(), -30),
        }, "birim_gecerlilik_bitis ASC", limit: 8);
        return Liste(liste.Select(b =>
        {
            // The item is kirmizi when kaldi is negative, turuncu up to 30, and sari beyond that.
            // The badge colour only tests <= 30, so kaldi -5 gives a kirmizi item with a turuncu
            // badge reading the gün geçti text for 5.
            var kaldi = Tr.GunFarki(Tr.Bugun(), b["birim_gecerlilik_bitis"]);
            // BasariHesapla runs once per row to supply the Eksik units shown through
            // BirimKodlari.
            var basari = Br.BasariHesapla(app, b.Id);
            return Ui.ListeOgesi(Br.AdayAdi(app, b.Tam("aday_id")) + " · " + b.Metin("basvuru_no"),
                app.GorunumAdi("yeterlilik", b.Tam("yeterlilik_id")) + " · eksik: " + Br.BirimKodlari(basari.Eksik),
                kaldi < 0 ? "kirmizi" : kaldi <= 30 ? "turuncu" : "sari",
                rozet: Ui.Rozet(GunMetni(kaldi), kaldi <= 30 ? "turuncu" : "sari"),
                tiklama: () => Gezgin.Ac("basvuru", b.Id));
        }), "60 gün içinde birim geçerliliği dolacak aday yok.");
    }

    /// <summary>SGK dökümü ve belge hareketleri.</summary>
    public static object Belgeler(Uygulama app)
    {
        // This runs before the Say calls so that the four counts see the state left by
        // BelgeSureleriniGuncelle; moving it later changes what is counted.
        Br.BelgeSureleriniGuncelle(app);
        var bekleyen = app.Say("belge", new Kosul { ["basim_durumu"] = "kurulusa_ulasti", ["teslim_sekli"] = "bekliyor" });
        // sinir is the single upper cutoff for the surveillance and validity tiles. Neither has a
        // lower bound, so dates already overdue are counted too.
        var sinir = Tr.TarihEkle(Tr.Bugun(), 90);
        var gozetim = app.Say("belge", new Kosul { ["durum"] = "gecerli", ["gozetim_durumu"] = new[] { "bekleniyor", "kanit_istendi" }, ["gozetim_tarihi <="] = sinir });
        var gecerlilik = app.Say("belge", new Kosul { ["durum"] = "gecerli", ["gecerlilik_bitis <="] = sinir });
        // The Basımda tile is always mavi and has no click action.
        var basimda = app.Say("belge", new Kosul { ["basim_durumu"] = new[] { "talep_edildi", "basildi" } });
        return Ui.DengeliIzgara(new UIElement[]
            {
                Ui.Istatistik("Teslim bekleyen", Br.N(bekleyen), "kutu", bekleyen > 0 ? "turuncu" : "gri", "kuruluşa ulaştı", () => Gezgin.Liste("belge", new { teslim_sekli = "bekliyor", basim_durumu = "kurulusa_ulasti" })),
                Ui.Istatistik("Gözetim (90 gün)", Br.N(gozetim), "takvim", gozetim > 0 ? "sari" : "gri", "kanıt: SGK dökümü", () => Gezgin.Rapor("belge-takvimi")),
                Ui.Istatistik("Geçerlilik (90 gün)", Br.N(gecerlilik), "sertifika", gecerlilik > 0 ? "kirmizi" : "gri", "yenileme daveti", () => Gezgin.Rapor("belge-takvimi")),
                Ui.Istatistik("Basımda", Br.N(basimda), "saat", "mavi", "MYK talep / basım"),
            }, 4, 10, 150);
    }

    /// <summary>Teşvik alacağı: henüz ödenmemiş hak ediş tutarı ve hak ediş dönemi hatırlatması.</summary>
    public static object Tesvik(Uygulama app)
    {
        // This sums toplam_tesvik minus the paid amount, with a null paid amount taken as 0, over
        // entries not in odendi or reddedildi. For example, 1000 with 400 paid adds 600. The outer
        // COALESCE gives 0 when no row matches.
        var acik = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam_tesvik` - COALESCE(`odenen_tutar`,0)),0) FROM `hakedis` WHERE `durum` NOT IN ('odendi','reddedildi')");
        // This is the overdue subset: bildirildi or kismi_odendi entries whose
        // odeme_beklenen_tarih is before today. It appears only as the first tile's subtitle, and
        // only when positive.
        var gecmis = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam_tesvik` - COALESCE(`odenen_tutar`,0)),0) FROM `hakedis` WHERE `durum` IN ('bildirildi','kismi_odendi') AND `odeme_beklenen_tarih` < ?", Tr.Bugun());
        // Henüz hak edişe alınmamış başvurular.
        var bekleyen = Br.HakedisAdaylari(app, "2000-01-01", Tr.Bugun());
        // The per-item estimate is sinav_ucreti + belge_masrafi, capped at azami_tutar only when
        // that is positive. For example, 800 + 300 gives 1000 with a cap of 1000, and 1100 with a
        // cap of 0.
        var tahmini = Br.HakedisKalemleri(app, bekleyen).Sum(k => k.Ondalik("azami_tutar") > 0 ? Math.Min(k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"), k.Ondalik("azami_tutar")) : k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"));
        // This is true when tomorrow or the date three days ahead falls in another month, which
        // covers the last three days of any month. In a 31-day month, the 29th qualifies through
        // the +3 check and the 28th does not.
        var ayBasi = Saat.Bugun.AddDays(1).Month != Saat.Bugun.Month || Saat.Bugun.AddDays(3).Month != Saat.Bugun.Month;
        return Ui.Dikey(10,
            Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Bekleyen teşvik alacağı", Tr.ParaBicim(acik), "hesap", acik > 0 ? "turuncu" : "gri", gecmis > 0 ? Tr.ParaBicim(gecmis) + " ödeme tarihi geçti" : null, () => Gezgin.Liste("hakedis", null)),
                Ui.Istatistik("Hak edişe girmemiş", Br.N(bekleyen.Count) + " başvuru", "kullanicilar", bekleyen.Count > 0 ? "mavi" : "gri", "tahmini " + Tr.ParaBicim(Br.Yuvarla(tahmini)), () => Gezgin.Sayfa("myk-aktarim", new { sekme = "tesvik" })),
            }, 2, 10, 180),
            ayBasi && bekleyen.Count > 0 ? Ui.Uyari("Ay sonu: teşvik hak ediş dosyasını hazırlayın.") : null);
    }

    /// <summary>Son 6 ayın aylık özeti ve 12 aylık bileşen başarı oranı.</summary>
    public static object AylikGrafik(Uygulama app)
    {
        var bugun = Saat.Bugun;
        // ilk is the first day of the month five months back, so the loop covers six months ending
        // with the current one; in March it starts at October.
        var ilk = new DateTime(bugun.Year, bugun.Month, 1).AddMonths(-5);
        var satirlar = new List<object[]>();
        for (var i = 0; i < 6; i++)
        {
            var ay = ilk.AddMonths(i);
            var bas = Br.T(ay);
            // bit is the last day of the month, computed as the first of the month plus one month
            // minus one day, which also handles February and 30-day months.
            var bit = Br.T(new DateTime(ay.Year, ay.Month, 1).AddMonths(1).AddDays(-1));
            // Each month row runs four COUNT queries bounded by BETWEEN bas AND bit, so the table
            // issues 24 queries.
            satirlar.Add(new object[]
            {
                Tr.AyAdi(ay.Month) + " " + ay.Year.ToString(Br.Inv),
                Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `basvuru` WHERE `basvuru_tarihi` BETWEEN ? AND ? AND `durum` <> 'iptal'", bas, bit)),
                Br.N(app.Db.DegerTam("SELECT COUNT(DISTINCT oa.`basvuru_id`) FROM `oturum_aday` oa JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE o.`tarih` BETWEEN ? AND ? AND oa.`yoklama` IN ('geldi','gec_kaldi')", bas, bit)),
                Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `karar` WHERE `karar_tarihi` BETWEEN ? AND ? AND `karar` = 'belge_verilsin'", bas, bit)),
                Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `duzenleme_tarihi` BETWEEN ? AND ?", bas, bit))
            });
        }
        // For each qualification over the last 12 months, ok counts basarili and n counts basarili
        // plus basarisiz; other results are ignored. HAVING n > 0 keeps the division below away
        // from zero. For example, 45 of 60 gives 75.0 after rounding to one decimal.
        var oranlar = app.Db.Satirlar(
            "SELECT y.`ad`, SUM(CASE WHEN s.`sonuc` = 'basarili' THEN 1 ELSE 0 END) AS `ok`, SUM(CASE WHEN s.`sonuc` IN ('basarili','basarisiz') THEN 1 ELSE 0 END) AS `n` " +
            "FROM `sonuc` s JOIN `birim` b ON b.`id` = s.`birim_id` JOIN `yeterlilik` y ON y.`id` = b.`yeterlilik_id` WHERE s.`sinav_tarihi` >= ? GROUP BY y.`id` HAVING `n` > 0 ORDER BY y.`ad`",
            Br.AyEkle(Tr.Bugun(), -12))
            .Select(r => (Tr.Kisalt(r.Metin("ad"), 16), Math.Round(100.0 * r.Tam("ok") / r.Tam("n"), 1))).ToList();
        // The table and the chart sit side by side with spacing 16 and column weights 1.2 and 1.
        return Ui.Kolonlar(16, (Ui.Tablo(new[] { new TabloSutunu("Ay"), new TabloSutunu("Başvuru", true), new TabloSutunu("Sınava giren", true), new TabloSutunu("Başarılı", true), new TabloSutunu("Belge", true) },
            satirlar), 1.2), (Ui.Dikey(6, Ui.UstBaslik("Bileşen başarı oranı (12 ay)"), Ui.CubukGrafik(oranlar, "yuzde", 150)), 1));
    }

    /// <summary>Ortalamadan sapan değerlendiriciler ve yaklaşan sözleşme / izleme tarihleri.</summary>
    public static object DegerlendiriciUyarilari(Uygulama app)
    {
        var satirlar = new List<UIElement>();
        // Only flagged deviations are listed, at most four, and they are added before the date
        // reminders.
        foreach (var s in Br.DegerlendiriciSapmalari(app).Where(s => s.Uyari).Take(4))
            satirlar.Add(Ui.ListeOgesi(s.Ad + " · " + s.YeterlilikAdi,
                "Başarı %" + Tr.SayiKisa(s.DegOran, 4) + " — kuruluş %" + Tr.SayiKisa(s.KurumOran, 4) + " (" + Br.N(s.Basarili + s.Basarisiz) + " sonuç)",
                "kirmizi", rozet: Ui.Rozet((s.Fark > 0 ? "+" : string.Empty) + Tr.SayiKisa(s.Fark, 4) + " puan", "kirmizi"),
                tiklama: () => Gezgin.Ac("degerlendirici", s.Personel)));
        // Sözleşme, taahhüt ve yıllık izleme tarihleri de izlenir.
        var son = Tr.TarihEkle(Tr.Bugun(), 30);
        // Every active evaluator is scanned in name order, but rows stop being added once the list
        // holds 8, counting the deviation rows.
        foreach (var p in app.Listele("degerlendirici", new Kosul { ["aktif"] = 1 }, "ad_soyad ASC"))
        {
            var notlar = new List<string>();
            // Empty dates are skipped first. The rest are compared to son as strings with
            // CompareOrdinal, which relies on both using the same year-first, fixed-width date
            // form.
            if (Br.M(p["sozlesme_bitis"]).Length > 0 && string.CompareOrdinal(Br.M(p["sozlesme_bitis"]), son) <= 0) notlar.Add("sözleşme " + Tr.TarihBicim(p["sozlesme_bitis"]));
            if (Br.M(p["taahhut_yenileme"]).Length > 0 && string.CompareOrdinal(Br.M(p["taahhut_yenileme"]), son) <= 0) notlar.Add("taahhüt " + Tr.TarihBicim(p["taahhut_yenileme"]));
            // Annual monitoring is flagged only once it is already past, not 30 days ahead like
            // the contract and commitment dates.
            if (Br.M(p["sonraki_izleme"]).Length > 0 && Br.TarihGecti(p["sonraki_izleme"])) notlar.Add("yıllık izleme gecikti");
            // The row is kirmizi when any note contains gecikti, which only the izleme note does;
            // otherwise it is sari.
            if (notlar.Count > 0 && satirlar.Count < 8) satirlar.Add(Ui.ListeOgesi(p.Metin("ad_soyad"), string.Join(" · ", notlar), notlar.Any(n => n.Contains("gecikti")) ? "kirmizi" : "sari", tiklama: () => Gezgin.Ac("degerlendirici", p.Id)));
        }
        return Liste(satirlar, "Değerlendirici uyarısı yok.", "kullanicilar");
    }

    /// <summary>Açık itirazlar ve süre dolanlar.</summary>
    public static object Itirazlar(Uygulama app)
    {
        // This lists open objections in alindi or incelemede status, nearest reply deadline first,
        // capped at 8.
        var liste = app.Listele("itiraz", new Kosul { ["durum"] = new[] { "alindi", "incelemede" } }, "son_cevap_tarihi ASC", limit: 8);
        return Liste(liste.Select(i =>
        {
            // The colour bands are: negative kirmizi, 0 to 3 turuncu, else mavi on the item and
            // gri on the badge. For example, 0 gives turuncu with the bugün label.
            var kaldi = Tr.GunFarki(Tr.Bugun(), i["son_cevap_tarihi"]);
            // The candidate name is prefixed only when aday_id > 0, and the reviewer name is
            // always shown.
            return Ui.ListeOgesi(i.Metin("kayit_no") + " · " + app.Goster("itiraz", "konu", i["konu"]),
                (i.Tam("aday_id") > 0 ? Br.AdayAdi(app, i.Tam("aday_id")) + " · " : string.Empty) + "inceleyen: " + Br.PersonelAdi(app, i.Tam("inceleyen_id")),
                kaldi < 0 ? "kirmizi" : kaldi <= 3 ? "turuncu" : "mavi",
                rozet: Ui.Rozet(GunMetni(kaldi), kaldi < 0 ? "kirmizi" : kaldi <= 3 ? "turuncu" : "gri"),
                tiklama: () => Gezgin.Ac("itiraz", i.Id));
        }), "Açık itiraz ya da şikâyet yok.", "uyari");
    }

    /// <summary>Rolüne göre yalnız kendi sayfasını açan portal özeti.</summary>
    public static object Portal(Uygulama app)
    {
        // Any role other than the two handled below falls through to a null result.
        var rol = Br.Rol(app);
        if (rol == "aday")
        {
            var aday = Br.KullaniciAdayi(app);
            // A zero id returns a warning instead of the candidate summary and the portal button.
            if (aday == 0) return Ui.Uyari("Kullanıcınız bir aday kartına bağlı değil; kuruluşla iletişime geçin.");
            return Ui.Kart(AdayPortaliSayfasi.AdayOzeti(app, aday, null), "Başvurularım", Ui.Buton("Portala git", "ana", "kullanici", () => Gezgin.Sayfa("aday-portali", null)));
        }
        if (rol == "kurum_temsilcisi")
        {
            var kurum = Br.KullaniciKurumu(app);
            // A zero institution id likewise returns a warning in place of the institution summary
            // and the bulk upload button.
            if (kurum == 0) return Ui.Uyari("Kullanıcınız bir kuruma bağlı değil; kuruluşla iletişime geçin.");
            return Ui.Kart(AdayPortaliSayfasi.KurumOzeti(app, kurum), app.GorunumAdi("firma", kurum) + " — kurum portalı", Ui.Buton("Toplu aday yükle", "ana", "excel", () => Gezgin.Sayfa("aday-portali", new { sekme = "kurum" })));
        }
        return null;
    }
}
