// VEKİL (stand-in): CY platformunun değer dönüştürücüleri.
using System.Globalization;

namespace CY.Veri;

public static class Cevir
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string Metin(this object? x) => x switch
    {
        null or DBNull => string.Empty,
        string s => s,
        decimal d => d.ToString("0.############", Inv),
        double d => ((decimal)d).ToString("0.############", Inv),
        float f => ((decimal)f).ToString("0.############", Inv),
        bool b => b ? "1" : "0",
        DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyy-MM-dd", Inv) : t.ToString("yyyy-MM-dd HH:mm:ss", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => x.ToString() ?? string.Empty,
    };

    public static bool Bos(object? x) => x is null or DBNull || (x is string s && s.Trim().Length == 0);

    public static decimal Ondalik(object? x)
    {
        switch (x)
        {
            case null or DBNull: return 0m;
            case decimal d: return d;
            case double d: return (decimal)d;
            case bool b: return b ? 1m : 0m;
            case IConvertible c when x is not string: return c.ToDecimal(Inv);
        }
        var s = Metin(x).Trim().Replace(" ", "");
        if (s.Contains(',') && !s.Contains('.')) s = s.Replace(',', '.');
        else if (s.Contains(',') && s.IndexOf(',') > s.IndexOf('.')) s = s.Replace(".", "").Replace(',', '.');
        return decimal.TryParse(s, NumberStyles.Number, Inv, out var r) ? r : 0m;
    }

    public static long Tam(object? x) => x switch
    {
        long l => l,
        int i => i,
        _ => (long)Math.Round(Ondalik(x), MidpointRounding.AwayFromZero),
    };

    public static bool Bool(object? x) => x switch
    {
        bool b => b,
        string s => s.Trim().ToLowerInvariant() is "1" or "true" or "evet" or "e" or "on",
        _ => Ondalik(x) != 0m,
    };

    /// <summary>"yyyy-MM-dd" ya da "yyyy-MM-dd HH:mm(:ss)" metnini tarihe çevirir.</summary>
    public static DateTime? Tarih(object? x)
    {
        if (x is DateTime t) return t;
        var s = Metin(x).Trim();
        string[] bicim = ["yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-dd", "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yyyy HH:mm"];
        return DateTime.TryParseExact(s, bicim, Inv, DateTimeStyles.None, out var r) ? r : null;
    }

    /// <summary>İki değer aynı mı (sayılar sayı olarak, null = boş metin).</summary>
    public static bool AyniMi(object? a, object? b)
    {
        string x = Metin(a), y = Metin(b);
        if (x == y) return true;
        return decimal.TryParse(x, NumberStyles.Number, Inv, out var d1) && decimal.TryParse(y, NumberStyles.Number, Inv, out var d2) && d1 == d2;
    }

    public static bool SayisalMi(this string? s) => long.TryParse(s, NumberStyles.Integer, Inv, out _);
    public static long Tam(this string? s) => Tam((object?)s);
}
