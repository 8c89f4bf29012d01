// VEKİL (stand-in): CY platformunun baskı belgesi çizicisi — belgeyi tek başına açılan bir HTML dosyasına yazar
// (kuruluş adı, başlık, tarih, **kalın**, tablolar, kutular, imza satırları, sayfa sonları; karekod QRCoder ile, görsel gömülü).
using System.Text;
using CY.Veri;
using QRCoder;

namespace CY.Belge;

public enum Hiza { Sol, Orta, Sag }

public sealed record Imza(string Unvan, string? Ad = null);

public sealed record KutuIcerigi(string Baslik, string[] Satirlar);

/// <summary>Belge metni biçimi: **kalın**; Kacis yıldız ve ters bölüyü düz metin yapar.</summary>
public static class BelgeBicim
{
    public static string Kacis(string s) => s.Replace("\\", "\\\\").Replace("*", "\\*");

    /// <summary>HTML'e düz metin (Türkçe harfler olduğu gibi kalır).</summary>
    public static string Duz(string? s) => (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");

    /// <summary>Biçimli metni HTML'e çevirir.</summary>
    public static string Html(string? metin)
    {
        var sb = new StringBuilder();
        bool kalin = false;
        var s = metin ?? "";
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\' && i + 1 < s.Length) { sb.Append(Duz(s[++i].ToString())); continue; }
            if (s[i] == '*' && i + 1 < s.Length && s[i + 1] == '*') { sb.Append(kalin ? "</b>" : "<b>"); kalin = !kalin; i++; continue; }
            sb.Append(s[i] == '\n' ? "<br>" : Duz(s[i].ToString()));
        }
        if (kalin) sb.Append("</b>");
        return sb.ToString();
    }
}

/// <summary>Belgenin gövdesi: paragraflar, bölümler, tablolar, kutular, imzalar.</summary>
public class BelgeIcerigi
{
    protected readonly StringBuilder Govde = new();
    static string H(string? s) => BelgeBicim.Html(s);

    public void Paragraf(string metin, Hiza hiza = Hiza.Sol, bool kucuk = false)
        => Govde.Append($"<p style=\"text-align:{Hizasi(hiza)}{(kucuk ? ";font-size:11px" : "")}\">{H(metin)}</p>");
    static string Hizasi(Hiza h) => h switch { Hiza.Orta => "center", Hiza.Sag => "right", _ => "left" };

    public void Bolum(string baslik) => Govde.Append($"<h3>{H(baslik)}</h3>");
    public void Not(string metin) => Govde.Append($"<p class=\"not\">{H(metin)}</p>");
    public void BilgiKutusu(string metin) => Govde.Append($"<div class=\"bilgi\">{H(metin)}</div>");

    public void UzunMetin(string baslik, string? metin)
    {
        if (string.IsNullOrWhiteSpace(metin)) return;
        Govde.Append($"<div class=\"uzun\"><div class=\"etiket\">{H(baslik)}</div><p>{BelgeBicim.Duz(metin).Replace("\n", "<br>")}</p></div>");
    }

    public void Kutu(string baslik, string[] satirlar) => Kutular(new KutuIcerigi(baslik, satirlar));

    public void Kutular(params KutuIcerigi[] kutular)
    {
        Govde.Append("<div class=\"kutular\">");
        foreach (var k in kutular)
            Govde.Append($"<div class=\"kutu\"><div class=\"etiket\">{H(k.Baslik)}</div>{string.Concat(k.Satirlar.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => "<div>" + H(x) + "</div>"))}</div>");
        Govde.Append("</div>");
    }

