// Belgelendirme başvurusu — ön koşul, evrak, tahsilat, iade, teşvik uygunluğu
//
// Başvuru iş kuralları: evrak listesi, belge yenileme zinciri, ödeme özeti, teşvik denetimi.
//   · Aynı yeterlilik için açık başvuru ikinci kez açılamaz
//   · Ön koşul: asgari yaş + ön koşul beyanı; evraklar onaylanmadan onay yok
//   · Evrak durumu elle yazılmaz; evraklardan gelir
//   · Yaş, tercih edilen sınav tarihinde (yoksa başvuru tarihinde) hesaplanır
//   · Ödeme özeti: brüt = seçilen birim ücretleri toplamı (ya da tam sınav ücreti), kurum
//     indirimi ve KDV; pesin_tahsilat_sarti açıksa kapanmadan onay yok
//   · Teşvik: ilk sınav + teşvik kapsamı + belge_zorunlu ayarı + uyruk
//   · İade, başvurudan tahsil edilen tutarı aşamaz
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace JaltaLio;

public static partial class Br
{
    // ---------------------------------------------------------------------
    // Evrak listesi
    // ---------------------------------------------------------------------
    // Yeterliliğin zorunlu evrak listesi ('zorunlu_evraklar' metninden, virgülle ayrılmış).
    public static List<string> ZorunluEvraklar(Kayit yeterlilik)
    {
        // Splits on commas, drops empty pieces, trims each piece, drops any that are blank after
        // trimming, then removes duplicates, so " kimlik, diploma,,kimlik " gives kimlik and
        // diploma; BasvuruSonra seeds one pending mandatory row per resulting code on first write.
        return M(yeterlilik["zorunlu_evraklar"]).Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();
    }
    // ---------------------------------------------------------------------
    // Teşvik uygunluğu: ilk sınav + teşvik kapsamı + belge_zorunlu + uyruk
    // ---------------------------------------------------------------------
    public static TesvikSonucu Tesvik(Uygulama app, bool talep, Kayit yet, Kayit aday, bool ilkSinav)
    {
        // With no request the answer is uygun_degil straight away, so the reasons below are
        // gathered only for candidates who asked for the incentive.
        if (!talep) return new("uygun_degil", "Aday teşvik talep etmedi.");
        // Reasons are collected rather than returned at the first failure, so the final message
        // names every unmet condition at once.
        var eksikler = new List<string>();
        if (!yet.Bool("tesvik_kapsaminda")) eksikler.Add("yeterlilik teşvik kapsamında değil");
        // The first-exam rule is passed true as AyarBool's default and the mandatory-profession
        // rule false, so each applies or not according to that default when its setting is absent.
        if (AyarBool(app, "tesvik_ilk_sinav_sarti", true) && !ilkSinav) eksikler.Add("ilk sınavı değil");
        if (AyarBool(app, "tesvik_belge_zorunlu_sarti", false)
            && !yet.Bool("belge_zorunlu_meslek"))
            eksikler.Add("belge zorunlu meslek değil");
        // A missing nationality or birth date stops evaluation before the nationality list is
        // checked: any reason already found gives uygun_degil with those reasons, otherwise
        // kontrol_edilecek is returned so the case is judged again once identity data is complete.
        var uyruk = M(aday["uyruk"]);
        if (uyruk.Length == 0 || M(aday["dogum_tarihi"]).Length == 0)
            return new(eksikler.Count > 0 ? "uygun_degil" : "kontrol_edilecek",
                eksikler.Count > 0 ? "Uygun değil: " + string.Join(", ", eksikler) + "."
                : "Uyruk ya da doğum tarihi eksik; kimlik bilgisi tamamlanınca yeniden değerlendirilir.");
        // The allowed list falls back to "tc" and is matched exactly after trimming, so the
        // setting "tc, kktc" accepts kktc but not KKTC, since Contains on strings is
        // case-sensitive.
        if (!M(AyarMetin(app, "tesvik_uyruklar", "tc")).Split(',', StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim()).Contains(uyruk))
            eksikler.Add("aday uyruğu teşvik kapsamında değil");
        if (eksikler.Count > 0) return new("uygun_degil", "Uygun değil: " + string.Join(", ", eksikler) + ".");
        // The first-exam suffix depends only on ilkSinav, so it appears even when the first-exam
        // rule is switched off.
        return new("uygun", "Teşvik koşulları sağlanıyor" + (ilkSinav ? " (ilk sınav)." : "."));
    }

