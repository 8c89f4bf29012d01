/*
 * Decides whether a karar may be given for a basvuru and enforces that on save, working over the
 * ids Zincir returns for the application. BasvuruOturumlari and GorevAyriligiIhlali collect the
 * chain's sessions and a person's roles in them. OnKontrol lists the blocking issues without
 * throwing. KararOnce applies role, separation-of-duties, impartiality and pre-check rules before
 * save. KararSonra then moves the application's status, opens a belge or writes off a receivable.
 * The same chain checks screen itiraz reviewers, and further hooks guard deletion, follow-up
 * applications for missing units and yeterlilik records.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace JaltaLio;

public static partial class Br
{
    // ═══ Sınav zinciri: başvuru ve ilişkili başvurular ═══

    /// <summary>Başvurunun (varsa önceki ilişkili başvurular dahil) tüm sınav oturumları.</summary>
    public static List<Kayit> BasvuruOturumlari(Uygulama app, long basvuru)
    {
        // The chain ids are joined into an IN list. DISTINCT keeps a session once even when
        // several chain applications sit in it, and cancelled sessions are left out.
        string ids = string.Join(",", Zincir(app, basvuru));
        return app.Db.Satirlar("SELECT DISTINCT o.* FROM `oturum` o JOIN `oturum_aday` oa ON oa.`oturum_id` = o.`id` WHERE oa.`basvuru_id` IN (" + ids + ") AND o.`durum` <> 'iptal' ORDER BY o.`tarih`");
    }

    /// <summary>Bir kişinin adayın sınav zincirinde görev aldığı oturum / sonuçlar. Boşsa sorun yok.</summary>
    public static List<string> GorevAyriligiIhlali(Uygulama app, long basvuru, long personel)
    {
        // Two sources are checked: chain results this person evaluated, and three role columns of
        // each non-cancelled chain session. Distinct drops repeated messages.
        var ihlal = new List<string>();
        string ids = string.Join(",", Zincir(app, basvuru));
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` IN (" + ids + ") AND `degerlendirici_id` = ?", personel) > 0)
            ihlal.Add("adayın sınav sonucunu değerlendirdi");
        foreach (var o in BasvuruOturumlari(app, basvuru))
            foreach (var alan in new[] { "degerlendirici_id", "ikinci_degerlendirici_id", "gozetmen_id" })
                if (o.Tam(alan) == personel) ihlal.Add(o.Metin("oturum_no") + " oturumunda " + GorevAdi(alan).ToLowerInvariant() + " olarak görev aldı");
        return ihlal.Distinct().ToList();
    }

    // ═══ Ön kontrol: bu başvuruya "belge verilsin" kararı verilebilir mi? ═══

    public static List<string> OnKontrol(Uygulama app, Kayit basvuru, BasariOzeti ozet, bool belgeHakkiDahil = true)
    {
        // Returns every reason a belge_verilsin decision would be blocked. KararOnce stores the
        // list and refuses belge_verilsin when it is not empty. Passing belgeHakkiDahil false
        // skips only the BasariOzeti eligibility check.
        var sorunlar = new List<string>();
        if (basvuru.Metin("evrak_durumu") != "tamam")
            sorunlar.Add("Başvuru evrakı tamam değil (" + app.Goster("basvuru", "evrak_durumu", basvuru["evrak_durumu"]) + ")");

        var oturumlar = BasvuruOturumlari(app, basvuru.Id);
        if (oturumlar.Count == 0) sorunlar.Add("Başvurunun sınav oturumu yok");
        foreach (var o in oturumlar)
        {
            // Either the signed flag or an uploaded declaration file satisfies this check.
            if (!o.Bool("beyan_imzalandi") && M(o["tarafsizlik_beyan_dosya"]).Length == 0)
                sorunlar.Add(o.Metin("oturum_no") + ": tarafsızlık beyanı imzalanmamış");
            // Only sessions with a performance component are checked here. A short upload count
            // and videos in hash_uyusmuyor or eksik are reported separately; for example, 3 of 4
            // uploads is reported as (3 / 4).
            if (PerformansVar(o.Metin("bilesen")))
            {
                if (o.Tam("video_yuklenen") < o.Tam("video_beklenen"))
                    sorunlar.Add(o.Metin("oturum_no") + ": video kaydı eksik (" + N(o.Tam("video_yuklenen")) + " / " + N(o.Tam("video_beklenen")) + ")");
                long sorunluVideo = app.Db.DegerTam("SELECT COUNT(*) FROM `video` WHERE `oturum_id` = ? AND `durum` IN ('hash_uyusmuyor','eksik')", o.Id);
                if (sorunluVideo > 0) sorunlar.Add(o.Metin("oturum_no") + ": " + N(sorunluVideo) + " video kaydının özeti uyuşmuyor ya da dosyası eksik");
            }
            // Only sonuc_girildi and kapandi count as locked sessions; every earlier status
            // blocks.
            if (o.Metin("durum") != "sonuc_girildi" && o.Metin("durum") != "kapandi")
                sorunlar.Add(o.Metin("oturum_no") + ": sonuçlar kilitlenmemiş");
        }
        // Counted across the whole chain, and a null kilitli counts as unlocked.
        long kilitsiz = app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` IN (" + string.Join(",", Zincir(app, basvuru.Id)) + ") AND COALESCE(`kilitli`,0) = 0");
        if (kilitsiz > 0) sorunlar.Add(N(kilitsiz) + " sınav sonucu kilitlenmemiş");
        // An expired unit validity is reported instead of the missing units. An empty missing list
        // shows a dash.
        if (belgeHakkiDahil && !ozet.BelgeHakki)
            sorunlar.Add(ozet.SuresiDoldu
                ? "Birim geçerlilik süresi dolmuş (" + Tr.TarihBicim(ozet.GecerlilikBitis) + ")"
                : "Belge hakkı yok — eksik birim: " + (ozet.Eksik.Count > 0 ? BirimKodlari(ozet.Eksik) : "—"));
        return sorunlar;
    }

    // ═══ Karar kaydı ═══

    public static Kayit KararOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // aday_id and yeterlilik_id are always copied from the application, overriding whatever
        // was sent.
        var basvuru = app.Bul("basvuru", k.Tam("basvuru_id")) ?? throw new Hata("Başvuru bulunamadı.");
        k["aday_id"] = basvuru.Tam("aday_id");
        k["yeterlilik_id"] = basvuru.Tam("yeterlilik_id");

        string rol = Rol(app);
        // For this role, creating a karar always fails. Editing one is allowed only while karar,
        // karar_verici_id and gerekce stay unchanged.
        if (!Sistem(app) && rol == "belgelendirme_sorumlusu" &&
            (eski == null || !Cevir.AyniMi(eski["karar"], k["karar"]) || !Cevir.AyniMi(eski["karar_verici_id"], k["karar_verici_id"]) || !Cevir.AyniMi(eski["gerekce"], k["gerekce"])))
            throw new Hata("Sınav ve belgelendirme sorumlusu karar veremez; yalnızca sonuç bildirimi ve MYK aktarım bilgilerini günceller.");
        // A karar_verici user with a linked personnel record gets it filled in when none is
        // chosen, and may not choose anyone else. With ben 0 neither step applies. This runs
        // before the lookup below, so the filled id is the one validated.
        if (!Sistem(app) && rol == "karar_verici")
        {
            long ben = KullaniciPersoneli(app);
            if (Cevir.Bos(k["karar_verici_id"]) && ben > 0) k["karar_verici_id"] = ben;
            if (ben > 0 && k.Tam("karar_verici_id") != ben) throw new Hata("Karar verici yalnızca kendi adına karar verebilir.");
        }

        // Karar verici: aktif ve karar_verici görevinde olmalı
        var verici = app.Bul("degerlendirici", k.Tam("karar_verici_id")) ?? throw new DogrulamaHatasi("karar_verici_id", "Karar verici seçin.");
        if (!Gorevli(verici, "karar_verici") || !verici.Bool("aktif")) throw new Hata(verici.Metin("ad_soyad") + " karar verici görevinde tanımlı ya da aktif değil.");

        // Görev ayrılığı (karar sahibi) — adayın sınav zincirinde görev alan kişi karar veremez
        var ihlal = GorevAyriligiIhlali(app, basvuru.Id, verici.Id);
        if (ihlal.Count > 0) throw new Hata("Görev ayrılığı ihlali: " + verici.Metin("ad_soyad") + " " + string.Join(", ", ihlal) + "; bu adaya karar veremez.");

        // Karar anında tarafsızlık
        var ek = new Kayit { ["tarih"] = k["karar_tarihi"], ["kurum_ici_firma_id"] = 0 };
        // The check is made as of karar_tarihi, against this candidate only, with
        // kurum_ici_firma_id forced to 0.
        var (engelVar, engelNeden) = TarafsizlikEngeli(app, verici.Id, ek, new[] { basvuru.Tam("aday_id") });
        if (engelVar) throw new Hata("Karar verici için tarafsızlık engeli: " + engelNeden + ".");

        // Recomputed on every save, so the unit fields and onerilen_karar always come from current
        // results rather than from the form.
        var ozet = BasariHesapla(app, basvuru.Id);
        k["basarili_birimler"] = BirimKodlari(ozet.Birimler.Where(x => x.Basarili).Select(x => x.Birim));
        k["basarisiz_birimler"] = BirimKodlari(ozet.Eksik);
        k["onerilen_karar"] = ozet.OnerilenKarar;
        var sorunlar = OnKontrol(app, basvuru, ozet);
        // Stored for every decision, even those the pre-check does not block. The eksikler text is
        // a bulleted multi-line list, or null when there is nothing to report.
        k["on_kontrol_tamam"] = sorunlar.Count == 0 ? 1 : 0;
        k["on_kontrol_eksikler"] = sorunlar.Count == 0 ? null : string.Join("\n", sorunlar.Select(x => "• " + x));

        // belge_verilsin needs a clean pre-check, and eksik_birim_bekleniyor needs at least one
        // missing unit. belge_verilmesin and ek_inceleme need a gerekce.
        string karar = k.Metin("karar");
        if (karar == "belge_verilsin" && sorunlar.Count > 0)
            throw new Hata("Ön kontrol tamamlanmadan 'belge verilsin' kararı verilemez: " + string.Join(" · ", sorunlar));
        if (karar == "eksik_birim_bekleniyor" && ozet.Eksik.Count == 0)
            throw new Hata("Eksik birim yok; 'eksik birim bekleniyor' kararı verilemez.");
        if ((karar == "belge_verilmesin" || karar == "ek_inceleme") && M(k["gerekce"]).Length == 0)
            throw new DogrulamaHatasi("gerekce", "Bu kararda gerekçe zorunludur.");
        // MYK'ya aktarılmış kararın sonucu yalnız sistem tarafından değiştirilebilir
        if (eski != null && eski.Metin("myk_aktarim_durumu") == "aktarildi" && eski.Metin("karar") != karar && !Sistem(app))
            throw new Hata("MYK'ya aktarılmış karar değiştirilemez; yönetici ve itiraz süreciyle düzeltilir.");

        // Recomputed on every save as three days after karar_tarihi.
        k["aktarim_son_tarih"] = Tr.TarihEkle(M(k["karar_tarihi"]), 3, "day");
        // Durum ve tarihin senkronu
        string portal = k.Metin("myk_aktarim_durumu");
        // A successful portal status without a date is dated today, while hata requires the error
        // text.
        if ((portal == "aktarildi" || portal == "duzeltildi") && M(k["myk_aktarim_tarihi"]).Length == 0)
            k["myk_aktarim_tarihi"] = Tr.Bugun();
        if (k.Metin("myk_aktarim_durumu") == "hata" && M(k["myk_hata_aciklama"]).Length == 0) throw new DogrulamaHatasi("myk_hata_aciklama", "Portal hata açıklamasını yazın.");
        return k;
    }

    /// <summary>
    /// belge_verilsin and eksik_birim_bekleniyor advance the application, and belge_verilmesin
    /// completes it. Any other decision leaves the application's status untouched. The log entry is
    /// written only for a new record or a changed decision.
    /// </summary>
    public static void KararSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        var basvuru = app.Bul("basvuru", k.Tam("basvuru_id"));
        if (basvuru == null) return;
        switch (k.Metin("karar"))
        {
            case "belge_verilsin":
                // belge_talep_tarihi is also the field AktarimSonra fills after a successful belge
                // talebi line.
                bool talepli = M(k["belge_talep_tarihi"]).Length > 0;
                BasvuruDurumYaz(app, basvuru.Id, talepli ? "belge_talep_edildi" : "karar_verildi");
                // Talep edildiyse ve karara bağlı belge yoksa belge talebi otomatik açılır
                if (talepli && app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `karar_id` = ?", k.Id) == 0)
                    app.Kaydet("belge", new Kayit
                    {
                        ["aday_id"] = basvuru.Tam("aday_id"), ["yeterlilik_id"] = basvuru.Tam("yeterlilik_id"),
                        ["basvuru_id"] = basvuru.Id, ["karar_id"] = k.Id,
                        ["onceki_belge_id"] = basvuru.Tam("onceki_belge_id") > 0 ? basvuru.Tam("onceki_belge_id") : null,
                        ["basim_durumu"] = "talep_edildi", ["teslim_sekli"] = "bekliyor", ["durum"] = "gecerli",
                    }, default, null, KaydetSecenek.SessizSecenek);
                break;
            case "belge_verilmesin":
                // A write-off needs all four conditions: the application is uygun,
                // tesvik_basarisiz_politika is tahsil_etme (the default adaydan_tahsil never
                // writes off), kalan is positive, and the previous decision was not already
                // belge_verilmesin. The last condition keeps a re-save of the same decision from
                // writing off twice.
                BasvuruDurumYaz(app, basvuru.Id, "tamamlandi");
                // Teşvikli adaya belge verilmezse 'tahsil etme' politikasında kalan alacak silinir
                if (basvuru.Metin("tesvik_uygunluk") == "uygun"
                    && AyarMetin(app, "tesvik_basarisiz_politika", "adaydan_tahsil") == "tahsil_etme"
                    && basvuru.Ondalik("kalan") > 0
                    && eski?.Metin("karar") != "belge_verilmesin")
                {
                    decimal kalan = basvuru.Ondalik("kalan");
                    // kalan is added to the existing silinen_alacak: 200 already written off plus
                    // kalan 300 gives 500, and kalan becomes 0.
                    app.Db.Guncelle("basvuru", new Kayit { ["silinen_alacak"] = basvuru.Ondalik("silinen_alacak") + kalan, ["kalan"] = 0m }, basvuru.Id);
                    app.Motor.OnbellekTemizle();
                    app.KayitEkle("alacak_silindi", "basvuru", basvuru.Id, basvuru.Metin("basvuru_no") + ": teşvikli adaya belge verilmedi; 'tahsil etme' politikası gereği " + Tr.ParaBicim(kalan, "₺") + " alacak silindi.");
                }
                break;
            case "eksik_birim_bekleniyor":
                BasvuruDurumYaz(app, basvuru.Id, "karar_verildi");
                break;
        }
        if (eski == null || eski.Metin("karar") != k.Metin("karar"))
            app.KayitEkle("belgelendirme_karari", "karar", k.Id, k.Metin("karar_no") + " · " + AdayAdi(app, basvuru.Tam("aday_id")) + ": " + app.Goster("karar", "karar", k.Metin("karar")) + " (" + PersonelAdi(app, k.Tam("karar_verici_id")) + ")");
    }

    public static void KararSilOnce(Kayit k, Uygulama app)
    {
        // aktarildi and duzeltildi both count as transferred.
        string portal = k.Metin("myk_aktarim_durumu");
        // Henüz aktarılmamış karar (bekliyor, hata dahil) belgesi yoksa silinebilir.
        if (portal == "aktarildi" || portal == "duzeltildi") throw new Hata("MYK'ya aktarılmış karar silinemez.");
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `karar_id` = ?", k.Id) > 0) throw new Hata("Karara bağlı belge kaydı var; silinemez.");
    }

    // ═══ Eksik birim sonrası aynı başvuru mu, yeni başvuru mu? ═══
    // Karar: eski başvuru tamamlanır, eksik birimler için yeni başvuru açılır ve onaylı evrak taşınır.
    public static long EksikBirimBasvurusuAc(Uygulama app, long basvuruId)
    {
        // Preconditions run in order before anything is written. The application must exist, lack
        // belge hakkı, have a missing unit, be within unit validity, and be sonuclandi or
        // karar_verildi.
        var basvuru = app.Bul("basvuru", basvuruId) ?? throw new Hata("Başvuru bulunamadı.");
        var ozet = BasariHesapla(app, basvuruId);
        if (ozet.BelgeHakki) throw new Hata("Adayın belge hakkı var; eksik birimi yok.");
        if (ozet.Eksik.Count == 0) throw new Hata("Eksik birim bulunamadı.");
        if (ozet.SuresiDoldu) throw new Hata("Birim geçerlilik süresi doldu (" + Tr.TarihBicim(ozet.GecerlilikBitis) + "); önceki başarılar sayılmaz, tam yeterlilik başvurusu açılmalı.");
        string d = basvuru.Metin("durum");
        if (d != "sonuclandi" && d != "karar_verildi") throw new Hata("Eksik birim başvurusu sonuçlanmış ya da karar verilmiş başvurudan açılır.");
        long yeni = 0;
        // Closing the old application and creating the new one run in one Db.Islem call, and the
        // new id is captured inside it for the return value.
        app.Db.Islem(() =>
        {
            // Eski başvuru kapanır
            BasvuruDurumYaz(app, basvuru.Id, "tamamlandi");
            // Only onaylandi document lines are copied, with their file, validity and reviewer
            // fields.
            var kalemler = app.Kalemler("basvuru", basvuru.Id).Where(e => e.Metin("durum") == "onaylandi")
                .Select(e => new Kayit { ["evrak_turu"] = e["evrak_turu"], ["zorunlu"] = e["zorunlu"], ["dosya"] = e["dosya"],
                    ["durum"] = "onaylandi", ["gecerlilik_bitis"] = e["gecerlilik_bitis"], ["kontrol_eden"] = e["kontrol_eden"], ["kontrol_zamani"] = e["kontrol_zamani"] }).ToList();
            // The new application covers only the missing units and links back through
            // ust_basvuru_id. It starts at evrak_bekliyor, dated today. Firm and preferred exam
            // site are carried over only when set, since 0 becomes null.
            yeni = app.Kaydet("basvuru", new Kayit
            {
                ["aday_id"] = basvuru.Tam("aday_id"), ["yeterlilik_id"] = basvuru.Tam("yeterlilik_id"),
                ["basvuru_tarihi"] = Tr.Bugun(), ["basvuru_turu"] = "eksik_birim_tamamlama", ["kanal"] = "ofis",
                ["firma_id"] = basvuru.Tam("firma_id") > 0 ? basvuru.Tam("firma_id") : null,
                ["kapsam"] = "birim", ["secilen_birimler"] = BirimKodlari(ozet.Eksik),
                ["ust_basvuru_id"] = basvuru.Id, ["tercih_sinav_yeri_id"] = basvuru.Tam("tercih_sinav_yeri_id") > 0 ? basvuru.Tam("tercih_sinav_yeri_id") : null,
                ["on_kosul_beyan"] = basvuru["on_kosul_beyan"], ["tesvik_talep"] = basvuru["tesvik_talep"],
                ["sozlesme_imzali"] = basvuru["sozlesme_imzali"], ["kvkk_onay"] = basvuru["kvkk_onay"],
                ["durum"] = "evrak_bekliyor", ["sorumlu"] = basvuru["sorumlu"],
            }, default, kalemler);
            app.KayitEkle("eksik_birim_basvurusu", "basvuru", yeni, app.GorunumAdi("basvuru", yeni) + ": " + basvuru.Metin("basvuru_no") + " başvurusunun eksik birimleri (" + BirimKodlari(ozet.Eksik) + ") için açıldı.");
        });
        return yeni;
    }

    // ═══ İtiraz / şikâyet ═══

    /// <summary>Kişinin itiraz / şikâyeti inceleyememe nedenleri. Boşsa engel yok.</summary>
    public static List<string> InceleyenEngeli(Uygulama app, Kayit itiraz, long personel)
    {
        // İtirazın konusu olan sınav oturumları ve adayın sınav zinciri
        var oturumlar = new List<Kayit>();
        // The itiraz's own session and every chain session of its application are gathered.
        // DistinctBy(Id) stops a session found both ways from being reported twice.
        if (itiraz.Tam("oturum_id") > 0) { var o = app.Bul("oturum", itiraz.Tam("oturum_id")); if (o != null) oturumlar.Add(o); }
        if (itiraz.Tam("basvuru_id") > 0) oturumlar.AddRange(BasvuruOturumlari(app, itiraz.Tam("basvuru_id")));
        var neden = new List<string>();
        foreach (var o in oturumlar.DistinctBy(x => x.Id))
            foreach (var alan in Gorevler.Where(g => o.Tam(g) == personel))
                neden.Add(o.Metin("oturum_no") + " oturumunda " + GorevAdi(alan).ToLowerInvariant());
        // Without a basvuru_id only session roles are checked. Otherwise any karar verici of a
        // chain karar and any evaluator of a chain result are also barred.
        if (itiraz.Tam("basvuru_id") > 0)
        {
            string ids = string.Join(",", Zincir(app, itiraz.Tam("basvuru_id")));
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `karar` WHERE `basvuru_id` IN (" + ids + ") AND `karar_verici_id` = ?", personel) > 0) neden.Add("ilgili kararın karar vericisi");
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` IN (" + ids + ") AND `degerlendirici_id` = ?", personel) > 0) neden.Add("adayın sonucunu değerlendiren");
        }
        return neden.Distinct().ToList();
    }

    public static Kayit ItirazOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // When the application is found, aday_id follows it.
        if (k.Tam("basvuru_id") > 0) { var b = app.Bul("basvuru", k.Tam("basvuru_id")); if (b != null) k["aday_id"] = b.Tam("aday_id"); }
        // Review fields are copied from eski, which leaves them null on a new record, so a
        // candidate cannot set them.
        if (!Sistem(app) && Rol(app) == "aday")
        {
            long ben = KullaniciAdayi(app);
            if (k.Tam("aday_id") != ben) throw new Hata("Yalnızca kendi adınıza itiraz başvurusu yapabilirsiniz.");
            k["basvuran_tur"] = "aday";
            k["durum"] = eski == null ? "alindi" : eski["durum"]; // aday yalnızca yeni kayıt açabilir — sonuçlanmayı düzenlemeyle geçemez
            foreach (string alan in new[] { "inceleyen_id", "inceleme_notu", "karar", "sonuc_aciklama", "duzeltici_faaliyet", "cevap_tarihi" })
                k[alan] = eski?[alan];
        }
        // Only an itiraz needs an aday; other types may leave it empty.
        if (k.Metin("tur") == "itiraz" && Cevir.Bos(k["aday_id"])) throw new DogrulamaHatasi("aday_id", "İtirazda aday seçilmelidir.");
        // Recomputed on every save as alinma_tarihi plus itiraz_cevap_gun, which defaults to 30.
        k["son_cevap_tarihi"] = Tr.TarihEkle(M(k["alinma_tarihi"]), AyarTam(app, "itiraz_cevap_gun", 30), "day");
        // Reset before the check, so a record can also lose the flag when its dates change.
        k["sure_disi"] = 0;
        // İtiraz süresi (ayar «itiraz_basvuru_gun», varsayılan 15): sonuç bildiriminden sonra açılan itiraz süre dışı olarak işaretlenir.
        if (k.Metin("tur") == "itiraz" && k.Metin("konu") == "sinav_sonucu")
        {
            // The reference date is the sonuc_bildirim_tarihi of the latest karar across the
            // chain. Without an application, the candidate's latest karar is used instead.
            string tamam = k.Tam("basvuru_id") > 0
                ? app.Db.DegerMetin("SELECT `sonuc_bildirim_tarihi` FROM `karar` WHERE `basvuru_id` IN (" + string.Join(",", Zincir(app, k.Tam("basvuru_id"))) + ") AND `sonuc_bildirim_tarihi` IS NOT NULL ORDER BY `karar_tarihi` DESC LIMIT 1")
                : app.Db.DegerMetin("SELECT `sonuc_bildirim_tarihi` FROM `karar` WHERE `aday_id` = ? AND `sonuc_bildirim_tarihi` IS NOT NULL ORDER BY `karar_tarihi` DESC LIMIT 1", k.Tam("aday_id"));
            // Only a difference above the limit is late. With the default 15, a gap of 16 days is
            // late and exactly 15 is not. Without any notification date nothing is flagged.
            if (!string.IsNullOrEmpty(tamam) && Tr.GunFarki(tamam, M(k["alinma_tarihi"])) > AyarTam(app, "itiraz_basvuru_gun", 15))
            {
                k["sure_disi"] = 1;
                // The warning appears only when the flag is newly set.
                if (eski == null || !eski.Bool("sure_disi")) app.Bildir("uyari", "İtiraz, sonuç bildiriminden (" + Tr.TarihBicim(tamam) + ") sonraki " + N(AyarTam(app, "itiraz_basvuru_gun", 15)) + " günlük sürenin dışında; 'süre dışı' işaretlendi.");
            }
        }
        if (k.Tam("inceleyen_id") > 0)
        {
            // Görev ayrılığı: inceleyen itiraz komitesinde tanımlı ve tarafsız olmalı
            var i = app.Bul("degerlendirici", k.Tam("inceleyen_id")) ?? throw new Hata("İnceleyen bulunamadı.");
            if (!Gorevli(i, "itiraz_komitesi")) throw new Hata(i.Metin("ad_soyad") + " itiraz komitesi görevinde tanımlı değil.");
            var neden = InceleyenEngeli(app, k, i.Id);
            if (neden.Count > 0) throw new Hata("İnceleyen tarafsız değil: " + i.Metin("ad_soyad") + " " + string.Join(", ", neden) + ".");
            // Choosing a valid reviewer moves an alindi record to incelemede.
            if (k.Metin("durum") == "alindi") k["durum"] = "incelemede";
        }
        string durum = k.Metin("durum");
        if (durum == "sonuclandi" || durum == "kapatildi")
        {
            if (M(k["karar"]).Length == 0) throw new DogrulamaHatasi("karar", "Sonuçlanan itiraz / şikâyette karar seçilmelidir.");
            // The inceleyen requirement is waived while the sistem_itiraz flag is set.
            if (Cevir.Bos(k["inceleyen_id"]) && !Bayrak("sistem_itiraz")) throw new DogrulamaHatasi("inceleyen_id", "Sonuçlanan kayıtta inceleyen seçilmelidir.");
        }
        if (durum == "kapatildi" && M(k["cevap_tarihi"]).Length == 0) throw new DogrulamaHatasi("cevap_tarihi", "Kapatmak için cevap tarihini girin.");
        return k;
    }

    // ═══ Yeterlilik ═══

    public static Kayit YeterlilikOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Spaces are removed and the code is upper-cased before the uniqueness check, so codes
        // differing only in spacing or case clash.
        k["uy_kodu"] = Tr.TrBuyuk(M(k["uy_kodu"]).Replace(" ", ""));
        long sahip = eski?.Id ?? 0;
        // A null revision counts as 0, and the record's own id is excluded on edit.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `yeterlilik` WHERE `uy_kodu` = ? AND COALESCE(`revizyon_no`,0) = ? AND `id` <> ?", k.Metin("uy_kodu"), k.Tam("revizyon_no"), sahip) > 0)
            throw new Hata("Bu UY kodu ve revizyonla kayıtlı bir yeterlilik zaten var. Revizyon için revizyon numarasını artırın.");
        // Checked only when both dates are present.
        if (M(k["yetki_baslangic"]).Length > 0 && M(k["yetki_bitis"]).Length > 0 && string.CompareOrdinal(M(k["yetki_bitis"]), M(k["yetki_baslangic"])) < 0)
            throw new DogrulamaHatasi("yetki_bitis", "Yetki bitişi başlangıçtan önce olamaz.");
        if (k.Bool("tesvik_kapsaminda") && k.Ondalik("tesvik_azami_tutar") <= 0) throw new DogrulamaHatasi("tesvik_azami_tutar", "Teşvik kapsamındaki yeterlilikte teşvik azami tutarı girilmelidir.");
        // Zero or negative values fall back to 5 years and 12 months.
        if (k.Tam("belge_gecerlilik_yil") <= 0) k["belge_gecerlilik_yil"] = 5;
        if (k.Tam("birim_gecerlilik_ay") <= 0) k["birim_gecerlilik_ay"] = 12;
        return k;
    }

    public static void YeterlilikSilOnce(Kayit k, Uygulama app)
    {
        // One query adds both counts, so any linked basvuru or oturum blocks deletion.
        if (app.Db.DegerTam("SELECT (SELECT COUNT(*) FROM `basvuru` WHERE `yeterlilik_id` = ?) + (SELECT COUNT(*) FROM `oturum` WHERE `yeterlilik_id` = ?)", k.Id, k.Id) > 0)
            throw new Hata("Bu yeterliliğe bağlı başvuru ya da oturum var; silinemez. Yetki durumunu 'kapsam dışı' yapın.");
    }

}