    /// <summary>Tablo: sağa dayalı sütun sıraları, toplam satırı ve satır yüksekliği (boş form satırları için).</summary>
    public void Tablo(string[] basliklar, IEnumerable<IReadOnlyList<string>> satirlar, int[]? sagaDayali = null, string[]? toplam = null, float? yukseklik = null)
    {
        var sag = new HashSet<int>(sagaDayali ?? []);
        string Td(string? h, int i, string etiket = "td") => $"<{etiket}{(sag.Contains(i) ? " class=\"sag\"" : "")}>{H(h)}</{etiket}>";
        var yuk = yukseklik is { } y ? $" style=\"height:{y}px\"" : "";
        Govde.Append("<table><thead><tr>").Append(string.Concat(basliklar.Select((b, i) => Td(b, i, "th")))).Append("</tr></thead><tbody>");
        var liste = satirlar.ToList();
        foreach (var s in liste) Govde.Append($"<tr{yuk}>").Append(string.Concat(s.Select((h, i) => Td(h, i)))).Append("</tr>");
        if (liste.Count == 0) Govde.Append($"<tr><td colspan=\"{basliklar.Length}\" class=\"bos\">Kayıt yok.</td></tr>");
        if (toplam != null) Govde.Append("<tr class=\"toplam\">").Append(string.Concat(toplam.Select((h, i) => Td(h, i)))).Append("</tr>");
        Govde.Append("</tbody></table>");
    }

    /// <summary>Etiket / değer çiftleri, satır başına "kolon" çift.</summary>
    public void TanimTablosu((string Etiket, string Deger)[] ciftler, int kolon = 1)
    {
        Govde.Append("<table class=\"tanim\">");
        foreach (var satir in ciftler.Chunk(Math.Max(1, kolon)))
            Govde.Append("<tr>").Append(string.Concat(satir.Select(c => $"<th>{H(c.Etiket)}</th><td>{H(c.Deger)}</td>"))).Append("</tr>");
        Govde.Append("</table>");
    }

    public void Toplamlar((string Etiket, string Deger)[] satirlar)
        => Govde.Append("<table class=\"toplamlar\">").Append(string.Concat(satirlar.Select(s => $"<tr><th>{H(s.Etiket)}</th><td>{H(s.Deger)}</td></tr>"))).Append("</table>");

    public void Imzalar(params Imza[] imzalar)
        => Govde.Append("<div class=\"imzalar\">").Append(string.Concat(imzalar.Select(i =>
            $"<div class=\"imza\"><div class=\"cizgi\"></div><div>{H(i.Unvan)}</div><div><b>{H(i.Ad ?? "")}</b></div></div>"))).Append("</div>");
    public void Imzalar(params string[] unvanlar) => Imzalar(unvanlar.Select(u => new Imza(u)).ToArray());

    public void IkiSutun(Action<BelgeIcerigi> sol, Action<BelgeIcerigi> sag)
    {
        BelgeIcerigi a = new(), b = new();
        sol(a); sag(b);
        Govde.Append($"<table class=\"iki\"><tr><td>{a.Govde}</td><td style=\"width:35%;text-align:center\">{b.Govde}</td></tr></table>");
    }

    public void Gorsel(string yol, float? yukseklik = null)
    {
        var tur = Path.GetExtension(yol).ToLowerInvariant() switch { ".png" => "image/png", ".gif" => "image/gif", _ => "image/jpeg" };
        Govde.Append($"<img src=\"data:{tur};base64,{Convert.ToBase64String(File.ReadAllBytes(yol))}\"{(yukseklik is { } y ? $" style=\"height:{y}px\"" : "")} alt=\"\">");
    }

    /// <summary>Metnin karekodu (QR), PNG olarak gömülü.</summary>
    public void Karekod(string metin, int boyut = 96)
    {
        using var uretec = new QRCodeGenerator();
        using var veri = uretec.CreateQrCode(metin, QRCodeGenerator.ECCLevel.M);
        var png = new PngByteQRCode(veri).GetGraphic(8);
        Govde.Append($"<img class=\"karekod\" src=\"data:image/png;base64,{Convert.ToBase64String(png)}\" style=\"width:{boyut}px;height:{boyut}px\" alt=\"{BelgeBicim.Duz(metin)}\">");
    }

    public void SayfaSonu() => Govde.Append("<div style=\"page-break-after:always\"></div>");
}

/// <summary>Üst bilgili (kuruluş, başlık, alt başlık, tarih) tam belge.</summary>
public sealed class BelgeYazici(Uygulama app, string baslik, string? altBaslik = null, string? belgeNo = null, DateTime? tarih = null, bool yatay = false) : BelgeIcerigi
{
    public string Baslik { get; } = baslik;

    public string Html()
    {
        var t = (tarih ?? Saat.Bugun).ToString("dd.MM.yyyy");
        return "<!DOCTYPE html><html lang=\"tr\"><head><meta charset=\"utf-8\"><title>" + BelgeBicim.Duz(Baslik) + "</title><style>"
            + "@page{size:A4 " + (yatay ? "landscape" : "portrait") + ";margin:15mm}body{font-family:'Segoe UI',Arial,sans-serif;font-size:12.5px;color:#111}"
            + "header{display:flex;justify-content:space-between;border-bottom:2px solid #1f2937;margin-bottom:12px}h1{font-size:18px;margin:4px 0}h3{font-size:14px;margin:16px 0 6px}"
            + "table{border-collapse:collapse;width:100%;margin:6px 0}th,td{border:1px solid #d1d5db;padding:4px 6px;text-align:left;vertical-align:top}th{background:#f3f4f6}"
            + ".sag{text-align:right}.toplam td{font-weight:bold;background:#f9fafb}.tanim th{width:18%}.toplamlar{width:50%;margin-left:auto}.toplamlar td{text-align:right}"
            + ".kutular{display:flex;gap:10px}.kutu,.uzun,.bilgi{border:1px solid #d1d5db;border-radius:6px;padding:8px;flex:1;margin:6px 0}.bilgi{background:#eff6ff}"
            + ".etiket{font-size:11px;color:#6b7280;text-transform:uppercase}.not{font-size:11px;color:#4b5563;font-style:italic}.bos{color:#6b7280}"
            + ".imzalar{display:flex;gap:24px;margin-top:36px}.imza{flex:1;text-align:center}.cizgi{border-bottom:1px solid #111;height:40px;margin-bottom:4px}.iki td{border:none}"
            + "</style></head><body><header><div><div class=\"etiket\">" + BelgeBicim.Duz(app.Firma.Ad) + "</div><h1>" + BelgeBicim.Duz(Baslik) + "</h1>"
            + (altBaslik == null ? "" : "<div>" + BelgeBicim.Duz(altBaslik) + "</div>") + "</div><div style=\"text-align:right\">" + t
            + (belgeNo == null ? "" : "<br>" + BelgeBicim.Duz(belgeNo)) + "</div></header>" + Govde + "</body></html>";
    }

    public string Kaydet(string yol)
    {
        File.WriteAllText(yol, Html(), new UTF8Encoding(false));
        return yol;
    }
}
