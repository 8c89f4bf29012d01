// VEKİL (stand-in): CY platformunun Türkçe metin, tarih, para ve sayı biçimleri; TCKN / VKN denetimi; yazıyla tutar.
using System.Globalization;
using System.Text;

namespace CY.Veri;

/// <summary>Uygulamanın saati; tarihler buna göre hesaplanır.</summary>
public static class Saat
{
    public static DateTime Simdi => DateTime.Now;
    public static DateTime Bugun => DateTime.Today;
}

public static class Tr
{
    public static readonly CultureInfo Kultur = CultureInfo.GetCultureInfo("tr-TR");
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static readonly string[] Aylar = ["Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık"];
    static readonly string[] Gunler = ["Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar"];

    // ------------------------------------------------------------ tarih
    public static string Bugun() => Saat.Bugun.ToString("yyyy-MM-dd", Inv);
    public static string Simdi() => Saat.Simdi.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    public static DateTime? TarihCoz(object? x) => Cevir.Tarih(x);

    /// <summary>Tarihe gün (ya da "month", "year") ekler; boş tarihte boş döner.</summary>
    public static string TarihEkle(string tarih, int miktar, string birim = "day")
    {
        if (TarihCoz(tarih) is not { } t) return string.Empty;
        t = birim switch { "month" => t.AddMonths(miktar), "year" => t.AddYears(miktar), _ => t.AddDays(miktar) };
        return t.ToString("yyyy-MM-dd", Inv);
    }

    /// <summary>a'dan b'ye gün sayısı (b ileride ise pozitif).</summary>
    public static int GunFarki(object? a, object? b)
        => TarihCoz(a) is { } x && TarihCoz(b) is { } y ? (int)(y.Date - x.Date).TotalDays : 0;

