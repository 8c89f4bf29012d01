// VEKİL (stand-in): CY platformunun veri katmanı — SQLite (Microsoft.Data.Sqlite) üzerinde.
using System.Collections;
using System.Text;
using Microsoft.Data.Sqlite;

namespace CY.Veri;

public sealed class Db : IDisposable
{
    public SqliteConnection Baglanti { get; }
    int _nokta;
    readonly Dictionary<string, List<string>> _kolonlar = new(StringComparer.OrdinalIgnoreCase);

    public Db(string dosya)
    {
        Baglanti = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dosya }.ToString());
        Baglanti.Open();
        Baglanti.CreateFunction("tr_kucuk", (string? s) => s is null ? null : Tr.TrKucuk(s));
        Sorgu("PRAGMA foreign_keys = OFF");
    }

    public void Dispose() => Baglanti.Dispose();

    // ------------------------------------------------------------ sorgu
    /// <summary>"?" yer tutucularını sırayla bağlar; tek parametre bir koleksiyonsa her öğesi bir "?" olur.</summary>
    SqliteCommand Komut(string sql, object?[] p)
    {
        if (p.Length == 1 && p[0] is IEnumerable e && p[0] is not string and not byte[]) p = e.Cast<object?>().ToArray();
        var k = Baglanti.CreateCommand();
        var sb = new StringBuilder();
        int n = 0;
        char? tirnak = null;
        foreach (var c in sql)
        {
            if (tirnak != null) { if (c == tirnak) tirnak = null; sb.Append(c); continue; }
            if (c is '\'' or '`' or '"') { tirnak = c; sb.Append(c); continue; }
            if (c == '?') { n++; sb.Append("$p").Append(n); continue; }
            sb.Append(c);
        }
        if (n != p.Length) throw new ArgumentException($"SQL {n} parametre bekliyor, {p.Length} verildi: {sql}");
        k.CommandText = sb.ToString();
        for (int i = 0; i < p.Length; i++) k.Parameters.AddWithValue("$p" + (i + 1), Yaz(p[i]));
        return k;
    }

    internal static object Yaz(object? d) => d switch
    {
        null => DBNull.Value,
        decimal x => (double)x,
        bool b => b ? 1L : 0L,
        DateTime t => Cevir.Metin(t),
        Enum en => en.ToString(),
        _ => d,
    };

    static object? Oku(object d) => d switch
    {
        DBNull => null,
        double x => (decimal)x,
        _ => d,
    };

    public List<Kayit> Satirlar(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        using var r = k.ExecuteReader();
        var liste = new List<Kayit>();
        while (r.Read())
        {
            var s = new Kayit();
            for (int i = 0; i < r.FieldCount; i++) s[r.GetName(i)] = Oku(r.GetValue(i));
            liste.Add(s);
        }
        return liste;
    }

    public Kayit? Satir(string sql, params object?[] p) => Satirlar(sql, p).FirstOrDefault();

    object? Deger(string sql, object?[] p)
    {
        using var k = Komut(sql, p);
        var d = k.ExecuteScalar();
        return d is null ? null : Oku(d);
    }

    public long DegerTam(string sql, params object?[] p) => Cevir.Tam(Deger(sql, p));
    public decimal DegerOndalik(string sql, params object?[] p) => Cevir.Ondalik(Deger(sql, p));
    public string? DegerMetin(string sql, params object?[] p) => Deger(sql, p) is { } d ? Cevir.Metin(d) : null;
    public List<long> KolonTam(string sql, params object?[] p) => Satirlar(sql, p).Select(s => Cevir.Tam(s.First().Value)).ToList();

    /// <summary>Veri değiştiren SQL; etkilenen satır sayısı.</summary>
    public int Sorgu(string sql, params object?[] p)
    {
        using var k = Komut(sql, p);
        return k.ExecuteNonQuery();
    }

    // ------------------------------------------------------------ satır yazma
    /// <summary>Tablonun kolonları, tanım sırasıyla.</summary>
    public IReadOnlyList<string> Kolonlar(string tablo)
    {
        if (!_kolonlar.TryGetValue(tablo, out var k))
            _kolonlar[tablo] = k = Satirlar("SELECT `name` FROM pragma_table_info(?) ORDER BY `cid`", tablo).Select(s => s.Metin("name")).ToList();
        return k;
    }

    /// <summary>Kaydın id dışındaki alanları; tabloda olmayan alan hata verir.</summary>
    List<string> YazilacakAlanlar(string tablo, Kayit k)
    {
        var kolon = Kolonlar(tablo);
        if (kolon.Count == 0) throw new Hata("Tablo yok: " + tablo);
        var alan = k.Alanlar.Where(a => !a.Equals("id", StringComparison.OrdinalIgnoreCase)).ToList();
        foreach (var a in alan) if (!kolon.Contains(a, StringComparer.OrdinalIgnoreCase)) throw new Hata("Bilinmeyen alan: " + tablo + "." + a);
        return alan;
    }

    /// <summary>Verilen alanları kayda yazar (kancasız).</summary>
    public void Guncelle(string tablo, Kayit k, long id)
    {
        var alan = YazilacakAlanlar(tablo, k);
        if (alan.Count == 0) return;
        Sorgu("UPDATE `" + tablo + "` SET " + string.Join(", ", alan.Select(a => "`" + a + "` = ?")) + " WHERE `id` = ?",
            [.. alan.Select(a => k[a]), id]);
    }

    /// <summary>Yeni satır ekler; yeni id.</summary>
    public long Ekle(string tablo, Kayit k)
    {
        var alan = YazilacakAlanlar(tablo, k);
        Sorgu(alan.Count == 0 ? "INSERT INTO `" + tablo + "` DEFAULT VALUES"
            : "INSERT INTO `" + tablo + "` (" + string.Join(", ", alan.Select(a => "`" + a + "`")) + ") VALUES (" + string.Join(", ", alan.Select(_ => "?")) + ")",
            [.. alan.Select(a => k[a])]);
        return DegerTam("SELECT last_insert_rowid()");
    }

    // ------------------------------------------------------------ işlem
    /// <summary>Kayıt noktası: iş hata verirse yaptığı her şey geri alınır (iç içe kullanılabilir).</summary>
    public void KayitNoktasi(Action islem)
    {
        var ad = "n" + (++_nokta);
        Sorgu("SAVEPOINT " + ad);
        try { islem(); Sorgu("RELEASE " + ad); }
        catch { Sorgu("ROLLBACK TO " + ad); Sorgu("RELEASE " + ad); throw; }
    }

    /// <summary>İşlem (transaction): ya hepsi yazılır ya hiçbiri.</summary>
    public void Islem(Action islem) => KayitNoktasi(islem);

    /// <summary>İşi yapar ve yaptığı her şeyi geri alır (davranış testleri için).</summary>
    public void GeriAlarak(Action islem)
    {
        var ad = "g" + (++_nokta);
        Sorgu("SAVEPOINT " + ad);
        try { islem(); }
        finally { Sorgu("ROLLBACK TO " + ad); Sorgu("RELEASE " + ad); }
    }

    internal void KolonlariUnut() => _kolonlar.Clear();
}
