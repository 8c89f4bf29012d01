// VEKİL (stand-in): CY platformunun WPF arayüz takımı — sade WPF öğeleri; renkler ve fırçalar Tema'dan.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using CY.Veri;

namespace CY.Arayuz;

public sealed record SecimOgesi(string Deger, string Etiket);

public enum AlanGenisligi { Tam, Yarim }

/// <summary>Dikey ya da yatay öğe yığını.</summary>
public sealed class Yigin : StackPanel;

/// <summary>Eşit hücreli ızgara.</summary>
public sealed class EsitIzgara : UniformGrid;

/// <summary>Başlıklı, tıklanabilir satırlı tablo.</summary>
public sealed class TabloGorunumu : Grid;

/// <summary>Tablo sütunu: başlık, sağa yaslı mı, genişlik ("Auto", "*", "1.5*", "104"), asgari genişlik, metin sarılsın mı.</summary>
public sealed class TabloSutunu(string baslik = "", bool sag = false, string genislik = "Auto", double minGenislik = 0, bool sar = true)
{
    public string Baslik { get; } = baslik;
    public bool Sag { get; } = sag;
    public string Genislik { get; } = genislik;
    public double MinGenislik { get; } = minGenislik;
    public bool Sar { get; } = sar;
    public static implicit operator TabloSutunu(string baslik) => new(baslik);
}

/// <summary>Etiketli giriş alanının ortak tabanı.</summary>
public abstract class Alan : StackPanel
{
    protected Alan(string? etiket, bool zorunlu)
    {
        Margin = new Thickness(0, 0, 0, 4);
        if (etiket != null) Children.Add(new TextBlock { Text = etiket + (zorunlu ? " *" : ""), FontSize = 12, Margin = new Thickness(0, 0, 0, 3) });
    }
    public event EventHandler? Degisti;
    protected void Bildir() => Degisti?.Invoke(this, EventArgs.Empty);
}

public sealed class MetinAlani : Alan
{
    public TextBox Kutu { get; } = new();
    public MetinAlani(string? etiket, string? deger, string? ipucu, bool zorunlu, int? azami) : base(etiket, zorunlu)
    {
        Kutu.Text = deger ?? ""; Kutu.ToolTip = ipucu; if (azami is > 0) Kutu.MaxLength = azami.Value;
        Kutu.TextChanged += (_, _) => Bildir();
        Children.Add(Kutu);
    }
    public string? Deger => Kutu.Text.Trim().Length == 0 ? null : Kutu.Text;
}

public sealed class SecimAlani : Alan
{
    readonly ComboBox _kutu = new();
    public SecimAlani(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili, string? bos, bool zorunlu, bool aramali) : base(etiket, zorunlu)
    {
        var liste = new List<SecimOgesi>();
        if (bos != null) liste.Add(new SecimOgesi("", bos));
        liste.AddRange(ogeler);
        _kutu.ItemsSource = liste; _kutu.DisplayMemberPath = nameof(SecimOgesi.Etiket); _kutu.IsEditable = aramali; _kutu.IsTextSearchEnabled = true;
        _kutu.SelectedItem = liste.FirstOrDefault(x => x.Deger == (secili ?? ""));
        _kutu.SelectionChanged += (_, _) => Bildir();
        Children.Add(_kutu);
    }
    public string? SeciliDeger => _kutu.SelectedItem is SecimOgesi { Deger.Length: > 0 } s ? s.Deger : null;
}

public sealed class TarihAlani : Alan
{
    readonly DatePicker _kutu = new();
    public TarihAlani(string? etiket, DateTime? deger, bool zorunlu) : base(etiket, zorunlu)
    {
        _kutu.SelectedDate = deger; _kutu.SelectedDateChanged += (_, _) => Bildir();
        Children.Add(_kutu);
    }
    public DateTime? Deger => _kutu.SelectedDate;
}

public sealed class OnayAlani : Alan
{
    readonly CheckBox _kutu = new();
    public OnayAlani(string metin, bool deger, string? aciklama) : base(null, false)
    {
        _kutu.Content = metin; _kutu.IsChecked = deger; _kutu.ToolTip = aciklama;
        _kutu.Click += (_, _) => Bildir();
        Children.Add(_kutu);
        if (aciklama != null) Children.Add(Ui.Ipucu(aciklama));
    }
    public bool Deger => _kutu.IsChecked == true;
}