    public static string TarihBicim(object? x) => TarihCoz(x) is { } t ? t.ToString("dd.MM.yyyy", Inv) : Cevir.Metin(x);
    public static string TarihSaatBicim(object? x) => TarihCoz(x) is { } t ? t.ToString("dd.MM.yyyy HH:mm", Inv) : Cevir.Metin(x);
    public static string TarihUzun(object? x, bool gunAdi = false)
        => TarihCoz(x) is { } t ? t.Day + " " + AyAdi(t.Month) + " " + t.Year + (gunAdi ? " " + GunAdi(IsoGun(t)) : "") : Cevir.Metin(x);
    public static string AyAdi(int ay) => Aylar[(ay - 1 + 12) % 12];
    /// <summary>1 = Pazartesi … 7 = Pazar.</summary>
    public static string GunAdi(int gun) => Gunler[(gun - 1 + 7) % 7];
    public static int IsoGun(DateTime t) => t.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)t.DayOfWeek;

    // ------------------------------------------------------------ metin
    public static string TrBuyuk(string? s) => (s ?? string.Empty).ToUpper(Kultur);
    public static string TrKucuk(string? s) => (s ?? string.Empty).ToLower(Kultur);
    /// <summary>Her kelimenin baş harfi büyük, gerisi küçük.</summary>
    public static string TrBasBuyuk(string? s) => string.Join(" ", (s ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries)
        .Select(w => TrBuyuk(w[..1]) + TrKucuk(w[1..])));

    public static string Kisalt(string? s, int uzunluk) => s is null ? string.Empty : s.Length <= uzunluk ? s : s[..Math.Max(0, uzunluk - 1)] + "…";

    /// <summary>Türkçe harfleri sadeleştirip küçük harfli, ayraçlı kısa ad yapar ("Bursa Metal", ".") → "bursa.metal".</summary>
    public static string KisaAdYap(string? s, string ayrac)
    {
        var sb = new StringBuilder();
        foreach (var c in TrKucuk(s))
        {
            var h = c switch { 'ç' => 'c', 'ğ' => 'g', 'ı' => 'i', 'ö' => 'o', 'ş' => 's', 'ü' => 'u', _ => c };
            if (char.IsAsciiLetterOrDigit(h)) sb.Append(h);
            else if (sb.Length > 0 && !sb.ToString().EndsWith(ayrac, StringComparison.Ordinal)) sb.Append(ayrac);
        }
        var r = sb.ToString();
        return ayrac.Length > 0 && r.EndsWith(ayrac, StringComparison.Ordinal) ? r[..^ayrac.Length] : r;
    }

    /// <summary>HTML'e güvenli metin.</summary>
    public static string H(string? s) => System.Net.WebUtility.HtmlEncode(s ?? string.Empty);

    public static string TelefonBicim(string? s)
    {
        var r = new string((s ?? string.Empty).Where(char.IsDigit).ToArray());
        if (r.Length == 10) r = "0" + r;
        return r.Length == 11 ? r[..4] + " " + r[4..7] + " " + r[7..9] + " " + r[9..] : s ?? string.Empty;
    }

    // ------------------------------------------------------------ sayı / para
    public static string SayiKisa(this decimal x, int basamak = 2)
        => Math.Round(x, basamak, MidpointRounding.AwayFromZero).ToString("#,0." + new string('#', Math.Max(basamak, 0)), Kultur).TrimEnd(',');
    public static string SayiKisa(object? x, int basamak = 2) => Cevir.Bos(x) ? string.Empty : SayiKisa(Cevir.Ondalik(x), basamak);
    public static string ParaBicim(this decimal x, string simge = "₺") => x.ToString("#,0.00", Kultur) + (simge.Length > 0 ? " " + simge : "");

    // ------------------------------------------------------------ kimlik numaraları
    /// <summary>TCKN: 11 hane, ilk hane 0 değil, 10. ve 11. hane denetimi.</summary>
    public static bool TcknGecerli(string? tc, bool bosGecerli = false)
    {
        if (string.IsNullOrEmpty(tc)) return bosGecerli;
        if (tc.Length != 11 || !tc.All(char.IsAsciiDigit) || tc[0] == '0') return false;
        return tc[9..] == TcknSonHaneler(tc[..9]);
    }

    /// <summary>TCKN'nin ilk dokuz hanesinden 10. ve 11. hane.</summary>
    internal static string TcknSonHaneler(string dokuz)
    {
        var h = dokuz.Select(c => c - '0').ToArray();
        int tek = h[0] + h[2] + h[4] + h[6] + h[8], cift = h[1] + h[3] + h[5] + h[7];
        int onuncu = ((tek * 7 - cift) % 10 + 10) % 10;
        return onuncu.ToString(Inv) + ((tek + cift + onuncu) % 10).ToString(Inv);
    }

    /// <summary>Vergi kimlik numarası (10 hane) denetim hanesi.</summary>
    public static bool VknGecerli(string? vkn)
    {
        if (vkn is null || vkn.Length != 10 || !vkn.All(char.IsAsciiDigit)) return false;
        return VknSonHane(vkn[..9]) == vkn[9] - '0';
    }

    internal static int VknSonHane(string dokuz)
    {
        int toplam = 0;
        for (int i = 0; i < 9; i++)
        {
            int t = (dokuz[i] - '0' + 9 - i) % 10;
            if (t == 0) continue;
            int p = t * (int)Math.Pow(2, 9 - i) % 9;
            toplam += p == 0 ? 9 : p;
        }
        return (10 - toplam % 10) % 10;
    }

    // ------------------------------------------------------------ yazıyla
    static readonly string[] Birler = ["", "bir", "iki", "üç", "dört", "beş", "altı", "yedi", "sekiz", "dokuz"];
    static readonly string[] Onlar = ["", "on", "yirmi", "otuz", "kırk", "elli", "altmış", "yetmiş", "seksen", "doksan"];
    static readonly string[] Basamaklar = ["", "bin", "milyon", "milyar", "trilyon"];

    static string Yazi(long n)
    {
        if (n == 0) return "sıfır";
        var kelimeler = new List<string>();
        for (int b = 0; n > 0; b++, n /= 1000)
        {
            int u = (int)(n % 1000);
            if (u == 0) continue;
            var grup = new List<string> { u / 100 > 1 ? Birler[u / 100] : "", u / 100 > 0 ? "yüz" : "", Onlar[u / 10 % 10], b == 1 && u == 1 ? "" : Birler[u % 10], Basamaklar[b] };
            kelimeler.InsertRange(0, grup.Where(x => x.Length > 0));
        }
        return string.Join(" ", kelimeler);
    }

    /// <summary>Tutarın yazıyla okunuşu: "iki bin yüz elli Türk lirası yirmi kuruş".</summary>
    public static string Yaziyla(decimal tutar)
    {
        tutar = Math.Round(Math.Abs(tutar), 2, MidpointRounding.AwayFromZero);
        long lira = (long)Math.Floor(tutar), kurus = (long)((tutar - lira) * 100);
        return Yazi(lira) + " Türk lirası" + (kurus > 0 ? " " + Yazi(kurus) + " kuruş" : "");
    }
}