    /// <summary>
    /// True when the candidate has no decided (basarili or basarisiz) result in any unit of this
    /// qualification from another application on or before the reference date; excluding basvuruId
    /// keeps an application's own results from counting, and BasvuruOnce passes 0 for a new one. An
    /// empty date falls back to Tr.Bugun().
    /// </summary>
    public static bool IlkSinav(Uygulama app, long aday, long yet, long basvuruId, string basvuruTarihi)
    {
        return app.Db.DegerTam(
            "SELECT COUNT(*) FROM `sonuc` s JOIN `birim` b ON b.`id` = s.`birim_id` "
            + "WHERE s.`aday_id` = ? AND b.`yeterlilik_id` = ? AND s.`basvuru_id` <> ? "
            + "AND s.`sonuc` IN ('basarili','basarisiz') AND s.`sinav_tarihi` <= ?",
            aday, yet, basvuruId, basvuruTarihi.Length > 0 ? basvuruTarihi : Tr.Bugun()) == 0L;
    }
    // ---------------------------------------------------------------------
    // Evrak durumu — evraklardan hesaplanır
    //   · Zorunlu evrak reddedilmiş                 → reddedildi
    //   · Zorunlu evrakların tamamı onaylı + geçerli → tamam
    //   · Aksi halde (bekliyor / yüklendi / eksik / süresi bitmiş) → eksik
    // ---------------------------------------------------------------------
    public static string EvrakDurumu(IEnumerable<Kayit> evraklar, string sinavTarihi)
    {
        var zorunlu = evraklar.Where(e => e.Bool("zorunlu")).ToList();
        if (zorunlu.Any(e => e.Metin("durum") == "reddedildi")) return "reddedildi";
        // Without this check an empty mandatory list would pass All below and read as tamam; a
        // rejected mandatory document has already won above even if every other one is approved.
        if (zorunlu.Count == 0) return "eksik";
        return zorunlu.All(e => e.Metin("durum") == "onaylandi" && EvrakGecerli(e, sinavTarihi)) ? "tamam" : "eksik";
    }

    /// <summary>
    /// A document with no end date is valid; otherwise its end date must be on or after the exam
    /// date (Tr.Bugun() when empty). The comparison is ordinal, so it follows time order only when
    /// both values use the same fixed-width, year-first text form.
    /// </summary>
    public static bool EvrakGecerli(Kayit e, string sinavTarihi)
        => M(e["gecerlilik_bitis"]).Length == 0
           || string.CompareOrdinal(M(e["gecerlilik_bitis"]), sinavTarihi.Length > 0 ? sinavTarihi : Tr.Bugun()) >= 0;

