// VEKİL (stand-in): CY platformunun uygulama nesnesi — sektörün tablolarını SQLite'ta tutar; kaydetme, kancalar,
// numara, kalem satırları, ayarlar, dosyalar, kullanıcılar ve işlem kaydı.
using System.Security.Cryptography;
using System.Text;

namespace CY.Veri;

public sealed record KurulusBilgisi(string Ad);

public sealed class Uygulama : IDisposable
{
    public Db Db { get; }
    public Kimlik Kimlik { get; }
    public Motor Motor { get; }
    public Davranis Davranis { get; } = new();
    public Dictionary<string, TabloTanimi> Sema { get; } = new(StringComparer.Ordinal);
    /// <summary>Sektörün örnek veri yükleyicisi (yeni veritabanına bir kez).</summary>
    public Action<Uygulama>? OrnekVeri { get; set; }
    /// <summary>Veritabanı bu açılışta boş olarak oluşturuldu mu?</summary>
    public bool YeniVeritabani { get; }
    public string DosyaKlasoru { get; }
    /// <summary>Üretilen dışa aktarım ve baskı dosyalarının klasörü.</summary>
    public string CiktiKlasoru => Directory.CreateDirectory(Path.Combine(DosyaKlasoru, "cikti")).FullName;
    /// <summary>Kuruluşun kendisi (baskı ve ileti başlıkları); adı "firma_ad" ayarından.</summary>
    public KurulusBilgisi Firma => new(AyarOku("firma_ad") ?? "Belgelendirme Kuruluşu");
    public Posta Posta { get; }
    /// <summary>Host'un açık uygulaması (pencere kabuğu bununla çalışır).</summary>
    public static Uygulama? Etkin { get; private set; }
    public event Action<string, string>? Bildirildi;

    readonly Dictionary<string, Kayit> _varsayilan = new(StringComparer.Ordinal);
    int _derinlik;

