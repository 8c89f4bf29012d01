// VEKİL (stand-in): CY platformunun e-posta hizmeti — burada posta sunucusu yok; ileti System.Net.Mail.SmtpClient'a verilir,
// "posta_klasor" ayarı doluysa her ileti o klasöre .eml dosyası olarak yazılır, değilse "posta_sunucu" ayarındaki sunucuya gider.
using System.Net;
using System.Net.Mail;

namespace CY.Veri;

public sealed class Posta(Uygulama app)
{
    string? Ayar(string ad) => app.AyarOku("posta_" + ad) is { } d && d.Trim().Length > 0 ? d.Trim() : null;

    /// <summary>Gönderen adresi ve bir teslim yolu (sunucu ya da klasör) ayarlıysa hazırdır.</summary>
    public bool HazirMi() => Ayar("gonderen") != null && (Ayar("sunucu") != null || Ayar("klasor") != null);

    /// <summary>Gövdeyi kuruluş başlığıyla HTML iletiye sarar.</summary>
    public string Sablon(string baslik, string govdeHtml)
        => "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + Tr.H(baslik) + "</title></head><body style=\"font-family:Segoe UI,Arial,sans-serif\">"
           + "<h2>" + Tr.H(baslik) + "</h2>" + govdeHtml + "<hr><p style=\"color:#6b7280;font-size:12px\">" + Tr.H(app.Firma.Ad) + "</p></body></html>";

    /// <summary>İletiyi arka planda gönderir; hata işlem günlüğüne yazılır.</summary>
    public Task GonderArkaPlanda(IEnumerable<string> alicilar, string konu, string govdeHtml, string etiket)
    {
        if (!HazirMi()) throw new Hata("E-posta ayarları tamamlanmadı.");
        var ileti = new MailMessage { From = new MailAddress(Ayar("gonderen")!), Subject = konu, Body = govdeHtml, IsBodyHtml = true };
        foreach (var a in alicilar) ileti.To.Add(a);
        ileti.Headers.Add("X-CY-Etiket", etiket);
        var istemci = Ayar("klasor") is { } klasor
            ? new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = Directory.CreateDirectory(klasor).FullName }
            : new SmtpClient(Ayar("sunucu"), (int)Cevir.Tam(Ayar("port") ?? "587"))
            {
                EnableSsl = Ayar("ssl") != "0",
                Credentials = Ayar("kullanici") is { } k ? new NetworkCredential(k, Ayar("sifre")) : null,
            };
        return Task.Run(() =>
        {
            try { istemci.Send(ileti); }
            catch (Exception e) when (e is SmtpException or IOException or InvalidOperationException) { app.GunlukYaz("E-posta gönderilemedi (" + etiket + "): " + e.Message); }
            finally { ileti.Dispose(); istemci.Dispose(); }
        });
    }
}
