// VEKİL (stand-in): CY platformunun davranış testi toplayıcısı ve koşucusu.
namespace CY.Veri;

public sealed record DavranisSonucu(string Ad, bool Basarili, string? Mesaj);

public sealed class Davranis
{
    public List<(string Ad, Action<Uygulama> Islem)> Testler { get; } = [];

    public void Test(string ad, Action<Uygulama> islem) => Testler.Add((ad, islem));

    /// <summary>Testleri yönetici olarak, her birini geri alınan bir işlem içinde koşar.</summary>
    public List<DavranisSonucu> Calistir(Uygulama app, IEnumerable<string>? adlar = null)
    {
        var secili = adlar?.ToHashSet(StringComparer.Ordinal);
        var onceki = app.Kimlik.Kullanici;
        var sonuc = new List<DavranisSonucu>();
        try
        {
            var yonetici = app.Kimlik.YoneticiKullanici();
            foreach (var (ad, islem) in Testler.Where(t => secili is null || secili.Contains(t.Ad)))
            {
                app.Kimlik.OturumAc(yonetici);
                string? hata = null;
                try { app.Db.GeriAlarak(() => islem(app)); }
                catch (Exception e) { hata = (e is Hata or DavranisHatasi ? "" : e.GetType().Name + ": ") + e.Message; }
                sonuc.Add(new DavranisSonucu(ad, hata is null, hata));
            }
        }
        finally { app.Kimlik.OturumAc(onceki); }
        return sonuc;
    }
}

/// <summary>Davranış testinde tutmayan doğrulama.</summary>
public sealed class DavranisHatasi(string mesaj) : Exception(mesaj);