public sealed class SayiAlani : Alan
{
    readonly TextBox _kutu = new();
    readonly decimal? _min, _max;
    readonly int _basamak;
    public bool SabitBasamak { get; set; } = true;
    public SayiAlani(string? etiket, decimal? deger, int basamak, string? ipucu, bool zorunlu, decimal? min, decimal? max) : base(etiket, zorunlu)
    {
        _basamak = basamak; _min = min; _max = max;
        _kutu.Text = deger?.ToString(Tr.Kultur) ?? ""; _kutu.ToolTip = ipucu; _kutu.TextAlignment = TextAlignment.Right;
        _kutu.TextChanged += (_, _) => Bildir();
        Children.Add(_kutu);
    }
    /// <summary>Girilen sayı (alt / üst sınırla kırpılmış); boşsa null.</summary>
    public decimal? Deger
    {
        get
        {
            if (_kutu.Text.Trim().Length == 0) return null;
            var d = Cevir.Ondalik(_kutu.Text);
            if (_min is { } a && d < a) d = a;
            if (_max is { } b && d > b) d = b;
            return SabitBasamak ? Math.Round(d, _basamak) : d;
        }
    }
}

public static class Ui
{
    // ------------------------------------------------------------ düzen
    static T Ekle<T>(T panel, IEnumerable<UIElement?> ogeler) where T : Panel
    {
        foreach (var o in ogeler) if (o != null) panel.Children.Add(o);
        return panel;
    }

    public static Yigin Dikey(double aralik, params UIElement?[] ogeler)
    {
        var p = Ekle(new Yigin(), ogeler);
        foreach (FrameworkElement o in p.Children.OfType<FrameworkElement>().Skip(1)) o.Margin = new Thickness(o.Margin.Left, aralik, o.Margin.Right, o.Margin.Bottom);
        return p;
    }

    public static Yigin Yatay(double aralik, params UIElement?[] ogeler)
    {
        var p = Ekle(new Yigin { Orientation = Orientation.Horizontal }, ogeler);
        foreach (FrameworkElement o in p.Children.OfType<FrameworkElement>()) o.Margin = new Thickness(0, 0, aralik, 4);
        return p;
    }

    public static EsitIzgara Izgara(IEnumerable<UIElement> ogeler, int kolon = 2, double aralik = 10, double minGenislik = 0)
    {
        var g = Ekle(new EsitIzgara { Columns = kolon }, ogeler);
        foreach (FrameworkElement o in g.Children.OfType<FrameworkElement>()) { o.Margin = new Thickness(0, 0, aralik, aralik); o.MinWidth = minGenislik; }
        return g;
    }

    public static EsitIzgara DengeliIzgara(IEnumerable<UIElement> ogeler, int kolon = 4, double aralik = 12, double minGenislik = 160)
        => Izgara(ogeler.Where(x => x != null), Math.Max(1, Math.Min(kolon, ogeler.Count(x => x != null))), aralik, minGenislik);
    public static EsitIzgara DengeliIzgara(params UIElement[] ogeler) => DengeliIzgara((IEnumerable<UIElement>)ogeler);

