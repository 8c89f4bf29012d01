/*
 * Builds the session planning page: a weekly calendar of sessions, a banner for sessions whose MYK
 * notification deadline is close, and, once a session is selected, a candidate assignment card
 * beside a session detail card with staff suggestions. Ciz reads the target week and the selected
 * session from the page parameters and then assembles the elements the other methods return. Every
 * navigation and save action writes a parameter into the page context or saves a record, then
 * calls Yenile, so the page is redrawn from stored data rather than patched in place. Assigning
 * and removing candidates both save the session's complete item list again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;
namespace JaltaLio;
/// <summary>Oturum planlama, MYK bildirim takibi, aday atama ve tarafsız görevlendirme.</summary>
public static class OturumPlanlamaSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var bugun = Saat.Bugun;
        // A missing or unparseable "hafta" parameter falls back to today.
        var hedef = Tr.TarihCoz(b.Al("hafta")) ?? bugun;
        // Steps back by one less than the ISO day number to reach the week start; a day numbered 3
        // moves back two days.
        var pazartesi = hedef.AddDays(-(Tr.IsoGun(hedef) - 1)).Date;
        // A numeric "oturum" parameter takes priority; otherwise the page's own record id is used
        // when the page entity is "oturum", and 0 means no selection.
        var oturumId = Cevir.SayisalMi(b.Al("oturum")) ? Cevir.Tam(b.Al("oturum")) : (b.Varlik == "oturum" ? b.Id ?? 0 : 0);
        var o = oturumId > 0 ? app.Bul("oturum", oturumId) : null;
        // With a selected session and no explicit week, the calendar jumps to that session's week;
        // an explicit "hafta" always wins.
        if (o != null && b.Al("hafta") == null) { var od = Tr.TarihCoz(o.Metin("tarih")) ?? bugun; pazartesi = od.AddDays(-(Tr.IsoGun(od) - 1)).Date; }
        // Write actions need both the "oturum" write permission and the role check; this flag
        // gates every button and checkbox below.
        var yetkili = app.Kimlik.Izin("oturum", "yaz") && Br.RolMu(app, "belgelendirme_sorumlusu");
        // BildirimSeridi returns null when nothing is pending, so the first entry can be empty.
        var icerik = new List<UIElement> { BildirimSeridi(app) };
        // Previous and next shift the Monday by seven days; "Bu hafta" stores today, which the
        // Monday calculation normalises on redraw. After a new session is created, its id becomes
        // the selection.
        icerik.Add(Ui.Kart(Takvim(app, b, pazartesi, oturumId), $"Haftalık takvim — {Tr.TarihBicim(Br.T(pazartesi))} · {Tr.TarihBicim(Br.T(pazartesi.AddDays(6)))}", Ui.Yatay(6,
            Ui.Buton("Önceki", "hayalet", "geri", () => b.Parametre("hafta", Br.T(pazartesi.AddDays(-7))).Yenile()),
            Ui.Buton("Bu hafta", "hayalet", "takvim", () => b.Parametre("hafta", Br.T(bugun)).Yenile()),
            Ui.Buton("Sonraki", "hayalet", "ileri", () => b.Parametre("hafta", Br.T(pazartesi.AddDays(7))).Yenile()),
            yetkili ? Ui.Buton("Yeni oturum", "ana", "ekle", () => { var nid = Gezgin.YeniKayit("oturum"); if (nid != null) b.Parametre("oturum", nid.Value).Yenile(); }) : null)));
        // Without a selection, the lower area shows the backlog summary instead of the assignment
        // cards.
        if (o == null)
        {
            icerik.Add(Ui.Kart(BekleyenOzeti(app, b), "Oturum bekleyen onaylı başvurular", null, "Bir oturum seçin; adaylar yeterlilik, kurum ve tercih tarihine göre listelenir."));
        }
        else
        {
            var atama = AtamaKarti(app, b, o, yetkili);
            var bilgi = OturumKarti(app, b, o, yetkili);
            icerik.Add(Ui.Kolonlar(16, (atama, 1.15), (bilgi, 1)));
        }
        return new SayfaIcerigi(Ui.Dikey(16, icerik.ToArray()), "Oturum planlama ve tarafsız atama") { AltBaslik = o == null ? "Haftalık takvim, MYK bildirim süreleri ve atama" : $"{o.Metin("oturum_no")} · {app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id"))}" };
    }

    /// <summary>
    /// Lists at most six planned or approved sessions whose notification is still pending and whose
    /// deadline is no later than five days from today, earliest deadline first. Deadlines already
    /// past also match this filter.
    /// </summary>
    static UIElement BildirimSeridi(Uygulama app)
    {
        var bekleyenler = app.Listele("oturum", new Kosul { ["myk_bildirim_durumu"] = new[] { "bildirilecek", "degisiklik_bildirilecek" }, ["durum"] = new[] { "planlandi", "onaylandi" }, ["myk_bildirim_son_tarih <="] = Tr.TarihEkle(Tr.Bugun(), 5, "day") }, "myk_bildirim_son_tarih ASC", 6);
        if (bekleyenler.Count == 0) return null;
        var satirlar = bekleyenler.Select(o =>
        {
            // Counts working days from today to the deadline; a negative result means the deadline
            // has passed and 0 means today is the last day.
            var kalan = Br.IsGunuFarki(app, Tr.Bugun(), Br.M(o["myk_bildirim_son_tarih"]));
            return $"{o.Metin("oturum_no")} ({(kalan < 0 ? "süre geçti" : kalan == 0 ? "son gün bugün" : $"{Br.N(kalan)} iş günü")})";
        });
        // The banner becomes an error instead of a warning as soon as any listed deadline has
        // passed.
        return Ui.Uyari($"MYK sınav bildirimi bekleyen oturumlar: {string.Join(", ", satirlar)}. Bildirilmemiş oturum onaylanamaz.", bekleyenler.Any(o => Br.TarihGecti(o["myk_bildirim_son_tarih"])) ? "hata" : "uyari", "MYK bildirim süresi");
    }

    /// <summary>
    /// Runs one query for the whole Monday–Sunday range and then distributes the sessions into
    /// seven equal star-width columns.
    /// </summary>
    static UIElement Takvim(Uygulama app, SayfaBaglami b, DateTime pazartesi, long seciliId)
    {
        var grid = new Grid { MinWidth = 900 };
        var oturumlar = app.Listele("oturum", new Kosul { ["tarih >="] = Br.T(pazartesi), ["tarih <="] = Br.T(pazartesi.AddDays(6)) }, "tarih ASC, baslangic ASC");
        for (var i = 0; i < 7; i++)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var gun = pazartesi.AddDays(i);
            // The outer edges of the first and last columns get no margin, so the grid lines up
            // with the card.
            var sutun = new StackPanel { Margin = new Thickness(i == 0 ? 0 : 4, 0, i == 6 ? 0 : 4, 0) };
            var baslik = Ui.Yazi($"{Tr.GunAdi(i + 1)} {gun.Day.ToString(Br.Inv)} {Tr.AyAdi(gun.Month)}", false, 12.5, true);
            if (gun.Date == Saat.Bugun.Date) baslik.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");
            sutun.Children.Add(baslik);
            // Sessions are matched to a column by comparing the stored date text with the
            // formatted day, so both must use the same format.
            var bugunler = oturumlar.Where(o => o.Metin("tarih") == Br.T(gun)).ToList();
            if (bugunler.Count == 0) sutun.Children.Add(Ui.Ipucu("—"));
            foreach (var o in bugunler) sutun.Children.Add(OturumKutusu(app, b, o, o.Id == seciliId));
            Grid.SetColumn(sutun, i);
            grid.Children.Add(sutun);
        }
        // Each venue appears once in the footer hint, even when several sessions share it.
        var yerler = oturumlar.Select(o => o.Tam("sinav_yeri_id")).Distinct().Select(y => app.GorunumAdi("sinav_yeri", y)).ToList();
        return Ui.Dikey(8, Ui.YatayKaydirici(grid), Ui.Ipucu(oturumlar.Count == 0 ? "Bu hafta oturum yok." : "Sınav yerleri: " + string.Join(" · ", yerler) + ". Oturuma tıklayın: atama ve personel önerisi aşağıda açılır."));
    }

    static Border OturumKutusu(Uygulama app, SayfaBaglami b, Kayit o, bool secili)
    {
        // Colour precedence: cancelled is muted, closed or results-entered is green, and any other
        // status is amber while MYK notification is pending, otherwise accent.
        var fircaAdi = o.Metin("durum") switch { "iptal" => "MutedBrush", "kapandi" or "sonuc_girildi" => "OkBrush", _ => o.Metin("myk_bildirim_durumu") is "bildirilecek" or "degisiklik_bildirilecek" ? "WarnBrush" : "AccentBrush" };
        var icerik = new StackPanel();
        icerik.Children.Add(Ui.Yazi($"{o.Metin("baslangic")}–{o.Metin("bitis")} · {o.Metin("oturum_no")}", false, 11.5, true, false));
        icerik.Children.Add(Ui.Yazi(Tr.Kisalt(app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")), 30), false, 11.5));
        icerik.Children.Add(Ui.Yazi($"{Tr.Kisalt(app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id")), 28)} · {Br.N(o.Tam("katilimci_sayisi"))}/{Br.N(o.Tam("kapasite"))}", true, 11));
        // The thick left edge acts as a colour stripe; the other edges thicken from 1 to 2 only
        // for the selected session.
        var kutu = new Border { Child = icerik, Padding = new Thickness(8, 6, 8, 6), Margin = new Thickness(0, 6, 0, 0), CornerRadius = new CornerRadius(8), BorderThickness = new Thickness(3, secili ? 2 : 1, secili ? 2 : 1, secili ? 2 : 1), Cursor = System.Windows.Input.Cursors.Hand, ToolTip = $"{app.Goster("oturum", "durum", o["durum"])} · MYK: {app.Goster("oturum", "myk_bildirim_durumu", o["myk_bildirim_durumu"])}" };
        kutu.SetResourceReference(Border.BackgroundProperty, secili ? "CardAltBrush" : "CardBrush");
        kutu.SetResourceReference(Border.BorderBrushProperty, fircaAdi);
        if (o.Metin("durum") == "iptal") kutu.Opacity = .55;
        // A click only sets the selected session and redraws; the assignment and detail cards are
        // built on the next draw.
        kutu.MouseLeftButtonUp += (_, _) => b.Parametre("oturum", o.Id).Yenile();
        return kutu;
    }

    static UIElement BekleyenOzeti(Uygulama app, SayfaBaglami b)
    {
        // Yeterlilik bazında bekleyen adaylar.
        var satirlar = app.Db.Satirlar("SELECT b.`yeterlilik_id`, COUNT(*) AS `adet`, MIN(b.`tercih_tarih`) AS `ilk` FROM `basvuru` b WHERE b.`durum` = 'onaylandi' GROUP BY b.`yeterlilik_id` ORDER BY `adet` DESC");
        // The planned-session column runs one extra count query per row, covering planned or
        // approved sessions dated today or later.
        return Ui.Tablo(new[] { (TabloSutunu)"Yeterlilik", new TabloSutunu("Aday", true), new("En erken tercih", false), new("Planlı oturum", true) },
            satirlar.Select(s => new object?[] { app.GorunumAdi("yeterlilik", s.Tam("yeterlilik_id")), Br.N(s.Tam("adet")), Tr.TarihBicim(s["ilk"]), Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `yeterlilik_id` = ? AND `durum` IN ('planlandi','onaylandi') AND `tarih` >= ?", s.Tam("yeterlilik_id"), Tr.Bugun())) }).ToList(), bosMetin: "Oturum bekleyen onaylı başvuru yok.");
    }

    static UIElement AtamaKarti(Uygulama app, SayfaBaglami b, Kayit o, bool yetkili)
    {
        var kalemler = app.Kalemler("oturum", o.Id);
        // Ids of applications already in this session, used to keep them out of the candidate
        // list.
        var atanan = kalemler.Select(x => x.Tam("basvuru_id")).ToHashSet();
        // Uygun: oturum yeterliliğinde onaylı ya da başka oturuma atanmış, bu oturumda olmayan adaylar.
        var uygun = app.Listele("basvuru", new Kosul { ["yeterlilik_id"] = o.Tam("yeterlilik_id"), ["durum"] = new[] { "onaylandi", "oturuma_atandi" } }, "tercih_tarih ASC").Where(x => !atanan.Contains(x.Id)).ToList();
        var kap = Br.KapasiteHesapla(app, o, true);
        // Uses the smaller of the computed limit and the session capacity, but only when capacity
        // is positive: a limit of 20 with capacity 16 gives 16, while capacity 0 gives 20.
        var sinir = (int)Math.Min(kap.Sinir, o.Tam("kapasite") > 0 ? o.Tam("kapasite") : kap.Sinir);
        var sayac = Ui.Yazi("", false, 13, true);
        var secilen = new HashSet<long>();
        void Guncelle()
        {
            // Existing items plus current ticks; going over the limit only turns the counter red
            // and does not block assignment.
            var toplam = kalemler.Count + secilen.Count;
            sayac.Text = $"Kapasite: {Br.N(toplam)} / {Br.N(sinir)}" + (toplam > sinir ? " — aşılıyor" : "");
            sayac.SetResourceReference(TextBlock.ForegroundProperty, toplam > sinir ? "DangerBrush" : "TextBrush");
        }
        var satirlar = uygun.Select(x =>
        {
            // Ticking is possible only with write rights and while the session is planned or
            // approved.
            var cb = new CheckBox { IsEnabled = yetkili && o.Metin("durum") is "planlandi" or "onaylandi" };
            cb.Checked += (_, _) => { secilen.Add(x.Id); Guncelle(); };
            cb.Unchecked += (_, _) => { secilen.Remove(x.Id); Guncelle(); };
            return new object?[] { cb, Ui.IkiSatir(Br.AdayAdi(app, x.Tam("aday_id")), x.Metin("basvuru_no") + (x.Metin("durum") == "oturuma_atandi" ? " · başka oturumda" : "")), x.Tam("firma_id") > 0 ? app.GorunumAdi("firma", x.Tam("firma_id")) : "Bireysel", Tr.TarihBicim(x["tercih_tarih"]) };
        }).ToList();
        var tablo = Ui.Tablo(new[] { new TabloSutunu("", false, "34"), new TabloSutunu("Aday", false, "1.4*"), "Kurum", new("Tercih", false) }, satirlar, bosMetin: "Bu yeterlilikte oturum bekleyen onaylı başvuru yok.");
        var ata = Ui.Buton("Seçilenleri ata", "ana", "kullanici_ekle", () =>
        {
            // Saving with nothing ticked only shows a warning.
            if (secilen.Count == 0) { app.Bildir("uyari", "Atanacak başvuruyu seçin."); return; }
            // Starts from the existing items because the save replaces the session's whole item
            // list.
            var yeni = kalemler.ToList();
            var performans = Br.PerformansVar(o.Metin("bilesen"));
            // Forced to at least 1 so the station calculation never divides by zero.
            var istasyonSayisi = (int)Math.Max(1, app.Db.DegerTam("SELECT `performans_istasyon_sayisi` FROM `sinav_yeri` WHERE `id` = ?", o.Tam("sinav_yeri_id")));
            var sira = kalemler.Count;
            foreach (var id in secilen)
            {
                // Order numbers continue after the existing items. With performance components and
                // 3 stations, order numbers 1 to 5 get stations 1, 2, 3, 1, 2; without them the
                // station is null.
                sira++;
                yeni.Add(new Kayit
                {
                    ["basvuru_id"] = id,
                    ["aday_id"] = app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", id),
                    ["sira_no"] = sira,
                    ["istasyon_no"] = performans ? (sira - 1) % istasyonSayisi + 1 : null,
                    ["yoklama"] = "bekleniyor",
                });
            }
            // The log entry, both change announcements, the message and the redraw run only when
            // the save succeeds.
            if (KayitIslemleri.Dene(app, () => app.Kaydet("oturum", new Kayit(), o.Id, yeni)))
            {
                app.KayitEkle("toplu_atama", "oturum", o.Id, $"{o.Metin("oturum_no")}: {Br.N(secilen.Count)} aday atandı.");
                KayitIslemleri.Duyur("oturum");
                KayitIslemleri.Duyur("basvuru");
                app.Bildir("basari", $"{Br.N(secilen.Count)} aday oturuma atandı.");
                b.Yenile();
            }
        });
        ata.IsEnabled = yetkili;
        // Sets the counter once before any ticks, so the initial load and limit are visible.
        Guncelle();
        return Ui.Kart(Ui.Dikey(10, tablo, Ui.Yatay(12, sayac, ata), Ui.Ipucu(kap.Aciklama)), $"Oturum bekleyen başvurular — {app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id"))}");
    }

    static UIElement OturumKarti(Uygulama app, SayfaBaglami b, Kayit o, bool yetkili)
    {
        var kalemler = app.Kalemler("oturum", o.Id);
        // Removal is offered under the same rights and status rule as assignment.
        var duzenlenebilir = yetkili && o.Metin("durum") is "planlandi" or "onaylandi";
        var tablo = Ui.Tablo(new[] { new TabloSutunu("Sıra", false), (TabloSutunu)"Aday", new("İstasyon", false), new("", false) },
            kalemler.Select(x => new object?[] { Br.N(x.Tam("sira_no")), Br.AdayAdi(app, x.Tam("aday_id")), x.Tam("istasyon_no") > 0 ? Br.N(x.Tam("istasyon_no")) : "—", duzenlenebilir ? Ui.Buton("Çıkar", "hayalet", "sil", () =>
            {
                // Saves the list without this item; the remaining items keep their order and
                // station numbers unchanged.
                var kalan = kalemler.Where(y => y.Id != x.Id).ToList();
                if (KayitIslemleri.Dene(app, () => app.Kaydet("oturum", new Kayit(), o.Id, kalan))) { KayitIslemleri.Duyur("oturum"); b.Yenile(); }
            }) : null }).ToList(), bosMetin: "Henüz aday atanmadı.");
        var bilgi = Ui.Kart(Ui.Dikey(12,
            Ui.TanimListesi(
                ("Tarih", Tr.TarihBicim(o["tarih"]) + " " + o.Metin("baslangic") + "–" + o.Metin("bitis")),
                ("Yer", app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id"))),
                ("Bileşen", app.Goster("oturum", "bilesen", o["bilesen"])),
                ("Durum", Ui.SecimRozeti(app, "oturum", "durum", o["durum"])),
                ("MYK bildirimi", Ui.SecimRozeti(app, "oturum", "myk_bildirim_durumu", o["myk_bildirim_durumu"])),
                ("Son bildirim", Tr.TarihBicim(o["myk_bildirim_son_tarih"])),
                ("Tarafsızlık", Ui.SecimRozeti(app, "oturum", "tarafsizlik_kontrolu", o["tarafsizlik_kontrolu"])),
                ("Kurum içi", o.Tam("kurum_ici_firma_id") > 0 ? app.GorunumAdi("firma", o.Tam("kurum_ici_firma_id")) : "—")),
            tablo), o.Metin("oturum_no"),
            Ui.Yatay(6, Ui.Buton("Aç", "hayalet", "goz", () => Gezgin.Ac("oturum", o.Id)),
                Ui.Buton("Düzenle", "hayalet", "duzenle", () => { if (Gezgin.Duzenle("oturum", o.Id)) b.Yenile(); })));
        var oneriler = new List<UIElement>();
        // Builds one panel per staff duty field, showing the current holder and up to four other
        // suggestions.
        foreach (var alan in Br.Gorevler)
        {
            var oner = Br.PersonelOnerileri(app, o, alan);
            var mevcut = o.Tam(alan);
            var panel = new StackPanel();
            panel.Children.Add(Ui.Yazi(Br.GorevAdi(alan) + ": " + (mevcut > 0 ? Br.PersonelAdi(app, mevcut) : "atanmadı"), false, 12.5, true));
            foreach (var p in oner.Where(x => x.Personel.Id != mevcut).Take(4))
            {
                // Suitable people show their candidate load for the day and any rotation flag;
                // unsuitable ones list their blocking reasons instead.
                var neden = p.Uygun ? "uygun · o gün " + Br.N(p.GunlukYuk) + " aday" + (p.Rotasyon ? " · rotasyon uyarısı" : "") : string.Join(", ", p.Nedenler);
                // Green means suitable, yellow suitable with a rotation flag, grey unsuitable;
                // only suitable people get an Ata button, and only while the session is editable.
                var satir = Ui.ListeOgesi(p.Personel.Metin("ad_soyad"), neden, p.Uygun ? (p.Rotasyon ? "sari" : "yesil") : "gri", p.Uygun && duzenlenebilir ? Ui.Buton("Ata", "ikincil", null, () =>
                {
                    var veri = new Kayit { [alan] = p.Personel.Id };
                    // A rotation assignment fills the fixed justification only when none is stored
                    // yet; an existing justification is never overwritten.
                    if (p.Rotasyon && Br.M(o["rotasyon_gerekcesi"]).Length == 0) veri["rotasyon_gerekcesi"] = "Kurumun işyerindeki saha sınavında yeterlilikte yetkin başka uygun değerlendirici bulunmadığından görevlendirildi.";
                    // Saves only the duty field and possibly the justification; the item list is
                    // not passed.
                    if (KayitIslemleri.Dene(app, () => app.Kaydet("oturum", veri, o.Id))) { KayitIslemleri.Duyur("oturum"); b.Yenile(); }
                }) : null);
                // Unsuitable suggestions are dimmed, matching the hint text on the card.
                if (!p.Uygun) satir.Opacity = .6;
                panel.Children.Add(satir);
            }
            oneriler.Add(panel);
        }
        var tarafsizlik = Ui.Kart(Ui.Dikey(12, oneriler.ToArray()), "Personel önerisi", null, "Yetkinlik, taahhüt, saat çakışması, günlük yük, tarafsızlık ve rotasyon birlikte değerlendirilir; engelli kişi gerekçesiyle soluk görünür.");
        // The two print buttons produce documents for this session, and the last one opens the
        // exam-day page with the session id.
        var belge = Ui.Yatay(8, Ui.Buton("Tarafsızlık beyanı", "ikincil", "kalkan", () => Gezgin.Yazdir("oturum", o.Id, "tarafsizlik-beyani")),
            Ui.Buton("Görevlendirme yazısı", "ikincil", "pdf", () => Gezgin.Yazdir("oturum", o.Id, "gorevlendirme")),
            Ui.Buton("Sınav günü", "hayalet", "onay", () => Gezgin.Sayfa("sinav-gunu", new { oturum = o.Id })));
        return Ui.Dikey(16, bilgi, tarafsizlik, belge);
    }
}