    // ---------------------------------------------------------------------
    // Onay eksikleri: ön koşullar + evraklar + ödeme özeti
    // ---------------------------------------------------------------------
    public static List<string> OnayEksikleri(Uygulama app, Kayit k, IEnumerable<Kayit> evraklar)
    {
        // Returns readable blocking reasons, and BasvuruOnce refuses approval while any remain,
        // joining them with " · ".
        var eksik = new List<string>();
        // Same reference date as BasvuruOnce, so document expiry here agrees with the evrak_durumu
        // computed there.
        var tarih = M(k["tercih_tarih"]).Length > 0 ? M(k["tercih_tarih"]) : M(k["basvuru_tarihi"]);
        // on_kosul_uygun is set by BasvuruOnce before this runs, and exactly one reason is chosen:
        // age below minimum when both age and qualification are known (age 17 against 18),
        // otherwise an unmarked declaration, otherwise a missing birth date; a null age with no
        // declaration therefore reports the declaration.
        if (!k.Bool("on_kosul_uygun"))
        {
            var yet = app.Bul("yeterlilik", k.Tam("yeterlilik_id"));
            var yas = k.TamVeyaNull("yas");
            eksik.Add(yas != null && yet != null && yas < yet.Tam("asgari_yas")
                ? "Aday sınav tarihinde " + N(yas.Value) + " yaşında; asgari yaş " + N(yet.Tam("asgari_yas")) + "."
                : (!k.Bool("on_kosul_beyan")
                    ? "Ön koşulların sağlandığı işaretlenmemiş."
                    : "Adayın doğum tarihi girilmemiş (yaş denetlenemiyor)."));
        }
        // Each mandatory row that is not approved adds a reason, quoting red_gerekcesi when
        // rejected; approved rows that expire before the reference date are listed too. Labels
        // come from EvrakAdlari, falling back to the raw code.
        foreach (var zo in evraklar.Where(e => e.Bool("zorunlu")))
        {
            var ad = EvrakAdlari.TryGetValue(zo.Metin("evrak_turu"), out var l) ? l : zo.Metin("evrak_turu");
            if (zo.Metin("durum") != "onaylandi")
                eksik.Add(ad + ": " + (zo.Metin("durum") == "reddedildi"
                    ? "reddedildi (" + zo.Metin("red_gerekcesi") + ")" : "onaylanmadı"));
            else if (!EvrakGecerli(zo, tarih))
                eksik.Add(ad + ": geçerliliği sınav tarihinden önce bitiyor (" + Tr.TarihBicim(zo["gecerlilik_bitis"]) + ")");
        }
        // An empty checklist blocks approval on its own, matching EvrakDurumu which returns eksik
        // for it.
        if (!evraklar.Any(e => e.Bool("zorunlu"))) eksik.Add("Evrak kontrol listesi boş.");
        if (!k.Bool("sozlesme_imzali")) eksik.Add("Belgelendirme sözleşmesi imzalanmamış.");
        // The payment rule is skipped when the incentive status is uygun and for firms with
        // faturali_calisir = 1. The outstanding amount is rounded to 2 places: toplam 1200,
        // tahsil_edilen 1000, silinen_alacak 0 leaves 200 and blocks approval.
        if (AyarBool(app, "pesin_tahsilat_sarti", true) && M(k["tesvik_uygunluk"]) != "uygun")
        {
            // firma_id 0 or empty means no firm, so no invoiced-firm exemption applies.
            var faturali = k.Tam("firma_id") > 0
                && app.Db.DegerTam("SELECT `faturali_calisir` FROM `firma` WHERE `id` = ?", k.Tam("firma_id")) == 1L;
            var kalan = Yuvarla(k.Ondalik("toplam") - k.Ondalik("tahsil_edilen") - k.Ondalik("silinen_alacak"), 2);
            if (!faturali && kalan > decimal.Zero)
                eksik.Add("Sınav ücretinden " + Tr.ParaBicim(kalan, "₺") + " tahsil edilmemiş.");
        }
        return eksik;
    }
    // ---------------------------------------------------------------------
    // Yazma öncesi: iş kuralı denetimi + hesaplanan alanlar
    // ---------------------------------------------------------------------
    public static Kayit BasvuruOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // Pre-write hook: checks business rules, fills derived fields on k and returns it,
        // stopping the save with Hata or DogrulamaHatasi. The order matters: fees, age,
        // prerequisite and incentive are set before OnayEksikleri reads them, and evrak_durumu is
        // set before the status is normalised.
        var aday = app.Bul("aday", k.Tam("aday_id")) ?? throw new Hata("Aday bulunamadı.");
        var yet = app.Bul("yeterlilik", k.Tam("yeterlilik_id")) ?? throw new Hata("Ulusal yeterlilik bulunamadı.");
        // 0 for a new application; the "id <> ?" filters in the queries below use it so the record
        // being edited never conflicts with itself.
        var eskiId = eski?.Id ?? 0L;
        var rol = Rol(app);
        // BasvuruSonra and BasvuruDurumYaz wrap their own saves in Bayrakla with this flag name,
        // so those saves skip the role restrictions and the manual-status ban below.
        var sistem = Sistem(app) || Bayrak("sistem_basvuru");