    public static Grid Kolonlar(double aralik, params (UIElement Oge, double Oran)[] kolonlar)
    {
        var g = new Grid();
        for (int i = 0; i < kolonlar.Length; i++)
        {
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(kolonlar[i].Oran, GridUnitType.Star) });
            if (kolonlar[i].Oge is FrameworkElement f) f.Margin = new Thickness(i == 0 ? 0 : aralik / 2, 0, i == kolonlar.Length - 1 ? 0 : aralik / 2, 0);
            Grid.SetColumn(kolonlar[i].Oge, i);
            g.Children.Add(kolonlar[i].Oge);
        }
        return g;
    }

    public static ScrollViewer YatayKaydirici(UIElement icerik)
        => new() { Content = icerik, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };

    public static Border Kart(UIElement icerik, string? baslik = null, UIElement? aksiyon = null, string? aciklama = null)
    {
        var ust = new DockPanel { Margin = new Thickness(0, 0, 0, baslik == null && aksiyon == null ? 0 : 10) };
        if (aksiyon != null) { DockPanel.SetDock(aksiyon, Dock.Right); ust.Children.Add(aksiyon); }
        if (baslik != null || aciklama != null) ust.Children.Add(Dikey(2, baslik == null ? null : Baslik(baslik, 3), aciklama == null ? null : Ipucu(aciklama)));
        var k = new Border { Padding = new Thickness(16), CornerRadius = new CornerRadius(10), BorderThickness = new Thickness(1), Child = Dikey(0, ust, icerik) };
        k.SetResourceReference(Border.BackgroundProperty, "CardBrush");
        k.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        return k;
    }

    public static Yigin Bolum(string baslik, UIElement icerik) => Dikey(6, UstBaslik(baslik), icerik);

    public static StackPanel Form(params (UIElement Alan, AlanGenisligi Genislik)[] alanlar)
    {
        var p = new WrapPanel();
        foreach (var (alan, gen) in alanlar)
            p.Children.Add(new Border { Child = alan, Width = gen == AlanGenisligi.Tam ? 640 : 316, Margin = new Thickness(0, 0, 8, 8) });
        return new StackPanel { Children = { p } };
    }

    // ------------------------------------------------------------ metin
    public static TextBlock Yazi(string metin, bool soluk = false, double boyut = 13, bool kalin = false, bool sar = true)
    {
        var t = new TextBlock { Text = metin, FontSize = boyut, FontWeight = kalin ? FontWeights.SemiBold : FontWeights.Normal, TextWrapping = sar ? TextWrapping.Wrap : TextWrapping.NoWrap };
        t.SetResourceReference(TextBlock.ForegroundProperty, soluk ? "MutedBrush" : "TextBrush");
        return t;
    }

    public static TextBlock Baslik(string metin, int seviye = 2) => Yazi(metin, false, seviye switch { 1 => 22, 2 => 18, _ => 15 }, true);
    public static TextBlock UstBaslik(string metin) => Yazi(Tr.TrBuyuk(metin), true, 11, true);
    public static TextBlock Kalin(string metin) => Yazi(metin, false, 13, true);
    public static TextBlock Ipucu(string metin) => Yazi(metin, true, 12);

    public static Yigin IkiSatir(string ust, string? alt, bool altSoluk = true, string? altFirca = null)
    {
        var a = alt == null ? null : Yazi(alt, altSoluk, 11.5);
        if (a != null && altFirca != null) a.SetResourceReference(TextBlock.ForegroundProperty, altFirca);
        return Dikey(1, Yazi(ust), a);
    }

    public static TextBlock Baglanti(string metin, Action tiklama)
    {
        var h = new System.Windows.Documents.Hyperlink(new System.Windows.Documents.Run(metin));
        h.Click += (_, _) => tiklama();
        return new TextBlock(h);
    }

    public static StackPanel TanimListesi(params (string Etiket, object? Deger)[] satirlar)
    {
        var g = new Grid();
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (int i = 0; i < satirlar.Length; i++)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var e = Yazi(satirlar[i].Etiket, true); e.Margin = new Thickness(0, 2, 16, 2);
            var d = Hucre(satirlar[i].Deger);
            Grid.SetRow(e, i); Grid.SetRow(d, i); Grid.SetColumn(d, 1);
            g.Children.Add(e); g.Children.Add(d);
        }
        return new StackPanel { Children = { g } };
    }

    static UIElement Hucre(object? deger) => deger as UIElement ?? Yazi(Cevir.Metin(deger));

    // ------------------------------------------------------------ renk, rozet, istatistik
    /// <summary>"mavi", "yesil", "kirmizi", "sari", "turuncu", "mor", "gri" ya da bir fırça kaynağının adı.</summary>
    public static Brush Renk(string? ad) => Tema.Renkler.TryGetValue(ad ?? "gri", out var r) ? r : Tema.Renkler["gri"];

    public static Border Rozet(string metin, string renk = "gri", bool dolu = false)
    {
        var r = Renk(renk);
        return new Border
        {
            CornerRadius = new CornerRadius(9), Padding = new Thickness(8, 2, 8, 2), HorizontalAlignment = HorizontalAlignment.Left,
            Background = dolu ? r : Soluk(renk, 40),
            Child = new TextBlock { Text = metin, FontSize = 11.5, Foreground = dolu ? Brushes.White : r },
        };
    }

    /// <summary>Rengin saydam (alfa) tonu: rozet ve satır zemini.</summary>
    static SolidColorBrush Soluk(string renk, byte alfa)
    {
        var c = ((SolidColorBrush)Renk(renk)).Color;
        return new SolidColorBrush(Color.FromArgb(alfa, c.R, c.G, c.B));
    }

    /// <summary>Tıklama verildiyse öğe el imleciyle tıklanır olur.</summary>
    static void Tiklanir(FrameworkElement e, Action? tiklama)
    {
        if (tiklama == null) return;
        e.Cursor = Cursors.Hand;
        e.MouseLeftButtonUp += (_, _) => tiklama();
    }

    /// <summary>Seçim alanının şemadaki etiketiyle rozet.</summary>
    public static Border SecimRozeti(Uygulama app, string tablo, string alan, object? deger)
        => Rozet(Cevir.Bos(deger) ? "—" : app.Goster(tablo, alan, deger), Tema.DegerRengi(Cevir.Metin(deger)));

    public static Border Istatistik(string baslik, string deger, string simge, string renk = "mavi", string? alt = null, Action? tiklama = null)
    {
        var k = Kart(Dikey(4, Yazi(baslik, true, 12), Yazi(deger, false, 22, true), alt == null ? null : Yazi(alt, true, 11.5)));
        k.BorderBrush = Renk(renk); k.BorderThickness = new Thickness(4, 1, 1, 1); k.ToolTip = simge;
        Tiklanir(k, tiklama);
        return k;
    }

    public static Border Uyari(string metin, string tur = "uyari", string? baslik = null)
    {
        var renk = tur switch { "hata" => "kirmizi", "basari" => "yesil", "bilgi" => "mavi", _ => "turuncu" };
        var k = new Border { Padding = new Thickness(12, 8, 12, 8), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(4, 0, 0, 0), BorderBrush = Renk(renk),
            Child = Dikey(2, baslik == null ? null : Yazi(baslik, false, 13, true), Yazi(metin)) };
        k.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        return k;
    }

    public static Border Bos(string metin, string simge, UIElement? aksiyon = null)
        => new() { Padding = new Thickness(24), ToolTip = simge, Child = Dikey(10, Yazi(metin, true), aksiyon) };

    public static Border Avatar(string ad, double boyut)
    {
        var harf = string.Concat(ad.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(x => Tr.TrBuyuk(x[..1])));
        return new Border { Width = boyut, Height = boyut, CornerRadius = new CornerRadius(boyut / 2), Background = Renk("mavi"),
            Child = new TextBlock { Text = harf, Foreground = Brushes.White, FontSize = boyut / 2.6, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center } };
    }

    public static ProgressBar IlerlemeCubugu(double oran, string renk = "mavi")
        => new() { Minimum = 0, Maximum = 1, Value = Math.Clamp(oran, 0, 1), Height = 6, Foreground = Renk(renk) };

    /// <summary>Yatay çubuk grafik; bicim "yuzde" ya da "sayi".</summary>
    public static StackPanel CubukGrafik(IEnumerable<(string Etiket, double Deger)> veriler, string bicim = "sayi", double yukseklik = 150, string? renk = null)
    {
        var liste = veriler.ToList();
        double azami = bicim == "yuzde" ? 100 : Math.Max(1, liste.Count == 0 ? 1 : liste.Max(x => x.Deger));
        var p = new StackPanel { MinHeight = yukseklik };
        foreach (var (etiket, deger) in liste)
        {
            var g = Kolonlar(8, (Yazi(etiket, true, 11.5, false, false), 1), (new ProgressBar { Maximum = azami, Value = deger, Height = 12, Foreground = Renk(renk == "ana" || renk == null ? "mavi" : renk) }, 2),
                (Yazi(bicim == "yuzde" ? "%" + Tr.SayiKisa((decimal)deger, 1) : Tr.SayiKisa((decimal)deger, 0), false, 11.5), 0.6));
            g.Margin = new Thickness(0, 2, 0, 2);
            p.Children.Add(g);
        }
        return p;
    }

    public static Border ListeOgesi(string baslik, string? alt, string renk, UIElement? rozet = null, Action? tiklama = null)
    {
        var d = new DockPanel();
        if (rozet != null) { DockPanel.SetDock(rozet, Dock.Right); d.Children.Add(rozet); }
        d.Children.Add(IkiSatir(baslik, alt));
        var k = new Border { Child = d, Padding = new Thickness(10, 6, 10, 6), BorderThickness = new Thickness(3, 0, 0, 0), BorderBrush = Renk(renk) };
        Tiklanir(k, tiklama);
        return k;
    }

    // ------------------------------------------------------------ düğme, segment
    public static Button Buton(string metin, string stil, string? simge, Action aksiyon)
    {
        var b = new Button { Content = metin, Padding = new Thickness(12, 5, 12, 5), ToolTip = simge };
        if (stil is "ana" or "basari" or "tehlike") { b.Background = Renk(stil == "ana" ? "mavi" : stil == "basari" ? "yesil" : "kirmizi"); b.Foreground = Brushes.White; }
        else if (stil == "hayalet") { b.Background = Brushes.Transparent; b.BorderThickness = new Thickness(0); }
        b.Click += (_, _) => aksiyon();
        return b;
    }

    public static Yigin Segment(IEnumerable<(string Metin, bool Secili, Action Aksiyon)> secenekler)
        => Yatay(4, secenekler.Select(s => (UIElement)Buton(s.Metin, s.Secili ? "ana" : "ikincil", null, s.Aksiyon)).ToArray());
    public static Yigin Segment(params (string Metin, bool Secili, Action Aksiyon)[] secenekler) => Segment((IEnumerable<(string, bool, Action)>)secenekler);

    // ------------------------------------------------------------ alanlar
    public static MetinAlani Metin(string? etiket, string? deger = null, string? ipucu = null, bool zorunlu = false, string? onEk = null, string? sonEk = null, int? azami = null)
        => new(etiket, deger, ipucu, zorunlu, azami);
    public static SecimAlani Secim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? bosMetin = null, bool zorunlu = false)
        => new(etiket, ogeler, secili, bosMetin, zorunlu, false);
    public static SecimAlani AramaliSecim(string? etiket, IEnumerable<SecimOgesi> ogeler, string? secili = null, string? bosMetin = null, bool zorunlu = false)
        => new(etiket, ogeler, secili, bosMetin, zorunlu, true);
    public static TarihAlani Tarih(string? etiket, DateTime? deger = null, bool zorunlu = false) => new(etiket, deger, zorunlu);
    public static OnayAlani OnayKutusu(string metin, bool deger = false, string? aciklama = null) => new(metin, deger, aciklama);
    public static SayiAlani Sayi(string? etiket, decimal? deger, int basamak = 0, string? ipucu = null, bool zorunlu = false, string? onEk = null, string? sonEk = null,
        decimal? min = null, decimal? max = null) => new(etiket, deger, basamak, ipucu, zorunlu, min, max);

    // ------------------------------------------------------------ tablo
    /// <summary>
    /// Tablo: sütunlar, satırlar (hücre UIElement ise olduğu gibi), toplam satırı, satır tıklaması, boş metin,
    /// zebra çizgisi, satır rengi ve sıkı görünüm.
    /// </summary>
    public static TabloGorunumu Tablo(IEnumerable<TabloSutunu> sutunlar, IEnumerable<IEnumerable<object?>> satirlar, object?[]? toplam = null, Action<int>? aksiyon = null,
        string bosMetin = "Kayıt yok.", bool zebra = true, Func<int, string?>? satirRengi = null, bool siki = false)
    {
        var sut = sutunlar.ToList();
        var sat = satirlar.Select(s => s.ToList()).ToList();
        var g = new TabloGorunumu();
        foreach (var s in sut)
            g.ColumnDefinitions.Add(new ColumnDefinition { MinWidth = s.MinGenislik, Width = s.Genislik switch
            {
                "Auto" or "" => GridLength.Auto,
                var x when x.EndsWith('*') => new GridLength(x.Length == 1 ? 1 : Cevir.Ondalik(x[..^1]) is var o && o > 0 ? (double)o : 1, GridUnitType.Star),
                var x => new GridLength((double)Cevir.Ondalik(x)),
            } });
        void Koy(UIElement e, int satir, int kolon, bool sag)
        {
            if (e is FrameworkElement f) { f.Margin = new Thickness(6, siki ? 2 : 5, 6, siki ? 2 : 5); if (sag) f.HorizontalAlignment = HorizontalAlignment.Right; f.VerticalAlignment = VerticalAlignment.Center; }
            Grid.SetRow(e, satir); Grid.SetColumn(e, kolon); g.Children.Add(e);
        }
        g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        for (int k = 0; k < sut.Count; k++) Koy(Yazi(sut[k].Baslik, true, 12, true), 0, k, sut[k].Sag);
        if (sat.Count == 0)
        {
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var b = Ipucu(bosMetin); Grid.SetColumnSpan(b, Math.Max(1, sut.Count)); Koy(b, 1, 0, false);
        }
        var satirlarListesi = toplam == null ? sat : [.. sat, toplam.ToList()];
        for (int i = 0; i < satirlarListesi.Count; i++)
        {
            int r = i + 1, indeks = i;
            g.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var zemin = new Border { Background = satirRengi?.Invoke(i) is { } renk ? Soluk(renk, 36)
                : zebra && i % 2 == 1 ? new SolidColorBrush(Color.FromArgb(12, 0, 0, 0)) : Brushes.Transparent };
            if (aksiyon != null && i < sat.Count) Tiklanir(zemin, () => aksiyon(indeks));
            Grid.SetRow(zemin, r); Grid.SetColumnSpan(zemin, Math.Max(1, sut.Count)); g.Children.Add(zemin);
            var hucreler = satirlarListesi[i];
            for (int k = 0; k < Math.Min(sut.Count, hucreler.Count); k++)
            {
                if (hucreler[k] == null) continue;
                var h = Hucre(hucreler[k]);
                if (h is TextBlock t && i >= sat.Count) t.FontWeight = FontWeights.SemiBold;
                if (h is TextBlock tb && !sut[k].Sar) tb.TextWrapping = TextWrapping.NoWrap;
                if (aksiyon != null && h is TextBlock) h.IsHitTestVisible = false;
                Koy(h, r, k, sut[k].Sag);
            }
        }
        return g;
    }
}

