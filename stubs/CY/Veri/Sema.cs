// VEKİL (stand-in): CY platformunda sektörün tablo tanımı — görünüm adı, numara, kalem tablosu, roller, seçim etiketleri, kancalar.
namespace CY.Veri;

public sealed class TabloTanimi(string ad)
{
    public string Ad { get; } = ad;
    public string? GorunumSablonu { get; private set; }
    public string? NumaraAlani { get; private set; }
    public string? NumaraOneki { get; private set; }
    public string? KalemTablosu { get; private set; }
    public string? KalemAlani { get; private set; }
    public HashSet<string> Okuyan { get; } = new(StringComparer.Ordinal);
    public HashSet<string> Yazan { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, List<(string Deger, string Etiket)>> Secimler { get; } = new(StringComparer.Ordinal);
    /// <summary>Saklanmayan, kayıt okunurken SQL ifadesiyle hesaplanan alanlar (tablo adıyla niteli).</summary>
    public Dictionary<string, string> Hesaplananlar { get; } = new(StringComparer.Ordinal);

    public Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit>? OnceKancasi { get; private set; }
    public Action<Kayit, Kayit?, Uygulama>? SonraKancasi { get; private set; }
    public Action<Kayit, Uygulama>? SilOnceKancasi { get; private set; }
    public Action<Kayit, Uygulama>? SilSonraKancasi { get; private set; }

    /// <summary>Kaydın görünen adı: "{ad} {soyad}" gibi alan yer tutuculu şablon.</summary>
    public TabloTanimi Gorunum(string sablon) { GorunumSablonu = sablon; return this; }
    /// <summary>Yeni kayıtta boş numara alanı "ÖNEK-yıl-sıra" olarak verilir.</summary>
    public TabloTanimi Numara(string alan, string onek) { NumaraAlani = alan; NumaraOneki = onek; return this; }
    public TabloTanimi Hesapla(string alan, string sql) { Hesaplananlar[alan] = sql; return this; }
    public TabloTanimi Kalem(string tablo, string alan) { KalemTablosu = tablo; KalemAlani = alan; return this; }

    /// <summary>Okuyan ve yazan roller, virgülle.</summary>
    public TabloTanimi Roller(string oku, string yaz)
    {
        Okuyan.UnionWith(oku.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
        Yazan.UnionWith(yaz.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries));
        return this;
    }

    /// <summary>Seçim alanının etiketleri: "deger=Etiket|deger2=Etiket 2".</summary>
    public TabloTanimi Secim(string alan, string etiketler)
    {
        Secimler[alan] = etiketler.Split('|').Select(x => x.Split('=', 2)).Select(p => (p[0].Trim(), p.Length > 1 ? p[1].Trim() : p[0].Trim())).ToList();
        return this;
    }

    public TabloTanimi Once(Func<Kayit, Kayit?, Uygulama, Kayit> f) { OnceKancasi = (k, e, a, _) => f(k, e, a); return this; }
    public TabloTanimi Once(Func<Kayit, Kayit?, Uygulama, List<Kayit>?, Kayit> f) { OnceKancasi = f; return this; }
    public TabloTanimi Sonra(Action<Kayit, Kayit?, Uygulama> f) { SonraKancasi = f; return this; }
    public TabloTanimi Sonra(Action<Kayit, Uygulama> f) { SonraKancasi = (k, _, a) => f(k, a); return this; }
    public TabloTanimi SilOnce(Action<Kayit, Uygulama> f) { SilOnceKancasi = f; return this; }
    public TabloTanimi SilSonra(Action<Kayit, Uygulama> f) { SilSonraKancasi = f; return this; }
}
