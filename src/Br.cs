/*
 * Static helpers that read sector settings, do calendar and business-day arithmetic, parse
 * unit-code lists and format names and masked IDs, plus the before-save ("Once"), after-save
 * ("Sonra") and before-delete ("SilOnce") hooks for payments, certificates, archived videos,
 * destruction minutes and incentive claims. Before-save hooks fill derived fields on the incoming
 * record and reject it by throwing Hata or DogrulamaHatasi. After-save hooks update related rows,
 * write log entries with KayitEkle and clear the engine cache after direct Db writes. Some saves
 * run inside Bayrakla with a named flag that the matching before-save hook checks with Bayrak:
 * ImhaSonra uses "sistem_imha" for VideoOnce, and VideoDogrula uses "sistem_video". Dates travel
 * as text; several checks compare them ordinally, so they depend on the text format produced by T
 * and Tr.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CY.Veri;

namespace JaltaLio;

/// <summary>Ölçüm ve kural araçları — çalışma zamanı (tarih, süre, TCKN maskesi).</summary>
public static partial class Br
{
    /// <summary>
    /// Thin wrappers over the sector settings; AyarMetin also swaps a null setting for the given
    /// default, so callers never receive null.
    /// </summary>
    public static bool AyarBool(Uygulama app, string k, bool vars) => app.SektorAyarBool(k, vars);
    public static string AyarMetin(Uygulama app, string k, string vars = "") => app.SektorAyarMetin(k, vars) ?? vars;

    public static readonly string[] SistemDurumlari =
        ["oturuma_atandi", "sinava_girdi", "sonuclandi", "karar_verildi", "belge_talep_edildi", "tamamlandi"];
    public static readonly string[] AcikOlmayanDurumlar = ["tamamlandi", "iptal"];

    // ------------------------------------------------------------------ tarih / dakika ----

    /// <summary>Resmi tatiller "2026-01-01,2026-04-23" şekliyle ayardadır; karşılaştırma tarih metniyledir.</summary>
    public static HashSet<string> Tatiller(Uygulama app) =>
        new(AyarMetin(app, "resmi_tatiller").Split(new[] { ',', ';', '\n', '\r', ' ' },
                StringSplitOptions.RemoveEmptyEntries)
            .Select(x => Tr.TarihCoz(x.Trim()) is { } t ? T(t) : string.Empty)
            .Where(x => x.Length > 0),
            StringComparer.Ordinal);

    /// <summary>
    /// The holiday set holds strings formatted with T, so the day is formatted with T too before
    /// the lookup; a day counts as a working day only if it is a weekday and not in that set.
    /// </summary>
    public static bool IsGunuMu(DateTime t, HashSet<string> tatiller) =>
        t.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !tatiller.Contains(T(t));

    /// <summary>Verilen tarihten N iş günü geri sayar.</summary>
    public static string IsGunuGeri(Uygulama app, string tarih, int gun)
    {
        // An unparseable date gives an empty string rather than an exception.
        if (Tr.TarihCoz(tarih) is not { } t) return string.Empty;
        // The holiday list is parsed from settings once per call, not once per stepped day.
        var tatil = Tatiller(app);
        int sayac = 0;
        // The first step back happens before any check, so the start day itself never counts.
        // Example with no holidays: from a Monday with gun = 1, Sunday and Saturday are skipped
        // and Friday is returned. A gun of zero or less returns the start date unchanged.
        while (sayac < gun)
        {
            t = t.AddDays(-1);
            if (IsGunuMu(t, tatil)) sayac++;
        }

        return T(t);
    }

    /// <summary>
    /// A ile B arasındaki iş günü sayısı — işaretli: B ileride ise pozitif, geçmişse negatif.
    /// </summary>
    public static int IsGunuFarki(Uygulama app, string a, string b)
    {
        // If either date fails to parse the difference is 0, the same as for two equal dates.
        if (Tr.TarihCoz(a) is not { } x || Tr.TarihCoz(b) is not { } y) return 0;
        var tatil = Tatiller(app);
        // The range is walked from the earlier date upward in both directions, and the sign is
        // applied only at the end.
        int yon = y >= x ? 1 : -1;
        (DateTime alt, DateTime ust) = yon > 0 ? (x, y) : (y, x);
        int say = 0;
        // The lower bound is excluded and the upper bound included. Example: from a Friday to the
        // next Monday checks Saturday, Sunday and Monday, so the result is 1; with the dates
        // swapped it is -1.
        for (DateTime t = alt.AddDays(1); t <= ust; t = t.AddDays(1))
            if (IsGunuMu(t, tatil)) say++;
        return say * yon;
    }

    /// <summary>
    /// DateTime.AddMonths and AddYears clamp to the last valid day, so a month-end date can move to
    /// an earlier day number. An unparseable input gives an empty string.
    /// </summary>
    public static string AyEkle(object tarih, int ay)
        => Tr.TarihCoz(M(tarih)) is { } t ? T(t.AddMonths(ay)) : string.Empty;
    public static string YilEkle(object tarih, int yil)
        => Tr.TarihCoz(M(tarih)) is { } t ? T(t.AddYears(yil)) : string.Empty;

    public static int? Yas(object dogum, object tarih)
    {
        // A missing or unparseable reference date falls back to today from Saat.Bugun; only an
        // unparseable birth date gives null.
        var d = Tr.TarihCoz(M(dogum));
        var s = Tr.TarihCoz(M(tarih)) ?? Saat.Bugun;
        if (d is null) return null;
        int y = s.Year - d.Value.Year;
        // One year is taken off while the birthday has not yet been reached in the reference year.
        // Example: birth month 6 day 15 against reference month 6 day 14 gives the plain year
        // difference minus one.
        if (s.Month < d.Value.Month || (s.Month == d.Value.Month && s.Day < d.Value.Day)) y--;
        return y;
    }

    /// <summary>"09:30" gibi bir saat metnini dakikaya çevirir.</summary>
    public static int Dakika(object saat)
        => TimeSpan.TryParse(M(saat), Inv, out var t) ? (int)t.TotalMinutes : 0;
    /// <summary>
    /// Text shorter than 10 characters never counts as past. Otherwise the day part from Gun is
    /// compared ordinally with Tr.Bugun(), so today itself is not past.
    /// </summary>
    public static bool TarihGecti(object tarih) => M(tarih).Length >= 10 && string.CompareOrdinal(Gun(tarih), Tr.Bugun()) < 0;

    // -------------------------------------- kodlar / yeterlilik birimleri ----

    /// <summary>
    /// "101311019,0702008; 101311016" gibi kod listelerini yinelenmeden ayıklanmış
    /// büyük harf kod listesine çevirir.
    /// </summary>
    public static List<string> Kodlar(object metin)
        => M(metin).Split([',', ';', ' ', '\n'], StringSplitOptions.RemoveEmptyEntries)
            .Select(x => Tr.TrBuyuk(x.Trim()))
            .Where(x => x.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToList();

    public static string KodMetni(IEnumerable<string> kodlar) => string.Join(", ", kodlar);

    /// <summary>Bir yeterliliğin birimleri, sıra ve kısa koda göre.</summary>
    public static List<Kayit> Birimler(Uygulama app, long yeterlilik)
        => yeterlilik == 0 ? [] : app.Listele("birim", new() { ["yeterlilik_id"] = yeterlilik },
            "sira ASC, kisa_kod ASC");

    /// <summary>
    /// Bir birimin gerektirdiği sınav bileşenleri: teorik için T1, performans için P1
    /// ve gerekiyorsa P2.
    /// </summary>
    public static List<string> GerekliBilesenler(Kayit birim)
    {
        // Components are added in the fixed order T1, P1, P2.
        var sonuc = new List<string>();
        if (birim.Bool("teorik_var")) sonuc.Add("T1");
        if (birim.Bool("performans_var"))
        {
            sonuc.Add("P1");
            // P2 is only ever added together with P1, and only when performans_bilesen is exactly
            // "P1_P2".
            if (birim.Metin("performans_bilesen") == "P1_P2") sonuc.Add("P2");
        }

        return sonuc;
    }

    /// <summary>
    /// Any component other than "T1" (P1, P2 or anything unknown) is treated as a performance
    /// component.
    /// </summary>
    public static bool OturumKapsar(string oturumBileseni, string bilesen) => bilesen switch
    {
        "T1" => oturumBileseni is "teorik" or "teorik_ve_performans",
        _ => oturumBileseni is "performans" or "teorik_ve_performans",
    };

    public static bool PerformansVar(string oturumBileseni) => oturumBileseni is "performans" or "teorik_ve_performans";
    public static bool TeorikVar(string oturumBileseni) => oturumBileseni is "teorik" or "teorik_ve_performans";

    /// <summary>Oturumun kapsadığı yeterlilik birimleri — seçilen birim kodu yoksa hepsi.</summary>
    public static List<Kayit> OturumBirimleri(Uygulama app, Kayit oturum)
    {
        // A session with no usable yeterlilik_id gets an empty list, because Birimler returns []
        // for id 0.
        var birimler = Birimler(app, oturum.Tam("yeterlilik_id"));
        var kod = Kodlar(oturum["kapsanan_birimler"]);
        // Kodlar already upper-cases with Tr.TrBuyuk, so each unit's kisa_kod is upper-cased the
        // same way before matching. An empty or blank kapsanan_birimler selects every unit.
        return kod.Count == 0 ? birimler : [.. birimler.Where(b => kod.Contains(Tr.TrBuyuk(b.Metin("kisa_kod"))))];
    }

    // ------------------------------------------------------ aday / personel ----

    public static string AdayAdi(Uygulama app, long aday)
    {
        // An id of 0 shows a dash, and an id with no matching row shows "#" plus the formatted id.
        if (aday == 0) return "—";
        var k = app.Db.Satir("SELECT `ad`, `soyad` FROM `aday` WHERE `id` = ?", aday);
        // Trim drops the stray space left when either name part is empty.
        return k is null ? "#" + N(aday) : (k.Metin("ad") + " " + k.Metin("soyad")).Trim();
    }

    /// <summary>
    /// Follows the same dash and "#id" fallbacks as AdayAdi, reading the single ad_soyad column
    /// instead.
    /// </summary>
    public static string PersonelAdi(Uygulama app, long p)
        => p == 0 ? "—" : app.Db.DegerMetin("SELECT `ad_soyad` FROM `degerlendirici` WHERE `id` = ?", p) ?? "#" + N(p);

    /// <summary>TCKN ekranda tam gösterilmez — yıldızlardan sonra yalnız son dört hane okunur.</summary>
    public static string TcknMaske(string tckn)
        => string.IsNullOrEmpty(tckn) || tckn.Length < 4 ? "—" : "*******" + tckn[^4..];

    /// <summary>Adayın TCKN'si ya da yabancı kimlik numarası — uyruğa göre.</summary>
    public static string KimlikNo(Kayit aday)
        => aday.Metin("uyruk") == "yabanci" ? aday.Metin("yabanci_kimlik_no") : aday.Metin("tckn");

    // ------------------------------------------------------ belge üretimi ----

    public static readonly Dictionary<string, string> EvrakAdlari = new(StringComparer.Ordinal)
    {
        ["kimlik"] = "Kimlik fotokopisi",
        ["fotograf"] = "Vesikalık fotoğraf",
        ["diploma"] = "Diploma / öğrenim belgesi",
        ["isg_egitim"] = "İSG eğitim belgesi",
        ["saglik_raporu"] = "Sağlık raporu",
        ["deneyim_belgesi"] = "Deneyim / SGK belgesi",
        ["basvuru_formu"] = "İmzalı başvuru formu",
        ["sozlesme"] = "Belgelendirme sözleşmesi",
        ["diger"] = "Diğer",
    };
    // ----------------------------------------------------------- kapasite ----

    /// <summary>Kapasite sınırı ve açıklaması.</summary>
    public sealed record KapasiteBilgisi(int Sinir, string Aciklama);

    public static readonly string[] SinavBildirimBasliklari =
    [
        "Kuruluş kodu", "UY kodu", "Yeterlilik", "Revizyon", "Birim kodları", "Sınav türü",
        "Sınav tarihi", "Başlangıç", "Bitiş", "Sınav yeri", "İl", "İlçe", "Adres",
        "Değerlendirici TCKN", "Değerlendirici", "Aday sayısı", "Bildirim türü",
    ];
    public static readonly string[] SonucBasliklari =
    [
        "Kimlik no", "Ad", "Soyad", "Doğum tarihi", "UY kodu", "Birim kodu", "Bileşen",
        "Sınav tarihi", "Puan (%)", "Sonuç", "Karar no", "Karar tarihi",
    ];
    public static readonly string[] BelgeTalepBasliklari =
        ["Kimlik no", "Ad", "Soyad", "Doğum tarihi", "UY kodu", "Yeterlilik", "Seviye",
         "Başarılı birimler", "Karar no", "Karar tarihi", "Fotoğraf"];

    /// <summary>
    /// Session columns holding assigned staff ids. VideoOnce lets an evaluator add a video only if
    /// one of these columns equals the user's personnel id.
    /// </summary>
    public static readonly string[] Gorevler = ["degerlendirici_id", "ikinci_degerlendirici_id", "gozetmen_id", "sinav_sorumlusu_id"];
    static readonly string[] SonucAlanlari =
        ["sonuc", "soru_sayisi", "dogru_sayisi", "alinan_puan", "toplam_puan", "kritik_adim_basarisiz"];

    /// <summary>
    /// Culture-independent formatting and parsing, used by Dakika so time text parses the same on
    /// every machine.
    /// </summary>
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>
    /// Each thread lazily gets its own dictionary from flag name to an int, with ordinal keys.
    /// </summary>
    static readonly System.Threading.ThreadLocal<Dictionary<string, int>> Bayraklar =
        new(() => new(StringComparer.Ordinal));

    public sealed record TesvikSonucu(string Durum, string Aciklama);

    public sealed record MykSatir(long OturumId, long KararId, string KayitNo, string AdayAdi,
        List<string> Hucreler, List<string> Hatalar);

    public sealed record Sapma(long Personel, string Ad, long Yeterlilik, string YeterlilikAdi,
        int Basarili, int Basarisiz, decimal DegOran, decimal KurumOran, decimal Fark,
        bool Uyari);

    //─────────────────────────────────────────────────────────────
    // TAHSİLAT (başvuru.tahsil_edilen)
    //─────────────────────────────────────────────────────────────

    public static void TahsilatSilSonra(Kayit k,Uygulama app)
    {
        // Each recomputation runs only when its link id is positive, because a payment row may
        // belong to an application, an incentive claim or both.
        if(k.Tam("basvuru_id")>0) TahsilGuncelle(app,k.Tam("basvuru_id"));
        if(k.Tam("tesvik_hakedis_id")>0) HakedisOdemeGuncelle(app,k.Tam("tesvik_hakedis_id"));
    }
    public static void TahsilGuncelle(Uygulama app,long basvuru)
    {
        // The collected total is regular payments plus incentive payments, rounded to two
        // decimals. It is computed before the application is looked up.
        decimal t=Yuvarla(BasvuruTahsil(app,basvuru,0)+BasvuruTesvikOdemesi(app,basvuru),2);
        // A missing application means nothing is written.
        var baslik=app.Bul("basvuru",basvuru);if(baslik==null)return;
        // The remainder is never negative. Example: toplam 1000, collected 700 and written-off 400
        // give -100, which is stored as 0.
        decimal kalan=Math.Max(Yuvarla(baslik.Ondalik("toplam")-t-baslik.Ondalik("silinen_alacak"),2),0);
        // Both fields are written in one update, and the cache is cleared after this direct write.
        app.Db.Guncelle("basvuru",new Kayit{["tahsil_edilen"]=t,["kalan"]=kalan},basvuru);app.Motor.OnbellekTemizle();
    }

    //─────────────────────────────────────────────────────────────
    // BELGE / MYK VERİLEN
    //─────────────────────────────────────────────────────────────

    /// <summary>Belge gerçeğinden doğar: karar belgeliyse oradan, değilse başvurudan doldur.</summary>
    public static Kayit BelgeOnce(Kayit k,Kayit eski,Uygulama app)
    {
        // The certificate's links come from the decision first and from the application only as a
        // fallback. kararli records whether the decision supplied them.
        bool kararli=false;
        if(k.Tam("karar_id")>0)
        {   var kr=app.Bul("karar",k.Tam("karar_id"));
            // The links are copied before the decision type is checked, but the throw that follows
            // discards the record anyway.
            if(kr!=null){k["basvuru_id"]=kr.Tam("basvuru_id");k["aday_id"]=kr.Tam("aday_id");k["yeterlilik_id"]=kr.Tam("yeterlilik_id");
                // Only a "belge_verilsin" decision can produce a certificate.
                if(kr.Metin("karar")!="belge_verilsin")throw new Hata("Belge yalnızca 'belge verilsin' kararından doğar.");
                kararli=true;}
        }
        // A karar_id that points to no row leaves kararli false, so the application link is used
        // instead.
        if(!kararli&&k.Tam("basvuru_id")>0)
        {   var b=app.Bul("basvuru",k.Tam("basvuru_id"));
            if(b!=null){k["aday_id"]=b.Tam("aday_id");k["yeterlilik_id"]=b.Tam("yeterlilik_id");}
        }

        // The qualification is required because its validity years and surveillance months drive
        // the dates below.
        var y=app.Bul("yeterlilik",k.Tam("yeterlilik_id"))??throw new Hata("Ulusal yeterlilik bulunamadı.");
        string myk=M(k["myk_belge_no"]);
        // The number must be unique among other certificates. A new record has no eski, so it is
        // compared against id 0 and every existing row counts.
        if(myk.Length>0&&app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `myk_belge_no` = ? AND `id` <> ?",myk,eski?.Id??0)>0)
            throw new DogrulamaHatasi("myk_belge_no","Bu MYK belge numarası başka bir kayıtta var.");
        // An issue date is required once a certificate number is entered.
        if(myk.Length>0&&M(k["duzenleme_tarihi"]).Length==0)
            throw new DogrulamaHatasi("duzenleme_tarihi","MYK belge numarası girilince düzenleme tarihi de girilmelidir.");

        // All derived dates are recomputed on every save from duzenleme_tarihi. Without it they
        // are cleared.
        string dt=M(k["duzenleme_tarihi"]);
        if(dt.Length>0)
        {   int yil=(int)Math.Max(1,y.Tam("belge_gecerlilik_yil"));
            k["gecerlilik_bitis"]=Tr.TarihEkle(YilEkle(dt,yil),-1);
            // With gozetim_ay > 0 the surveillance date is set, and an empty or "yok" status
            // becomes "bekleniyor". Otherwise the status is forced to "yok" and the date is
            // nulled.
            int ay=(int)y.Tam("gozetim_ay");
            k["gozetim_tarihi"]=ay>0?AyEkle(dt,ay):null;
            if(ay<=0){k["gozetim_durumu"]="yok";}
            else if(M(k["gozetim_durumu"]) is "" or "yok")k["gozetim_durumu"]="bekleniyor";
            // Entering evidence text completes a surveillance that is pending or has evidence
            // requested. Other statuses are left unchanged.
            if(M(k["gozetim_kanit"]).Length>0&&(k.Metin("gozetim_durumu")=="bekleniyor"||k.Metin("gozetim_durumu")=="kanit_istendi"))
                k["gozetim_durumu"]="tamamlandi";
        }
        else {k["gecerlilik_bitis"]=null;k["gozetim_tarihi"]=null;}

        // Marking the certificate as arrived stamps today's date if none was entered.
        if(k.Metin("basim_durumu")=="kurulusa_ulasti"&&M(k["kurulusa_ulasma_tarihi"]).Length==0)k["kurulusa_ulasma_tarihi"]=Tr.Bugun();
        // The delivery deadline is the arrival date plus 15 via Tr.TarihEkle, and it is null
        // without an arrival date.
        k["teslim_son_tarih"]=M(k["kurulusa_ulasma_tarihi"]).Length>0?Tr.TarihEkle(M(k["kurulusa_ulasma_tarihi"]),15):null;

        string ts=k.Metin("teslim_sekli");
        // These three delivery methods require an arrived certificate and default the delivery
        // date to today. Any other value, such as "bekliyor", skips all delivery checks.
        if(ts=="elden"||ts=="kargo"||ts=="kurum_araciligiyla")
        {   if(k.Metin("basim_durumu")!="kurulusa_ulasti")throw new Hata("Kuruluşa ulaşmamış belge teslim edilemez.");
            if(M(k["teslim_tarihi"]).Length==0)k["teslim_tarihi"]=Tr.Bugun();
            if(k.Metin("teslim_sekli")=="kargo"&&M(k["kargo_takip_no"]).Length==0)
                throw new DogrulamaHatasi("kargo_takip_no","Kargoyla teslimde takip numarası girilmelidir.");
            // For hand delivery with no receiver entered, the candidate's name is filled in.
            if(k.Metin("teslim_sekli")=="elden"&&M(k["teslim_alan"]).Length==0)k["teslim_alan"]=AdayAdi(app,k.Tam("aday_id"));
        }

        string d=k.Metin("durum");
        // The role and justification checks run only when the status changes into "askida" or
        // "iptal". A new record counts as a change because eski is null.
        if((d=="askida"||d=="iptal")&&eski?.Metin("durum")!=d)
        {   if(!RolMu(app,"karar_verici"))throw new Hata("Belgeyi askıya alma ve iptal kararını yalnızca karar verici verebilir.");
            if(M(k["askiya_alma_gerekce"]).Length==0)throw new DogrulamaHatasi("askiya_alma_gerekce","Askı / iptal gerekçesi zorunludur.");
        }
        // A "gecerli" certificate whose end date is already past is saved as "suresi_doldu". An
        // end date of today stays valid.
        if(d=="gecerli"&&M(k["gecerlilik_bitis"]).Length>0&&TarihGecti(k["gecerlilik_bitis"]))k["durum"]="suresi_doldu";

        // A new record is compared against -1, so a positive onceki_belge_id never matches it.
        if(k.Tam("onceki_belge_id")>0&&k.Tam("onceki_belge_id")==(eski?.Id??-1))
            throw new Hata("Belge kendisinin yenilemesi olamaz.");
        return k;
    }
    public static void BelgeSonra(Kayit k,Kayit eski,Uygulama app)
    {
        long onceki=k.Tam("onceki_belge_id");
        // A renewal marks the previous certificate "yenilendi" only after the new one has its
        // number, and only if the previous one is valid or expired. Suspended or cancelled
        // predecessors are left as they are.
        if(onceki>0&&M(k["myk_belge_no"]).Length>0&&app.Db.DegerMetin("SELECT `durum` FROM `belge` WHERE `id` = ?",onceki) is "gecerli" or "suresi_doldu")
        {   app.Db.Guncelle("belge",new Kayit{["durum"]="yenilendi"},onceki);app.Motor.OnbellekTemizle();
            app.KayitEkle("belge_yenilendi","belge",onceki,app.GorunumAdi("belge",onceki)+" yenilendi → "+k.Metin("myk_belge_no"));
        }
        // A certificate with a real delivery method and a delivery date completes its application.
        if(k.Tam("basvuru_id")>0&&k.Metin("teslim_sekli")!="bekliyor"&&M(k["teslim_tarihi"]).Length>0)
            BasvuruDurumYaz(app,k.Tam("basvuru_id"),"tamamlandi");
        // Status changes are logged with the shown labels of both statuses, plus the suspension
        // reason when there is one. New records are not logged here.
        if(eski!=null&&eski.Metin("durum")!=k.Metin("durum"))
            app.KayitEkle("belge_durum","belge",k.Id,app.GorunumAdi("belge",k.Id)+": "+app.Goster("belge","durum",eski["durum"])+" → "+app.Goster("belge","durum",k["durum"])+(M(k["askiya_alma_gerekce"]).Length>0?" — "+k.Metin("askiya_alma_gerekce"):""));
        // Delivery is logged only on the move away from "bekliyor", so a later edit does not log
        // it again.
        if(eski!=null&&eski.Metin("teslim_sekli")=="bekliyor"&&k.Metin("teslim_sekli")!="bekliyor")
            app.KayitEkle("belge_teslim","belge",k.Id,app.GorunumAdi("belge",k.Id)+" teslim edildi ("+app.Goster("belge","teslim_sekli",k["teslim_sekli"])+").");
    }
    /// <summary>Süresi dolan belge ve kanıt bekleyen gözetim.</summary>
    public static int BelgeSureleriniGuncelle(Uygulama app)
    {
        // Bulk expiry uses a strict "before today" test, matching the save-time rule in BelgeOnce.
        int n=app.Db.Sorgu("UPDATE `belge` SET `durum` = 'suresi_doldu' WHERE `durum` = 'gecerli' AND `gecerlilik_bitis` IS NOT NULL AND `gecerlilik_bitis` < ?",Tr.Bugun());
        // The look-ahead limit is today plus the gozetim_kanit_gun setting, which defaults to 60.
        string top=Tr.TarihEkle(Tr.Bugun(),AyarTam(app,"gozetim_kanit_gun",60));
        // Pending surveillance dated on or before that limit moves to "kanit_istendi", but only
        // for valid certificates. The return value is the sum of both Sorgu results.
        n+=app.Db.Sorgu("UPDATE `belge` SET `gozetim_durumu` = 'kanit_istendi' WHERE `gozetim_durumu` = 'bekleniyor' AND `durum` = 'gecerli' AND `gozetim_tarihi` IS NOT NULL AND `gozetim_tarihi` <= ?",top);
        // The cache is cleared only when something changed.
        if(n>0)app.Motor.OnbellekTemizle();
        return n;
    }
    /// <summary>Doğrulama adresi (MYK e-Devlet sorgulama) ve belge numarasıyla elle doğrulama.</summary>
    public static string BelgeDogrulama(Uygulama app,Kayit k)
        =>M(k["myk_belge_no"]).Length==0
            ?"Belge numarası MYK'dan gelince doğrulanabilir"
            :AyarMetin(app,"edevlet_dogrulama","https://www.turkiye.gov.tr/myk-mesleki-yeterlilik-belgesi-sorgulama")+" · belge no "+k.Metin("myk_belge_no");

    //─────────────────────────────────────────────────────────────
    // VİDEO ARŞİVİ
    //─────────────────────────────────────────────────────────────

    public static string Sha256Dosya(string yol)
    {
        // The file is streamed into the hash rather than read into memory whole.
        using var akim=File.OpenRead(yol);
        // The lower-case hex output is 64 characters long, which matches the format VideoOnce
        // enforces on sha256.
        return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(akim)).ToLowerInvariant();
    }
    public static Kayit VideoOnce(Kayit k,Kayit eski,Uygulama app)
    {
        // Videos can attach only to sessions whose component includes performance.
        var oturum=app.Bul("oturum",k.Tam("oturum_id"))??throw new Hata("Oturum bulunamadı.");
        if(!PerformansVar(oturum.Metin("bilesen")))throw new Hata("Video kaydı yalnızca performans bileşenli oturuma bağlanır.");
        // The assignment check applies only to non-system users whose role is "degerlendirici".
        if(!Sistem(app)&&Rol(app)=="degerlendirici"&&!Gorevler.Any(g=>oturum.Tam(g)==KullaniciPersoneli(app)))
            throw new Hata("Yalnızca görevli olduğunuz oturuma video ekleyebilirsiniz.");
        // Duration is derived only when both timestamps parse, and then the end must be after the
        // start.
        DateTime? bz=Cevir.Tarih(k["baslangic_zamani"]),bi=Cevir.Tarih(k["bitis_zamani"]);
        if(bz!=null&&bi!=null)
        {   if(bi<=bz)throw new DogrulamaHatasi("bitis_zamani","Bitiş başlangıçtan sonra olmalı.");
            // Minutes are rounded half away from zero. Example: 90 seconds gives 1.5, which is
            // stored as 2.
            k["sure_dk"]=(long)Math.Round((bi.Value-bz.Value).TotalSeconds/60,MidpointRounding.AwayFromZero);
        }
        // The retention end is recomputed on each save as the session date plus video_saklama_yil
        // years, defaulting to 10.
        k["saklama_bitis"]=YilEkle(oturum["tarih"],AyarTam(app,"video_saklama_yil",10));
        string d=k.Metin("durum");
        // Moving into "imha_edildi" requires the "sistem_imha" flag and a retention end that is
        // past or today. It stamps imha_tarihi only if empty and clears the file reference. The
        // early return skips the file and hash checks for destroyed records.
        if(d=="imha_edildi")
        {   if(eski?.Metin("durum")!="imha_edildi")
            {   if(!Bayrak("sistem_imha"))throw new Hata("Video kaydı yalnızca onaylanan imha tutanağıyla imha edilir.");
                if(!TarihGecti(k["saklama_bitis"])&&M(k["saklama_bitis"])!=Tr.Bugun())
                    throw new Hata("Saklama süresi ("+Tr.TarihBicim(k["saklama_bitis"])+") dolmadan video imha edilemez.");
                k["imha_tarihi"]??=Tr.Bugun();k["dosya"]=null;
            }
            return k;
        }
        // A destroyed record cannot move back to any other status.
        if(eski?.Metin("durum")=="imha_edildi")throw new Hata("İmha edilmiş video kaydı geri alınamaz.");
        string dosya=M(k["dosya"]);
        if(dosya.Length==0&&M(k["depolama_yolu"]).Length==0)throw new Hata("Video dosyası yükleyin ya da NAS / bulut depolama yolunu yazın.");
        // The file is hashed and measured only when it is new or changed, and only if it resolves
        // to an existing path. That sets the status to "yuklendi".
        if(dosya.Length>0&&(eski==null||M(eski["dosya"])!=dosya))
        {   string? tam=app.DosyaYolu(dosya);
            // Size uses 1048576 bytes per MB with one decimal. Example: 52428800 bytes gives 50.0.
            if(tam!=null&&File.Exists(tam)){k["sha256"]=Sha256Dosya(tam);k["boyut_mb"]=Yuvarla(new FileInfo(tam).Length/1048576m,1);k["durum"]="yuklendi";}
        }
        // The stored hash is lower-cased, checked for exactly 64 hex characters, and saved as null
        // when empty.
        string sum=Tr.TrKucuk(M(k["sha256"]));
        if(sum.Length>0&&(sum.Length!=64||!sum.All(Uri.IsHexDigit)))throw new DogrulamaHatasi("sha256","SHA-256 özeti 64 onaltılık karakter olmalı.");
        k["sha256"]=sum.Length>0?sum:null;
        if(d=="dogrulandi"&&eski?.Metin("durum")!="dogrulandi"&&!Bayrak("sistem_video"))
            throw new Hata("'Doğrulandı' durumu bütünlük doğrulamasıyla verilir (Video arşivi ekranı).");
        return k;
    }
    public static void VideoSonra(Kayit k,Kayit? eski,Uygulama app)
    {
        // Counts are refreshed for the current session and, if the video moved, for the old one
        // too.
        VideoSayisiGuncelle(app,k.Tam("oturum_id"));
        if(eski!=null&&eski.Tam("oturum_id")!=k.Tam("oturum_id"))VideoSayisiGuncelle(app,eski.Tam("oturum_id"));
        // The old record's file is deleted because VideoOnce has already nulled dosya on k. I/O
        // failures are logged and not rethrown, so the save still stands.
        if(k.Metin("durum")=="imha_edildi"&&eski!=null&&M(eski["dosya"]).Length>0)
        {   try{string? yol=app.DosyaYolu(eski.Metin("dosya"));if(yol!=null&&File.Exists(yol))File.Delete(yol);}
            catch(IOException e){app.GunlukYaz("Video dosyası silinemedi: "+e.Message);}
        }
    }
    public static void VideoSilOnce(Kayit k,Uygulama app)
    {
        // Videos referenced by an exam result cannot be deleted.
        if(app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `video_id` = ?",k.Id)>0)
            throw new Hata("Video kaydı sınav sonucuna bağlı; silinemez. Saklama süresi dolunca imha tutanağıyla imha edilir.");
        // Metadata of a destroyed video must stay.
        if(k.Metin("durum")=="imha_edildi")throw new Hata("İmha edilen kaydın meta verisi silinemez.");
    }
    public static void VideoSayisiGuncelle(Uygulama app,long oturum)
    {
        if(oturum==0)return;
        // Only "yuklendi" and "dogrulandi" videos count toward video_yuklenen.
        long n=app.Db.DegerTam("SELECT COUNT(*) FROM `video` WHERE `oturum_id` = ? AND `durum` IN ('yuklendi','dogrulandi')",oturum);
        app.Db.Guncelle("oturum",new Kayit{["video_yuklenen"]=n},oturum);app.Motor.OnbellekTemizle();
    }
    /// <summary>Bütünlük doğrulaması: gerçek dosya SHA-256 özetiyle karşılaştırılır.</summary>
    public static string VideoDogrula(Uygulama app,long id)
    {
        Kayit v=app.Bul("video",id)??throw new Hata("Video kaydı bulunamadı.");
        if(v.Metin("durum")=="imha_edildi")throw new Hata("İmha edilmiş kayıt doğrulanamaz.");
        // An uploaded file is preferred and resolved through DosyaYolu. Otherwise depolama_yolu is
        // used as a direct path.
        string yol=M(v["dosya"]).Length>0?app.DosyaYolu(v.Metin("dosya"))??"":M(v["depolama_yolu"]);
        string durum;string sonuc;
        if(string.IsNullOrEmpty(yol)||!File.Exists(yol))
        {   durum=M(v["sha256"]).Length>0&&M(v["depolama_yolu"]).Length>0&&M(v["dosya"]).Length==0?v.Metin("durum"):"eksik";
            sonuc=durum=="eksik"?"Dosyaya erişilemedi; kayıt 'dosya eksik' olarak işaretlendi.":"NAS / bulut yoluna bu bilgisayardan erişilemedi; kayıtlı özet korunuyor.";
        }
        else
        {   string sum=Sha256Dosya(yol);
            // With no stored hash, the first computed hash is accepted and stored. Later runs
            // compare against it, ignoring case.
            if(M(v["sha256"]).Length==0){durum="dogrulandi";sonuc="Özet ilk kez hesaplandı ve kaydedildi.";v["sha256"]=sum;}
            else if(string.Equals(sum,v.Metin("sha256"),StringComparison.OrdinalIgnoreCase)){durum="dogrulandi";sonuc="SHA-256 özeti eşleşti; kayıt bütün.";}
            else{durum="hash_uyusmuyor";sonuc="SHA-256 özeti uyuşmuyor; dosya değişmiş olabilir.";}
        }
        // The save runs under "sistem_video" so VideoOnce accepts "dogrulandi". sha256 changes
        // only in the first-hash branch, because v is otherwise unchanged.
        Bayrakla("sistem_video",()=>app.Kaydet("video",new Kayit{["durum"]=durum,["sha256"]=v["sha256"],["son_dogrulama"]=Tr.Simdi()},id,null,KaydetSecenek.SessizSecenek));
        app.KayitEkle("video_dogrulama","video",id,v.Metin("kayit_no")+": "+sonuc);
        return sonuc;
    }
    public static string KapsananAdaylar(Uygulama app,Kayit v)
    {
        // Candidates are those of the same session and station number, ordered by sira_no.
        var liste=app.Db.Satirlar(
            "SELECT a.`ad`, a.`soyad` FROM `oturum_aday` oa JOIN `aday` a ON a.`id` = oa.`aday_id` WHERE oa.`oturum_id` = ? AND oa.`istasyon_no` = ? ORDER BY oa.`sira_no`",
            v.Tam("oturum_id"),v.Tam("istasyon_no"));
        return liste.Count==0?"—":string.Join(", ",liste.Select(a=>a.Metin("ad")+" "+a.Metin("soyad")));
    }

    //─────────────────────────────────────────────────────────────
    // İMHA TUTANAĞI
    //─────────────────────────────────────────────────────────────

    public static Kayit ImhaOnce(Kayit k,Kayit? eski,Uygulama app,List<Kayit>? kalemler)
    {
        // An approved minutes can change only under a system context.
        if(eski?.Metin("durum")=="onaylandi"&&!Sistem(app))throw new Hata("Onaylanmış imha tutanağı değiştirilemez.");
        // Items passed in by the caller take priority. Otherwise a stored minutes loads its own
        // items, and a new one has none.
        var satirlar=kalemler??(eski!=null?app.Kalemler("imha",eski.Id):new List<Kayit>());
        string tarih=M(k["tarih"]);
        foreach(var s in satirlar)
        {   var v=app.Bul("video",s.Tam("video_id"))??throw new Hata("Video kaydı bulunamadı.");
            // Each video's retention end must not be after the minutes date, compared as text.
            if(string.CompareOrdinal(M(v["saklama_bitis"]),tarih)>0)
                throw new Hata(v.Metin("kayit_no")+": saklama süresi "+Tr.TarihBicim(v["saklama_bitis"])+" tarihinde doluyor; imha edilemez.");
            // Videos destroyed by this minutes are allowed again once it is approved, so a system
            // re-save of an approved minutes passes.
            if(v.Metin("durum")=="imha_edildi"&&eski?.Metin("durum")!="onaylandi")throw new Hata(v.Metin("kayit_no")+" zaten imha edilmiş.");
            // A video may appear in only one minutes. A new minutes is compared against id 0, so
            // any existing row blocks.
            if(app.Db.DegerTam("SELECT COUNT(*) FROM `imha_kalem` WHERE `video_id` = ? AND `imha_id` <> ?",v.Id,eski?.Id??0)>0)
                throw new Hata(v.Metin("kayit_no")+" başka bir imha tutanağında.");
        }
        // Duplicates inside the same minutes are caught after the per-item checks.
        if(satirlar.GroupBy(s=>s.Tam("video_id")).Any(g=>g.Count()>1))throw new Hata("Aynı video tutanağa iki kez eklenmiş.");
        k["kayit_sayisi"]=satirlar.Count;
        // Only "kalite_sorumlusu" can approve, and the check runs only on the transition. The
        // commission list is required on every save of an approved minutes.
        if(k.Metin("durum")=="onaylandi"&&eski?.Metin("durum")!="onaylandi"&&!RolMu(app,"kalite_sorumlusu"))
            throw new Hata("İmha tutanağını kalite sorumlusu onaylar.");
        if(k.Metin("durum")=="onaylandi"&&M(k["komisyon"]).Length==0)throw new DogrulamaHatasi("komisyon","İmha komisyonu üyelerini yazın.");
        return k;
    }
    public static void ImhaSonra(Kayit k,Kayit? eski,Uygulama app)
    {
        // Videos are destroyed only once, on the transition to "onaylandi".
        if(k.Metin("durum")!="onaylandi"||eski?.Metin("durum")=="onaylandi")return;
        foreach(var s in app.Kalemler("imha",k.Id))
            Bayrakla("sistem_imha",()=>app.Kaydet("video",new Kayit{["durum"]="imha_edildi",["imha_tarihi"]=k["tarih"]},s.Tam("video_id"),null,KaydetSecenek.SessizSecenek));
        app.KayitEkle("video_imha","imha",k.Id,k.Metin("tutanak_no")+": "+N(k.Tam("kayit_sayisi"))+" video kaydı imha edildi ("+app.Goster("imha","yontem",k["yontem"])+").");
    }
    public static void ImhaSilOnce(Kayit k,Uygulama app)
    {
        if(k.Metin("durum")=="onaylandi")throw new Hata("Onaylanmış imha tutanağı silinemez (KVKK kanıtıdır).");
    }
    /// <summary>
    /// Candidates are undestroyed videos whose retention ended today or earlier and that are not on
    /// any minutes yet, oldest first.
    /// </summary>
    public static List<Kayit> ImhaAdaylari(Uygulama app)
        =>app.Db.Satirlar("SELECT v.* FROM `video` v WHERE v.`durum` <> 'imha_edildi' AND v.`saklama_bitis` <= ? AND v.`id` NOT IN (SELECT `video_id` FROM `imha_kalem`) ORDER BY v.`saklama_bitis`",Tr.Bugun());

    //─────────────────────────────────────────────────────────────
    // MYK HAK EDİŞ (tesvik_hakedis)
    //─────────────────────────────────────────────────────────────

    public static Kayit HakedisOnce(Kayit k,Kayit? eski,Uygulama app,List<Kayit>? kalemler)
    {
        // Period dates are compared as text, and an end before the start is rejected.
        if(string.CompareOrdinal(M(k["donem_bitis"]),M(k["donem_baslangic"]))<0)throw new DogrulamaHatasi("donem_bitis","Dönem sonu başından önce olamaz.");
        var satirlar=kalemler??(eski!=null?app.Kalemler("hakedis",eski.Id):new List<Kayit>());
        // A new claim uses id 0, so every existing claim row counts as "another".
        long hakId=eski?.Id??0;
        var gorulen=new HashSet<long>();
        foreach(var s in satirlar)
        {   var b=app.Bul("basvuru",s.Tam("basvuru_id"))??throw new Hata("Hak ediş kalemindeki başvuru bulunamadı.");
            // Each item's incentive amount is recomputed from the item on every save.
            s["tesvik_tutari"]=MykAktarimSayfasi.TesvikTutari(s);
            if(!gorulen.Add(b.Id))throw new Hata(b.Metin("basvuru_no")+" hak edişe iki kez eklenmiş.");
            // Only claims that are not "reddedildi" block the application, so a rejected claim's
            // applications can be claimed again.
            string? baskaHak=app.Db.DegerMetin(
                "SELECT h.`hakedis_no` FROM `hakedis_kalem` hk JOIN `hakedis` h ON h.`id` = hk.`hakedis_id` WHERE hk.`basvuru_id` = ? AND hk.`hakedis_id` <> ? AND h.`durum` <> 'reddedildi'",
                b.Id,hakId);
            if(baskaHak!=null)throw new Hata(b.Metin("basvuru_no")+" başka bir hak edişte ("+baskaHak+"); aynı başvuru iki kez teşvike giremez.");
            // The application must be marked "uygun" and must have a "belge_verilsin" decision.
            if(b.Metin("tesvik_uygunluk")!="uygun")throw new Hata(b.Metin("basvuru_no")+" teşvike uygun değil ("+app.Goster("basvuru","tesvik_uygunluk",b["tesvik_uygunluk"])+").");
            if(app.Db.DegerTam("SELECT COUNT(*) FROM `karar` WHERE `basvuru_id` = ? AND `karar` = 'belge_verilsin'",b.Id)==0)
                throw new Hata(b.Metin("basvuru_no")+" için 'belge verilsin' kararı yok.");
            // A rejected item must carry its reason.
            if(s.Metin("kalem_durumu")=="ret"&&M(s["ret_gerekcesi"]).Length==0)throw new Hata(AdayAdi(app,b.Tam("aday_id"))+": reddedilen kalemde gerekçe zorunludur.");
        }
        k["kalem_sayisi"]=satirlar.Count;
        // Rejected items are excluded from the incentive total but summed separately. Example:
        // items 100, 250 (ret) and 50 give toplam_tesvik 150 and reddedilen_tutar 250. Exam fees
        // and certificate costs are summed over all items.
        k["toplam_tesvik"]=Yuvarla(satirlar.Where(s=>s.Metin("kalem_durumu")!="ret").Sum(s=>s.Ondalik("tesvik_tutari")),2);
        k["reddedilen_tutar"]=Yuvarla(satirlar.Where(s=>s.Metin("kalem_durumu")=="ret").Sum(s=>s.Ondalik("tesvik_tutari")),2);
        k["toplam_sinav_ucreti"]=Yuvarla(satirlar.Sum(s=>s.Ondalik("sinav_ucreti")),2);k["toplam_belge_masrafi"]=Yuvarla(satirlar.Sum(s=>s.Ondalik("belge_masrafi")),2);
        // A stored claim takes its paid amount and date from HakedisOdenen. A new claim only
        // defaults the paid amount to 0.
        if(hakId>0){var (odenen,tarih)=HakedisOdenen(app,hakId);k["odenen_tutar"]=odenen;k["odeme_tarihi"]=tarih;}
        else k["odenen_tutar"]??=0m;
        // The notification date is stamped first because the expected payment date on the next
        // line is its value plus 60 via Tr.TarihEkle.
        if(k.Metin("durum")=="bildirildi"&&M(k["myk_bildirim_tarihi"]).Length==0)k["myk_bildirim_tarihi"]=Tr.Bugun();
        if(k.Metin("durum")=="bildirildi"&&M(k["odeme_beklenen_tarih"]).Length==0)k["odeme_beklenen_tarih"]=Tr.TarihEkle(M(k["myk_bildirim_tarihi"]),60);
        // The difference is total incentive minus paid, so an overpayment gives a negative value.
        k["fark"]=Yuvarla(k.Ondalik("toplam_tesvik")-k.Ondalik("odenen_tutar"),2);
        // The final status comes from HakedisDurumu, which uses the requested status and both
        // amounts.
        k["durum"]=HakedisDurumu(k.Metin("durum"),k.Ondalik("toplam_tesvik"),k.Ondalik("odenen_tutar"));
        return k;
    }
}