        // Başvuruyu adayın kendisi (portal), kurum temsilcisi ya da personel açar.
        if (!sistem && rol == "aday")
        {
            // For a candidate the channel is forced to portal and a new application starts at
            // evrak_bekliyor whatever status was submitted; a disallowed status change is quietly
            // reverted to the stored status rather than rejected.
            if (aday.Id != KullaniciAdayi(app))
                throw new Hata("Yalnızca kendi adınıza başvuru yapabilirsiniz.");
            k["kanal"] = "portal";
            if (eski == null) k["durum"] = "evrak_bekliyor";
            // Aday durumu değiştiremez; yalnızca taslak ya da evrak bekleyen başvurusunu iptal edebilir.
            else if (k.Metin("durum") != eski.Metin("durum")
                     && !(k.Metin("durum") == "iptal"
                          && (eski.Metin("durum") == "taslak" || eski.Metin("durum") == "evrak_bekliyor")))
                k["durum"] = eski.Metin("durum");
        }
        else if (!sistem && rol == "kurum_temsilcisi")
        {
            // A representative may act only for candidates of their own firm; the firm and channel
            // are forced, and every status change is reverted, with no cancellation exception like
            // the one candidates get.
            var firma = KullaniciKurumu(app);
            if (aday.Tam("firma_id") != firma) throw new Hata("Yalnızca kendi kurumunuzun adayları için başvuru yapabilirsiniz.");
            k["firma_id"] = firma;
            k["kanal"] = "kurum_toplu";
            if (eski == null) k["durum"] = "evrak_bekliyor";
            else if (k.Metin("durum") != eski.Metin("durum")) k["durum"] = eski.Metin("durum");
        }
        // Staff entries without a firm inherit the candidate's firm, which then drives the
        // discount lookup and the invoiced-firm exemption in OnayEksikleri.
        if (Cevir.Bos(k["firma_id"]) && aday.Tam("firma_id") > 0) k["firma_id"] = aday.Tam("firma_id");

        // The qualification may change only while the stored status is taslak, evrak_bekliyor or
        // evrak_tamam.
        if (eski != null && eski.Tam("yeterlilik_id") != yet.Id &&
            eski.Metin("durum") is not ("taslak" or "evrak_bekliyor" or "evrak_tamam"))
            throw new Hata("Oturuma atanmış ya da sonuçlanmış başvurunun yeterliliği değiştirilemez.");
        // Captured after the role adjustments above; it is normalised further below and written
        // back into k only at the end.
        var durum = k.Metin("durum");
        var tur = k.Metin("basvuru_turu");

