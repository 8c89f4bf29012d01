// VEKİL (stand-in): CY platformunun gezinme katmanı ve pencere kabuğu — sektörün kaydettiği sayfa, rapor, baskı,
// pano kartı ve detay kartlarını anahtarıyla bulup sade WPF pencerelerinde gösterir; genel kayıt formu ve liste.
using System.Windows;
using System.Windows.Controls;
using CY.Veri;

namespace CY.Arayuz;

/// <summary>Sayfanın açıldığı bağlam: parametreler ve yenileme.</summary>
public sealed class SayfaBaglami(string anahtar, string? varlik = null, long? id = null)
{
    public string Anahtar { get; } = anahtar;
    public string? Varlik { get; } = varlik;
    public long? Id { get; } = id;
    public Dictionary<string, object?> Parametreler { get; } = new(StringComparer.Ordinal);
    /// <summary>Kabuğun sayfayı yeniden çizen işi.</summary>
    public Action? YenileIstegi { get; set; }

    public string? Al(string ad, string? vars = null) => Parametreler.TryGetValue(ad, out var d) && !Cevir.Bos(d) ? Cevir.Metin(d) : vars;
    public SayfaBaglami Parametre(string ad, object? deger) { Parametreler[ad] = deger; return this; }
    public void Yenile() => YenileIstegi?.Invoke();
}

/// <summary>Sayfanın döndürdüğü içerik: başlık, alt başlık ve üst aksiyonlar.</summary>
public sealed class SayfaIcerigi(UIElement icerik, string baslik)
{
    public UIElement Icerik { get; } = icerik;
    public string Baslik { get; } = baslik;
    public string? AltBaslik { get; set; }
    public List<UIElement> Aksiyonlar { get; } = [];
}

public static partial class Gezgin
{
    public sealed record SayfaKaydi(string Baslik, Func<Uygulama, SayfaBaglami, object?> Ciz);
    public sealed record PanoKarti(string Anahtar, string Baslik, Func<Uygulama, object?> Ciz);

    public static readonly Dictionary<string, SayfaKaydi> Sayfalar = new(StringComparer.Ordinal);
    public static readonly Dictionary<string, SayfaKaydi> Raporlar = new(StringComparer.Ordinal);
    public static readonly Dictionary<string, Func<Kayit, Uygulama, object?>> Detaylar = new(StringComparer.Ordinal);
    public static readonly List<PanoKarti> PanoKartlari = [];

    public static void SayfaEkle(string anahtar, string baslik, Func<Uygulama, SayfaBaglami, object?> ciz) => Sayfalar[anahtar] = new(baslik, ciz);
    public static void RaporEkle(string anahtar, string baslik, Func<Uygulama, SayfaBaglami, object?> ciz) => Raporlar[anahtar] = new(baslik, ciz);
    public static void DetayEkle(string tablo, Func<Kayit, Uygulama, object?> ciz) => Detaylar[tablo] = ciz;
    public static void PanoKartiEkle(string anahtar, string baslik, Func<Uygulama, object?> ciz)
    {
        PanoKartlari.RemoveAll(k => k.Anahtar == anahtar);
        PanoKartlari.Add(new(anahtar, baslik, ciz));
    }

    static Uygulama App => Uygulama.Etkin ?? throw new InvalidOperationException("Açık uygulama yok.");

