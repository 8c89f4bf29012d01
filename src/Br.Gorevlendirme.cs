/*
 * Supports staff assignment for exam sessions. AktarimOlustur saves a batch of error-free transfer
 * rows, and the other methods build their answers from queries over sonuc, oturum, degerlendirici
 * and cikar_iliskisi. PersonelUygunluk gathers every blocking reason for one person in one role,
 * and an empty list means the person is eligible. TarafsizlikEngeli and RotasyonUyarisi give
 * separate conflict and rotation signals for the same session, and KapasiteHesapla limits how many
 * candidates a session can take. Dates throughout are compared as strings, and times are turned
 * into minutes by Dakika.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace JaltaLio;

public static partial class Br
{
    // ---------- MYK Belgesi Aktarım Sistemi ----------
    // Yalnız hatasız satırlar aktarılır; mükerrer satırlar teke indirilir ve her biri
    // "bekliyor" durumunda aktarım kalemi olarak kaydedilir.
    public static long AktarimOlustur(Uygulama app, string tur, IEnumerable<MykSatir> satirlar,
                                       string dosyaAdi)
    {
        // Rows are grouped by OturumId for sinav_bildirimi and by KararId otherwise; a group is
        // dropped if any of its rows has errors, so two rows for one decision, one of them faulty,
        // send neither.
        var secili = satirlar
            .GroupBy(s => tur == "sinav_bildirimi" ? s.OturumId : s.KararId) // mükerrer satırı teke indir
            .Where(g => g.All(s => s.Hatalar.Count == 0))   // yalnız tüm satırları tamam olanlar (hata _ile_ gönderilmiş kayıt olmaz)
            .Select(g => g.First())
            .ToList();
        // Throws rather than saving an empty batch.
        if (secili.Count == 0)
        {
            throw new Hata("Aktarılacak hatasız kayıt yok; önce hata listesindeki eksikleri tamamlayın.");
        }
        // Ids of 0 are stored as null, and for types other than sinav_bildirimi the candidate name
        // is appended to kayit_no.
        var kalemler = secili.Select(s => new Kayit
        {
            ["oturum_id"] = s.OturumId > 0 ? s.OturumId : null,
            ["karar_id"] = s.KararId > 0 ? s.KararId : null,
            ["kayit_no"] = s.KayitNo + (s.AdayAdi.Length > 0 && tur != "sinav_bildirimi" ? " · " + s.AdayAdi : string.Empty),
            ["durum"] = "bekliyor",
        }).ToList();
        // Returns whatever Kaydet returns for the new header, which carries the type, Tr.Bugun()
        // and the file name.
        return app.Kaydet("aktarim", new Kayit
        {
            ["tur"] = tur,
            ["tarih"] = Tr.Bugun(),
            ["dosya_adi"] = dosyaAdi,
        }, null, kalemler, null);
    }

    // ---------- Değerlendirici tutarlılık sapması ----------
    // Geçmiş başarı oranı (basarili/basarili+basarisiz, P1 ve P2) yeterlilik kurum
    // ortalamasından sapan değerlendirici. Pencere <asgari_aday ise uyarı üretmez.
    public static List<Sapma> DegerlendiriciSapmalari(Uygulama app, string? bas = null, string? bit = null)
    {
        // Without bounds, the window runs from twelve months before Tr.Bugun() up to Tr.Bugun().
        bas ??= AyEkle(Tr.Bugun(), -12);
        bit ??= Tr.Bugun();
        // esik is in percentage points; asgari is the minimum number of decided P1/P2 results a
        // person needs before a warning can appear.
        int esik = AyarTam(app, "sapma_esik_puan", 20);     // puan
        int asgari = AyarTam(app, "sapma_asgari_aday", 30);
        // Kişi-yeterlilik kırılımı
        var satirlar = app.Db.Satirlar(
            "SELECT s.`degerlendirici_id`, b.`yeterlilik_id`, " +
            "SUM(CASE WHEN s.`sonuc` = 'basarili' THEN 1 ELSE 0 END) AS `ok`, " +
            "SUM(CASE WHEN s.`sonuc` = 'basarisiz' THEN 1 ELSE 0 END) AS `red` " +
            "FROM `sonuc` s JOIN `birim` b ON b.`id` = s.`birim_id` " +
            "WHERE s.`bilesen` IN ('P1','P2') AND s.`sinav_tarihi` >= ? AND s.`sinav_tarihi` <= ? " +
            "AND s.`degerlendirici_id` IS NOT NULL GROUP BY s.`degerlendirici_id`, b.`yeterlilik_id`",
            bas, bit);
        // Yeterlilik kurum karşılaştırması
        var kurum = satirlar.GroupBy(r => r.Tam("yeterlilik_id")).ToDictionary(
            g => g.Key,
            g =>
            {
                // The institution figure pools counts across evaluators rather than averaging
                // their rates: 8 of 10 and 2 of 10 give 10/20 = 0.5.
                long topOk = g.Sum(x => x.Tam("ok")), topRed = g.Sum(x => x.Tam("red"));
                return topOk + topRed == 0 ? 0m : (decimal)topOk / (topOk + topRed);
            });
        return satirlar.Select(r =>
            {
                int ok = (int)r.Tam("ok"), red = (int)r.Tam("red");
                decimal oran = ok + red == 0 ? 0m : (decimal)ok / (ok + red);
                decimal ort = kurum.TryGetValue(r.Tam("yeterlilik_id"), out var o) ? o : 0m;
                // Deviation in points rounded to one decimal: 80% against an average of 50% gives
                // +30, which is above esik 20, yet with only 10 decided results against asgari 30
                // no warning is raised.
                decimal fark = Yuvarla((oran - ort) * 100m, 1);
                return new Sapma(r.Tam("degerlendirici_id"), PersonelAdi(app, r.Tam("degerlendirici_id")),
                    r.Tam("yeterlilik_id"), app.GorunumAdi("yeterlilik", r.Tam("yeterlilik_id")),
                    ok, red, Yuvarla(oran * 100m, 1), Yuvarla(ort * 100m, 1), fark,
                    Math.Abs(fark) > esik && ok + red >= asgari);
            })
            .OrderByDescending(s => s.Uyari)
            .ThenByDescending(s => Math.Abs(s.Fark))
            .ToList();
    }

    // ---------- Personel başarı oranı (son 12 ay) ----------
    public static decimal? PersonelBasariOrani(Uygulama app, long personel)
    {
        // Counts only P1/P2 results from twelve months back, with no upper date bound.
        var r = app.Db.Satir(
            "SELECT SUM(CASE WHEN `sonuc` = 'basarili' THEN 1 ELSE 0 END) AS `ok`, " +
            "SUM(CASE WHEN `sonuc` IN ('basarili','basarisiz') THEN 1 ELSE 0 END) AS `n` " +
            "FROM `sonuc` WHERE `degerlendirici_id` = ? AND `bilesen` IN ('P1','P2') AND `sinav_tarihi` >= ?",
            personel, AyEkle(Tr.Bugun(), -12));
        long n = r?.Tam("n") ?? 0;
        // Null when there are no decided results, so no division by zero; 9 passes out of 12 give
        // 75.0.
        return n == 0 ? null : Yuvarla((decimal)r!.Tam("ok") / n * 100m, 1);
    }

    // ---------- Görev alanları ----------
    public static string GorevAdi(string alan)
        => alan switch
        {
            "degerlendirici_id" => "Değerlendirici",
            "ikinci_degerlendirici_id" => "İkinci değerlendirici",
            "gozetmen_id" => "Gözetmen",
            "sinav_sorumlusu_id" => "Sınav sorumlusu",
            _ => alan,
        };

    /// <summary>
    /// Both evaluator fields map to degerlendirici, and every other field, including unknown ones,
    /// maps to sinav_sorumlusu.
    /// </summary>
    public static string GorevKodu(string alan)
        => alan switch { "degerlendirici_id" or "ikinci_degerlendirici_id" => "degerlendirici", "gozetmen_id" => "gozetmen", _ => "sinav_sorumlusu" };

    // ---------- Oturum kapasitesi (sınav yerinden) ----------
    // Eş zamanlı aday kapasitesi = min(teorik kapasite; istasyon × tur; oturum kapasitesi).
    // Performans tur süresi = performans_sure_dk × bileşen çarpanı (P1_P2=2).
    public static KapasiteBilgisi KapasiteHesapla(Uygulama app, Kayit k, bool alanDahil = true)
    {
        // Collects each limit that applies and returns the smallest, with all of them joined in
        // the description.
        var yer = app.Bul("sinav_yeri", k.Tam("sinav_yeri_id"));
        var secenekler = new List<(int Deger, string Aciklama)>();
        string bilesen = k.Metin("bilesen");
        if (yer is not null && TeorikVar(bilesen))
        {
            secenekler.Add(((int)yer.Tam("teorik_kapasite"), "teorik kapasite " + N(yer.Tam("teorik_kapasite"))));
        }
        if (yer is not null && PerformansVar(bilesen))
        {
            // The window is in minutes, and round time adds each performance unit's minutes,
            // doubled for P1_P2. Window 240 with units of 30 and 20 (P1_P2) gives 70, so 3 rounds;
            // 4 stations then give 12. A negative window counts as 0, and with no round time the
            // capacity is the station count.
            int pencere = Dakika(k["bitis"]) - Dakika(k["baslangic"]);
            long turSure = OturumBirimleri(app, k)
                .Where(b => b.Bool("performans_var"))
                .Sum(b => b.Tam("performans_sure_dk") * (b.Metin("performans_bilesen") == "P1_P2" ? 2 : 1));
            int istasyon = (int)yer.Tam("performans_istasyon_sayisi");
            int tur = turSure > 0 ? Math.Max(0, pencere) / (int)turSure : istasyon;   // sığan tur sayısı
            int kap = turSure > 0 ? istasyon * tur : istasyon;
            secenekler.Add((kap, N(istasyon) + " istasyon × " + N(tur) + " tur (" + N(pencere) + " dk / aday başı " + N(turSure) + " dk)"));
        }
        // alanDahil = false leaves out the session's own kapasite so the place's limit alone can
        // be measured; 0 counts as unset.
        if (alanDahil && k.Tam("kapasite") > 0)
        {
            secenekler.Add(((int)k.Tam("kapasite"), "oturum kapasitesi " + N(k.Tam("kapasite"))));
        }
        // Returns 0 also when a place is set but the component has neither theory nor performance
        // and no session capacity is given.
        return secenekler.Count == 0
            ? new KapasiteBilgisi(0, "sınav yeri seçilmedi")
            : new KapasiteBilgisi(secenekler.MinBy(s => s.Deger).Deger, string.Join(" · ", secenekler.Select(s => s.Aciklama)));
    }

    // ---------- Uygunluk kuralları ----------
    // aktif + görev tanımı + yetkinlik + sözleşme bitişi + taahhüt tazeliği + saat çakışması
    // (aynı tarih + zaman örtüşmesi) + performans günlük aday yükü (tanımlı değilse azami 12).
    // gorev: "degerlendirici" | "gozetmen" | "sinav_sorumlusu" | "karar_verici" | "itiraz_komitesi".
    public static List<string> PersonelUygunluk(Uygulama app, long personel, string gorev,
        Kayit oturum, int adaySayisi, long oturumId = 0)
    {
        // Every reason is collected; the only early return is a missing person.
        var neden = new List<string>();
        var p = app.Bul("degerlendirici", personel);
        if (p is null)
        {
            neden.Add("personel bulunamadı");
            return neden;
        }
        string tarih = M(oturum["tarih"]);
        if (!p.Bool("aktif"))
        {
            neden.Add("aktif değil");
        }
        if (!Gorevli(p, gorev))
        {
            neden.Add(GorevAdiKod(gorev) + " görevi tanımlı değil");
        }
        if (gorev == "degerlendirici" && !Yetkin(app, personel, oturum.Tam("yeterlilik_id")))
        {
            neden.Add("bu yeterlilikte yetkin değil");
        }
        // A contract ending on the session day itself still passes; a missing end date is flagged
        // only for calisma_sekli sozlesmeli.
        if (M(p["sozlesme_bitis"]).Length > 0 && string.CompareOrdinal(M(p["sozlesme_bitis"]), tarih) < 0)
        {
            neden.Add("sözleşmesi " + Tr.TarihBicim(p["sozlesme_bitis"]) + " tarihinde bitiyor");
        }
        if (M(p["sozlesme_bitis"]).Length == 0 && p.Metin("calisma_sekli") == "sozlesmeli")
        {
            neden.Add("sözleşme bitiş tarihi girilmemiş");
        }
        // Taahhüt tazeliği 12 ay.
        foreach ((string kolon, string ad) in new[] { ("gizlilik_taahhut_tarihi", "gizlilik taahhüdü"),
                                                      ("tarafsizlik_taahhut_tarihi", "tarafsızlık taahhüdü") })
        {
            // Each commitment must exist, and its date plus 12 months must not fall before the
            // session date.
            string t = M(p[kolon]);
            if (t.Length == 0)
            {
                neden.Add(ad + " yok");
            }
            else if (string.CompareOrdinal(AyEkle(t, 12), tarih) < 0)
            {
                neden.Add(ad + " süresi dolmuş (" + Tr.TarihBicim(t) + ")");
            }
        }
        // Saat çakışması: aynı tarih + aralık örtüşmesi; bu oturum ve iptal edilenler hariç.
        int bas = Dakika(oturum["baslangic"]), bit = Dakika(oturum["bitis"]);
        // Same-day, non-cancelled sessions other than this one in which the person appears; the
        // list is reused for the daily load check.
        var ayniGun = app.Db.Satirlar(
            "SELECT `id`, `oturum_no`, `baslangic`, `bitis`, `bilesen`, `katilimci_sayisi`, `degerlendirici_id`, `ikinci_degerlendirici_id` FROM `oturum` WHERE `tarih` = ? AND `durum` <> 'iptal' AND `id` <> ? AND " + PersonelOturumSql(personel, ""), tarih, oturumId);
        foreach (var s in ayniGun)
        {
            // Overlap is half-open, so a session ending at 10:00 does not clash with one starting
            // at 10:00.
            if (bas < Dakika(s["bitis"]) && Dakika(s["baslangic"]) < bit)
            {
                neden.Add(s.Metin("oturum_no") + " ile saat çakışması (" + s.Metin("baslangic") + "–" + s.Metin("bitis") + ")");
            }
        }
        // Günlük azami performans adayı: aynı gün birinci ya da ikinci değerlendirici olduğu
        // performans oturumlarının katılımcıları + bu oturumun adayları.
        if (gorev == "degerlendirici" && PerformansVar(oturum.Metin("bilesen")))
        {
            // Load counts same-day performance sessions in which the person is first or second
            // evaluator; 8 booked plus 6 new candidates give 14, above the default limit of 12.
            long dolu = ayniGun
                .Where(s => PerformansVar(s.Metin("bilesen")) && (s.Tam("degerlendirici_id") == personel || s.Tam("ikinci_degerlendirici_id") == personel))
                .Sum(s => s.Tam("katilimci_sayisi"));
            long gunlukAzami = p.Tam("gunluk_azami_aday") > 0 ? p.Tam("gunluk_azami_aday") : 12;
            if (dolu + adaySayisi > gunlukAzami)
            {
                neden.Add("günlük aday yükü " + N(dolu + adaySayisi) + " > " + N(gunlukAzami));
            }
        }
        return neden;
    }

    public static string GorevAdiKod(string gorev)
        => gorev switch { "degerlendirici" => "Değerlendirici", "gozetmen" => "Gözetmen",
            "sinav_sorumlusu" => "Sınav sorumlusu", "karar_verici" => "Karar verici",
            "itiraz_komitesi" => "İtiraz komitesi", _ => gorev };

    // Tarafsızlık: personelin oturum adaylarıyla, adayların firmalarıyla ya da kurum içi
    // firmayla bakış süresi (varsayılan 24 ay) içinde çıkar ilişkisi var mı?
    public static (bool Engel, string Mesaj) TarafsizlikEngeli(Uygulama app, long personel,
        Kayit oturum, IEnumerable<long> adaylar)
    {
        // Firms come from the candidates plus the in-house firm of the session; with neither there
        // is nothing to check.
        var adayIds = adaylar.Where(a => a > 0).Distinct().ToList();
        var firmaIds = new List<long>();
        if (adayIds.Count > 0)
        {
            firmaIds.AddRange(app.Db.KolonTam(
                "SELECT DISTINCT `firma_id` FROM `aday` WHERE `firma_id` IS NOT NULL AND `id` IN (" +
                string.Join(",", adayIds.Select(_ => "?")) + ")", adayIds));
        }
        if (oturum.Tam("kurum_ici_firma_id") > 0)
        {
            firmaIds.Add(oturum.Tam("kurum_ici_firma_id"));   // kurum içi sınavın firması
        }
        if (adayIds.Count == 0 && firmaIds.Count == 0)
        {
            return (false, string.Empty);
        }
        // Open-ended relations (null or empty bitis) and those ending on or after the session date
        // minus tarafsizlik_bakis_ay (default 24) count; one ended 30 months earlier is ignored.
        string bakis = AyEkle(M(oturum["tarih"]).Length > 0 ? M(oturum["tarih"]) : Tr.Bugun(),
            -AyarTam(app, "tarafsizlik_bakis_ay", 24));
        var kurallar = new List<string>();
        if (adayIds.Count > 0)
        {
            // The numeric ids are written into the SQL text, and candidate and firm conditions are
            // ORed so either kind of match counts.
            kurallar.Add("c.`aday_id` IN (" + string.Join(",", adayIds) + ")");
        }
        if (firmaIds.Count > 0)
        {
            kurallar.Add("c.`firma_id` IN (" + string.Join(",", firmaIds.Distinct()) + ")");
        }
        var satirlar = app.Db.Satirlar(
            "SELECT c.`iliski_turu`, c.`aday_id`, c.`firma_id`, c.`bitis` FROM `cikar_iliskisi` c " +
            "WHERE c.`degerlendirici_id` = ? AND (c.`bitis` IS NULL OR c.`bitis` = '' OR c.`bitis` >= ?) " +
            "AND (" + string.Join(" OR ", kurallar) + ")", personel, bakis);
        if (satirlar.Count == 0)
        {
            return (false, string.Empty);
        }
        // Each match is named by candidate when aday_id is set, otherwise by firm, followed by the
        // relation type label.
        string ayrintilar = string.Join("; ", satirlar.Select(s =>
            (s.Tam("aday_id") > 0 ? AdayAdi(app, s.Tam("aday_id")) : app.GorunumAdi("firma", s.Tam("firma_id"))) + " — " +
            app.Goster("cikar_iliskisi", "iliski_turu", s["iliski_turu"])));
        return (true, PersonelAdi(app, personel) + ": " + ayrintilar);
    }

    // Rotasyon: aynı kurum içi firmanın son oturumlarının hepsini aynı değerlendirici yaptıysa uyarı.
    public static bool RotasyonUyarisi(Uygulama app, long personel, Kayit oturum, long oturumId)
    {
        // Applies only to in-house sessions with a person chosen.
        long firma = oturum.Tam("kurum_ici_firma_id");
        if (firma == 0L || personel == 0L)
        {
            return false;   // kurum içi değilse karşılaştırma yok
        }
        // The threshold is at least 2 (default 3); the latest non-cancelled sessions of the same
        // firm up to this date are read, excluding this one. The warning needs that many sessions,
        // all led by this person as first evaluator.
        int esik = Math.Max(2, AyarTam(app, "rotasyon_esik", 3));
        var son = app.Db.Satirlar(
            "SELECT `degerlendirici_id` FROM `oturum` WHERE `kurum_ici_firma_id` = ? AND `durum` <> 'iptal' " +
            "AND `id` <> ? AND `tarih` <= ? ORDER BY `tarih` DESC, `id` DESC LIMIT " + N(esik),
            firma, oturumId, M(oturum["tarih"]));
        return son.Count >= esik && son.All(s => s.Tam("degerlendirici_id") == personel);
    }

    // Kalemlerin adayları: aday_id yoksa başvurudan çözülür.
    public static List<long> OturumAdaylari(Uygulama app, IEnumerable<Kayit> kalemler)
        => kalemler.Select(s => s.Tam("aday_id") > 0 ? s.Tam("aday_id")
                : app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", s.Tam("basvuru_id")))
            .Where(a => a > 0).Distinct().ToList();
}