        // Belge geçmişine karşı denetim
        if (tur == "ilk_belge" && (eski == null || eski.Metin("basvuru_turu") != tur)
            && app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `aday_id` = ? AND `yeterlilik_id` IN (SELECT `id` FROM `yeterlilik` WHERE `uy_kodu` = ?) AND `durum` = 'gecerli' AND (`basvuru_id` IS NULL OR `basvuru_id` <> ?)",
                aday.Id, yet.Metin("uy_kodu"), eskiId) > 0)
            throw new Hata("Adayın bu yeterlilikte geçerli belgesi var; 'ilk belge' başvurusu açılamaz. Belge yenileme ya da kapsam genişletme seçin.");
        // The duplicate check runs only when the target status is not in AcikOlmayanDurumlar, and
        // the query treats every stored status other than tamamlandi and iptal as open.
        if (!Array.Exists(AcikOlmayanDurumlar, d => d == durum))
        {
            var acik = app.Db.Satir("SELECT `basvuru_no` FROM `basvuru` WHERE `aday_id` = ? AND `yeterlilik_id` = ? AND `durum` NOT IN ('tamamlandi','iptal') AND `id` <> ?",
                aday.Id, yet.Id, eskiId);
            if (acik != null) throw new Hata("Adayın bu yeterlilikte açık başvurusu var: " + acik.Metin("basvuru_no") + ". Aynı yeterlilik için ikinci başvuru açılamaz.");
        }
        // If no previous certificate is given, the most recently issued one is taken from any
        // qualification sharing this uy_kodu, whatever its durum; a result of 0 means none was
        // found and the save stops.
        if (tur == "belge_yenileme" && Cevir.Bos(k["onceki_belge_id"]))
        {
            var once = app.Db.DegerTam("SELECT `id` FROM `belge` WHERE `aday_id` = ? AND `yeterlilik_id` IN (SELECT `id` FROM `yeterlilik` WHERE `uy_kodu` = ?) ORDER BY `duzenleme_tarihi` DESC LIMIT 1", aday.Id, yet.Metin("uy_kodu"));
            if (once == 0) throw new Hata("Belge yenileme başvurusu için adayın önceki belgesi bulunamadı.");
            k["onceki_belge_id"] = once;
        }
        // Birim
        var birimler = Birimler(app, yet.Id);
        decimal brut;
        // eksik_birim_tamamlama always forces unit scope. The price is then the sum of the
        // selected units' fees: A1 at 500 and B2 at 700 give brut 1200.
        if (k.Metin("kapsam") == "birim" || tur == "eksik_birim_tamamlama")
        {
            k["kapsam"] = "birim";
            // All unknown codes are reported together; unit codes are compared through Tr.TrBuyuk,
            // and the stored list is rewritten through KodMetni.
            var kodlar = Kodlar(k["secilen_birimler"]);
            if (kodlar.Count == 0) throw new DogrulamaHatasi("secilen_birimler", "Birim bazlı başvuruda en az bir birim kısa kodu yazın (ör. A1, B2).");
            var bilinmiyor = kodlar.Where(c => !birimler.Any(b => Tr.TrBuyuk(b.Metin("kisa_kod")) == c)).ToList();
            if (bilinmiyor.Count > 0) throw new DogrulamaHatasi("secilen_birimler", "Bu yeterlilikte olmayan birim: " + string.Join(", ", bilinmiyor) + ".");
            k["secilen_birimler"] = KodMetni(kodlar);
            brut = birimler.Where(b => kodlar.Contains(Tr.TrBuyuk(b.Metin("kisa_kod")))).Sum(b => b.Ondalik("birim_ucreti"));
        }
        else
        {
            // Full scope clears any leftover selection so the stored units cannot contradict the
            // full exam fee.
            k["secilen_birimler"] = null;
            brut = yet.Ondalik("sinav_ucreti_tam");
        }
        // Ödeme özeti
        var indirimYuzde = k.Tam("firma_id") > 0
            ? app.Db.DegerOndalik("SELECT COALESCE(`indirim_yuzde`,0) FROM `firma` WHERE `id` = ?", k.Tam("firma_id")) : decimal.Zero;
        k["brut_ucret"] = Yuvarla(brut, 2);
        k["indirim"] = Yuvarla(brut * indirimYuzde / 100, 2);
        // The qualification's own VAT rate wins when it is not null; otherwise the sector setting
        // is used with 20 as its fallback.
        k["kdv_orani"] = yet["kdv_orani"] ?? app.SektorAyarOndalik("kdv_orani", 20);
        // tahsil_edilen is seeded to zero only on create; on update the value in k is used as it
        // stands for kalan.
        if (eski == null) k["tahsil_edilen"] ??= decimal.Zero;
        k["silinen_alacak"] ??= decimal.Zero;
        // Worked example: brut 1000 with a 10% firm discount gives indirim 100 and tutar 900; at
        // 20% VAT kdv is 180 and toplam 1080; with 500 collected and nothing written off, kalan is
        // 580.
        var tutar = k.Ondalik("brut_ucret") - k.Ondalik("indirim");
        var kdv = Yuvarla(tutar * Cevir.Ondalik(k["kdv_orani"]) / 100, 2);
        k["net_ucret"] = tutar; k["kdv"] = kdv; k["toplam"] = tutar + kdv;
        // Overpayment is clamped so kalan never goes below zero.
        k["kalan"] = Math.Max(Yuvarla(k.Ondalik("toplam") - k.Ondalik("tahsil_edilen") - k.Ondalik("silinen_alacak"), 2), decimal.Zero);
        // Yaş (sınav tarihinde) + ön koşul onayı
        var tarih = M(k["tercih_tarih"]).Length > 0 ? M(k["tercih_tarih"]) : M(k["basvuru_tarihi"]);
        // Age is taken at the preferred exam date, or the application date when none is set; an
        // unknown age leaves on_kosul_uygun at 0.
        var yas = Yas(aday["dogum_tarihi"], tarih);
        k["yas"] = yas;
        // Needs a known age at least asgari_yas plus the declaration, so age 18 against a minimum
        // of 18 passes.
        k["on_kosul_uygun"] = yas != null && yas >= yet.Tam("asgari_yas") && k.Bool("on_kosul_beyan") ? 1 : 0;
        // Teşvik
        var ilk = IlkSinav(app, aday.Id, yet.Id, eskiId, M(k["basvuru_tarihi"]));
        // First-exam status uses the application date, not the preferred exam date used for age
        // and document validity.
        k["ilk_sinav_mi"] = ilk ? 1 : 0;
        // The incentive is judged again on every save, so changed settings take effect at the next
        // write; its status decides the payment exemption in OnayEksikleri.
        var tesvik = Tesvik(app, k.Bool("tesvik_talep"), yet, aday, ilk);
        k["tesvik_uygunluk"] = tesvik.Durum; k["tesvik_aciklama"] = tesvik.Aciklama;
        // Evrak durumu kayıttan hesaplanır
        var aktifKalemler = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("basvuru", eski.Id));
        // One rejected row without a reason stops the whole save.
        foreach (var kalem in aktifKalemler)
            if (kalem.Metin("durum") == "reddedildi" && M(kalem["red_gerekcesi"]).Length == 0)
            {
                var ad = EvrakAdlari.TryGetValue(kalem.Metin("evrak_turu"), out var l) ? l : "Evrak";
                throw new Hata(ad + ": reddedilen evrakta red gerekçesi zorunludur.");
            }
        // Overwritten on every save, so any submitted evrak_durumu is ignored.
        k["evrak_durumu"] = EvrakDurumu(aktifKalemler, tarih);

        // Sistemin kendiliğinden ilerlettiği durumlar elle seçilemez.
        if (!sistem && Array.Exists(SistemDurumlari, d => d == durum)
            && durum != eski?.Metin("durum"))
            throw new Hata("'" + BasvuruDurumAdi(durum) + "' durumu oturum, sonuç ve karar kayıtlarından kendiliğinden gelir; elle seçilemez.");
        // Evrak süreci: evraklar tamam ve sözleşme imzalıysa "evrak_tamam", değilse "evrak_bekliyor".
        if (durum is "evrak_bekliyor" or "evrak_tamam")
            durum = k.Metin("evrak_durumu") == "tamam" && k.Bool("sozlesme_imzali") ? "evrak_tamam" : "evrak_bekliyor";
        // Onay: yetkili rol; ön koşullar + evraklar + ödeme özeti tam olmalı
        if (durum == "onaylandi"
            && eski?.Metin("durum") != "onaylandi"
            && !Bayrak("sistem_basvuru"))
        {
            // Runs only on a transition into onaylandi; Sistem(app) alone does not skip it, only
            // the sistem_basvuru flag does.
            if (!RolMu(app, "belgelendirme_sorumlusu"))
                throw new Hata("Başvuruyu yalnızca sınav ve belgelendirme sorumlusu onaylayabilir.");
            var eksikler = OnayEksikleri(app, k, aktifKalemler);
            if (eksikler.Count > 0) throw new Hata("Başvuru onaylanamaz: " + string.Join(" · ", eksikler));
        }
        // İptal
        if (durum == "iptal" && M(k["iptal_gerekcesi"]).Length == 0) throw new DogrulamaHatasi("iptal_gerekcesi", "İptal gerekçesi yazın.");
        // Locked results block only the move into iptal; an application already cancelled can
        // still be saved.
        if (durum == "iptal" && eski != null && eski.Metin("durum") != "iptal"
            && app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ? AND `kilitli` = 1", eski.Id) > 0L)
            throw new Hata("Kilitli sınav sonucu olan başvuru iptal edilemez.");
        // Writes back the normalised status, which may differ from what was submitted.
        k["durum"] = durum;
        return k;
    }

    // ---------------------------------------------------------------------
    // Sonra: durum kayıtları, zorunlu evrak iskeleti
    // ---------------------------------------------------------------------
    public static string BasvuruDurumAdi(string d) => d switch
    {
        "taslak" => "Taslak", "evrak_bekliyor" => "Evrak bekliyor", "evrak_tamam" => "Evrak tamam",
        "onaylandi" => "Onaylandı", "oturuma_atandi" => "Oturuma atandı", "sinava_girdi" => "Sınava girdi",
        "sonuclandi" => "Sonuçlandı", "karar_verildi" => "Karar verildi", "belge_talep_edildi" => "Belge talep edildi",
        "tamamlandi" => "Tamamlandı", "iptal" => "İptal", _ => d,
    };

    /// <summary>
    /// Post-write hook: seeds mandatory document rows on creation, stamps reviewers, promotes
    /// pending rows that have a file, and logs any status change.
    /// </summary>
    public static void BasvuruSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Evrak iskeleti: başvurunun zorunlu evrak listesi (ilk yazma)
        var yeterlilik = app.Bul("yeterlilik", k.Tam("yeterlilik_id"));
        // Reads the stored rows after the write, so the checks below see what was just saved.
        var kalemler = app.Kalemler("basvuru", k.Id);
        var olusturulan = new List<Kayit>();
        // Only on creation, and only for types not already present, so repeated codes do not
        // produce duplicate rows.
        if (eski == null && yeterlilik != null)
            foreach (var tur in ZorunluEvraklar(yeterlilik))
                if (!kalemler.Any(e => e.Metin("evrak_turu") == tur))
                    olusturulan.Add(new Kayit { ["evrak_turu"] = tur, ["zorunlu"] = 1, ["durum"] = "bekliyor" });
        // Karara bağlanan evraka kontrol eden ve zamanı yazılır; dosyası gelen bekleyen evrak 'yuklendi' olur
        foreach (var evrak in kalemler)
        {
            // Each row gets only the fields it needs; the reviewer is stamped only while
            // kontrol_eden is empty, so later edits keep the first reviewer and time.
            var guncel = new Kayit();
            if (evrak.Metin("durum") is "onaylandi" or "reddedildi" && Cevir.Bos(evrak["kontrol_eden"]))
            {
                guncel["kontrol_eden"] = app.Kimlik.KullaniciId;
                guncel["kontrol_zamani"] = Tr.Simdi();
            }
            // A pending row that has a file moves to yuklendi through a direct Db.Guncelle,
            // outside BasvuruOnce.
            if (evrak.Metin("durum") == "bekliyor" && M(evrak["dosya"]).Length > 0) guncel["durum"] = "yuklendi";
            if (guncel.Count > 0) app.Db.Guncelle("basvuru_evrak", guncel, evrak.Id);
        }
        if (olusturulan.Count > 0)
        {
            // Rows are read again so the direct updates above are included, and the new skeleton
            // rows are appended; the save runs under sistem_basvuru with DenetimsizSecenek and an
            // empty field record, so BasvuruOnce treats it as a system save.
            var tumu = app.Kalemler("basvuru", k.Id).Concat(olusturulan).ToList();
            Bayrakla("sistem_basvuru", () => app.Kaydet("basvuru", new Kayit(), k.Id, tumu, KaydetSecenek.DenetimsizSecenek));
        }
        // Durum hareketi
        if (eski != null && eski.Metin("durum") != k.Metin("durum"))
            app.KayitEkle("basvuru_durum", "basvuru", k.Id, k.Metin("basvuru_no") + ": " + BasvuruDurumAdi(eski.Metin("durum")) + " → " + BasvuruDurumAdi(k.Metin("durum")));
    }

    /// <summary>
    /// Sums links from four tables in one query; any link blocks deletion, and the message points
    /// to cancellation instead.
    /// </summary>
    public static void BasvuruSilOnce(Kayit k, Uygulama app)
    {
        if (app.Db.DegerTam("SELECT (SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ?) + (SELECT COUNT(*) FROM `oturum_aday` WHERE `basvuru_id` = ?) + (SELECT COUNT(*) FROM `tahsilat` WHERE `basvuru_id` = ?) + (SELECT COUNT(*) FROM `karar` WHERE `basvuru_id` = ?)", k.Id, k.Id, k.Id, k.Id) > 0)
            throw new Hata("Başvuruya bağlı oturum, sonuç, tahsilat ya da karar var; silinemez. İptal edin.");
    }
    // Sonuç/karar olaylarının otomatik durum güncellemesi (sistem_basvuru bayrağıyla)
    public static void BasvuruDurumYaz(Uygulama app, long basvuru, string durum)
    {
        // Does nothing when the application is missing, already in the target status, or
        // cancelled, so result and decision events never move a cancelled application.
        var eski = app.Bul("basvuru", basvuru);
        if (eski == null || eski.Metin("durum") == durum || eski.Metin("durum") == "iptal") return;
        // Only durum is sent, under sistem_basvuru, so BasvuruOnce accepts the system-driven
        // statuses that users may not choose by hand.
        Bayrakla("sistem_basvuru", () => app.Kaydet("basvuru",
            new Kayit { ["durum"] = durum }, basvuru, null, KaydetSecenek.SessizSecenek));
    }
    // Belge yenileme zinciri: başvurudan üst başvurulara (en çok 20)
    public static List<long> Zincir(Uygulama app, long basvuru)
    {
        // Follows ust_basvuru_id upward starting with the given id; stops at 0, at an id already
        // seen, or after 20 entries, so a loop 7 → 4 → 7 gives [7, 4].
        var zincir = new List<long>();
        for (var id = basvuru; id > 0 && !zincir.Contains(id) && zincir.Count < 20;
             id = app.Db.DegerTam("SELECT COALESCE(`ust_basvuru_id`,0) FROM `basvuru` WHERE `id` = ?", id)) zincir.Add(id);
        return zincir;
    }

    // ---------------------------------------------------------------------
    // Tahsilat — iade ve toplam denetimi
    // ---------------------------------------------------------------------
    public static Kayit TahsilatOnce(Kayit k, Kayit? eski, Uygulama app)
    {
        // Refunds are also positive amounts, marked by the iade flag rather than a sign.
        if (k.Ondalik("tutar") <= decimal.Zero) throw new DogrulamaHatasi("tutar", "Tutar sıfırdan büyük olmalı.");
        if (k.Tam("basvuru_id") > 0)
        {
            var b = app.Bul("basvuru", k.Tam("basvuru_id")) ?? throw new Hata("Başvuru bulunamadı.");
            // The candidate always comes from the application and overrides any submitted value;
            // the firm is copied only for kurum_faturali payments that have none.
            k["aday_id"] = b.Tam("aday_id");
            if (Cevir.Bos(k["firma_id"]) && b.Tam("firma_id") > 0 && k.Metin("odeme_turu") == "kurum_faturali")
                k["firma_id"] = b.Tam("firma_id");
            if (k.Bool("iade"))
            {
                // The refund cap is the net amount collected for the application minus this row's
                // own stored amount, so editing a refund does not count itself: 1000 collected and
                // 300 refunded leave 700, and a refund of 800 is rejected.
                var tahsil = BasvuruTahsil(app, b.Id, eski?.Id ?? 0L);
                if (k.Ondalik("tutar") > tahsil) throw new Hata("İade tutarı başvurudan tahsil edilen tutarı (" + Tr.ParaBicim(tahsil, "₺") + ") aşamaz.");
            }
        }
        var odemeTuru = k.Metin("odeme_turu");
        // Teşvik fonu ödemeleri başvuruya değil, hak edişe bağlanır
        if (odemeTuru == "tesvik_fon")
        {
            // Fund payments are detached from application and candidate, so BasvuruTahsil does not
            // count them toward an application.
            if (Cevir.Bos(k["tesvik_hakedis_id"]))
                throw new DogrulamaHatasi("tesvik_hakedis_id", "Teşvik fonu ödemesinde hak ediş dosyası seçilmelidir.");
            k["basvuru_id"] = null; k["aday_id"] = null;
        }
        else
        {
            // Other payments lose any settlement link and must point to an application or a firm.
            k["tesvik_hakedis_id"] = null;
            if (Cevir.Bos(k["basvuru_id"]) && Cevir.Bos(k["firma_id"]))
                throw new Hata("Tahsilat bir başvuruya ya da kuruma bağlanmalıdır.");
        }
        if (odemeTuru == "kurum_faturali" && Cevir.Bos(k["firma_id"])) throw new DogrulamaHatasi("firma_id", "Kurum faturalı ödemede kurum seçilmelidir.");
        // Fatura no varsa e-fatura durumu da kesilmiş demektir; fatura tarihi boşsa tahsilat tarihi alınır
        if (M(k["fatura_no"]).Length > 0 && k.Metin("efatura_durumu") == "kesilecek") k["efatura_durumu"] = "kesildi";
        if (M(k["fatura_no"]).Length > 0 && M(k["fatura_tarihi"]).Length == 0) k["fatura_tarihi"] = k["tarih"];
        return k;
    }

    // Bir başvurunun net tahsil edilen tutarı (iadeler eksiltir)
    public static decimal BasvuruTahsil(Uygulama app, long basvuru, long haric = 0L)
        => app.Db.DegerOndalik("SELECT COALESCE(SUM(CASE WHEN `iade` = 1 THEN -`tutar` ELSE `tutar` END),0) FROM `tahsilat` WHERE `basvuru_id` = ? AND `id` <> ?", basvuru, haric);
    // Tahsilat yazıldıktan sonra: bağlı başvurunun ve hak ediş dosyasının toplamları tazelenir
    public static void TahsilatSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // Both the new and the previous application are refreshed, so moving a payment updates
        // both totals; zero ids are skipped and Distinct avoids a double refresh. Settlement files
        // are handled the same way.
        foreach (var b in new[] { k.Tam("basvuru_id"), eski?.Tam("basvuru_id") ?? 0L }.Where(x => x > 0).Distinct())
            TahsilGuncelle(app, b);
        foreach (var h in new[] { k.Tam("tesvik_hakedis_id"), eski?.Tam("tesvik_hakedis_id") ?? 0L }.Where(x => x > 0).Distinct())
            HakedisOdemeGuncelle(app, h);
    }
}