    public Uygulama(string veritabani)
    {
        Db = new Db(veritabani);
        Kimlik = new Kimlik(this);
        Motor = new Motor(this);
        Posta = new Posta(this);
        Etkin = this;
        YeniVeritabani = Db.DegerTam("SELECT COUNT(*) FROM sqlite_master WHERE `type` = 'table'") == 0;
        Db.Sorgu("PRAGMA journal_mode = WAL");
        // Dosyalar veritabanının yanında, "<ad>-dosyalar" klasöründe.
        DosyaKlasoru = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(veritabani))!, Path.GetFileNameWithoutExtension(veritabani) + "-dosyalar");
        SemaKur("""
            CREATE TABLE IF NOT EXISTS `ayar` (`anahtar` TEXT PRIMARY KEY, `deger` TEXT);
            CREATE TABLE IF NOT EXISTS `kullanici` (`id` INTEGER PRIMARY KEY, `ad_soyad` TEXT, `eposta` TEXT UNIQUE, `sifre_ozet` TEXT,
                `rol` TEXT, `telefon` TEXT, `yonetici` INTEGER DEFAULT 0, `aktif` INTEGER DEFAULT 1);
            CREATE TABLE IF NOT EXISTS `sistem_kayit` (`id` INTEGER PRIMARY KEY, `tarih` TEXT, `kullanici_id` INTEGER, `islem` TEXT,
                `tablo` TEXT, `kayit_id` INTEGER, `aciklama` TEXT);
            """);
    }

    public void Dispose() => Db.Dispose();

    // ------------------------------------------------------------ şema
    /// <summary>Sektörün şemasını (CREATE TABLE IF NOT EXISTS …) kurar.</summary>
    public void SemaKur(string ddl)
    {
        Db.Sorgu(ddl);
        Db.KolonlariUnut();
        _varsayilan.Clear();
    }

    /// <summary>Tablonun tanımı (yoksa açılır).</summary>
    public TabloTanimi Tablo(string ad) => Sema.TryGetValue(ad, out var t) ? t : Sema[ad] = new TabloTanimi(ad);

    TabloTanimi Tanim(string tablo)
    {
        if (Db.Kolonlar(tablo).Count == 0) throw new Hata("Tablo yok: " + tablo);
        return Tablo(tablo);
    }

    /// <summary>Şemadaki DEFAULT değerleri (yeni kayıtta kancadan önce doldurulur).</summary>
    Kayit Varsayilanlar(string tablo)
    {
        if (!_varsayilan.TryGetValue(tablo, out var v))
        {
            v = new Kayit();
            foreach (var s in Db.Satirlar("SELECT `name`, `dflt_value` FROM pragma_table_info(?) WHERE `dflt_value` IS NOT NULL", tablo))
            {
                var d = s.Metin("dflt_value");
                v[s.Metin("name")] = d.StartsWith('\'') ? d[1..^1].Replace("''", "'") : d.ToUpperInvariant() switch
                {
                    "CURRENT_DATE" => "{bugun}", "CURRENT_TIMESTAMP" => "{simdi}", "NULL" => null,
                    _ => d.Contains('.') ? Cevir.Ondalik(d) : Cevir.Tam(d),
                };
            }
            _varsayilan[tablo] = v;
        }
        var k = v.Kopya();
        foreach (var a in k.Alanlar.ToList())
            k[a] = k[a] switch { "{bugun}" => Tr.Bugun(), "{simdi}" => Tr.Simdi(), var x => x };
        return k;
    }

    // ------------------------------------------------------------ okuma
    public Kayit? Bul(string tablo, long id) => id <= 0 ? null : Db.Satir("SELECT *" + string.Concat(Tablo(tablo).Hesaplananlar.Select(h => ", (" + h.Value + ") AS `" + h.Key + "`"))
        + " FROM `" + tablo + "` WHERE `id` = ?", id);

    public List<Kayit> Listele(string tablo, Kosul? kosul = null, string? orderBy = null, int limit = 0)
    {
        var p = new List<object?>();
        var sql = "SELECT * FROM `" + tablo + "` WHERE " + (kosul ?? new Kosul()).Sql(p) + " ORDER BY " + (string.IsNullOrWhiteSpace(orderBy) ? "`id`" : orderBy)
            + (limit > 0 ? " LIMIT " + limit : "");
        return Db.Satirlar(sql, [.. p]);
    }

    public int Say(string tablo, Kosul? kosul = null)
    {
        var p = new List<object?>();
        return (int)Db.DegerTam("SELECT COUNT(*) FROM `" + tablo + "` WHERE " + (kosul ?? new Kosul()).Sql(p), [.. p]);
    }

    /// <summary>Kaydın kalem (detay) satırları.</summary>
    public List<Kayit> Kalemler(string tablo, long id)
    {
        var t = Tanim(tablo);
        if (t.KalemTablosu is null) throw new Hata(tablo + " tablosunun kalem satırı yok.");
        return Db.Satirlar("SELECT * FROM `" + t.KalemTablosu + "` WHERE `" + t.KalemAlani + "` = ? ORDER BY `id`", id);
    }

    public string GorunumAdi(string tablo, long id)
    {
        var k = Bul(tablo, id);
        if (k is null) return "—";
        var sablon = Tablo(tablo).GorunumSablonu ?? "#{id}";
        var ad = System.Text.RegularExpressions.Regex.Replace(sablon, @"\{([a-z_0-9]+)\}", m => k.Metin(m.Groups[1].Value)).Trim();
        return ad.Length > 0 ? ad : tablo + " #" + id;
    }

    /// <summary>Seçim alanının etiketi; tanımsız değer olduğu gibi gösterilir.</summary>
    public string Goster(string tablo, string alan, object? deger)
    {
        var d = Cevir.Metin(deger);
        return Tablo(tablo).Secimler.TryGetValue(alan, out var l) && l.FirstOrDefault(x => x.Deger == d) is { Etiket: { } e } ? e : d;
    }

    // ------------------------------------------------------------ yazma
    /// <summary>
    /// Kaydeder: güncellemede verilen alanlar kayıtlı satırın üzerine yazılır; "Once" kancası (yeni, eski, app, kalemler) yazılacak
    /// satırı verir; numara ve kaydeden doldurulur; satır ve verildiyse kalemleri yazılır (Id'li güncellenir, yeniler eklenir,
    /// listede olmayanlar silinir); ardından "Sonra" kancası çalışır. Hepsi tek kayıt noktasındadır.
    /// </summary>
    public long Kaydet(string tablo, Kayit kayit, long? id = null, IEnumerable<IEnumerable<KeyValuePair<string, object?>>>? kalemler = null, KaydetSecenek? bildir = null)
    {
        var t = Tanim(tablo);
        if (_derinlik == 0 && !Kimlik.Izin(tablo, "yaz")) throw new Hata("Bu kaydı yazma yetkiniz yok (" + tablo + ").");
        var eski = id is > 0 ? Bul(tablo, id.Value) ?? throw new Hata("Kayıt bulunamadı: " + tablo + " #" + id) : null;
        var yeni = (eski?.Kopya() ?? Varsayilanlar(tablo)).Birlestir(kayit);
        var satirlar = kalemler?.Select(x => new Kayit().Birlestir(x)).ToList();
        long sonuc = 0;
        _derinlik++;
        try
        {
            Db.KayitNoktasi(() =>
            {
                if (bildir?.Denetimsiz != true && t.OnceKancasi != null) yeni = t.OnceKancasi(yeni, eski, this, satirlar);
                foreach (var a in t.Hesaplananlar.Keys) yeni.Cikar(a);
                if (eski is null)
                {
                    if (t.NumaraAlani != null && Cevir.Bos(yeni[t.NumaraAlani])) yeni[t.NumaraAlani] = YeniNumara(t);
                    if (Db.Kolonlar(tablo).Contains("kaydeden") && Cevir.Bos(yeni["kaydeden"])) yeni["kaydeden"] = Kimlik.KullaniciId;
                    sonuc = Db.Ekle(tablo, yeni);
                }
                else Db.Guncelle(tablo, yeni, sonuc = eski.Id);
                if (satirlar != null) KalemleriYaz(t, sonuc, satirlar);
                t.SonraKancasi?.Invoke(Bul(tablo, sonuc)!, eski, this);
            });
        }
        finally { _derinlik--; }
        if (bildir?.Sessiz != true) Bildir("basari", GorunumAdi(tablo, sonuc) + " kaydedildi.");
        return sonuc;
    }

    string YeniNumara(TabloTanimi t)
    {
        var onek = t.NumaraOneki + "-" + Saat.Bugun.Year + "-";
        var son = Db.DegerTam("SELECT COALESCE(MAX(CAST(substr(`" + t.NumaraAlani + "`, ?) AS INTEGER)), 0) FROM `" + t.Ad + "` WHERE `" + t.NumaraAlani + "` LIKE ?",
            onek.Length + 1, onek + "%");
        return onek + (son + 1).ToString("0000");
    }

    void KalemleriYaz(TabloTanimi t, long id, List<Kayit> satirlar)
    {
        if (t.KalemTablosu is null) throw new Hata(t.Ad + " tablosunun kalem satırı yok.");
        var mevcut = Db.KolonTam("SELECT `id` FROM `" + t.KalemTablosu + "` WHERE `" + t.KalemAlani + "` = ?", id).ToHashSet();
        var kalan = new HashSet<long>();
        foreach (var s in satirlar)
        {
            s[t.KalemAlani!] = id;
            if (s.Id > 0 && mevcut.Contains(s.Id)) { Db.Guncelle(t.KalemTablosu, s, s.Id); kalan.Add(s.Id); }
            else Db.Ekle(t.KalemTablosu, s);
        }
        foreach (var sil in mevcut.Except(kalan)) Db.Sorgu("DELETE FROM `" + t.KalemTablosu + "` WHERE `id` = ?", sil);
    }

    /// <summary>Siler: "SilOnce" engelleyebilir; kalemler de silinir; ardından "SilSonra".</summary>
    public void Sil(string tablo, long id)
    {
        var t = Tanim(tablo);
        if (!Kimlik.Izin(tablo, "yaz")) throw new Hata("Bu kaydı silme yetkiniz yok (" + tablo + ").");
        var k = Bul(tablo, id) ?? throw new Hata("Kayıt bulunamadı: " + tablo + " #" + id);
        Db.KayitNoktasi(() =>
        {
            t.SilOnceKancasi?.Invoke(k, this);
            if (t.KalemTablosu != null) Db.Sorgu("DELETE FROM `" + t.KalemTablosu + "` WHERE `" + t.KalemAlani + "` = ?", id);
            Db.Sorgu("DELETE FROM `" + tablo + "` WHERE `id` = ?", id);
            t.SilSonraKancasi?.Invoke(k, this);
        });
    }

    // ------------------------------------------------------------ işlem kaydı, bildirim
    public void KayitEkle(string islem, string tablo, long? id, string aciklama)
        => Db.Sorgu("INSERT INTO `sistem_kayit` (`tarih`, `kullanici_id`, `islem`, `tablo`, `kayit_id`, `aciklama`) VALUES (?, ?, ?, ?, ?, ?)",
            Tr.Simdi(), Kimlik.KullaniciId, islem, tablo, id, aciklama);

    /// <summary>Kullanıcıya bildirim ("basari", "bilgi", "uyari", "hata").</summary>
    public void Bildir(string tur, string mesaj)
    {
        Bildirildi?.Invoke(tur, mesaj);
    }

    public void GunlukYaz(string mesaj) => Console.Error.WriteLine("[" + Tr.Simdi() + "] " + mesaj);

    /// <summary>Davranış testinde koşul tutmazsa test mesajla düşer.</summary>
    public void Dogrula(bool kosul, string mesaj)
    {
        if (!kosul) throw new DavranisHatasi(mesaj);
    }

    // ------------------------------------------------------------ ayarlar
    public void AyarYaz(string anahtar, string? deger)
    {
        if (deger is null) Db.Sorgu("DELETE FROM `ayar` WHERE `anahtar` = ?", anahtar);
        else Db.Sorgu("INSERT INTO `ayar` (`anahtar`, `deger`) VALUES (?, ?) ON CONFLICT(`anahtar`) DO UPDATE SET `deger` = excluded.`deger`", anahtar, deger);
    }

    public string? AyarOku(string anahtar) => Db.DegerMetin("SELECT `deger` FROM `ayar` WHERE `anahtar` = ?", anahtar);

    /// <summary>Sektör ayarları "sektor_" önekiyle saklanır.</summary>
    public string? SektorAyarMetin(string anahtar, string? vars = null) => AyarOku("sektor_" + anahtar) ?? vars;
    public bool SektorAyarBool(string anahtar, bool vars) => SektorAyarMetin(anahtar) is { } d && d.Trim().Length > 0 ? Cevir.Bool(d) : vars;
    public long SektorAyarTam(string anahtar, long vars) => SektorAyarMetin(anahtar) is { } d && d.Trim().Length > 0 ? Cevir.Tam(d) : vars;
    public decimal SektorAyarOndalik(string anahtar, decimal vars) => SektorAyarMetin(anahtar) is { } d && d.Trim().Length > 0 ? Cevir.Ondalik(d) : vars;

    // ------------------------------------------------------------ dosyalar
    /// <summary>Dosyayı uygulamanın dosya klasörüne kopyalar; "klasor/ad" biçiminde göreli yolu döner.</summary>
    public string DosyaKaydet(string kaynak, string klasor, bool kisisel = false, string? ad = null)
    {
        var hedefAd = Guid.NewGuid().ToString("N")[..8] + "-" + (ad ?? Path.GetFileName(kaynak));
        var goreli = klasor + "/" + hedefAd;
        Directory.CreateDirectory(Path.Combine(DosyaKlasoru, klasor));
        File.Copy(kaynak, DosyaYolu(goreli)!, true);
        return goreli;
    }

    public string? DosyaYolu(string? goreli) => string.IsNullOrWhiteSpace(goreli) ? null : Path.Combine(DosyaKlasoru, goreli.Replace('/', Path.DirectorySeparatorChar));

    // ------------------------------------------------------------ kullanıcılar
    public long KullaniciOlustur(string adSoyad, string eposta, string sifre, string rol, string? telefon, bool yonetici = false)
    {
        var tuz = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        var ozet = tuz + ":" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(tuz + sifre)));
        return Db.Ekle("kullanici", new Kayit
        {
            ["ad_soyad"] = adSoyad, ["eposta"] = eposta, ["sifre_ozet"] = ozet, ["rol"] = rol, ["telefon"] = telefon, ["yonetici"] = yonetici ? 1 : 0,
        });
    }

    /// <summary>Oturumdaki kullanıcı bu alanı görebilir mi (tabloyu okuyabilen görür).</summary>
    public bool AlaniGorur(string tablo, string alan) => Kimlik.Izin(tablo, "oku") && Db.Kolonlar(tablo).Contains(alan);

    public string KullaniciAdi(long id) => Db.DegerMetin("SELECT `ad_soyad` FROM `kullanici` WHERE `id` = ?", id) ?? "—";
}
