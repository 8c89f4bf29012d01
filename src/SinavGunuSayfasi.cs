/*
 * Runs the exam-day screen for a single exam session. Ciz reads the session id from the page
 * parameters and falls back to a session picker when there is none or access is denied. Otherwise
 * it builds, in order, the summary tiles, the candidate list beside the selected candidate's
 * panel, an optional theory-import card and the closing card. The selected session and candidate
 * live only in the SayfaBaglami parameters "oturum" and "kalem". Every edit saves through
 * app.Kaydet inside KayitIslemleri.Dene, announces the affected entity and calls b.Yenile, so the
 * whole page is rebuilt from fresh records after each change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;
using Input = System.Windows.Input;
using Media = System.Windows.Media;

namespace JaltaLio;

/// <summary>
/// Sınav günü ekranı: sınav gözetmeninin yanında açtığı tek sayfa.
/// Karekod okut → fotoğraf kontrolü → yoklama → istasyonda verilen kontrol
/// listesi maddelerine puan → T1 doğru sayısı → video iliştirme → oturum sonu.
/// </summary>
public static class SinavGunuSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // The id is taken from the "oturum" parameter when it is numeric. Otherwise it is the
        // context Id when the page context itself is an oturum record, and 0 in every other case.
        // For example, parameter "42" gives 42, while no parameter and Varlik "aday" gives 0,
        // which leads to the picker.
        var oturumId = b.Al("oturum").SayisalMi() ? b.Al("oturum")!.Tam() : (b.Varlik == "oturum" ? b.Id ?? 0 : 0);
        var o = oturumId > 0 ? app.Bul("oturum", oturumId) : null;
        // When an access condition exists for oturum and the engine denies this record, the
        // session is dropped to null. A user outside the allowed scope then sees the picker rather
        // than the session.
        if (o != null && Br.Erisim(app, "oturum") != null && !app.Motor.ErisimVar("oturum", o.Id)) o = null;
        if (o == null)
        {
            return OturumSecimi(app, b);
        }
        var kalemler = app.Kalemler("oturum", o.Id);
        var durum = o.Metin("durum");
        // Any of these three states makes yazabilir false. That hides the code box, the attendance
        // segment, result entry, the import card and the closing buttons, leaving read-only
        // badges.
        var kilitli = durum is "sonuc_girildi" or "kapandi" or "iptal";
        var yazabilir = app.Kimlik.Izin("oturum", "yaz") && !kilitli;
        // An id that does not belong to this session's rows leaves secili null, so the right side
        // shows the empty prompt instead of a panel.
        var kalemId = b.Al("kalem").SayisalMi() ? b.Al("kalem")!.Tam() : 0;
        var secili = kalemler.FirstOrDefault(k => k.Id == kalemId);

        var kod = Ui.Metin(null, null, "Giriş belgesindeki karekodu okutun ya da aday / başvuru no yazın");
        kod.Width = 420;
        // Pressing Enter in the code box runs the same search as the Bul button.
        kod.Kutu.KeyDown += (_, a) =>
        {
            if (a.Key == Input.Key.Enter)
            {
                Ara();
            }
        };

        void Ara()
        {
            var aranan = Br.M(kod.Deger);
            if (aranan.Length == 0)
            {
                return;
            }
            // A code with at least three '|'-separated parts is read as a structured payload, and
            // only its second field is searched. Anything else is searched whole. For example,
            // "A|B7|C" searches "B7", while "B7" searches "B7".
            var parcalar = aranan.Split('|');
            var no = parcalar.Length >= 3 ? parcalar[1] : aranan;
            // One query per session row fetches the application and candidate identifiers. A row
            // matches when any non-empty identifier equals the trimmed number, ignoring case. The
            // Length check keeps blank identifier columns from matching.
            var k = kalemler.FirstOrDefault(x =>
            {
                var aday = app.Db.Satir(
                    "SELECT b.`basvuru_no`, a.`aday_no`, a.`tckn`, a.`yabanci_kimlik_no` FROM `basvuru` b JOIN `aday` a ON a.`id` = b.`aday_id` WHERE b.`id` = ?", x.Tam("basvuru_id"));
                return aday != null && new[] { aday.Metin("basvuru_no"), aday.Metin("aday_no"), aday.Metin("tckn"), aday.Metin("yabanci_kimlik_no") }.Any(v =>
                    v.Length > 0 && string.Equals(v, no.Trim(), StringComparison.OrdinalIgnoreCase));
            });
            if (k == null)
            {
                app.Bildir("hata", "Bu kod bu oturumun aday listesinde yok: " + no);
                return;
            }
            // The match is stored as the "kalem" parameter and the page is rebuilt, so the panel
            // is drawn from fresh rows.
            b.Parametre("kalem", k.Id).Yenile();
        }

        // Late arrivals count as present and expulsions count with absences. Rows still empty or
        // "bekleniyor" fall in neither count, so the two figures can add up to less than the
        // total.
        var geldi = kalemler.Count(x => x.Metin("yoklama") is "geldi" or "gec_kaldi");
        var gelmedi = kalemler.Count(x => x.Metin("yoklama") is "gelmedi" or "ihrac");
        // The same eksik list feeds the top tile and the closing card, so both always show the
        // same figure.
        var eksik = Br.EksikSonuclar(app, o, o.Id, kalemler);

        // The video tile turns red while fewer videos are uploaded than expected, and green once
        // the counts meet.
        var ustOzet = Ui.DengeliIzgara(new[]
        {
            Ui.Istatistik("Aday", Br.N(kalemler.Count), "kullanicilar", "mavi",
                o.Metin("baslangic") + "–" + o.Metin("bitis")),
            Ui.Istatistik("Geldi", Br.N(geldi), "onay", "yesil", Br.N(gelmedi) + " gelmedi / ihraç"),
            Ui.Istatistik("Eksik sonuç", Br.N(eksik.Count), "liste", eksik.Count > 0 ? "turuncu" : "gri"),
            Ui.Istatistik("Video", Br.N(o.Tam("video_yuklenen")) + " / " + Br.N(o.Tam("video_beklenen")), "goz",
                o.Tam("video_yuklenen") < o.Tam("video_beklenen") ? "kirmizi" : "yesil"),
        });

        // Sol: aday listesi
        var adayListesi = AdayListesi(app, b, o, kalemler, secili?.Id ?? 0);
        // Sağ: seçili aday
        var sagPanel = secili == null
            ? Ui.Kart(Ui.Bos("Karekodu okutun ya da listeden bir aday seçin.", "kullanici"), "Aday")
            : AdayPaneli(app, b, o, kalemler, secili, yazabilir);

        // Three columns: the list takes one share, a fixed 16px gap follows, and the panel takes
        // 1.25 shares. The minimum widths of 320 and 380 stop either side from collapsing on
        // narrow windows.
        var izgara = new Grid();
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 320 });
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(16) });
        izgara.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.25, GridUnitType.Star), MinWidth = 380 });
        adayListesi.VerticalAlignment = VerticalAlignment.Top;
        sagPanel.VerticalAlignment = VerticalAlignment.Top;
        izgara.Children.Add(adayListesi);
        Grid.SetColumn(sagPanel, 2);
        izgara.Children.Add(sagPanel);

        // Sections that do not apply, such as the lock notice, the code box and the import card,
        // are passed as null in place of an element.
        var icerik = Ui.Dikey(16,
            kilitli ? Ui.Uyari("Bu oturumun sonuçları kilitlendi; kayıtlar salt okunurdur. Düzeltme yalnızca kabul edilen itirazla yapılır.", "bilgi") : null,
            ustOzet,
            yazabilir ? Ui.Yatay(8, kod, Ui.Buton("Bul", "ana", "ara", Ara)) : null,
            izgara,
            Br.TeorikVar(o.Metin("bilesen")) && yazabilir ? TeorikAktarim(app, b, o, kalemler) : null,
            OturumSonu(app, b, o, kalemler, eksik, yazabilir));

        var sayfa = new SayfaIcerigi(icerik, "Sınav günü — " + o.Metin("oturum_no"))
        {
            AltBaslik = Tr.TarihBicim(o["tarih"]) + " · " + app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id"))
                + " · " + app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id")),
        };
        // The attendance-list button prints the "yoklama-listesi" template for this session id.
        sayfa.Aksiyonlar.Add(Ui.Buton("Yoklama listesi", "ikincil", "pdf", () =>
            Gezgin.Yazdir("oturum", o.Id, "yoklama-listesi")));
        sayfa.Aksiyonlar.Add(Ui.Buton("Oturumlar", "hayalet", "geri", () =>
        {
            // Clearing all parameters drops both "oturum" and "kalem". Unless the page context
            // itself is an oturum record, the next render therefore shows the session picker.
            b.Parametreler.Clear();
            b.Yenile();
        }));
        return sayfa;
    }

    /// <summary>
    /// Lists sessions in the states onaylandi, yapildi or planlandi dated from seven days before to
    /// seven days after today. The list is sorted by date and start time and capped at 30 rows.
    /// Clicking a row sets the "oturum" parameter, which brings Ciz back with that session
    /// selected.
    /// </summary>
    private static object OturumSecimi(Uygulama app, SayfaBaglami b)
    {
        // Son 7 gün ve önümüzdeki 7 gün içindeki oturumlar — oturum seçilmeden açıldığında bunlar görünür.
        var kosul = new Kosul
        {
            ["durum"] = new[] { "onaylandi", "yapildi", "planlandi" },
            ["tarih >="] = Tr.TarihEkle(Tr.Bugun(), -7, "day"),
            ["tarih <="] = Tr.TarihEkle(Tr.Bugun(), 7, "day"),
        };
        // When an access condition exists, it is merged into the date and state filter, so only
        // sessions the user may open are listed.
        var erisim = Br.Erisim(app, "oturum");
        if (erisim != null)
        {
            kosul = Kosul.Birlestir(kosul, erisim);
        }

        var liste = app.Listele("oturum", kosul, "tarih ASC, baslangic ASC", 30);
        var satirlar = liste.Select(o => new object[]
        {
            Ui.IkiSatir(Tr.TarihBicim(o["tarih"]) + " " + o.Metin("baslangic"), o.Metin("oturum_no")),
            app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")),
            app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id")),
            Br.N(o.Tam("katilimci_sayisi")),
            Ui.SecimRozeti(app, "oturum", "durum", o["durum"]),
        }).ToList();
        return new SayfaIcerigi(Ui.Kart(Ui.Tablo(new[]
        {
            ("Zaman", false, "Auto"), ("Yeterlilik", false, "1.5*"), ("Sınav yeri", false, "Auto"),
            ("Aday", true, "Auto"), ("Durum", false, "Auto"),
        }.Select(c => new TabloSutunu(c.Item1, c.Item2, c.Item3)), satirlar, null, i =>
        {
            // Row index i points into liste, because satirlar was built from liste in the same
            // order.
            b.Parametre("oturum", liste[i].Id).Yenile();
        }, "Bu hafta görevli olduğunuz oturum yok."),
            "Oturum seçin", null, "Son 7 gün ve önümüzdeki 7 gün"), "Sınav günü ekranı")
        {
            AltBaslik = "Görevli olduğunuz oturumu seçin",
        };
    }

    /// <summary>
    /// Builds one row per session row, showing position, name, station, attendance, identity check
    /// and a "done/expected" result figure. For example, "2/3" means two non-null results out of
    /// three expected components. The row for the selected id is painted blue, and absent or
    /// expelled candidates are painted grey.
    /// </summary>
    private static Border AdayListesi(Uygulama app, SayfaBaglami b, Kayit o, List<Kayit> kalemler, long secili)
    {
        var satirlar = kalemler.Select(x =>
        {
            // Tamamlanan bileşen sayısı
            var sonuc = app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `sonuc` IS NOT NULL",
                o.Id, x.Tam("basvuru_id"));
            var beklenen = Br.BeklenenBilesenler(app, o, x.Tam("basvuru_id")).Count;
            return new object[]
            {
                Br.N(x.Tam("sira_no")),
                Ui.IkiSatir(Br.AdayAdi(app, x.Tam("aday_id")),
                    x.Tam("istasyon_no") > 0 ? "İstasyon " + Br.N(x.Tam("istasyon_no")) : null),
                Ui.SecimRozeti(app, "oturum_aday", "yoklama", x["yoklama"]),
                x.Bool("kimlik_kontrol") ? "✓" : "—",
                Br.N(sonuc) + "/" + Br.N(beklenen),
            };
        }).ToList();

        // Clicking a row stores its id as "kalem" and rebuilds the page, which opens that
        // candidate's panel.
        return Ui.Kart(Ui.Tablo(new[]
        {
            new TabloSutunu("#"), new TabloSutunu("Aday", false, "1.5*"), new TabloSutunu("Yoklama"),
            new TabloSutunu("Kimlik", false, "Auto"), new TabloSutunu("Sonuç", true),
        }, satirlar, null,
            i => b.Parametre("kalem", kalemler[i].Id).Yenile(),
            "Oturuma aday atanmamış.", true, i =>
                kalemler[i].Id == secili ? "mavi" : (kalemler[i].Metin("yoklama") is "gelmedi" or "ihrac" ? "gri" : null)), "Aday listesi");
    }

    /// <summary>
    /// Shows the candidate photo when a stored path resolves to an existing file. IO, format and
    /// URI errors are logged, and the tile falls back to an avatar of the same 120x150 size, so the
    /// layout does not shift.
    /// </summary>
    private static FrameworkElement Fotograf(Uygulama app, Kayit aday)
    {
        var yol = Br.M(aday["fotograf"]).Length > 0 ? app.DosyaYolu(aday.Metin("fotograf")) : null;
        if (yol != null && File.Exists(yol))
        {
            try
            {
                var kaynak = new System.Windows.Media.Imaging.BitmapImage();
                kaynak.BeginInit();
                // OnLoad makes the bitmap read and decode the file during EndInit. Decode errors
                // therefore surface inside this try block, and the file is not held open
                // afterwards.
                kaynak.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                kaynak.UriSource = new Uri(yol);
                // Decoding at 240px, twice the 120px display width, keeps the image sharp on
                // high-density screens without holding a full-size bitmap. The height follows the
                // aspect ratio.
                kaynak.DecodePixelWidth = 240;
                kaynak.EndInit();
                return new Border
                {
                    Width = 120, Height = 150, CornerRadius = new CornerRadius(8), ClipToBounds = true,
                    Child = new Image { Source = kaynak, Stretch = Media.Stretch.UniformToFill },
                };
            }
            catch (Exception e) when (e is IOException or NotSupportedException or UriFormatException)
            {
                app.GunlukYaz("Aday fotoğrafı açılamadı: " + e.Message);
            }
        }
        var yedek = new Border
        {
            Width = 120, Height = 150, CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(1),
            Child = Ui.Avatar(aday.Metin("ad") + " " + aday.Metin("soyad"), 64),
        };
        // Resource references, rather than fixed brushes, let the fallback tile follow theme
        // changes.
        yedek.SetResourceReference(Border.BackgroundProperty, "CardAltBrush");
        yedek.SetResourceReference(Border.BorderBrushProperty, "LineBrush");
        ((FrameworkElement)yedek.Child).HorizontalAlignment = HorizontalAlignment.Center;
        ((FrameworkElement)yedek.Child).VerticalAlignment = VerticalAlignment.Center;
        return yedek;
    }

    /// <summary>
    /// Saves one changed session row by resending the whole row list. Every row is copied, and only
    /// the row with kalemId has degisim merged into its copy. If Dene reports failure, no message
    /// is shown and the page is not rebuilt.
    /// </summary>
    private static void KalemYaz(Uygulama app, SayfaBaglami b, Kayit o, List<Kayit> kalemler, long kalemId, Kayit degisim, string? mesaj = null)
    {
        var yeni = kalemler.Select(x =>
        {
            var kopya = x.Kopya();
            if (x.Id == kalemId)
            {
                kopya.Birlestir(degisim);
            }
            return kopya;
        }).ToList();
        // The session itself is passed with an empty change set, so only the row list carries
        // changes. Rows other than the target go back as unchanged copies.
        if (KayitIslemleri.Dene(app, () => app.Kaydet("oturum", new Kayit(), o.Id, yeni)))
        {
            KayitIslemleri.Duyur("oturum", 0);
            if (mesaj != null)
            {
                app.Bildir("basari", mesaj);
            }
            b.Yenile();
        }
    }

    private static FrameworkElement AdayPaneli(Uygulama app, SayfaBaglami b, Kayit o, List<Kayit> kalemler, Kayit k, bool yazabilir)
    {
        // A missing candidate or application becomes an empty record, so the panel still renders,
        // with blank fields.
        var aday = app.Bul("aday", k.Tam("aday_id")) ?? new Kayit();
        var basvuru = app.Bul("basvuru", k.Tam("basvuru_id")) ?? new Kayit();

        // The identity button flips kimlik_kontrol between 1 and 0 on each press. The consent
        // warning appears only for components that include a performance part.
        var ozetBaslik = Ui.Dikey(6,
            Ui.Baslik(aday.Metin("ad") + " " + aday.Metin("soyad"), 3),
            Ui.Yazi("Kimlik no: " + Br.TcknMaske(Br.KimlikNo(aday)) + " · Doğum: " + Tr.TarihBicim(aday["dogum_tarihi"]),
                true, 13, false, true),
            Ui.Yazi(basvuru.Metin("basvuru_no") + " · " + aday.Metin("aday_no"), true, 13, false, true),
            Br.M(aday["ozel_gereksinim"]).Length > 0 && app.AlaniGorur("aday", "ozel_gereksinim") ? Ui.Uyari("Özel gereksinim: " + aday.Metin("ozel_gereksinim"), "bilgi") : null,
            !aday.Bool("video_acik_riza") && Br.PerformansVar(o.Metin("bilesen")) ? Ui.Uyari("Video kaydına açık rıza yok; sınav öncesi rıza alın.", "uyari") : null,
            yazabilir ? Ui.Yatay(6,
                Ui.Buton(k.Bool("kimlik_kontrol") ? "Kimlik doğrulandı" : "Kimliği doğrula",
                    k.Bool("kimlik_kontrol") ? "basari" : "ikincil", "kalkan",
                    () => KalemYaz(app, b, o, kalemler, k.Id, new Kayit { ["kimlik_kontrol"] = k.Bool("kimlik_kontrol") ? 0 : 1 }))) : null);

        var ustGrid = new Grid();
        ustGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        ustGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
        ustGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        ustGrid.Children.Add(Fotograf(app, aday));
        Grid.SetColumn(ozetBaslik, 2);
        ustGrid.Children.Add(ozetBaslik);

        // Choosing present or late keeps an existing entry time, or stamps the current time as
        // HH:mm when there is none. Choosing absent or expelled clears the entry time. For
        // example, "Geldi" at 09:05 writes 09:05, and a later switch to "Geç kaldı" keeps 09:05.
        UIElement yoklamaSecici = yazabilir
            ? Ui.Segment(new[] { ("geldi", "Geldi"), ("gec_kaldi", "Geç kaldı"), ("gelmedi", "Gelmedi"), ("ihrac", "İhraç") }.Select(
                y => (y.Item2, k.Metin("yoklama") == y.Item1, (Action)(() => KalemYaz(app, b, o, kalemler, k.Id,
                    new Kayit
                    {
                        ["yoklama"] = y.Item1,
                        ["giris_saati"] = y.Item1 is "geldi" or "gec_kaldi"
                            ? (Br.M(k["giris_saati"]).Length > 0 ? (object?)k["giris_saati"] : Saat.Simdi.ToString("HH:mm", Br.Inv))
                            : null,
                    })))))
            : Ui.SecimRozeti(app, "oturum_aday", "yoklama", k["yoklama"]);

        var kutular = new List<UIElement>
        {
            ustGrid,
            Ui.Yatay(10, Ui.Yazi("Yoklama", false, 13, true, true), yoklamaSecici),
        };

        // Beklenen bileşenler — teorik / uygulamalı ayrı girilir
        if (k.Metin("yoklama") is "geldi" or "gec_kaldi")
        {
            // Result entry appears only for present or late candidates, with one section per
            // expected unit and component pair for this application.
            foreach (var bil in Br.BeklenenBilesenler(app, o, basvuru.Id))
            {
                kutular.Add(SonucGirisi(app, b, o, basvuru, k, bil.Birim, bil.Bilesen, yazabilir));
            }
        }
        else if (k.Metin("yoklama") is "gelmedi" or "ihrac")
        {
            // No result fields are offered for absent or expelled candidates. Only a note about
            // how their results are handled is shown.
            kutular.Add(Ui.Uyari(k.Metin("yoklama") == "gelmedi"
                ? "Oturum 'yapıldı' olunca kapsanan tüm bileşenlere 'girmedi' sonucu yazılır."
                : "İhraç edilen adayın bileşenleri 'geçersiz' sayılır.", "bilgi"));
        }

        return Ui.Kart(Ui.Dikey(14, kutular.ToArray()), "Aday",
            k.Tam("istasyon_no") > 0 ? Ui.Rozet("İstasyon " + Br.N(k.Tam("istasyon_no")), "mavi") : null);
    }

    /// <summary>Bileşenin sonucunu gir: teorik doğru sayısı ya da kontrol listesi puanı + video.</summary>
    private static FrameworkElement SonucGirisi(Uygulama app, SayfaBaglami b, Kayit o, Kayit basvuru,
        Kayit k, Kayit birim, string bil, bool yazabilir)
    {
        // An existing result is found by its four identifying columns, then reloaded through
        // app.Bul so it can be read with the record helpers.
        var mevcut = app.Db.Satir(
            "SELECT * FROM `sonuc` WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `birim_id` = ? AND `bilesen` = ?",
            o.Id, basvuru.Id, birim.Id, bil);
        var mevcutKayit = mevcut == null ? null : app.Bul("sonuc", mevcut.Id);

        var baslik = birim.Metin("kisa_kod") + " " + bil + " — " + birim.Metin("ad");
        // The summary shows "Girilmedi" when no result exists or its sonuc is empty. Otherwise it
        // shows the result badge, followed by the percentage when puan_yuzde has a value.
        var ozet = mevcutKayit == null || Br.M(mevcutKayit["sonuc"]).Length == 0
            ? (UIElement)Ui.Rozet("Girilmedi", "sari")
            : Ui.Yatay(6, BrArayuz.Sonuc(app, mevcutKayit["sonuc"]), mevcutKayit.OndalikVeyaNull("puan_yuzde") is { } y
                ? Ui.Yazi(Br.Yuzde(y), true, 13, false, true) : null);

        // Users without write access see only the heading and the summary badge.
        if (!yazabilir)
        {
            return Ui.Bolum(baslik, ozet);
        }

        // For T1, the question count starts from the saved count when it is positive, and
        // otherwise from the unit's teorik_soru_sayisi.
        if (bil == "T1")
        {
            // Teorik: T1 doğru sayısı
            var soru = Ui.Sayi("Soru", mevcutKayit?.Tam("soru_sayisi") is > 0 ? mevcutKayit.Tam("soru_sayisi") : birim.Tam("teorik_soru_sayisi"),
                0, null, false, null, null, 1);
            var dogru = Ui.Sayi("Doğru", mevcutKayit?.TamVeyaNull("dogru_sayisi"), 0, null, false, null, null, 0);
            soru.SabitBasamak = false; dogru.SabitBasamak = false;
            soru.Width = 110; dogru.Width = 110;
            return Ui.Bolum(baslik, Ui.Yatay(10, soru, dogru, Ui.Buton("Kaydet", "ana", "kaydet", () =>
            {
                // Only the identifying keys and the two counts are sent. A null mevcut creates a
                // new row, and an existing id updates that same row.
                var veri = new Kayit
                {
                    ["basvuru_id"] = basvuru.Id, ["oturum_id"] = o.Id, ["birim_id"] = birim.Id,
                    ["bilesen"] = bil, ["soru_sayisi"] = soru.Deger, ["dogru_sayisi"] = dogru.Deger,
                };
                if (KayitIslemleri.Dene(app, () => app.Kaydet("sonuc", veri, mevcut?.Id)))
                {
                    KayitIslemleri.Duyur("sonuc", 0);
                    b.Yenile();
                }
            }), ozet));
        }

        // Performans: kontrol listesi maddelerine puan + video iliştirme
        var maddeler = Br.BirimMaddeleri(app, birim.Id, bil);
        // Previously saved item scores are the child rows of the existing result, and stay empty
        // when there is none.
        var mevcutMaddeler = mevcut == null ? new List<Kayit>() : app.Kalemler("sonuc", mevcut.Id);
        var girdiler = new List<(Kayit Madde, SayiAlani Puan)>();
        var toplamYazi = Ui.Yazi("", false, 13, true, true);
        var esik = birim.Ondalik("performans_esik_yuzde");

        // Recomputes the total on every score change and once after the table is built. For
        // example, items worth 10, 10 and 5 scored 10, 8 and 5 give 23/25 = 92%, which passes a
        // 70% threshold. If the 5-point item is critical and scored 4, the text says critical
        // failure whatever the percentage.
        void Topla()
        {
            var alinan = girdiler.Sum(g => g.Puan.Deger ?? 0);
            var azami = girdiler.Sum(g => g.Madde.Ondalik("puan"));
            var kritik = girdiler.Any(g => g.Madde.Bool("kritik") && (g.Puan.Deger ?? 0) < g.Madde.Ondalik("puan"));
            // With no items, azami is 0, and the percentage is set to 0 to avoid dividing by zero.
            var yuzde = azami > 0 ? Br.Yuvarla(alinan / azami * 100m, 2) : 0;
            toplamYazi.Text = "Toplam " + Tr.SayiKisa(alinan, 1) + " / " + Tr.SayiKisa(azami, 1) + " · " + Br.Yuzde(yuzde)
                + " (eşik " + Br.Yuzde(esik) + ")" + (kritik ? " · KRİTİK ADIM — başarısız" : yuzde >= esik ? " · başarılı" : " · başarısız");
            toplamYazi.SetResourceReference(TextBlock.ForegroundProperty,
                kritik || yuzde < esik ? "DangerBrush" : "OkBrush");
        }

        var liste = new List<object[]>();
        foreach (var madde in maddeler)
        {
            // Saved scores are paired with items by madde_no, not by position, so reordered items
            // keep their own scores.
            var girilen = mevcutMaddeler.FirstOrDefault(x => Br.M(x["madde_no"]) == Br.M(madde["madde_no"]));
            // An item with no saved score starts at its full points, so untouched items count as
            // fully achieved.
            var puan = Ui.Sayi(null, girilen?.OndalikVeyaNull("alinan_puan") ?? madde.Ondalik("puan"), 1, null, false, null, null, 0, madde.Ondalik("puan"));
            puan.SabitBasamak = false;
            puan.Width = 76;
            puan.Degisti += (_, _) => Topla();
            girdiler.Add((madde, puan));
            liste.Add(new object[]
            {
                madde.Metin("madde_no"),
                Ui.IkiSatir(madde.Metin("aciklama"), madde.Bool("kritik") ? "Kritik adım" : null, false,
                    "DangerBrush"),
                Tr.SayiKisa(madde.Ondalik("puan"), 1),
                puan,
            });
        }
        Topla();

        // Destroyed videos are excluded, and the rest are ordered by station for the picker.
        var videolar = app.Listele("video", new Kosul { ["oturum_id"] = o.Id, ["durum !="] = "imha_edildi" },
            "istasyon_no ASC");
        var istasyonVideosu = videolar.FirstOrDefault(v => v.Tam("istasyon_no") == k.Tam("istasyon_no"));
        // The preselected video is the saved video_id when it is positive. Otherwise it is the
        // first video at the candidate's station, and otherwise nothing.
        var video = Ui.Secim("Video kaydı", videolar.Select(v => new SecimOgesi(Br.N(v.Id), v.Metin("kayit_no") + " · istasyon " + Br.N(v.Tam("istasyon_no")))),
            mevcutKayit?.Tam("video_id") is > 0 and var vid ? Br.N(vid) : (istasyonVideosu == null ? null : Br.N(istasyonVideosu.Id)),
            "Video eşleşmedi");
        video.Width = 260;
        var aciklama = Ui.Metin(null, mevcutKayit?.Metin("kritik_adim_aciklama"), "Kritik adım / değerlendirici notu");
        aciklama.Width = 300;

        var tablo = Ui.Tablo(new[] { new TabloSutunu("No"), new TabloSutunu("Madde"), new TabloSutunu("Azami", true), new TabloSutunu("Puan", false, "104") },
            liste, null, null, "Bu birimin kontrol listesi maddesi yok; birim kartından ekleyin.", true, null, false);

        return Ui.Bolum(baslik, Ui.Dikey(8,
            tablo, toplamYazi, Ui.Yatay(8, video, aciklama),
            Ui.Yatay(8,
                Ui.Buton("Puanları kaydet", "ana", "kaydet", () =>
                {
                    // Saving is refused with a warning when the unit has no checklist items, so an
                    // empty score sheet is never stored.
                    if (maddeler.Count == 0)
                    {
                        app.Bildir("uyari", "Kontrol listesi maddesi yok.");
                        return;
                    }
                    // Each row stores the item text and maximum points as they are now, next to
                    // the score given. A blank score box is saved as 0.
                    var kalem = girdiler.Select(x => new Kayit
                    {
                        ["madde_no"] = x.Madde["madde_no"], ["aciklama"] = x.Madde["aciklama"],
                        ["azami_puan"] = x.Madde.Ondalik("puan"), ["alinan_puan"] = x.Puan.Deger ?? 0m,
                        ["kritik"] = x.Madde.Bool("kritik") ? 1 : 0,
                    }).ToList();
                    // The page sends no totals of its own: alinan_puan and toplam_puan are null
                    // and kritik_adim_basarisiz is 0. The figures Topla displays are never
                    // written. A blank note is sent as null.
                    var veri = new Kayit
                    {
                        ["basvuru_id"] = basvuru.Id, ["oturum_id"] = o.Id, ["birim_id"] = birim.Id, ["bilesen"] = bil,
                        ["video_id"] = video.SeciliDeger.SayisalMi() ? video.SeciliDeger.Tam() : null,
                        ["kritik_adim_aciklama"] = Br.M(aciklama.Deger).Length > 0 ? aciklama.Deger : null,
                        ["kritik_adim_basarisiz"] = 0, ["alinan_puan"] = null, ["toplam_puan"] = null,
                        // Geçersiz / kopya ihlali işareti varsa korunur; yoksa sonuç boş gönderilir.
                        ["sonuc"] = mevcutKayit != null && mevcutKayit.Metin("sonuc") is "gecersiz" or "kopya_ihlal"
                            ? mevcutKayit["sonuc"] : null,
                    };
                    if (KayitIslemleri.Dene(app, () => app.Kaydet("sonuc", veri, mevcut?.Id, kalem)))
                    {
                        KayitIslemleri.Duyur("sonuc", 0);
                        b.Yenile();
                    }
                }),
                Ui.Buton("Kopya / kural ihlali", "tehlike", "uyari", () =>
                {
                    // Declining the confirmation returns before anything is written.
                    if (!Ileti.Sor("Adayın bu oturumdaki tüm sonuçları geçersiz sayılacak ve kalite için şikâyet kaydı açılacak. Emin misiniz?",
                        "Kural ihlali", "İşaretle", "Vazgeç"))
                    {
                        return;
                    }
                    // The violation is written onto this unit and component's result with a score
                    // of 0. When the note box is blank, a fixed reason text is used. Both sonuc
                    // and itiraz are announced afterwards.
                    var veri = new Kayit
                    {
                        ["basvuru_id"] = basvuru.Id, ["oturum_id"] = o.Id, ["birim_id"] = birim.Id, ["bilesen"] = bil,
                        ["sonuc"] = "kopya_ihlal", ["alinan_puan"] = 0m, ["kritik_adim_aciklama"] = Br.M(aciklama.Deger).Length > 0 ? aciklama.Deger : "Sınav kuralı ihlali",
                    };
                    if (KayitIslemleri.Dene(app, () => app.Kaydet("sonuc", veri, mevcut?.Id)))
                    {
                        KayitIslemleri.Duyur("sonuc", 0);
                        KayitIslemleri.Duyur("itiraz", 0);
                        b.Yenile();
                    }
                }),
                ozet)));
    }

    /// <summary>
    /// Wraps the file import. Cancelling the file dialog does nothing. The summary text is captured
    /// from TeorikDosyaAktar inside the closure and shown only when Dene reports success.
    /// </summary>
    private static FrameworkElement TeorikAktarim(Uygulama app, SayfaBaglami b, Kayit o, List<Kayit> kalemler)
    {
        return Ui.Kart(Ui.Dikey(8,
            Ui.Ipucu("Dosya sütunları: aday no ya da TC kimlik no · birim (A1, A2 …) · doğru · soru (isteğe bağlı). Başlık satırı olmalı; CSV ayıracı ; , ya da sekme olabilir."),
            Ui.Yatay(8, Ui.Buton("CSV / Excel seç ve aktar", "ikincil", "yukle", () =>
            {
                var dosya = Ileti.DosyaSec("Sonuç dosyası (*.csv;*.xlsx)|*.csv;*.xlsx|Tüm dosyalar|*.*");
                if (dosya == null) { return; }
                var mesaj = "";
                if (KayitIslemleri.Dene(app, () => mesaj = TeorikDosyaAktar(app, o, kalemler, dosya)))
                {
                    KayitIslemleri.Duyur("sonuc", 0);
                    Ileti.Bilgi(mesaj, "Teorik sonuç aktarımı");
                    b.Yenile();
                }
            }))), "Teorik sınav sonuçlarını içe aktar", null, "Optik okuyucu ya da e-sınav dışa aktarımı");
    }

    /// <summary>
    /// Imports T1 correct-answer counts from a CSV or Excel file for one session. Columns are found
    /// by header keywords, and all rows are processed inside one app.Db.Islem. A row that cannot be
    /// matched or saved is recorded as an error and skipped. The method returns a summary with at
    /// most 15 error lines.
    /// </summary>
    public static string TeorikDosyaAktar(Uygulama app, Kayit o, List<Kayit> kalemler, string dosya)
    {
        var (basliklar, satirlar) = ExcelHizmeti.DosyaOku(dosya);
        // Returns the first header that contains any keyword after lower-casing and folding ğ to g
        // and ı to i. For example, "Doğru Sayısı" becomes "dogru sayisi" and matches "dogru". It
        // returns -1 when no header matches.
        int Sutun(string[] adlar) => basliklar.FindIndex(h => adlar.Any(a => Tr.TrKucuk(h).Replace("ğ", "g").Replace("ı", "i").Contains(a)));
        var cAday = Sutun(new[] { "aday", "kimlik", "tc", "basvuru" });
        var cBirim = Sutun(new[] { "birim" });
        var cDogru = Sutun(new[] { "dogru" });
        var cSoru = Sutun(new[] { "soru" });
        // Without the candidate, unit and correct-count columns the whole import stops with a Hata
        // and no row is read. The question column is optional.
        if (cAday < 0 || cBirim < 0 || cDogru < 0)
        {
            throw new Hata("Dosyada aday / kimlik no, birim ve doğru sütunları bulunamadı.");
        }

        var birimler = Br.OturumBirimleri(app, o);
        var tamam = 0;
        var hatalar = new List<string>();
        app.Db.Islem(() =>
        {
            // The counter starts at 1 for the header line, so the first data row is reported as
            // row 2, matching spreadsheet numbering.
            var satirNo = 1;
            foreach (var s in satirlar)
            {
                // Cells beyond a short row, or null cells, read as an empty string, so a ragged
                // row fails a check instead of throwing.
                string Hucre(int i) => i >= 0 && i < s.Length ? (s[i] ?? "").Trim() : "";
                satirNo++;
                var anahtar = Hucre(cAday);
                // Candidates are matched with the same identifier rule as the scan box, but the
                // key is used whole, with no '|' splitting.
                var kalem = kalemler.FirstOrDefault(x =>
                {
                    var aday = app.Db.Satir(
                        "SELECT b.`basvuru_no`, a.`aday_no`, a.`tckn`, a.`yabanci_kimlik_no` FROM `basvuru` b JOIN `aday` a ON a.`id` = b.`aday_id` WHERE b.`id` = ?", x.Tam("basvuru_id"));
                    return aday != null && new[] { aday.Metin("basvuru_no"), aday.Metin("aday_no"), aday.Metin("tckn"), aday.Metin("yabanci_kimlik_no") }.Any(v =>
                        v.Length > 0 && string.Equals(v, anahtar, StringComparison.OrdinalIgnoreCase));
                });
                // The unit is matched against the session's units by short code or unit code,
                // ignoring case.
                var birim = birimler.FirstOrDefault(x =>
                    string.Equals(x.Metin("kisa_kod"), Hucre(cBirim), StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.Metin("birim_kodu"), Hucre(cBirim), StringComparison.OrdinalIgnoreCase));
                // Checks run in a fixed order: candidate, then unit, then a numeric correct count.
                // Only the first failing reason is recorded for a row.
                if (kalem == null)
                {
                    hatalar.Add(satirNo + ". satır: aday bu oturumda yok (" + anahtar + ")");
                    continue;
                }
                if (birim == null)
                {
                    hatalar.Add(satirNo + ". satır: birim bulunamadı (" + Hucre(cBirim) + ")");
                    continue;
                }
                if (!Cevir.SayisalMi(Hucre(cDogru)))
                {
                    hatalar.Add(satirNo + ". satır: doğru sayısı geçersiz");
                    continue;
                }
                // A non-positive id is treated as no existing T1 row, which creates a new record.
                // Otherwise that row is updated, so re-importing the same file overwrites rather
                // than duplicates.
                var mevcut = app.Db.DegerTam(
                    "SELECT `id` FROM `sonuc` WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `birim_id` = ? AND `bilesen` = 'T1'",
                    o.Id, kalem.Tam("basvuru_id"), birim.Id);
                var veri = new Kayit
                {
                    ["basvuru_id"] = kalem.Tam("basvuru_id"), ["oturum_id"] = o.Id, ["birim_id"] = birim.Id,
                    ["bilesen"] = "T1", ["dogru_sayisi"] = Cevir.Tam(Hucre(cDogru)),
                };
                // The question count is set only when its column exists and holds a number.
                // Otherwise the field is left out of the change.
                if (cSoru >= 0 && Cevir.SayisalMi(Hucre(cSoru)))
                {
                    veri["soru_sayisi"] = Cevir.Tam(Hucre(cSoru));
                }
                try
                {
                    // Each save runs inside app.Db.KayitNoktasi within the outer transaction, with
                    // the silent save option. A Hata is logged against its row and the loop
                    // continues.
                    app.Db.KayitNoktasi(() => app.Kaydet("sonuc", veri, mevcut <= 0 ? null : mevcut,
                        null, KaydetSecenek.SessizSecenek));
                    tamam++;
                }
                catch (Hata e)
                {
                    hatalar.Add(satirNo + ". satır: " + e.Message);
                }
            }
        });
        // The log entry records the session number, both counts and the file name only, without
        // its directory.
        app.KayitEkle("teorik_aktarim", "oturum", o.Id, o.Metin("oturum_no") + ": " + Br.N(tamam) + " teorik sonuç aktarıldı, " + Br.N(hatalar.Count) + " satır hatalı (" + Path.GetFileName(dosya) + ").");
        // For example, 40 saved and 3 failed gives "40 sonuç aktarıldı." followed by the three
        // error lines. With 20 failures, only the first 15 are listed.
        return Br.N(tamam) + " sonuç aktarıldı." + (hatalar.Count > 0 ? "\n\nHatalı satırlar:\n" + string.Join("\n", hatalar.Take(15)) : "");
    }

    /// <summary>
    /// Lists what is still outstanding before the lock and offers the closing actions. The list is
    /// informational: none of the buttons check it before writing.
    /// </summary>
    private static FrameworkElement OturumSonu(Uygulama app, SayfaBaglami b, Kayit o, List<Kayit> kalemler,
        List<string> eksik, bool yazabilir)
    {
        var engeller = new List<string>();
        // An empty attendance value and "bekleniyor" both count as not yet taken.
        var yoklamaYok = kalemler.Count(x => x.Metin("yoklama") is "" or "bekleniyor");
        if (yoklamaYok > 0)
        {
            engeller.Add(Br.N(yoklamaYok) + " adayın yoklaması alınmadı");
        }
        if (eksik.Count > 0)
        {
            // At most four missing items are named. For example, six missing gives "6 eksik sonuç
            // (a, b, c, d …)".
            engeller.Add(Br.N(eksik.Count) + " eksik sonuç (" + string.Join(", ", eksik.Take(4)) + (eksik.Count > 4 ? " …" : "") + ")");
        }
        // Missing video is a blocker only when the session's components include a performance
        // part.
        if (Br.PerformansVar(o.Metin("bilesen")) && o.Tam("video_yuklenen") < o.Tam("video_beklenen"))
        {
            engeller.Add("video kaydı eksik (" + Br.N(o.Tam("video_yuklenen")) + " / " + Br.N(o.Tam("video_beklenen")) + ")");
        }
        // Either the signed flag or an uploaded declaration file clears this blocker.
        if (!o.Bool("beyan_imzalandi") && Br.M(o["tarafsizlik_beyan_dosya"]).Length == 0)
        {
            engeller.Add("tarafsızlık ve gizlilik beyanı imzalanmadı");
        }

        var dugmeler = new List<UIElement>();
        if (yazabilir)
        {
            // The sign button depends only on the flag, so it still appears when a declaration
            // file exists.
            if (!o.Bool("beyan_imzalandi"))
            {
                dugmeler.Add(Ui.Buton("Beyanı imzaladım", "ikincil", "kalkan", () =>
                    Yaz(app, b, o, new Kayit { ["beyan_imzalandi"] = 1 }, "Tarafsızlık ve gizlilik beyanı onaylandı.")));
            }

            // The session date text is compared ordinally with Tr.Bugun(). This shows the button
            // only on or after the session date when both strings use the same sortable form.
            if (o.Metin("durum") is "onaylandi" or "planlandi" && string.CompareOrdinal(o.Metin("tarih"), Tr.Bugun()) <= 0)
            {
                dugmeler.Add(Ui.Buton("Oturum yapıldı", "ikincil", "onay", () =>
                    Yaz(app, b, o, new Kayit { ["durum"] = "yapildi" },
                        "Oturum yapıldı olarak işaretlendi; gelmeyenlere 'girmedi' yazıldı.")));
            }
            if (o.Metin("durum") is "yapildi" or "onaylandi")
            {
                // After confirmation, the state becomes sonuc_girildi, which makes kilitli true on
                // the next render and turns the whole page read-only.
                dugmeler.Add(Ui.Buton("Sonuçları kilitle", "ana", "kilit", () =>
                {
                    if (!Ileti.Sor("Sonuçlar kilitlenecek; sonrasında değişiklik yalnızca kabul edilen itirazla yapılabilir. Devam edilsin mi?",
                        "Sonuçları kilitle", "Kilitle", "Vazgeç"))
                    {
                        return;
                    }
                    Yaz(app, b, o, new Kayit { ["durum"] = "sonuc_girildi" }, "Sonuçlar kilitlendi.");
                }));
            }
        }
        // The video archive link is added regardless of write access and opens filtered to this
        // session.
        dugmeler.Add(Ui.Buton("Video arşivi", "hayalet", "goz", () =>
            Gezgin.Sayfa("video-arsiv", new { oturum = o.Id })));

        return Ui.Kart(Ui.Dikey(10,
            engeller.Count == 0
                ? Ui.Uyari("Eksik yok: yoklama, sonuçlar, video ve beyan tamam.", "basari")
                : Ui.Uyari("Kilit öncesi eksikler: " + string.Join(" · ", engeller) + ".", "uyari"),
            Ui.Yatay(8, dugmeler.ToArray())), "Oturum sonu");
    }

    /// <summary>
    /// Saves changed session fields, announces both oturum and sonuc, shows the given message and
    /// rebuilds the page. On failure, none of the steps after the save run.
    /// </summary>
    private static void Yaz(Uygulama app, SayfaBaglami b, Kayit o, Kayit veri, string mesaj)
    {
        if (KayitIslemleri.Dene(app, () => app.Kaydet("oturum", veri, o.Id)))
        {
            KayitIslemleri.Duyur("oturum", 0);
            KayitIslemleri.Duyur("sonuc", 0);
            app.Bildir("basari", mesaj);
            b.Yenile();
        }
    }
}
