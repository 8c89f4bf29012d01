// VEKİL (stand-in): CY platformunun örnek veri üreticisi — sabit tohumla, her kurulumda aynı değerler.
namespace CY.Veri;

public static class Demo
{
    static readonly Random _r = new(20260101);

    public static long Sayi(long min, long max) => _r.NextInt64(min, max + 1);
    public static long MtRand(long min, long max) => Sayi(min, max);
    public static bool Olasilik(int yuzde) => _r.Next(100) < yuzde;
    public static T Sec<T>(IReadOnlyList<T> liste) => liste[_r.Next(liste.Count)];
    public static decimal Ondalik(decimal min, decimal max, int basamak)
        => Math.Round(min + (decimal)_r.NextDouble() * (max - min), basamak, MidpointRounding.AwayFromZero);

    /// <summary>İlki sıfır olmayan dokuz rastgele hane.</summary>
    static string DokuzHane() => string.Concat(Enumerable.Range(0, 9).Select(i => i == 0 ? _r.Next(1, 10) : _r.Next(10)));

    /// <summary>Algoritmaya uygun TCKN.</summary>
    public static string Tckn()
    {
        var dokuz = DokuzHane();
        return dokuz + Tr.TcknSonHaneler(dokuz);
    }

    /// <summary>Denetim hanesi doğru vergi kimlik numarası.</summary>
    public static string Vkn()
    {
        var dokuz = DokuzHane();
        return dokuz + Tr.VknSonHane(dokuz);
    }

    public static string Telefon() => "05" + _r.Next(30, 56) + " " + _r.Next(100, 1000) + " " + _r.Next(10, 100) + " " + _r.Next(10, 100);

    /// <summary>Mod-97 denetimi tutan TR IBAN.</summary>
    public static string Iban()
    {
        var bban = "000" + _r.Next(10, 100) + "0" + string.Concat(Enumerable.Range(0, 16).Select(_ => _r.Next(10)));
        var sayi = System.Numerics.BigInteger.Parse(bban + "292700");
        var kontrol = 98 - (int)(sayi % 97);
        return "TR" + kontrol.ToString("00") + bban;
    }
}
