// VEKİL (stand-in): CY platformunun kayıt, koşul ve hata türleri — sektör kodunun çağırdığı üyeler kadar.
using System.Collections;

namespace CY.Veri;

/// <summary>Alan adıyla okunan kayıt; olmayan alan null okunur.</summary>
public class Kayit : IEnumerable<KeyValuePair<string, object?>>
{
    readonly Dictionary<string, object?> _alanlar = new(StringComparer.OrdinalIgnoreCase);

    public object? this[string alan]
    {
        get => _alanlar.TryGetValue(alan, out var d) ? d : null;
        set => _alanlar[alan] = value;
    }

    public long Id => Tam("id");
    public int Count => _alanlar.Count;
    public IEnumerable<string> Alanlar => _alanlar.Keys;
    public void Cikar(string alan) => _alanlar.Remove(alan);

    public long Tam(string alan) => Cevir.Tam(this[alan]);
    public string Metin(string alan) => Cevir.Metin(this[alan]);
    public decimal Ondalik(string alan) => Cevir.Ondalik(this[alan]);
    public bool Bool(string alan) => Cevir.Bool(this[alan]);
    public long? TamVeyaNull(string alan) => Cevir.Bos(this[alan]) ? null : Cevir.Tam(this[alan]);
    public decimal? OndalikVeyaNull(string alan) => Cevir.Bos(this[alan]) ? null : Cevir.Ondalik(this[alan]);

    public Kayit Kopya()
    {
        var k = new Kayit();
        foreach (var (a, d) in _alanlar) k[a] = d;
        return k;
    }

    /// <summary>Verilen alanları bu kaydın üzerine yazar; kaydın kendisini döndürür.</summary>
    public Kayit Birlestir(IEnumerable<KeyValuePair<string, object?>> diger)
    {
        foreach (var (a, d) in diger) this[a] = d;
        return this;
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _alanlar.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// Liste koşulu: ["alan"] = değer (dizi = IN, null = IS NULL); anahtarda işleç: "alan >=", "&lt;=", "&lt;", "&gt;",
/// "!=", "not in", "ara" (virgüllü listede geçer); { "ham SQL" } eklenir.
/// </summary>
public class Kosul : IEnumerable<KeyValuePair<string, object?>>
{
    public readonly List<KeyValuePair<string, object?>> Alanlar = [];
    public readonly List<string> Ham = [];

    public object? this[string anahtar]
    {
        get => Alanlar.FirstOrDefault(x => x.Key == anahtar).Value;
        set { Alanlar.RemoveAll(x => x.Key == anahtar); Alanlar.Add(new(anahtar, value)); }
    }

    public void Add(string sql) => Ham.Add(sql);

    /// <summary>İki koşulun ikisi birden (VE).</summary>
    public static Kosul Birlestir(Kosul a, Kosul b)
    {
        var k = new Kosul();
        k.Alanlar.AddRange(a.Alanlar.Concat(b.Alanlar));
        k.Ham.AddRange(a.Ham.Concat(b.Ham));
        return k;
    }

    /// <summary>Koşulu SQL'e çevirir; parametreler listeye eklenir.</summary>
    public string Sql(List<object?> parametreler)
    {
        var parca = new List<string>();
        foreach (var (anahtar, deger) in Alanlar)
        {
            var p = anahtar.Trim().Split(' ', 2);
            string alan = "`" + p[0] + "`", islec = p.Length > 1 ? p[1].Trim().ToLowerInvariant() : "=";
            var liste = deger is IEnumerable e && deger is not string ? e.Cast<object?>().ToList() : null;
            if (islec == "ara")
            {
                parca.Add("(',' || REPLACE(COALESCE(" + alan + ",''),' ','') || ',') LIKE ?");
                parametreler.Add("%," + Cevir.Metin(deger).Trim() + ",%");
            }
            else if (liste != null)
            {
                if (liste.Count == 0) { parca.Add(islec == "not in" || islec == "!=" ? "1=1" : "1=0"); continue; }
                parca.Add(alan + (islec is "not in" or "!=" ? " NOT IN (" : " IN (") + string.Join(",", liste.Select(_ => "?")) + ")");
                parametreler.AddRange(liste);
            }
            else if (deger is null)
                parca.Add(alan + (islec is "!=" or "not in" ? " IS NOT NULL" : " IS NULL"));
            else
            {
                parca.Add(alan + " " + (islec == "!=" ? "<>" : islec) + " ?");
                parametreler.Add(deger);
            }
        }
        parca.AddRange(Ham.Select(h => "(" + h + ")"));
        return parca.Count == 0 ? "1=1" : string.Join(" AND ", parca);
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => Alanlar.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>Kullanıcıya gösterilen iş kuralı hatası.</summary>
public class Hata(string mesaj) : Exception(mesaj);

/// <summary>Bir alana bağlı doğrulama hatası.</summary>
public class DogrulamaHatasi : Hata
{
    public readonly Dictionary<string, string> Hatalar = new(StringComparer.Ordinal);
    public DogrulamaHatasi(string alan, string mesaj) : base(mesaj) => Hatalar[alan] = mesaj;
}

/// <summary>Kaydetme seçenekleri: sessiz = kullanıcıya bildirim yok; denetimsiz = "Once" kancası atlanır.</summary>
public sealed class KaydetSecenek
{
    public bool Sessiz { get; init; }
    public bool Denetimsiz { get; init; }
    public static readonly KaydetSecenek SessizSecenek = new() { Sessiz = true };
    public static readonly KaydetSecenek DenetimsizSecenek = new() { Sessiz = true, Denetimsiz = true };
}

/// <summary>Motor listesi isteği: Adet 0 = tümü.</summary>
public class ListeIstegi
{
    public int Adet { get; set; } = 50;
}

public class ListeSonucu
{
    public List<Kayit> Kayitlar { get; init; } = [];
}
