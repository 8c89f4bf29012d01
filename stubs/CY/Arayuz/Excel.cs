// VEKİL (stand-in): CY platformunun Excel hizmeti — .xlsx yazma / okuma NuGet'teki ClosedXML ile, .csv okuma kendi ayrıştırıcısıyla.
using System.Diagnostics;
using System.Globalization;
using System.Text;
using ClosedXML.Excel;
using CY.Veri;

namespace CY.Arayuz;

public static partial class DisaAktar
{
    /// <summary>Tabloyu uygulamanın çıktı klasörüne .xlsx olarak yazar ve (varsa) sistem görüntüleyicisinde açar; dosya yolunu döner.</summary>
    public static string? Tablo(Uygulama app, string ad, string sayfa, IEnumerable<string> basliklar, IEnumerable<IReadOnlyList<object?>> satirlar)
    {
        using var kitap = new XLWorkbook();
        var ws = kitap.Worksheets.Add(Tr.Kisalt(sayfa, 31));
        var b = basliklar.ToList();
        for (int i = 0; i < b.Count; i++) ws.Cell(1, i + 1).Value = b[i];
        ws.Row(1).Style.Font.Bold = true;
        int r = 1;
        foreach (var s in satirlar)
        {
            r++;
            for (int i = 0; i < s.Count; i++)
                ws.Cell(r, i + 1).Value = s[i] switch
                {
                    null => Blank.Value,
                    decimal d => d, double d => d, int n => n, long n => n,
                    DateTime t => t,
                    var x => Cevir.Metin(x),
                };
        }
        ws.Columns().AdjustToContents();
        var yol = Path.Combine(app.CiktiKlasoru, Path.GetFileNameWithoutExtension(ad) + ".xlsx");
        kitap.SaveAs(yol);
        Dosya.Ac(yol);
        return yol;
    }
}

public static class ExcelHizmeti
{
    /// <summary>.xlsx (ilk sayfa) ya da .csv (; , sekme) dosyasını başlıklar ve satırlar olarak okur.</summary>
    public static (List<string> Basliklar, List<string?[]> Satirlar) DosyaOku(string dosya)
    {
        var tum = Path.GetExtension(dosya).Equals(".xlsx", StringComparison.OrdinalIgnoreCase) ? XlsxOku(dosya) : CsvOku(File.ReadAllText(dosya, Encoding.UTF8));
        if (tum.Count == 0) throw new Hata("Dosya boş: " + Path.GetFileName(dosya));
        return (tum[0].Select(x => (x ?? "").Trim()).ToList(), tum.Skip(1).Where(s => s.Any(h => !string.IsNullOrWhiteSpace(h))).ToList());
    }

    static List<string?[]> XlsxOku(string dosya)
    {
        using var kitap = new XLWorkbook(dosya);
        var ws = kitap.Worksheets.First();
        var alan = ws.RangeUsed();
        if (alan is null) return [];
        int kolon = alan.LastColumn().ColumnNumber();
        return alan.Rows().Select(r => Enumerable.Range(1, kolon).Select(c =>
        {
            var h = ws.Cell(r.RowNumber(), c);
            return h.Value.IsBlank ? null : h.Value.IsDateTime ? Cevir.Metin(h.Value.GetDateTime())
                : h.Value.IsNumber ? h.Value.GetNumber().ToString(CultureInfo.InvariantCulture) : h.GetString();
        }).ToArray()).ToList();
    }

    static List<string?[]> CsvOku(string metin)
    {
        var ilk = metin.Split('\n')[0];
        char ayrac = new[] { ';', '\t', ',' }.MaxBy(c => ilk.Count(x => x == c));
        var satirlar = new List<string?[]>();
        var hucre = new StringBuilder();
        var satir = new List<string?>();
        bool tirnak = false;
        for (int i = 0; i < metin.Length; i++)
        {
            char c = metin[i];
            if (tirnak)
            {
                if (c == '"' && i + 1 < metin.Length && metin[i + 1] == '"') { hucre.Append('"'); i++; }
                else if (c == '"') tirnak = false;
                else hucre.Append(c);
            }
            else if (c == '"') tirnak = true;
            else if (c == ayrac) { satir.Add(hucre.ToString()); hucre.Clear(); }
            else if (c == '\n') { satir.Add(hucre.ToString().TrimEnd('\r')); hucre.Clear(); satirlar.Add([.. satir]); satir.Clear(); }
            else hucre.Append(c);
        }
        if (hucre.Length > 0 || satir.Count > 0) { satir.Add(hucre.ToString().TrimEnd('\r')); satirlar.Add([.. satir]); }
        return satirlar;
    }

    /// <summary>Başlık karşılaştırması için: küçük harf, Türkçe harfler sade, yalnız harf ve rakam.</summary>
    public static string Normallestir(string? s) => Tr.KisaAdYap(s, "");
}

/// <summary>Üretilen dosyayı sistemin görüntüleyicisinde açar (yalnız Windows masaüstünde).</summary>
public static class Dosya
{
    public static void Ac(string yol)
    {
        if (OperatingSystem.IsWindows() && Environment.UserInteractive) Process.Start(new ProcessStartInfo(yol) { UseShellExecute = true });
    }
}
