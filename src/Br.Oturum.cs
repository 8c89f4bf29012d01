/*
 * Validates and completes an oturum record, then carries its effects into related rows. OturumOnce
 * works on the submitted record k, compared with the stored eski, and throws Hata or
 * DogrulamaHatasi at the first broken rule. The checks cover role limits, status moves, times,
 * yetki and place, unit codes, MYK notification state, assigned basvuru rows, capacity, staff
 * duties, impartiality, rotation, attendance and missing results; on success it returns k with
 * derived fields filled. OturumSonra reads the rows stored under k.Id, so the record and its rows
 * must already be persisted; it updates row numbering, basvuru statuses, automatic results, result
 * locks and log entries. BeklenenBilesenler decides which birim/bilesen pairs each basvuru needs,
 * and both EksikSonuclar and OtomatikSonuclar use it, so an automatic result fills exactly the
 * pair the lock check would report.
 */
using CY.Veri;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaLio;

public static partial class Br
{
    /// <summary>Oturumu kurallara göre doğrular, zincirleri yazar, MYK bildirim durumunu kurar.</summary>
    public static Kayit OturumOnce(Kayit k, Kayit? eski, Uygulama app, List<Kayit>? kalemler)
    {
        // Both lookups throw Hata when the referenced row is missing, so every later check can use
        // yet and yer without null tests.
        var yet = app.Bul("yeterlilik", k.Tam("yeterlilik_id")) ?? throw new Hata("Ulusal yeterlilik bulunamadı.");
        var yer = app.Bul("sinav_yeri", k.Tam("sinav_yeri_id")) ?? throw new Hata("Sınav yeri bulunamadı.");
        // eskiId is 0 for a new record. It is passed on to later staff and rotation checks, and
        // the missing-result check near the end runs only when it is above 0.
        var eskiId = eski?.Id ?? 0;
        var durum = k.Metin("durum");

        // Değerlendirici yalnızca görevli olduğu oturumda durum ilerletebilir; diğer alanlar korunur.
        if (!Sistem(app) && Rol(app) == "degerlendirici")
        {
            var personel = KullaniciPersoneli(app);
            if (eski is null) throw new Hata("Değerlendirici yeni oturum açamaz.");
            // Membership is tested against the Gorevler columns of the stored eski, not of k. A
            // submitted change to the duty columns therefore cannot grant access to a session.
            if (!Gorevler.Any(g => eski.Tam(g) == personel))
                throw new Hata("Yalnızca görevli olduğunuz oturumda işlem yapabilirsiniz.");
            // Every listed field and each Gorevler column is copied back from eski, so anything
            // submitted for them is dropped. Only durum and the unlisted fields keep the submitted
            // values.
            foreach (var alan in new[]{"yeterlilik_id","sinav_yeri_id","tarih","baslangic","bitis","bilesen","kapsanan_birimler","kapasite","kurum_ici_firma_id","myk_bildirim_durumu","myk_bildirim_tarihi","rotasyon_gerekcesi"}.Concat(Gorevler))
                k[alan] = eski[alan];
            // Three outcomes are allowed: keep the current durum, or move to yapildi or
            // sonuc_girildi. For example, planlandi → iptal throws, while planlandi → yapildi
            // passes.
            if (durum != "yapildi" && durum != "sonuc_girildi" && durum != eski.Metin("durum"))
                throw new Hata("Değerlendirici oturumu yalnızca 'yapıldı' ve 'sonuçlar kilitlendi' durumuna geçirebilir.");
        }
        // Once the stored durum is sonuc_girildi or kapandi, only those two values are accepted
        // unless app.Kimlik.Yonetici is set. For example, kapandi → sonuc_girildi passes, but
        // kapandi → yapildi throws.
        if (eski is not null && (eski.Metin("durum") is "sonuc_girildi" or "kapandi") && durum is not "sonuc_girildi" and not "kapandi" && !app.Kimlik.Yonetici)
            throw new Hata("Sonuçları kilitlenmiş oturum yeniden açılamaz; düzeltme itiraz kaydı üzerinden yapılır.");

        // Because the test uses <=, equal start and end minutes also fail.
        if (Dakika(k["bitis"]) <= Dakika(k["baslangic"]))
            throw new DogrulamaHatasi("bitis", "Bitiş saati başlangıçtan sonra olmalı.");
        // An iptal record skips the yetki, place and unit checks, so it can be cancelled even
        // after the yetki has lapsed.
        if (durum != "iptal")
        {
            // Yetki ve uygun sınav yeri denetimi.
            if (yet.Metin("yetki_durumu") != "yetkili")
                throw new Hata("Kuruluşun bu yeterlilikteki yetkisi '" + app.Goster("yeterlilik", "yetki_durumu", yet["yetki_durumu"]) + "'; oturum açılamaz.");
            // The two dates are compared as text with CompareOrdinal, which orders them correctly
            // only when both use the same year-first, fixed-width form. An empty yetki_bitis means
            // there is no end limit.
            if (M(yet["yetki_bitis"]).Length > 0 && string.CompareOrdinal(M(k["tarih"]), M(yet["yetki_bitis"])) > 0)
                throw new Hata("Oturum tarihi yetki bitişinden (" + Tr.TarihBicim(yet["yetki_bitis"]) + ") sonra olamaz.");
            if (!YerUygun(app, yer.Id, yet.Id))
                throw new Hata(yer.Metin("ad") + " bu yeterlilik için uygun sınav yerleri arasında değil (sınav yeri kartındaki uygun yeterlilikler).");
            // Each code from Kodlar is matched against the TrBuyuk form of every birim kisa_kod of
            // this yeterlilik, and Birimler is queried again for each code. Codes with no match
            // are collected so the error can list them all.
            var yabanci = Kodlar(k["kapsanan_birimler"]).Where(c => !Birimler(app, yet.Id).Any(b => Tr.TrBuyuk(b.Metin("kisa_kod")) == c)).ToList();
            if (yabanci.Count > 0)
                throw new DogrulamaHatasi("kapsanan_birimler", "Bu yeterlilikte olmayan birim: " + string.Join(", ", yabanci) + ".");
            // The list is stored again through KodMetni, or as null when it has no codes.
            k["kapsanan_birimler"] = Kodlar(k["kapsanan_birimler"]) is { Count: > 0 } kodlar ? KodMetni(kodlar) : null;
        }

        // MYK bildirim son günü oturum tarihinden ayardaki iş günü kadar önce; sonuç giriş son günü
        // ayardaki gün kadar sonra.
        k["myk_bildirim_son_tarih"] = IsGunuGeri(app, M(k["tarih"]), AyarTam(app, "myk_bildirim_gun", 10));
        k["sonuc_giris_son"] = Tr.TarihEkle(M(k["tarih"]), AyarTam(app, "sonuc_giris_gun", 3), "day");

        // Bildirim durumu: bildirilmiş oturumdaki değişiklik ya da iptal yeniden bildirilmelidir.
        var bildirim = k.Metin("myk_bildirim_durumu");
        // An empty status becomes bildirilecek, so every new record starts as not yet notified.
        if (bildirim.Length == 0) bildirim = "bildirilecek";
        // A re-notification is needed when all of these hold: the stored status is bildirildi or
        // degisiklik_bildirildi, the submitted status equals it, the record is not iptal, and at
        // least one of the five fields differs by Cevir.AyniMi. For example, moving a bildirildi
        // session to another yer gives degisiklik_bildirilecek. If the user changed the status
        // themselves, this rule is skipped.
        if (eski is not null && (eski.Metin("myk_bildirim_durumu") is "bildirildi" or "degisiklik_bildirildi")
            && bildirim == eski.Metin("myk_bildirim_durumu")
            && durum != "iptal"
            && (new[] { "tarih", "sinav_yeri_id", "baslangic", "bitis", "degerlendirici_id" }
                .Where(a => !Cevir.AyniMi(eski[a], k[a])).ToList()) is { Count: > 0 })
        {
            bildirim = "degisiklik_bildirilecek";
            app.Bildir("uyari", "Oturum MYK'ya bildirildikten sonra değişti; değişiklik bildirimi yapılmalı.");
        }
        // Cancelling a session that was already notified overrides any submitted status with
        // iptal_bildirilecek. A record already stored as iptal does not trigger this again.
        if (durum == "iptal" && eski is not null && eski.Metin("durum") != "iptal"
            && eski.Metin("myk_bildirim_durumu") is "bildirildi" or "degisiklik_bildirildi")
            bildirim = "iptal_bildirilecek";
        k["myk_bildirim_durumu"] = bildirim;
        // The date is stamped only when myk_bildirim_tarihi is empty, so a date typed by hand is
        // kept.
        if (bildirim is "bildirildi" or "degisiklik_bildirildi" or "iptal_bildirildi" && M(k["myk_bildirim_tarihi"]).Length == 0)
            k["myk_bildirim_tarihi"] = Tr.Bugun();
        // The check runs only on the move into onaylandi; a record already stored as onaylandi is
        // not checked again.
        if (durum == "onaylandi" && eski?.Metin("durum") != "onaylandi" && bildirim is not ("bildirildi" or "degisiklik_bildirildi"))
            throw new Hata("MYK'ya bildirilmemiş oturum onaylanamaz (son bildirim günü " + Tr.TarihBicim(k["myk_bildirim_son_tarih"]) + ").");

        // Atanan adaylar: gelen kalemler, yoksa kayıtlı kalemler.
        var hedef = kalemler ?? (eski is null ? new List<Kayit>() : app.Kalemler("oturum", eski.Id));
        var onceki = eski is null ? new HashSet<long>() : app.Kalemler("oturum", eski.Id).Select(s => s.Tam("basvuru_id")).ToHashSet();
        var gorulen = new HashSet<long>();
        foreach (var s in hedef)
        {
            var b = app.Bul("basvuru", s.Tam("basvuru_id")) ?? throw new Hata("Atanan başvuru bulunamadı.");
            // HashSet.Add returns false on a repeat, so the second row with the same basvuru_id
            // throws.
            if (!gorulen.Add(b.Id)) throw new Hata(b.Metin("basvuru_no") + " bu oturuma iki kez eklenmiş.");
            if (b.Tam("yeterlilik_id") != yet.Id) throw new Hata(b.Metin("basvuru_no") + " başka bir yeterliliğe ait.");
            // Only newly added rows must be in onaylandi, oturuma_atandi or sinava_girdi.
            if (!onceki.Contains(b.Id) && b.Metin("durum") is not ("onaylandi" or "oturuma_atandi" or "sinava_girdi"))
                throw new Hata(b.Metin("basvuru_no") + " onaylı değil (" + BasvuruDurumAdi(b.Metin("durum")) + "); yalnızca onaylı başvurular oturuma atanır.");
        }
        // The count is taken from hedef even for iptal, so it always matches the rows being saved.
        k["katilimci_sayisi"] = hedef.Count;

        if (durum != "iptal")
        {
            // Kapasite: aday sayısı kapasiteyi geçemez. Boş bırakılırsa hesaplanan kapasite konur.
            var sinir = KapasiteHesapla(app, k, false);
            // A blank or non-positive kapasite takes sinir.Sinir, and a larger one is rejected.
            // For example, with Sinir 12: blank gives 12, 15 throws, and 10 with 11 rows throws at
            // the next check.
            if (k.Tam("kapasite") <= 0) k["kapasite"] = sinir.Sinir;
            else if (k.Tam("kapasite") > sinir.Sinir) throw new DogrulamaHatasi("kapasite", "Kapasite hesaplanan sınırdan (" + N(sinir.Sinir) + ": " + sinir.Aciklama + ") büyük olamaz.");
            if (hedef.Count > k.Tam("kapasite"))
                throw new Hata("Kapasite aşıldı: " + N(hedef.Count) + " aday, sınır " + N(k.Tam("kapasite")) + " (" + sinir.Aciklama + ").");
        }

        // Performans bileşeninde beklenen video sayısı: istasyon sayısı, yoksa aday sayısı (yerdeki istasyon sınırıyla).
        if (PerformansVar(k.Metin("bilesen")))
        {
            // The value is computed only when not already positive, so an entered figure is kept.
            if (k.Tam("video_beklenen") <= 0)
            {
                // Distinct positive istasyon_no values decide the count. For example, rows with 1,
                // 1 and 2 give 2. With no station numbers, 8 rows and a place limit of 5 give 5.
                var istasyonlu = hedef.Select(s => s.Tam("istasyon_no")).Where(x => x > 0).Distinct().Count();
                k["video_beklenen"] = istasyonlu > 0 ? istasyonlu : Math.Min(hedef.Count, (int)yer.Tam("performans_istasyon_sayisi"));
            }
        }
        else k["video_beklenen"] = 0;

        // The ??= only fills a null value; the branch below overwrites it whenever the staff
        // checks run.
        k["tarafsizlik_kontrolu"] ??= "temiz";
        // When the stored durum is sonuc_girildi or kapandi, the duty, impartiality and rotation
        // checks below are skipped.
        var tamamlandi = eski is not null && eski.Metin("durum") is "sonuc_girildi" or "kapandi";
        if (durum != "iptal" && !tamamlandi)
        {
            // Görev ayrımı: aynı kişi aynı oturumda iki görev alamaz.
            var gorevli = Gorevler.Where(g => k.Tam(g) > 0).Select(g => (g, no: k.Tam(g))).ToList();
            // Grouping the column/person pairs by person id finds the first person who holds two
            // duty columns.
            var yinelenen = gorevli.GroupBy(x => x.no).FirstOrDefault(g => g.Count() > 1);
            if (yinelenen is not null) throw new Hata(PersonelAdi(app, yinelenen.Key) + " aynı oturumda iki görev alamaz (" + string.Join(", ", yinelenen.Select(x => GorevAdi(x.g))) + ").");
            // From onaylandi onward a degerlendirici_id is required.
            if (durum is "onaylandi" or "yapildi" or "sonuc_girildi" && k.Tam("degerlendirici_id") == 0)
                throw new DogrulamaHatasi("degerlendirici_id", "Onaylı oturumda değerlendirici atanmış olmalı.");
            var atamaHata = new List<string>();
            foreach (var (g, no) in gorevli)
            {
                // PersonelUygunluk runs only for new records, for a changed person in that column,
                // or when tarih, baslangic, bitis or the row count differs from eski. Problems
                // from all columns are collected before a single throw.
                var degisti = eski is null || eski.Tam(g) != no || !Cevir.AyniMi(eski["tarih"], k["tarih"])
                    || !Cevir.AyniMi(eski["baslangic"], k["baslangic"]) || !Cevir.AyniMi(eski["bitis"], k["bitis"])
                    || hedef.Count != eski.Tam("katilimci_sayisi");
                if (!degisti) continue;
                var sorunlar = PersonelUygunluk(app, no, GorevKodu(g), k, hedef.Count, eskiId);
                if (sorunlar.Count > 0) atamaHata.Add(GorevAdi(g) + " " + PersonelAdi(app, no) + ": " + string.Join(", ", sorunlar));
            }
            if (atamaHata.Count > 0) throw new Hata("Personel ataması uygun değil — " + string.Join(" · ", atamaHata));
            // Tarafsızlık: görevli personelin oturumdaki adaylarla çıkar ilişkisi var mı?
            var adaylar = OturumAdaylari(app, hedef);
            var ihlal = new List<string>();
            foreach (var (_, no) in gorevli)
            {
                var (engel, tarafsizlik) = TarafsizlikEngeli(app, no, k, adaylar);
                if (engel) ihlal.Add(tarafsizlik);
            }
            if (ihlal.Count > 0) throw new Hata("Tarafsızlık engeli (çıkar ilişkisi): " + string.Join(" · ", ihlal) + ". Adayı başka oturuma taşıyın ya da personeli değiştirin.");
            // Aynı kurumun son oturumlarında da aynı değerlendirici görevliyse rotasyon gerekçesi istenir.
            if (RotasyonUyarisi(app, k.Tam("degerlendirici_id"), k, eskiId))
            {
                // Under a rotation warning, saving requires a rotasyon_gerekcesi, and the record
                // is then marked uyari.
                if (M(k["rotasyon_gerekcesi"]).Length == 0)
                    throw new DogrulamaHatasi("rotasyon_gerekcesi", "Bu kurumun son " + N(AyarTam(app, "rotasyon_esik", 3)) + " oturumunda da aynı değerlendirici görev aldı; rotasyon gerekçesi yazın.");
                k["tarafsizlik_kontrolu"] = "uyari";
                k["tarafsizlik_aciklama"] = "Rotasyon: aynı kurumda art arda aynı değerlendirici (gerekçeli).";
            }
            else
            {
                // When the checks pass without a rotation warning, any earlier marking is reset,
                // including an engel status set by CikarSonra.
                k["tarafsizlik_kontrolu"] = "temiz";
                k["tarafsizlik_aciklama"] = null;
            }
        }
        // This applies to yapildi, sonuc_girildi and kapandi whenever tarih sorts after
        // Tr.Bugun(), including records that were already completed.
        if (durum is "yapildi" or "sonuc_girildi" or "kapandi" && string.CompareOrdinal(M(k["tarih"]), Tr.Bugun()) > 0)
            throw new Hata("Henüz tarihi gelmemiş oturum yapıldı olarak işaretlenemez.");
        // Yoklama: sonuçlar kilitlenirken her adayın yoklaması alınmış olmalı.
        if (durum == "sonuc_girildi" && eski?.Metin("durum") != "sonuc_girildi")
        {
            // Rows whose yoklama is empty or bekleniyor are collected. The name comes from the
            // row's aday_id, or from basvuru when that id is 0.
            var cevapsiz = hedef.Where(s => s.Metin("yoklama") is "" or "bekleniyor")
                .Select(s => AdayAdi(app, s.Tam("aday_id") > 0 ? s.Tam("aday_id") : app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", s.Tam("basvuru_id")))).ToList();
            if (cevapsiz.Count > 0) throw new Hata("Yoklaması alınmamış aday var: " + string.Join(", ", cevapsiz) + ".");
            // Eksik sonuç: gelen adayların sonucu girilmemiş bileşenleri.
            if (eskiId > 0)
            {
                // Coverage is judged by the submitted k, but sonuc rows are read under eskiId.
                // Only the first 8 entries are listed, with … added when there are more.
                var eksik = EksikSonuclar(app, k, eskiId, hedef);
                if (eksik.Count > 0) throw new Hata("Sonucu girilmemiş bileşen var: " + string.Join(" · ", eksik.Take(8)) + (eksik.Count > 8 ? " …" : string.Empty));
            }
        }
        return k;
    }

    /// <summary>Bir oturumda hangi adayın hangi birimi hangi sonucu vermesi gerekiyor, girilmemiş olanlar.</summary>
    public static List<string> EksikSonuclar(Uygulama app, Kayit oturum, long oturumId, IEnumerable<Kayit> satirlar)
    {
        // Only rows with yoklama geldi or gec_kaldi count. A pair is reported when it has no sonuc
        // row with a non-null sonuc, in the form "name — kisa_kod bilesen".
        var liste = new List<string>();
        foreach (var s in satirlar.Where(s => s.Metin("yoklama") is "geldi" or "gec_kaldi"))
            foreach (var (b, bil) in BeklenenBilesenler(app, oturum, s.Tam("basvuru_id")))
                if (app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `birim_id` = ? AND `bilesen` = ? AND `sonuc` IS NOT NULL",
                    oturumId, s.Tam("basvuru_id"), b.Id, bil) == 0)
                    liste.Add(AdayAdi(app, app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", s.Tam("basvuru_id"))) + " — " + b.Metin("kisa_kod") + " " + bil);
        return liste;
    }

    /// <summary>Bir başvurunun oturumda değerlendirileceği birimler — tümü ya da seçilmiş olanlar.</summary>
    public static List<Kayit> BasvuruBirimleri(Uygulama app, Kayit basvuru)
    {
        // Any kapsam other than birim returns every birim of the yeterlilik. For birim, codes are
        // matched in TrBuyuk form, so an empty secilen_birimler gives an empty list.
        var tum = Birimler(app, basvuru.Tam("yeterlilik_id"));
        if (basvuru.Metin("kapsam") != "birim") return tum;
        var kod = Kodlar(basvuru["secilen_birimler"]);
        return tum.Where(b => kod.Contains(Tr.TrBuyuk(b.Metin("kisa_kod")))).ToList();
    }

    /// <summary>Bir başvuru için oturumda girilmesi beklenen birim-bileşen çiftleri.</summary>
    public static List<(Kayit Birim, string Bilesen)> BeklenenBilesenler(Uygulama app, Kayit oturum, long basvuruId)
    {
        var basvuru = app.Bul("basvuru", basvuruId);
        // A missing basvuru yields an empty list, so callers add nothing for it.
        if (basvuru is null) return new List<(Kayit, string)>();
        var basvuruBirimleri = BasvuruBirimleri(app, basvuru).Select(x => x.Id).ToHashSet();
        var liste = new List<(Kayit, string)>();
        // A pair is kept only when the unit is both on the session and in the basvuru scope, and
        // the bilesen is one the session's bilesen value covers according to OturumKapsar.
        foreach (var b in OturumBirimleri(app, oturum).Where(x => basvuruBirimleri.Contains(x.Id)))
            foreach (var bil in GerekliBilesenler(b).Where(x => OturumKapsar(oturum.Metin("bilesen"), x)))
                liste.Add((b, bil));
        return liste;
    }

    /// <summary>Oturum atama/durum değişiklikleri: aday bilgisi, sıra, başvuru durumları, sonuç kilidi, kayıt.</summary>
    public static void OturumSonra(Kayit k, Kayit? eski, Uygulama app)
    {
        // The rows are read once and used by both loops. Positions count from 1 over all rows, and
        // a row is written only when aday_id or sira_no needs to change. For example, a third row
        // with sira_no 0 gets 3.
        var kalemler = app.Kalemler("oturum", k.Id);
        var sira = 0;
        foreach (var s in kalemler)
        {
            sira++;
            var y = new Kayit();
            var aday = app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", s.Tam("basvuru_id"));
            if (s.Tam("aday_id") != aday) y["aday_id"] = aday;
            if (s.Tam("sira_no") <= 0) y["sira_no"] = sira;
            if (y.Count > 0) app.Db.Guncelle("oturum_aday", y, s.Id);
        }

        var durum = k.Metin("durum");
        if (durum != "iptal")
        {
            foreach (var s in kalemler)
            {
                var b = app.Bul("basvuru", s.Tam("basvuru_id"));
                if (b is null) continue;
                // A basvuru still in onaylandi becomes oturuma_atandi when it is on a session that
                // is not iptal.
                if (b.Metin("durum") == "onaylandi") BasvuruDurumYaz(app, b.Id, "oturuma_atandi");
                // The basvuru is read again because the line above may just have changed it. A
                // present candidate can therefore go onaylandi → oturuma_atandi → sinava_girdi in
                // one pass.
                if (durum is "yapildi" or "sonuc_girildi" or "kapandi" && s.Metin("yoklama") is "geldi" or "gec_kaldi"
                    && app.Bul("basvuru", b.Id)?.Metin("durum") is "onaylandi" or "oturuma_atandi")
                    BasvuruDurumYaz(app, b.Id, "sinava_girdi");
                // Absent (gelmedi) candidates get girmedi and ihrac candidates get gecersiz for
                // each expected pair, so the lock check does not report them.
                if (durum is "yapildi" or "sonuc_girildi" or "kapandi" && s.Metin("yoklama") is "gelmedi" or "ihrac")
                    OtomatikSonuclar(app, k, b, s.Metin("yoklama") == "gelmedi" ? "girmedi" : "gecersiz");
            }
        }
        // Etkin oturumu kalmayan başvurular yeniden onaylı duruma döner.
        foreach (var basvuruId in app.Db.KolonTam("SELECT `id` FROM `basvuru` WHERE `durum` = 'oturuma_atandi' AND `id` NOT IN (SELECT oa.`basvuru_id` FROM `oturum_aday` oa JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE o.`durum` <> 'iptal')"))
            BasvuruDurumYaz(app, basvuruId, "onaylandi");

        // Sonuçlar kilitlenince sonuç özetleri yazılır; etkin oturumu kalmayan başvurular sonuçlanır.
        if (durum == "sonuc_girildi" && eski?.Metin("durum") != "sonuc_girildi")
        {
            // This happens only on the move into sonuc_girildi. This session then no longer counts
            // as active, so a basvuru with no other planlandi, onaylandi or yapildi session moves
            // to sonuclandi.
            app.Db.Sorgu("UPDATE `sonuc` SET `kilitli` = 1 WHERE `oturum_id` = ?", k.Id);
            foreach (var s in kalemler)
            {
                SonucOzetiYaz(app, s.Tam("basvuru_id"));
                var aktif = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum_aday` oa JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE oa.`basvuru_id` = ? AND o.`durum` IN ('planlandi','onaylandi','yapildi')", s.Tam("basvuru_id"));
                var basvuru = app.Bul("basvuru", s.Tam("basvuru_id"));
                if (aktif == 0 && basvuru?.Metin("durum") is "oturuma_atandi" or "sinava_girdi")
                    BasvuruDurumYaz(app, basvuru.Id, "sonuclandi");
            }
            // The log text records how many sonuc rows this session has at lock time.
            app.KayitEkle("sonuc_kilidi", "oturum", k.Id, k.Metin("oturum_no") + ": sonuçlar kilitlendi (" + N(app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `oturum_id` = ?", k.Id)) + " kayıt).");
        }
        // A status change is logged with display names from app.Goster for the old and new values.
        if (eski is not null && eski.Metin("durum") != durum)
            app.KayitEkle("oturum_durum", "oturum", k.Id, k.Metin("oturum_no") + ": " + app.Goster("oturum", "durum", eski["durum"]) + " → " + app.Goster("oturum", "durum", durum));
    }

    /// <summary>Gelmeyen ya da usulsüz adaya oturumdaki bileşenler otomatik sonuçlanır (eksik sonuç kilidi açmasın).</summary>
    public static void OtomatikSonuclar(Uygulama app, Kayit oturum, Kayit basvuru, string sonuc)
    {
        // Any existing row for the pair, whatever its sonuc value, makes this loop skip it;
        // results are never overwritten.
        foreach (var (b, bil) in BeklenenBilesenler(app, oturum, basvuru.Id))
        {
            if (app.Db.DegerTam("SELECT `id` FROM `sonuc` WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `birim_id` = ? AND `bilesen` = ?",
                oturum.Id, basvuru.Id, b.Id, bil) > 0)
                continue;
            // The save runs inside Bayrakla("sistem_sonuc"), so Bayrak("sistem_sonuc") is true
            // while app.Kaydet runs. degerlendirici_id becomes null when the session has none.
            Bayrakla("sistem_sonuc", () => app.Kaydet("sonuc", new Kayit
            {
                ["basvuru_id"] = basvuru.Id,
                ["aday_id"] = basvuru.Tam("aday_id"),
                ["oturum_id"] = oturum.Id,
                ["birim_id"] = b.Id,
                ["bilesen"] = bil,
                ["sonuc"] = sonuc,
                ["degerlendirici_id"] = oturum.Tam("degerlendirici_id") > 0 ? oturum.Tam("degerlendirici_id") : null,
            }, null, null, KaydetSecenek.SessizSecenek));
        }
    }

    /// <summary>Sonucu olan oturum silinemez; boş oturum delik bırakmadan silinir.</summary>
    public static void OturumSilOnce(Kayit k, Uygulama app)
    {
        // The checks run in order: existing results, then durum, then assigned rows. An iptal
        // session with rows still cannot be deleted.
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `oturum_id` = ?", k.Id) > 0)
            throw new Hata("Oturumda sınav sonucu var; silinemez.");
        if (k.Metin("durum") is not ("planlandi" or "iptal"))
            throw new Hata("Yalnızca planlanan ya da iptal edilen oturum silinebilir.");
        if (app.Db.DegerTam("SELECT COUNT(*) FROM `oturum_aday` WHERE `oturum_id` = ?", k.Id) > 0)
            throw new Hata("Oturumda atanmış aday var; önce adayları çıkarın ya da oturumu iptal edin.");
    }
}