    /// <summary>Anonim nesnenin özellikleri (ya da sözlük) → parametreler.</summary>
    public static Dictionary<string, object?> Degerler(object? nesne) => nesne switch
    {
        null => new(StringComparer.Ordinal),
        IDictionary<string, object?> d => new(d, StringComparer.Ordinal),
        _ => nesne.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(nesne), StringComparer.Ordinal),
    };

    /// <summary>Kaydedilmiş sayfayı açar.</summary>
    public static void Sayfa(string anahtar, object? parametre = null) => SayfaGoster(Sayfalar, "Sayfa", anahtar, parametre);

    public static void Rapor(string anahtar, object? parametre = null) => SayfaGoster(Raporlar, "Rapor", anahtar, parametre);

    static void SayfaGoster(Dictionary<string, SayfaKaydi> kayitlar, string tur, string anahtar, object? parametre)
    {
        var s = kayitlar.TryGetValue(anahtar, out var x) ? x : throw new Hata(tur + " kayıtlı değil: " + anahtar);
        var b = new SayfaBaglami(anahtar);
        foreach (var (k, v) in Degerler(parametre)) b.Parametreler[k] = v;
        Kabuk.Ac(s.Baslik, () => s.Ciz(App, b), yenile => b.YenileIstegi = yenile);
    }

    /// <summary>Panoda kayıtlı kartları gösterir.</summary>
    public static void Pano() => Kabuk.Ac("Pano", () => Ui.DengeliIzgara(PanoKartlari
        .Select(k => (k.Baslik, Icerik: k.Ciz(App))).Where(k => k.Icerik != null)
        .Select(k => (UIElement)Ui.Kart(Kabuk.Oge(k.Icerik), k.Baslik)), 2, 16, 360));

    /// <summary>Kaydı alanları, tablonun detay kartı ve baskılarıyla açar.</summary>
    public static void Ac(string tablo, long id)
    {
        var app = App;
        Kabuk.Ac(app.GorunumAdi(tablo, id), () =>
        {
            var k = app.Bul(tablo, id);
            if (k is null) return Ui.Bos("Kayıt bulunamadı.", "uyari");
            return Ui.Dikey(16,
                Ui.Kart(Ui.TanimListesi(app.Db.Kolonlar(tablo).Where(a => a != "id")
                    .Select(a => (a, (object?)app.Goster(tablo, a, k[a]))).ToArray()), app.GorunumAdi(tablo, id),
                    Ui.Yatay(6, [Ui.Buton("Düzenle", "ikincil", "duzenle", () => Duzenle(tablo, id)),
                        .. Baskilar.Where(p => p.Value.Tablo == tablo).Select(p => (UIElement)Ui.Buton(p.Value.Baslik, "hayalet", "pdf", () => Yazdir(tablo, id, p.Key)))])),
                Detaylar.TryGetValue(tablo, out var d) ? Kabuk.Oge(d(k, app)) : null);
        });
    }

    /// <summary>Tablonun kayıtlarını verilen alan değerleriyle süzüp listeler.</summary>
    public static void Liste(string tablo, object? filtre = null)
    {
        var app = App;
        var kosul = new Kosul();
        foreach (var (a, d) in Degerler(filtre)) kosul[a] = d;
        Kabuk.Ac(tablo, () =>
        {
            var kayitlar = app.Listele(tablo, kosul, "id DESC", 500);
            var kolon = app.Db.Kolonlar(tablo).Take(8).ToList();
            return Ui.Tablo(kolon.Select(a => (TabloSutunu)a), kayitlar.Select(k => kolon.Select(a => (object?)Cevir.Metin(k[a]))), null,
                i => Ac(tablo, kayitlar[i].Id), "Kayıt yok.");
        });
    }

    /// <summary>Yeni kayıt formu (verilen alan değerleri dolu); kaydedilirse yeni id.</summary>
    public static long? YeniKayit(string tablo, object? degerler = null) => KayitForm.Goster(App, tablo, null, Degerler(degerler));

    /// <summary>Kaydı düzenleme formu; kaydedildiyse true.</summary>
    public static bool Duzenle(string tablo, long id) => KayitForm.Goster(App, tablo, id, []) != null;
}

/// <summary>Kaydetme ve silme işlerinin ortak sarmalı.</summary>
public static class KayitIslemleri
{
    /// <summary>Bir tablonun kayıtları değişti (açık listeler yenilenir).</summary>
    public static event Action<string>? Duyuruldu;

    /// <summary>İşi yapar; iş kuralı hatası kullanıcıya bildirilir. Başarılıysa true.</summary>
    public static bool Dene(Uygulama app, Action islem)
    {
        try { islem(); return true; }
        catch (Hata h) { app.Bildir("hata", h.Message); return false; }
    }

    public static void Duyur(string tablo, long id = 0) => Duyuruldu?.Invoke(tablo);
}

