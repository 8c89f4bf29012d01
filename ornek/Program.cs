// Host'un payı: veritabanını açar (yoksa kurar), sektörü yükler, yeni veritabanına örnek veriyi koyar,
// sektörün davranış testlerini koşar ve sonuçları yazar.
using CY.Veri;
using JaltaLio;

var dosya = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "jaltalio-" + Guid.NewGuid().ToString("N")[..8] + ".db");
using var app = new Uygulama(dosya);
BrSektor.Kur(app);
if (app.YeniVeritabani) app.Db.Islem(() => app.OrnekVeri?.Invoke(app));
Console.WriteLine("Veritabanı: " + dosya);

var sonuclar = app.Davranis.Calistir(app);
foreach (var s in sonuclar)
    Console.WriteLine((s.Basarili ? "passed  " : "FAILED  ") + s.Ad + (s.Mesaj is null ? "" : " — " + s.Mesaj));
Console.WriteLine($"{sonuclar.Count(s => s.Basarili)} passed, {sonuclar.Count(s => !s.Basarili)} failed");
return sonuclar.All(s => s.Basarili) ? 0 : 1;
