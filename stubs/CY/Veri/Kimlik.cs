// VEKİL (stand-in): CY platformunun kullanıcı, rol ve izin katmanı. Oturum açan yoksa işlem sistem adına yapılır.
namespace CY.Veri;

public sealed record Kullanici(long Id, string AdSoyad, string Eposta, string Rol, bool Yonetici);

public sealed class Kimlik(Uygulama app)
{
    public Kullanici? Kullanici { get; private set; }
    public long? KullaniciId => Kullanici?.Id;
    public string? Rol => Kullanici?.Rol;
    public bool Yonetici => Kullanici?.Yonetici == true;
    public string? KullaniciAdSoyad => Kullanici?.AdSoyad;

    public void OturumAc(Kullanici? k) => Kullanici = k;

    static Kullanici Oku(Kayit s) => new(s.Id, s.Metin("ad_soyad"), s.Metin("eposta"), s.Metin("rol"), s.Bool("yonetici"));

    public Kullanici? KullaniciGetir(long id) => app.Db.Satir("SELECT * FROM `kullanici` WHERE `id` = ?", id) is { } s ? Oku(s) : null;

    /// <summary>E-posta ya da e-postanın @ öncesi kısmıyla kullanıcı bulur ("sorumlu" → sorumlu@…).</summary>
    public Kullanici? KullaniciBul(string ad)
        => app.Db.Satir("SELECT * FROM `kullanici` WHERE `eposta` = ? OR `eposta` LIKE ? ORDER BY `id` LIMIT 1", ad, ad + "@%") is { } s ? Oku(s) : null;

    public Kullanici YoneticiKullanici()
        => app.Db.Satir("SELECT * FROM `kullanici` WHERE `yonetici` = 1 ORDER BY `id` LIMIT 1") is { } s ? Oku(s)
            : KullaniciGetir(app.KullaniciOlustur("Sistem Yöneticisi", "yonetici@kurulus.local", Guid.NewGuid().ToString("N"), "yonetici", null, true))!;

    /// <summary>Tablo için "oku" / "yaz" izni: yönetici ve sistem her şeyi yapar; diğerleri şemadaki rollere göre.</summary>
    public bool Izin(string tablo, string islem)
    {
        if (Kullanici is null || Yonetici) return true;
        if (!app.Sema.TryGetValue(tablo, out var t)) return false;
        return (islem == "yaz" ? t.Yazan : t.Okuyan).Contains(Kullanici.Rol);
    }

    /// <summary>İşi oturumdaki kullanıcı yerine sistem adına yapar.</summary>
    public void SistemOlarak(Action islem)
    {
        var k = Kullanici;
        Kullanici = null;
        try { islem(); } finally { Kullanici = k; }
    }
}
