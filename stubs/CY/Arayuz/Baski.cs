// VEKİL (stand-in): CY platformunun baskı kaydı ve belge servisi — kayıtlı baskıyı bir kayıt için HTML belgeye yazar.
using CY.Belge;
using CY.Veri;

namespace CY.Arayuz;

public static class BelgeServisi
{
    /// <summary>Üst bilgisi hazır yeni belge.</summary>
    public static BelgeYazici Yazici(Uygulama app, string baslik, string? altBaslik = null, string? belgeNo = null, DateTime? tarih = null, bool yatay = false)
        => new(app, baslik, altBaslik, belgeNo, tarih, yatay);

    /// <summary>Metin tablosu (sağa dayalı sütunlar, toplam satırı).</summary>
    public static void TabloYaz(BelgeIcerigi b, string[] basliklar, IEnumerable<IReadOnlyList<string>> satirlar, int[]? sagaDayali = null, string[]? toplam = null)
        => b.Tablo(basliklar, satirlar, sagaDayali, toplam);
}

public static partial class DisaAktar
{
    /// <summary>Belgeyi çıktı klasörüne yazar (bu vekilde çizici HTML üretir) ve görüntüleyicide açar; dosya yolu.</summary>
    public static string Pdf(Uygulama app, BelgeYazici yazici, string ad)
    {
        var yol = yazici.Kaydet(Path.Combine(app.CiktiKlasoru, ad + ".html"));
        Dosya.Ac(yol);
        return yol;
    }
}

public static partial class Gezgin
{
    public sealed record Baski(string Tablo, string Baslik, Action<BelgeYazici, Kayit, Uygulama> Yaz, bool Yatay);

    public static readonly Dictionary<string, Baski> Baskilar = new(StringComparer.Ordinal);

    public static void BaskiEkle(string tablo, string anahtar, string baslik, Action<BelgeYazici, Kayit, Uygulama> yaz, bool yatay = false)
        => Baskilar[anahtar] = new(tablo, baslik, yaz, yatay);

    /// <summary>Anahtarla kayıtlı baskıyı bu kayıt için çıktı klasörüne yazar, görüntüleyicide açar; dosya yolu.</summary>
    public static string Yazdir(string tablo, long id, string anahtar)
    {
        var app = App;
        if (!Baskilar.TryGetValue(anahtar, out var p) || p.Tablo != tablo) throw new Hata("Baskı kayıtlı değil: " + tablo + " / " + anahtar);
        var k = app.Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı: " + tablo + " #" + id);
        var b = BelgeServisi.Yazici(app, p.Baslik, app.GorunumAdi(tablo, id), null, Saat.Bugun, p.Yatay);
        p.Yaz(b, k, app);
        return DisaAktar.Pdf(app, b, anahtar + "-" + id);
    }
}
