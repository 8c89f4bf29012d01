using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CY.Veri;
using CY.Belge;

namespace JaltaLio;

/// <summary>Ölçüm ve kural araçları — çalışma zamanı (tarih, süre, TCKN maskesi).</summary>
public static partial class Br
{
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

public static bool IsGunuMu(DateTime t, HashSet<string> tatiller) =>
    t.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday) && !tatiller.Contains(T(t));

/// <summary>Verilen tarihten N iş günü geri sayar.</summary>
public static string IsGunuGeri(Uygulama app, string tarih, int gun)
{
    if (Tr.TarihCoz(tarih) is not { } t) return string.Empty;
    var tatil = Tatiller(app);
    int sayac = 0;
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
    if (Tr.TarihCoz(a) is not { } x || Tr.TarihCoz(b) is not { } y) return 0;
    var tatil = Tatiller(app);
    int yon = y >= x ? 1 : -1;
    (DateTime alt, DateTime ust) = yon > 0 ? (x, y) : (y, x);
    int say = 0;
    for (DateTime t = alt.AddDays(1); t <= ust; t = t.AddDays(1))
        if (IsGunuMu(t, tatil)) say++;
    return say * yon;
}

public static string AyEkle(object tarih, int ay)
    => Tr.TarihCoz(M(tarih)) is { } t ? T(t.AddMonths(ay)) : string.Empty;
public static string YilEkle(object tarih, int yil)
    => Tr.TarihCoz(M(tarih)) is { } t ? T(t.AddYears(yil)) : string.Empty;

public static int? Yas(object dogum, object tarih)
{
    var d = Tr.TarihCoz(M(dogum));
    var s = Tr.TarihCoz(M(tarih)) ?? Saat.Bugun;
    if (d is null) return null;
    int y = s.Year - d.Value.Year;
    if (s.Month < d.Value.Month || (s.Month == d.Value.Month && s.Day < d.Value.Day)) y--;
    return y;
}

/// <summary>"09:30" gibi bir saat metnini dakikaya çevirir.</summary>
public static int Dakika(object saat)
    => TimeSpan.TryParse(M(saat), Inv, out var t) ? (int)t.TotalMinutes : 0;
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
    var sonuc = new List<string>();
    if (birim.Bool("teorik_var")) sonuc.Add("T1");
    if (birim.Bool("performans_var"))
    {
        sonuc.Add("P1");
        if (birim.Metin("performans_bilesen") == "P1_P2") sonuc.Add("P2");
    }

    return sonuc;
}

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
    var birimler = Birimler(app, oturum.Tam("yeterlilik_id"));
    var kod = Kodlar(oturum["kapsanan_birimler"]);
    return kod.Count == 0 ? birimler : [.. birimler.Where(b => kod.Contains(Tr.TrBuyuk(b.Metin("kisa_kod"))))];
}

// ------------------------------------------------------ aday / personel ----

public static string AdayAdi(Uygulama app, long aday)
{
    if (aday == 0) return "—";
    var k = app.Db.Satir("SELECT `ad`, `soyad` FROM `aday` WHERE `id` = ?", aday);
    return k is null ? "#" + N(aday) : (k.Metin("ad") + " " + k.Metin("soyad")).Trim();
}

public static string PersonelAdi(Uygulama app, long p)
    => p == 0 ? "—" : app.Db.DegerMetin("SELECT `ad_soyad` FROM `degerlendirici` WHERE `id` = ?", p) ?? "#" + N(p);

/// <summary>TCKN ekranda tam gösterilmez — yıldızlardan sonra yalnız son dört hane okunur.</summary>
public static string TcknMaske(string tckn)
    => string.IsNullOrEmpty(tckn) || tckn.Length < 4 ? "—" : "*******" + tckn[^4..];

/// <summary>Adayın TCKN'si ya da yabancı kimlik numarası — uyruğa göre.</summary>
public static string KimlikNo(Kayit aday)
    => aday.Metin("uyruk") == "yabanci" ? aday.Metin("yabanci_kimlik_no") : aday.Metin("tckn");

// ------------------------------------------------------ belge üretimi ----

public static readonly Dictionary<string, string> EVRAK_ADLARI = new(StringComparer.Ordinal)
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

public sealed partial record KapasiteBilgisi(int Sinir, string Aciklama);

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

public static readonly string[] Gorevler = ["degerlendirici_id", "ikinci_degerlendirici_id", "gozetmen_id", "sinav_sorumlusu_id"];
static readonly string[] SonucAlanlari =
    ["sonuc", "soru_sayisi", "dogru_sayisi", "alinan_puan", "toplam_puan", "kritik_adim_basarisiz"];

public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

static readonly System.Threading.ThreadLocal<Dictionary<string, int>> Bayraklar =
    new(() => new(StringComparer.Ordinal));

public sealed record TesvikSonucu(string Durum, string Aciklama);

public sealed record MykSatir(long OturumId, long KararId, string KayitNo, string AdayAdi,
    List<string> Hucreler, List<string> Hatalar);

public sealed record Sapma(long Personel, string Ad, long Yeterlilik, string YeterlilikAdi,
    int Basarili, int Basarisiz, decimal DegOran, decimal KurumOran, decimal Fark,
    bool Uyari);
}