/// <summary>İleti kutuları ve dosya seçimi.</summary>
public static class Ileti
{
    public static bool Sor(string mesaj, string baslik = "Onay", string evet = "Evet", string hayir = "Hayır")
        => MessageBox.Show(mesaj + "\n\n(" + evet + " / " + hayir + ")", baslik, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;

    public static void Bilgi(string mesaj, string baslik = "Bilgi") => MessageBox.Show(mesaj, baslik, MessageBoxButton.OK, MessageBoxImage.Information);

    public static string? DosyaSec(string filtre)
    {
        var d = new Microsoft.Win32.OpenFileDialog { Filter = filtre };
        return d.ShowDialog() == true ? d.FileName : null;
    }
}

/// <summary>Platformun pencere kabuğunun sade vekili: her içerik bir pencerede, kaydırılabilir, bildirim satırıyla.</summary>
public static class Kabuk
{
    /// <summary>Sayfa sonucunu öğeye çevirir (SayfaIcerigi başlığı ve aksiyonlarıyla).</summary>
    public static UIElement Oge(object? icerik) => icerik switch
    {
        SayfaIcerigi s => Ui.Dikey(14, Ui.Baslik(s.Baslik, 1), s.AltBaslik == null ? null : Ui.Ipucu(s.AltBaslik),
            s.Aksiyonlar.Count == 0 ? null : Ui.Yatay(8, [.. s.Aksiyonlar]), s.Icerik),
        UIElement u => u,
        null => Ui.Ipucu("—"),
        _ => Ui.Yazi(Cevir.Metin(icerik)),
    };

    public static void Ac(string baslik, Func<object?> ciz, Action<Action>? yenileyici = null)
    {
        var durum = Ui.Ipucu("");
        var kap = new ScrollViewer { Padding = new Thickness(20) };
        var p = new Window { Title = baslik, Width = 1200, Height = 800, Resources = Tema.Kaynaklar(), Content = new DockPanel { Children = { durum, kap } } };
        DockPanel.SetDock(durum, Dock.Bottom);
        void Ciz() => kap.Content = Oge(ciz());
        yenileyici?.Invoke(Ciz);
        Action<string, string>? bildirim = (tur, mesaj) => durum.Text = mesaj;
        Uygulama.Etkin!.Bildirildi += bildirim;
        p.Closed += (_, _) => Uygulama.Etkin!.Bildirildi -= bildirim;
        Ciz();
        p.Show();
    }
}

/// <summary>Genel kayıt formu: şemadaki alanlar, seçim alanlarında etiketli liste.</summary>
static class KayitForm
{
    public static long? Goster(Uygulama app, string tablo, long? id, Dictionary<string, object?> degerler)
    {
        var mevcut = id is > 0 ? app.Bul(tablo, id.Value) : null;
        var t = app.Tablo(tablo);
        var alanlar = new List<(string Ad, Func<string?> Oku)>();
        var form = new StackPanel();
        foreach (var a in app.Db.Kolonlar(tablo).Where(a => a != "id"))
        {
            var deger = degerler.TryGetValue(a, out var v) ? Cevir.Metin(v) : mevcut?.Metin(a);
            if (t.Secimler.TryGetValue(a, out var secenek))
            {
                var s = Ui.Secim(a, secenek.Select(x => new SecimOgesi(x.Deger, x.Etiket)), deger, "—");
                alanlar.Add((a, () => s.SeciliDeger)); form.Children.Add(s);
            }
            else
            {
                var m = Ui.Metin(a, deger);
                alanlar.Add((a, () => m.Deger)); form.Children.Add(m);
            }
        }
        long? sonuc = null;
        var pencere = new Window { Title = (mevcut == null ? "Yeni · " : "Düzenle · ") + tablo, Width = 560, Height = 720, Resources = Tema.Kaynaklar() };
        var kaydet = Ui.Buton("Kaydet", "ana", "kaydet", () =>
        {
            var k = new Kayit();
            foreach (var (ad, oku) in alanlar)
                if (mevcut == null ? oku() != null : !Cevir.AyniMi(oku(), mevcut[ad])) k[ad] = oku();
            if (KayitIslemleri.Dene(app, () => sonuc = app.Kaydet(tablo, k, mevcut?.Id)))
            {
                KayitIslemleri.Duyur(tablo);
                pencere.Close();
            }
        });
        pencere.Content = new ScrollViewer { Padding = new Thickness(16), Content = Ui.Dikey(12, form, kaydet) };
        pencere.ShowDialog();
        return sonuc;
    }
}
