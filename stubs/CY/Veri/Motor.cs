// VEKİL (stand-in): CY platformunun liste motoru — okuma izni ve sektörün erişim kuralı uygulanır.
namespace CY.Veri;

public sealed class Motor(Uygulama app)
{
    /// <summary>Sektörün rol → veri kısıtı kuralı (null = kısıt yok).</summary>
    public Func<Uygulama, string, Kosul?>? Erisim { get; set; }

    Kosul? Kural(string tablo) => Erisim?.Invoke(app, tablo);

    public ListeSonucu ListeSorgula(string tablo, ListeIstegi istek)
    {
        if (!app.Kimlik.Izin(tablo, "oku")) return new ListeSonucu();
        var p = new List<object?>();
        var sql = "SELECT * FROM `" + tablo + "` WHERE " + (Kural(tablo) ?? new Kosul()).Sql(p) + " ORDER BY `id` DESC" + (istek.Adet > 0 ? " LIMIT " + istek.Adet : "");
        return new ListeSonucu { Kayitlar = app.Db.Satirlar(sql, [.. p]) };
    }

    /// <summary>Oturumdaki kullanıcı bu kaydı görebilir mi?</summary>
    public bool ErisimVar(string tablo, long id)
    {
        if (!app.Kimlik.Izin(tablo, "oku")) return false;
        var p = new List<object?> { id };
        return app.Db.DegerTam("SELECT COUNT(*) FROM `" + tablo + "` WHERE `id` = ? AND " + (Kural(tablo) ?? new Kosul()).Sql(p), [.. p]) > 0;
    }

    /// <summary>Bu vekilde önbellek yoktur; kayıtlar her seferinde veritabanından okunur.</summary>
    public void OnbellekTemizle() { }
}