/// <summary>Host temasının fırçaları (pencere kaynaklarına eklenir).</summary>
public static class Tema
{
    public static readonly Dictionary<string, Brush> Renkler = new(StringComparer.Ordinal)
    {
        ["mavi"] = new SolidColorBrush(Color.FromRgb(37, 99, 235)), ["yesil"] = new SolidColorBrush(Color.FromRgb(22, 163, 74)),
        ["kirmizi"] = new SolidColorBrush(Color.FromRgb(220, 38, 38)), ["sari"] = new SolidColorBrush(Color.FromRgb(202, 138, 4)),
        ["turuncu"] = new SolidColorBrush(Color.FromRgb(234, 88, 12)), ["mor"] = new SolidColorBrush(Color.FromRgb(124, 58, 237)),
        ["gri"] = new SolidColorBrush(Color.FromRgb(107, 114, 128)),
    };

    /// <summary>Sık değerlerin rozet rengi.</summary>
    public static string DegerRengi(string deger) => deger switch
    {
        "basarili" or "gecerli" or "tamam" or "onaylandi" or "aktarildi" or "odendi" or "dogrulandi" or "kabul" or "uygun" or "geldi" or "tamamlandi" or "belge_verilsin" => "yesil",
        "basarisiz" or "hata" or "reddedildi" or "iptal" or "hash_uyusmuyor" or "eksik" or "ret" or "gelmedi" or "engel" or "belge_verilmesin" or "askida" => "kirmizi",
        "bekliyor" or "bekleniyor" or "taslak" or "evrak_bekliyor" or "hazirlanacak" or "bildirilecek" or "kismi" or "uyari" or "eksik_birim_bekleniyor" => "sari",
        _ => "mavi",
    };

    public static ResourceDictionary Kaynaklar()
    {
        Brush F(byte r, byte g, byte b) => new SolidColorBrush(Color.FromRgb(r, g, b));
        return new ResourceDictionary
        {
            ["AccentBrush"] = Renkler["mavi"], ["OkBrush"] = Renkler["yesil"], ["WarnBrush"] = Renkler["turuncu"], ["DangerBrush"] = Renkler["kirmizi"],
            ["TextBrush"] = F(17, 24, 39), ["MutedBrush"] = F(107, 114, 128), ["CardBrush"] = Brushes.White, ["CardAltBrush"] = F(243, 244, 246),
            ["LineBrush"] = F(229, 231, 235),
        };
    }
}
