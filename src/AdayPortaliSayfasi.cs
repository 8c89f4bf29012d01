/*
 * Renders the portal page for candidates, institution representatives and staff. Ciz picks a view
 * from the user's role and the "sekme" page parameter, then hands off to AdayOzeti, Sihirbaz,
 * KurumOzeti or TopluYukleme. Write actions run their work through KayitIslemleri.Dene, and only
 * when it reports success do they announce the changed entities and call Yenile. Yenile renders
 * the page again through Ciz, using whatever parameters were set just before it. The bulk-import
 * report is kept in a static list so it outlives those re-renders.
 */
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Veri;

namespace JaltaLio;

/// <summary>
/// Aday / kurum temsilcisi portalı: aday kendi başvurusunu, evrak yüklemelerini, sınav
/// sonucunu, itirazlarını ve belgesini görür; kurum temsilcisi verdiği adayların durumunu
/// ve toplu başvurularını (şablon indir/yükle) takip eder. Personel aynı ekranı seçili
/// aday / kurum üzerinden simüle edebilir.
/// </summary>
public static class AdayPortaliSayfasi
{
    /// <summary>
    /// Entry point for the page. The role and the "sekme" parameter decide which branch runs.
    /// Candidates and representatives get a fixed two-tab view bound to their own record. Anyone
    /// else, or any user for whom Br.Sistem is true, falls through to the staff view, which can
    /// show any candidate or institution.
    /// </summary>
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        var rol = Br.Rol(app);
        // A missing tab parameter becomes an empty string, so the comparisons below never see
        // null. For staff, an empty tab counts as the summary tab.
        var sekme = b.Al("sekme") ?? string.Empty;

        // The candidate view comes from the user's linked candidate id, not from a page parameter.
        // A value of 0 means no link exists, and the page stops with a warning.
        if (!Br.Sistem(app) && rol == "aday")
        {
            var adayId = Br.KullaniciAdayi(app);
            if (adayId == 0)
                return Ui.Uyari("Kullanıcınız bir aday kartına bağlı değil; kuruluşla iletişime geçin.");
            // Any tab value other than "sihirbaz", including one left over from the staff view,
            // shows the summary.
            var sekmeler = Ui.Segment([("Başvurularım", sekme != "sihirbaz", () => b.Parametre("sekme", "ozet").Yenile()),
                ("Yeni başvuru", sekme == "sihirbaz", () => b.Parametre("sekme", "sihirbaz").Yenile())]);
            return new SayfaIcerigi(Ui.Dikey(16, sekmeler,
                    sekme == "sihirbaz" ? Sihirbaz(app, b, adayId) : AdayOzeti(app, adayId, b)),
                "Aday portalı")
            { AltBaslik = Br.AdayAdi(app, adayId) };
        }
        // Same pattern for representatives: their institution comes from the user link. Any tab
        // other than "kurum" shows the institution summary card.
        if (!Br.Sistem(app) && rol == "kurum_temsilcisi")
        {
            var firmaId = Br.KullaniciKurumu(app);
            if (firmaId == 0)
                return Ui.Uyari("Kullanıcınız bir kuruma bağlı değil; kuruluşla iletişime geçin.");
            var sekmeler = Ui.Segment([("Adaylarımız", sekme != "kurum", () => b.Parametre("sekme", "ozet").Yenile()),
                ("Toplu aday ve başvuru", sekme == "kurum", () => b.Parametre("sekme", "kurum").Yenile())]);
            return new SayfaIcerigi(Ui.Dikey(16, sekmeler,
                    sekme == "kurum" ? TopluYukleme(app, b, firmaId) : Ui.Kart(KurumOzeti(app, firmaId), "Kurum adayları")),
                "Kurum portalı")
            { AltBaslik = app.GorunumAdi("firma", firmaId) };
        }

        // Personel görünümü: kimi seçerse onu görür.
        var seciliAday = b.Al("aday").SayisalMi() ? b.Al("aday").Tam() : (b.Varlik == "aday" ? (b.Id ?? 0) : 0);
        var seciliFirma = b.Al("firma").SayisalMi() ? b.Al("firma").Tam() : 0;

        // These tab handlers write into Parametreler directly instead of resetting it. The "aday"
        // and "firma" selections therefore survive a tab switch.
        var gorunum = Ui.Segment([("Aday görünümü", sekme is "" or "ozet", () => { b.Parametreler["sekme"] = "ozet"; b.Yenile(); }),
            ("Başvuru sihirbazı", sekme == "sihirbaz", () => { b.Parametreler["sekme"] = "sihirbaz"; b.Yenile(); }),
            ("Kurum toplu yükleme", sekme == "kurum", () => { b.Parametreler["sekme"] = "kurum"; b.Yenile(); })]);

        UIElement govde;
        if (sekme == "sihirbaz")
        {
            // Staff open the wizard with candidate id 0. The identity fields stay editable, and
            // submitting looks the candidate up by TCKN or creates a new one.
            govde = Sihirbaz(app, b, 0);
        }
        else if (sekme == "kurum")
        {
            // The institution picker lists every institution by short name. Choosing a non-numeric
            // entry such as the placeholder changes nothing.
            var firmalar = app.Listele("firma", new Kosul(), "kisa_ad ASC");
            var firmaSecim = Ui.Secim("Kurum", firmalar.Select(f => new SecimOgesi(Br.N(f.Id), f.Metin("kisa_ad"))),
                seciliFirma > 0 ? Br.N(seciliFirma) : null, "Seçiniz…");
            firmaSecim.Width = 320; firmaSecim.HorizontalAlignment = HorizontalAlignment.Left;
            firmaSecim.Degisti += (_, _) =>
            {
                if (firmaSecim.SeciliDeger.SayisalMi()) b.Parametre("firma", firmaSecim.SeciliDeger.Tam()).Yenile();
            };
            govde = Ui.Dikey(16, firmaSecim, seciliFirma > 0 ? TopluYukleme(app, b, seciliFirma) : Ui.Bos("Toplu yükleme için kurum seçin.", "bina"));
        }
        else
        {
            // The candidate picker loads at most 400 candidates, ordered by first and last name.
            // Each entry's label combines name, surname and candidate number.
            var adaylar = app.Listele("aday", new Kosul(), "ad ASC, soyad ASC", 400);
            var adaySecim = Ui.AramaliSecim("Aday", adaylar.Select(a => new SecimOgesi(Br.N(a.Id),
                a.Metin("ad") + " " + a.Metin("soyad") + " · " + a.Metin("aday_no"))),
                seciliAday > 0 ? Br.N(seciliAday) : null, "Aramak için yazın…");
            adaySecim.Width = 380; adaySecim.HorizontalAlignment = HorizontalAlignment.Left;
            adaySecim.Degisti += (_, _) =>
            {
                if (adaySecim.SeciliDeger.SayisalMi()) b.Parametre("aday", adaySecim.SeciliDeger.Tam()).Yenile();
            };
            govde = Ui.Dikey(16, adaySecim, seciliAday > 0 ? AdayOzeti(app, seciliAday, b) : Ui.Bos("Adayın portalda gördüğü ekranı açmak için aday seçin.", "kullanici"));
        }

        return new SayfaIcerigi(Ui.Dikey(16, gorunum, govde), "Aday ve kurum portalı")
        { AltBaslik = "Adayın ve kurumun portalda gördüğü ekranlar, sihirbaz ve toplu yükleme" };
    }

    /// <summary>Zaman çizelgesinin adımları.</summary>
    static readonly (string Durum, string Etiket)[] Adimlar =
    [
        ("basvuru", "Başvuru"), ("evrak", "Evrak"), ("onay", "Onay"), ("oturum", "Oturum"),
        ("sinav", "Sınav"), ("sonuc", "Sonuç"), ("karar", "Karar"), ("belge", "Belge")
    ];

    /// <summary>
    /// Maps an application status to a timeline step index from 0 to 8. Index 8 lies past the last
    /// of the eight steps, so every badge counts as done. Both document statuses map to step 1, and
    /// any unknown status falls back to 0, as the first step would.
    /// </summary>
    static int AdimSirasi(string durum) => durum switch
    {
        "taslak" => 0, "evrak_bekliyor" or "evrak_tamam" => 1, "onaylandi" => 2, "oturuma_atandi" => 3,
        "sinava_girdi" => 4, "sonuclandi" => 5, "karar_verildi" => 6, "belge_talep_edildi" => 7,
        "tamamlandi" => 8, _ => 0
    };

    /// <summary>
    /// Example: "onaylandi" gives s = 2, so steps 1 and 2 are green, step 3 is blue and the rest
    /// are grey. The third Rozet argument is true for the first three badges. "iptal" also gives s
    /// = 0 but turns every badge grey.
    /// </summary>
    static UIElement ZamanCizelgesi(string durum)
    {
        var s = AdimSirasi(durum);
        var p = new WrapPanel();
        for (var i = 0; i < Adimlar.Length; i++)
        {
            var renk = durum == "iptal" ? "gri" : i < s ? "yesil" : i == s ? "mavi" : "gri";
            var rozet = Ui.Rozet((i + 1).ToString(Br.Inv) + " " + Adimlar[i].Etiket, renk, i <= s);
            rozet.Margin = new Thickness(0, 0, 6, 6);
            p.Children.Add(rozet);
        }
        return p;
    }

    /// <summary>
    /// Builds the candidate's own summary. A null b means the caller has no page to refresh. In
    /// that case the upload and "new application" buttons are left out, and the appeal button runs
    /// without a refresh.
    /// </summary>
    public static UIElement AdayOzeti(Uygulama app, long adayId, SayfaBaglami? b)
    {
        var aday = app.Bul("aday", adayId);
        if (aday is null)
            return Ui.Bos("Aday bulunamadı.", "kullanici");
        var govde = new List<UIElement>();

        // Lists the profile fields still missing. The photo and birth date count as missing when
        // their stored text is empty, and the video consent counts as missing when its flag is
        // false.
        var eksik = new List<string>();
        if (Br.M(aday["fotograf"]).Length == 0) eksik.Add("fotoğraf");
        if (Br.M(aday["dogum_tarihi"]).Length == 0) eksik.Add("doğum tarihi");
        if (!aday.Bool("video_acik_riza")) eksik.Add("video kaydı açık rızası");
        if (eksik.Count > 0)
            govde.Add(Ui.Uyari("Kimlik kartınızda eksik: " + string.Join(", ", eksik) + "."));
        // The photo button appears only while no photo is stored. Once an upload succeeds, the
        // refresh removes it.
        if (b is not null && Br.M(aday["fotograf"]).Length == 0)
            govde.Add(Ui.Buton("Fotoğraf yükle", "ikincil", "resim", () =>
            {
                var dosya = Ileti.DosyaSec("Fotoğraf (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png");
                if (dosya is null) return;
                if (KayitIslemleri.Dene(app, () =>
                {
                    var yol = app.DosyaKaydet(dosya, "aday", true);
                    // The photo path is saved under SistemOlarak, so the candidate user does not
                    // need write rights on the candidate entity.
                    app.Kimlik.SistemOlarak(() => app.Kaydet("aday", new Kayit
                    {
                        ["fotograf"] = yol
                    }, adayId));
                }))
                {
                    KayitIslemleri.Duyur("aday");
                    b.Yenile();
                }
            }));

        // Only the 10 most recent applications are shown, newest first. Each one becomes its own
        // card below.
        var basvurular = app.Listele("basvuru", new Kosul { ["aday_id"] = adayId }, "basvuru_tarihi DESC", 10);
        if (basvurular.Count == 0)
            govde.Add(Ui.Bos("Henüz başvurunuz yok.", "belge", b is null ? null : Ui.Buton("Yeni başvuru", "ana", "ekle", () => b.Parametre("sekme", "sihirbaz").Yenile())));

        foreach (var bv in basvurular)
        {
            var icerik = new List<UIElement> { ZamanCizelgesi(bv.Metin("durum")) };
            var evraklar = app.Kalemler("basvuru", bv.Id).Select(e =>
            {
                // The document type code is shown through Br.EvrakAdlari. A code with no entry
                // there is displayed as the raw code.
                var etiket = Br.EvrakAdlari.TryGetValue(e.Metin("evrak_turu"), out var tr) ? tr : e.Metin("evrak_turu");
                // For a rejected document, the note column shows the rejection reason. Otherwise
                // it shows the validity end date if one is set, and is empty if not.
                var aciklama = e.Metin("durum") == "reddedildi" ? e.Metin("red_gerekcesi")
                    : Br.M(e["gecerlilik_bitis"]).Length > 0 ? "Geçerlilik " + Tr.TarihBicim(e["gecerlilik_bitis"]) : string.Empty;
                // The upload button appears only for documents that are pending or rejected, and
                // only while the application is still a draft or at the document stage. Here `is
                // ... or ...` binds before `&&`, so each `or` list tests a single value.
                var yukle = b is not null && e.Metin("durum") is "bekliyor" or "reddedildi"
                    && bv.Metin("durum") is "taslak" or "evrak_bekliyor" or "evrak_tamam"
                    ? Ui.Buton("Yükle", "hayalet", "yukle", () => EvrakYukle(app, b, bv, e.Id)) : null;
                return new object[] { etiket, Ui.SecimRozeti(app, "basvuru_evrak", "durum", e["durum"]), aciklama, yukle };
            }).ToList();
            icerik.Add(Ui.Tablo(new TabloSutunu[] { "Evrak", new("Durum", false, "Auto", 0, false), "Açıklama", new(string.Empty, false, "Auto", 0, false) }, evraklar, null, null, "Evrak listesi yok."));

            // Sınav ve sonuç
            var oturum = app.Db.Satir(
                "SELECT o.* FROM `oturum` o JOIN `oturum_aday` oa ON oa.`oturum_id` = o.`id` " +
                "WHERE oa.`basvuru_id` = ? AND o.`durum` <> 'iptal' ORDER BY o.`tarih` DESC LIMIT 1", bv.Id);
            // The session shown is the latest one by date among the sessions this application is
            // assigned to. Cancelled sessions are ignored. The entry-pass button further down also
            // depends on such a session existing.
            if (oturum is not null)
                icerik.Add(Ui.Uyari("Sınav: " + Tr.TarihUzun(oturum["tarih"], true) + " " + oturum.Metin("baslangic") + " · " + app.GorunumAdi("sinav_yeri", oturum.Tam("sinav_yeri_id")), "bilgi"));
            // Results are listed in exam-date order. A null percentage score is shown as a dash.
            var sonuclar = app.Listele("sonuc", new Kosul { ["basvuru_id"] = bv.Id }, "sinav_tarihi ASC");
            if (sonuclar.Count > 0)
                icerik.Add(Ui.Tablo(new TabloSutunu[] { "Birim", new("Bileşen", false, "Auto", 0, false), new("Puan", true, "Auto", 0, false), new("Sonuç", false, "Auto", 0, false) },
                    sonuclar.Select(s => new object[]
                    {
                        app.GorunumAdi("birim", s.Tam("birim_id")), s.Metin("bilesen"),
                        s.OndalikVeyaNull("puan_yuzde") is { } p ? Br.Yuzde(p) : "—",
                        BrArayuz.Sonuc(app, s["sonuc"])
                    }).ToList(), null, null, "Kayıt bulunamadı."));

            // Belge
            var belge = app.Listele("belge", new Kosul { ["basvuru_id"] = bv.Id }, "id DESC", 1).FirstOrDefault();
            // Only the newest certificate row, by id, is shown. When it has no certificate number
            // yet, the line reads as "requested" instead of showing number and validity.
            if (belge is not null)
                icerik.Add(Ui.Uyari("Belge: " + (Br.M(belge["myk_belge_no"]).Length > 0
                    ? belge.Metin("myk_belge_no") + " · geçerlilik " + Tr.TarihBicim(belge["gecerlilik_bitis"])
                    : "MYK'dan talep edildi") + " · " + app.Goster("belge", "basim_durumu", belge["basim_durumu"]) + " · "
                    + app.Goster("belge", "teslim_sekli", belge["teslim_sekli"]), "basari"));

            var ekBtn = new List<UIElement>();
            if (oturum is not null) ekBtn.Add(Ui.Buton("Giriş belgesi", "ikincil", "pdf", () => Gezgin.Yazdir("basvuru", bv.Id, "giris-belgesi")));
            ekBtn.Add(Ui.Buton("Başvuru formu", "hayalet", "pdf", () => Gezgin.Yazdir("basvuru", bv.Id, "basvuru-formu")));
            // The appeal button appears only when at least one result is locked and the user has
            // write permission on appeals. The page refreshes only when the new-record dialog
            // returns a record.
            if (sonuclar.Any(s => s.Bool("kilitli")) && app.Kimlik.Izin("itiraz", "yaz"))
                ekBtn.Add(Ui.Buton("İtiraz et", "hayalet", "uyari", () =>
                {
                    if (Gezgin.YeniKayit("itiraz", new { tur = "itiraz", basvuran_tur = "aday", konu = "sinav_sonucu", aday_id = adayId, basvuru_id = bv.Id }) is not null)
                        b?.Yenile();
                }));
            icerik.Add(Ui.Yatay(8, ekBtn.ToArray()));
            govde.Add(Ui.Kart(Ui.Dikey(10, icerik.ToArray()), bv.Metin("basvuru_no") + " · " + app.GorunumAdi("yeterlilik", bv.Tam("yeterlilik_id")),
                Ui.SecimRozeti(app, "basvuru", "durum", bv["durum"])));
        }
        return Ui.Dikey(14, govde.ToArray());
    }

    /// <summary>
    /// Uploads a file for one document line of an application. The application is saved together
    /// with its full item list, so every other line is sent back as it was loaded.
    /// </summary>
    static void EvrakYukle(Uygulama app, SayfaBaglami b, Kayit bv, long evrakId)
    {
        var dosya = Ileti.DosyaSec("Belge (*.pdf;*.jpg;*.jpeg;*.png)|*.pdf;*.jpg;*.jpeg;*.png");
        if (dosya is null) return;
        if (KayitIslemleri.Dene(app, () =>
        {
            var yol = app.DosyaKaydet(dosya, "evrak", false);
            // Only the matching line is replaced, by a copy merged with the new file path and
            // status "yuklendi". The rejection reason is cleared so an earlier rejection no longer
            // shows. The other records are passed through as they are.
            var kalemler = app.Kalemler("basvuru", bv.Id).Select(e => e.Id != evrakId ? e
                : e.Kopya().Birlestir(new Kayit { ["dosya"] = yol, ["durum"] = "yuklendi", ["red_gerekcesi"] = null })).ToList();
            // An empty header record is passed, so the call carries only the item list and no
            // application header fields.
            app.Kaydet("basvuru", new Kayit(), bv.Id, kalemler);
        }))
        {
            KayitIslemleri.Duyur("basvuru");
            app.Bildir("basari", "Evrak yüklendi; ofis kontrolünden sonra onaylanacak.");
            b.Yenile();
        }
    }

    /// <summary>
    /// Builds the institution dashboard: four statistics, the 40 most recent applications and a
    /// consent note. It is used by both the representative view and the bulk-upload screen.
    /// </summary>
    public static UIElement KurumOzeti(Uygulama app, long firmaId)
    {
        // Only the third and fourth values of the balance tuple are used: total balance and
        // overdue amount. An overdue amount above 0 turns the balance tile red and adds a
        // subtitle.
        var (_, _, toplam, gecmis) = Br.KurumBakiye(app, firmaId);
        // Sınav sonucu kurum tarafından yalnız aday izin vermişse görülür.
        var basvurular = app.Db.Satirlar(
            "SELECT b.`id`, b.`basvuru_no`, b.`durum`, b.`evrak_durumu`, b.`yeterlilik_id`, " +
            "a.`ad`, a.`soyad`, a.`firma_ile_sonuc_paylasim`, a.`id` AS `aday` " +
            "FROM `basvuru` b JOIN `aday` a ON a.`id` = b.`aday_id` WHERE b.`firma_id` = ? " +
            "ORDER BY b.`basvuru_tarihi` DESC LIMIT 40", firmaId);
        var tablo = basvurular.Select(r =>
        {
            // The result column stays "Rıza yok" unless the candidate's consent flag is exactly 1.
            // Only then is the latest decision, by id, looked up, and a dash shown when there is
            // none.
            object sonuc = "Rıza yok";
            if (r.Tam("firma_ile_sonuc_paylasim") == 1)
            {
                var karar = app.Db.DegerMetin(
                    "SELECT `karar` FROM `karar` WHERE `basvuru_id` = ? ORDER BY `id` DESC LIMIT 1",
                    r.Id);
                sonuc = karar is null ? "—" : Ui.SecimRozeti(app, "karar", "karar", karar);
            }
            return new object[]
            {
                r.Metin("ad") + " " + r.Metin("soyad"),
                Tr.Kisalt(app.GorunumAdi("yeterlilik", r.Tam("yeterlilik_id")), 30),
                Ui.SecimRozeti(app, "basvuru", "evrak_durumu", r["evrak_durumu"]),
                Ui.SecimRozeti(app, "basvuru", "durum", r["durum"]),
                sonuc
            };
        }).ToList();
        return Ui.Dikey(12,
            Ui.DengeliIzgara(new UIElement[]
                {
                    Ui.Istatistik("Aday", Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `aday` WHERE `firma_id` = ?", firmaId)), "kullanicilar", "mavi"),
                    Ui.Istatistik("Açık başvuru", Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `basvuru` WHERE `firma_id` = ? AND COALESCE(`durum`, '') NOT IN ('tamamlandi','iptal')", firmaId)), "belge", "mor"),
                    Ui.Istatistik("Evrak eksik", Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `basvuru` WHERE `firma_id` = ? AND COALESCE(`evrak_durumu`, '') <> 'tamam' AND `durum` IN ('evrak_bekliyor','taslak')", firmaId)), "uyari", "sari"),
                    Ui.Istatistik("Bakiye", Tr.ParaBicim(toplam, "₺"), "para", gecmis > 0 ? "kirmizi" : "gri",
                        gecmis > 0 ? Tr.ParaBicim(gecmis, "₺") + " vadesi geçti" : null)
                }, 4, 12, 160),
            Ui.Tablo(new TabloSutunu[]
                {
                    "Aday", "Yeterlilik", new("Evrak", false, "Auto", 0, false),
                    new("Durum", false, "Auto", 0, false), new("Sonuç", false, "Auto", 0, false)
                }, tablo, null, null, "Kurumun başvurusu yok.", true, null, true),
            Ui.Ipucu("Sınav sonucu yalnızca adayın sonucunu kurumla paylaşmaya açık rıza verdiği başvurularda görünür (KVKK)."));
    }

    /// <summary>
    /// Column names for both the downloaded template and the import. The import matches headers by
    /// their normalized name, so an uploaded file may order its columns differently.
    /// </summary>
    static readonly string[] SablonBasliklari =
        ["Ad", "Soyad", "TC kimlik no", "Doğum tarihi", "Telefon", "E-posta", "UY kodu", "Birimler", "Tercih tarihi", "Teşvik talebi"];

    /// <summary>Son yüklemenin sonuç satırları (satır, aday, sonuç, açıklama) — sayfa yenilenince korunur.</summary>
    static List<object[]> _sonYukleme = [];

    /// <summary>
    /// Toplu aday ve başvuru: Excel şablonu indir, doldur, yükle. Her satır bir aday ve bir
    /// başvurudur; kayıtlı TCKN varsa aday kartı kullanılır (aynı TCKN iki kez eklenmez), yeni
    /// aday kurum adına kaydolur. Satır satır sınanır; hatalı satırlar aktarılmaz ve raporlanır.
    /// </summary>
    static UIElement TopluYukleme(Uygulama app, SayfaBaglami b, long firmaId)
    {
        // A missing institution record still renders. The explanatory text then falls back to the
        // word "kurum".
        var firma = app.Bul("firma", firmaId);
        var son = _sonYukleme;
        return Ui.Dikey(16,
            Ui.Kart(Ui.Dikey(10,
                Ui.Yazi("Şablondaki her satır bir aday ve başvurudur. Kayıtlı TCKN varsa aday kartı kullanılır; yeni aday " +
                    (firma?.Metin("kisa_ad") ?? "kurum") + " adına açılır. Başvuruya zorunlu evrak listesi eklenir; evraklar portaldan ya da ofisten yüklenir.", false, 13, false, true),
                Ui.Yatay(8,
                    Ui.Buton("Şablonu indir", "ikincil", "indir", () => DisaAktar.Tablo(app, "toplu-aday-sablonu", "Adaylar", SablonBasliklari,
                        [new object[] { "Deniz", "ÖRNEK", "10000000146", "1990-04-12", "0532 000 00 00", "ornek@firma.example", "11UY0011-3", string.Empty, Br.T(Saat.Bugun.AddDays(30)), "Evet" }])),
                    Ui.Buton("Dosya seç ve yükle", "ana", "yukle", () =>
                    {
                        var dosya = Ileti.DosyaSec("Excel / CSV (*.xlsx;*.csv)|*.xlsx;*.csv");
                        if (dosya is null) return;
                        var sonuc = new List<object[]>();
                        // TopluYukle reports its own row errors in its return value. Only an
                        // exception escaping it makes Dene fail, in which case the previous report
                        // is kept and nothing is refreshed.
                        if (KayitIslemleri.Dene(app, () => sonuc = TopluYukle(app, firmaId, dosya)))
                        {
                            _sonYukleme = sonuc;
                            // The import may create both candidates and applications, so both
                            // entities are announced before the refresh.
                            KayitIslemleri.Duyur("aday");
                            KayitIslemleri.Duyur("basvuru");
                            b.Yenile();
                        }
                    }))),
                "Excel ile toplu aday ve başvuru", null, "Sütunlar: " + string.Join(", ", SablonBasliklari)),
            son.Count > 0
                ? Ui.Kart(Ui.Tablo(new TabloSutunu[] { new("Satır", false, "Auto", 0, false), "Aday", new("Sonuç", false, "Auto", 0, false), new("Açıklama", false, "2*", 0, false) },
                        son.Select(r => new object[] { r[0], r[1], Ui.Rozet(r[2].Metin(), r[2].Metin() == "Eklendi" ? "yesil" : "kirmizi", true), r[3] }).ToList(),
                        null, null, "Kayıt bulunamadı."),
                    "Son yükleme", null, "Hatalı satırları dosyada düzeltip yalnız onları yeniden yükleyin.")
                : null,
            Ui.Kart(KurumOzeti(app, firmaId), "Kurum adayları"));
    }

    /// <summary>
    /// Excel/CSV'den toplu aday ve başvuru alır. Her satır sınanır; hatalı satır aktarılmaz ve
    /// (sıra, aday, "Hatalı", neden) olarak raporlanır — askıya alınmış kayıt yok. Aynı TCKN'li
    /// aday iki kez eklenmez. Geri dönüş: sonuç tablosu.
    /// </summary>
    public static List<object[]> TopluYukle(Uygulama app, long firmaId, string dosya)
    {
        // The header row is read separately from the data rows. Missing optional columns get index
        // -1, which H below treats as an empty cell.
        var (basliklar, satirlar) = ExcelHizmeti.DosyaOku(dosya);
        var idx = SablonBasliklari.ToDictionary(x => x, x => basliklar.FindIndex(
            h => string.Equals(ExcelHizmeti.Normallestir(h), ExcelHizmeti.Normallestir(x), StringComparison.Ordinal)));
        // Only these four columns are required. Without them no row could be placed, so the whole
        // file is rejected before any write.
        if (idx["Ad"] < 0 || idx["Soyad"] < 0 || idx["TC kimlik no"] < 0 || idx["UY kodu"] < 0)
            throw new Hata("Dosya şablona uymuyor: Ad, Soyad, TC kimlik no ve UY kodu sütunları gerekli.");
        var sonuc = new List<object[]>();
        var ok = 0;
        // The whole import runs inside app.Db.Islem. The log entry and the notification are
        // written only after it returns.
        app.Db.Islem(() =>
        {
            // The counter starts at 1 and is raised before each row is handled. The first data row
            // is reported as 2, matching its spreadsheet row under the header. Skipped rows still
            // raise it, so the numbering stays aligned.
            var sira = 1;
            foreach (var s in satirlar)
            {
                sira++;
                // Reads a trimmed cell by column name. A missing column, a short row or a null
                // cell all give an empty string.
                string H(string ad) => idx[ad] >= 0 && idx[ad] < s.Length ? (s[idx[ad]] ?? string.Empty).Trim() : string.Empty;
                // A row with neither a first name nor a TCKN counts as blank. It is skipped
                // without appearing in the report.
                if (H("Ad").Length == 0 && H("TC kimlik no").Length == 0) continue;
                var aday = H("Ad") + " " + H("Soyad");
                try
                {
                    // Each row's writes run in their own KayitNoktasi inside the outer
                    // transaction. A Hata thrown here is caught below and reported against this
                    // row, and the loop continues with the next one.
                    app.Db.KayitNoktasi(() =>
                    {
                        // The UY code is upper-cased first. Among active qualifications with that
                        // code, the highest revision number is taken, and 0 means none was found.
                        var uyId = app.Db.DegerTam(
                            "SELECT `id` FROM `yeterlilik` WHERE `uy_kodu` = ? AND `aktif` = 1 ORDER BY `revizyon_no` DESC LIMIT 1",
                            Tr.TrBuyuk(H("UY kodu")));
                        if (uyId == 0) throw new Hata("UY kodu bulunamadı ya da başvuruya kapalı: " + H("UY kodu"));
                        // A candidate already stored with this TCKN is reused as is, with no
                        // fields updated. Only an unknown TCKN creates a new candidate tied to
                        // this institution.
                        var adayId = app.Db.DegerTam("SELECT `id` FROM `aday` WHERE `tckn` = ?", H("TC kimlik no"));
                        if (adayId == 0)
                            adayId = app.Kaydet("aday", new Kayit
                            {
                                ["ad"] = H("Ad"), ["soyad"] = H("Soyad"), ["uyruk"] = "tc",
                                ["tckn"] = H("TC kimlik no"), ["dogum_tarihi"] = H("Doğum tarihi").Length > 0 ? H("Doğum tarihi") : null,
                                ["telefon"] = H("Telefon"), ["eposta"] = H("E-posta").Length > 0 ? H("E-posta") : null,
                                ["firma_id"] = firmaId, ["kaynak"] = "kurum_toplu"
                            }, null, null, KaydetSecenek.SessizSecenek);
                        // A non-empty units cell makes the scope "birim" and stores the text as
                        // the chosen units. An empty cell means the full qualification.
                        var birimler = H("Birimler");
                        app.Kaydet("basvuru", new Kayit
                        {
                            ["aday_id"] = adayId, ["yeterlilik_id"] = uyId, ["basvuru_tarihi"] = Tr.Bugun(),
                            ["basvuru_turu"] = "ilk_belge", ["kanal"] = "kurum_toplu", ["firma_id"] = firmaId,
                            ["kapsam"] = birimler.Length > 0 ? "birim" : "tam",
                            ["secilen_birimler"] = birimler.Length > 0 ? birimler : null,
                            ["tercih_tarih"] = H("Tercih tarihi").Length > 0 ? H("Tercih tarihi") : null,
                            ["tesvik_talep"] = Tr.TrKucuk(H("Teşvik talebi")) is "evet" or "e" or "1" ? 1 : 0,
                            ["on_kosul_beyan"] = 1, ["durum"] = "evrak_bekliyor"
                        }, null, null, KaydetSecenek.SessizSecenek);
                    });
                    ok++;
                    sonuc.Add([Br.N(sira), aday, "Eklendi", string.Empty]);
                }
                catch (Hata h)
                {
                    // For a validation error, every field message is joined with " · ". Any other
                    // Hata contributes just its message.
                    var neden = h is DogrulamaHatasi vh && vh.Hatalar.Count > 0
                        ? string.Join(" · ", vh.Hatalar.Values) : h.Message;
                    sonuc.Add([Br.N(sira), aday, "Hatalı", neden]);
                }
            }
        });
        // The log line and the notification both state the failed row count as the report size
        // minus the successes. Skipped blank rows are not counted in either.
        app.KayitEkle("toplu_aday", "firma", firmaId,
            app.GorunumAdi("firma", firmaId) + ": " + Br.N(ok) + " aday / başvuru yüklendi, " +
            Br.N(sonuc.Count - ok) + " satır hatalı (" + Path.GetFileName(dosya) + ").");
        app.Bildir(ok > 0 ? "basari" : "uyari", Br.N(ok) + " satır yüklendi, " + Br.N(sonuc.Count - ok) + " satır hatalı.");
        return sonuc;
    }

    /// <summary>Aday başvuru sihirbazı.</summary>
    static UIElement Sihirbaz(Uygulama app, SayfaBaglami b, long adayId)
    {
        // A positive id loads the candidate, fills the identity and contact fields, and locks
        // name, surname, TCKN and birth date. With 0 everything starts empty and editable.
        var aday = adayId > 0 ? app.Bul("aday", adayId) : null;
        // Only active qualifications whose authorization status is "yetkili" are offered.
        var yet = Ui.Secim("Ulusal yeterlilik", app.Listele("yeterlilik", new Kosul { ["aktif"] = 1, ["yetki_durumu"] = "yetkili" }, "ad ASC")
            .Select(y => new SecimOgesi(Br.N(y.Id), y.Metin("uy_kodu") + " " + y.Metin("ad") + " (" + app.Goster("yeterlilik", "seviye", y["seviye"]) + ")")),
            null, "Yeterlilik seçin", true);
        var kapsam = Ui.Secim("Kapsam", [new SecimOgesi("tam", "Tam yeterlilik"), new("birim", "Seçilen birimler")], "tam");
        var birimler = Ui.Metin("Birimler (kısa kod)", null, "A1, B2");
        var ad = Ui.Metin("Ad", aday?.Metin("ad"), null, true);
        var soyad = Ui.Metin("Soyad", aday?.Metin("soyad"), null, true);
        var tckn = Ui.Metin("TC kimlik no", aday?.Metin("tckn"), "11 hane", true, null, null, 11);
        var dogum = Ui.Tarih("Doğum tarihi", aday is null ? null : Tr.TarihCoz(aday.Metin("dogum_tarihi")), true);
        var tel = Ui.Metin("Telefon", aday?.Metin("telefon"));
        var eposta = Ui.Metin("E-posta", aday?.Metin("eposta"));
        if (aday is not null)
            foreach (var alan in new UIElement[] { ad, soyad, tckn, dogum })
                alan.IsEnabled = false;
        var onKosul = Ui.OnayKutusu("Yeterliliğin ön koşullarını sağlıyorum (yaş, eğitim, İSG eğitimi vb.)", false,
            "Ön koşul evraklarını sonraki adımda yükleyeceğim.");
        // KVKK starts checked when the candidate already has a KVKK acknowledgement time. The two
        // consent boxes start from the stored flags.
        var kvkk = Ui.OnayKutusu("KVKK aydınlatma metnini okudum", aday is not null && Br.M(aday["kvkk_aydinlatma_zamani"]).Length > 0,
            "Kimlik, fotoğraf ve sınav kayıtlarımın belgelendirme amacıyla işlenmesi.");
        var video = Ui.OnayKutusu("Performans sınavının video kaydına açık rıza veriyorum", aday?.Bool("video_acik_riza") == true);
        var paylas = Ui.OnayKutusu("Sonucumun işverenimle / kurumumla paylaşılmasına rıza veriyorum", aday?.Bool("firma_ile_sonuc_paylasim") == true);
        var tesvik = Ui.OnayKutusu("İşsizlik Sigortası Fonu sınav ücreti desteğinden (teşvik) yararlanmak istiyorum", false,
            "Uygunluk; yeterlilik, ilk sınav ve uyruk koşullarına göre değerlendirilir.");
        var yerler = app.Listele("sinav_yeri", new Kosul { ["aktif"] = 1 }, "ad ASC");
        var yer = Ui.Secim("Tercih edilen sınav yeri", yerler.Select(y => new SecimOgesi(Br.N(y.Id), y.Metin("ad") + " (" + y.Metin("il") + ")")), null, "Fark etmez");
        var tarih = Ui.Tarih("Tercih edilen tarih", Saat.Bugun.AddDays(30));
        var ucret = Ui.Yazi("Yeterlilik seçince ücret burada görünür.", true, 13, false, true);

        yet.Degisti += (_, _) => UcretGoster();
        kapsam.Degisti += (_, _) => UcretGoster();
        birimler.Degisti += (_, _) => UcretGoster();
        // Recomputes the fee text whenever qualification, scope or units change. It does nothing
        // until a numeric qualification is selected and found.
        void UcretGoster()
        {
            if (!yet.SeciliDeger.SayisalMi()) return;
            var u = app.Bul("yeterlilik", yet.SeciliDeger.Tam());
            if (u is null) return;
            var bz = Br.Birimler(app, u.Id);
            var kod = Br.Kodlar(birimler.Deger);
            // With scope "birim", the fee is the sum of unit fees whose upper-cased short code is
            // among the entered codes. Otherwise it is the full-exam fee.
            var bedel = kapsam.SeciliDeger == "birim"
                ? bz.Where(x => kod.Contains(Tr.TrBuyuk(x.Metin("kisa_kod")))).Sum(x => x.Ondalik("birim_ucreti"))
                : u.Ondalik("sinav_ucreti_tam");
            // The VAT rate is the qualification's own when not null, otherwise the sector setting,
            // which defaults to 20. Example: a 1000 fee at 20% gives VAT 200.00 and a total of
            // 1200.
            var kdv = Br.Yuvarla(bedel * Cevir.Ondalik(u["kdv_orani"] ?? app.SektorAyarOndalik("kdv_orani", 20)) / 100m, 2);
            var belge = u.Ondalik("belge_masrafi");
            ucret.Text = "Sınav ücreti " + Tr.ParaBicim(bedel, "₺") + " + KDV " + Tr.ParaBicim(kdv, "₺") + " = " + Tr.ParaBicim(bedel + kdv, "₺")
                + " · belge masrafı " + Tr.ParaBicim(belge, "₺") + (u.Bool("tesvik_kapsaminda") ? " · teşvik kapsamında (azami " + Tr.ParaBicim(u.Ondalik("tesvik_azami_tutar"), "₺") + ")" : " · teşvik kapsamında değil")
                + " · birimler: " + string.Join(", ", bz.Select(x => x.Metin("kisa_kod") + " " + Tr.Kisalt(x.Metin("ad"), 26)));
        }

        var gonder = Ui.Buton("Başvuruyu gönder", "ana", "gonder", () =>
        {
            // A qualification and the KVKK box are the only checks made here. Any other validation
            // comes from the save calls inside Dene.
            if (!yet.SeciliDeger.SayisalMi()) { app.Bildir("hata", "Yeterlilik seçin."); return; }
            if (!kvkk.Deger) { app.Bildir("hata", "KVKK aydınlatma metnini okuduğunuzu onaylayın."); return; }
            var yeni = 0L;
            if (!KayitIslemleri.Dene(app, () => app.Db.Islem(() =>
            {
                var id = adayId;
                // Only a candidate user on their own record counts as the candidate. Their writes
                // run under SistemOlarak, and the channel is recorded as "portal" instead of
                // "ofis".
                var adayKendisi = adayId > 0 && Br.Rol(app) == "aday";
                var kayitli = false;
                // With no candidate given, an existing candidate is looked up by TCKN. kayitli is
                // true only when that lookup succeeds; otherwise a new candidate is created with
                // the form values.
                if (id == 0)
                {
                    id = app.Db.DegerTam("SELECT `id` FROM `aday` WHERE `tckn` = ?", Br.M(tckn.Deger));
                    kayitli = id > 0;
                    if (id == 0)
                        id = app.Kaydet("aday", new Kayit
                        {
                            ["ad"] = ad.Deger, ["soyad"] = soyad.Deger, ["uyruk"] = "tc", ["tckn"] = Br.M(tckn.Deger),
                            ["dogum_tarihi"] = dogum.Deger, ["telefon"] = tel.Deger, ["eposta"] = eposta.Deger,
                            ["kaynak"] = "ofis",
                            ["kvkk_aydinlatma_zamani"] = Tr.Simdi(), ["video_acik_riza"] = video.Deger ? 1 : 0,
                            ["firma_ile_sonuc_paylasim"] = paylas.Deger ? 1 : 0
                        });
                }
                var rizalar = new Kayit
                {
                    ["video_acik_riza"] = video.Deger ? 1 : 0,
                    ["firma_ile_sonuc_paylasim"] = paylas.Deger ? 1 : 0,
                    ["telefon"] = tel.Deger, ["eposta"] = eposta.Deger
                };
                // TCKN ile bulunan kayıtlı adayda boş bırakılan iletişim ve işaretlenmemiş rıza alanı kayıttakini silmez.
                if (kayitli)
                    foreach (var alan in rizalar.Alanlar.ToList())
                        if (Cevir.Bos(rizalar[alan]) || Equals(rizalar[alan], 0)) rizalar.Cikar(alan);
                var kvkkZamani = app.Db.DegerMetin("SELECT `kvkk_aydinlatma_zamani` FROM `aday` WHERE `id` = ?", id);
                // The KVKK time is set only when none is stored, so an earlier acknowledgement
                // time is kept.
                if (kvkkZamani is null or "")
                    rizalar["kvkk_aydinlatma_zamani"] = Tr.Simdi();
                if (adayKendisi)
                    app.Kimlik.SistemOlarak(() => app.Kaydet("aday", rizalar, id));
                else
                    app.Kaydet("aday", rizalar, id);
                yeni = app.Kaydet("basvuru", new Kayit
                {
                    ["aday_id"] = id, ["yeterlilik_id"] = yet.SeciliDeger.Tam(),
                    ["basvuru_tarihi"] = Tr.Bugun(), ["basvuru_turu"] = "ilk_belge",
                    ["kanal"] = adayKendisi ? "portal" : "ofis", ["kapsam"] = kapsam.SeciliDeger ?? "tam",
                    ["secilen_birimler"] = birimler.Deger,
                    ["tercih_sinav_yeri_id"] = yer.SeciliDeger.SayisalMi() ? yer.SeciliDeger.Tam() : null,
                    ["tercih_tarih"] = tarih.Deger, ["on_kosul_beyan"] = onKosul.Deger ? 1 : 0,
                    ["tesvik_talep"] = tesvik.Deger ? 1 : 0, ["kvkk_onay"] = 1, ["durum"] = "evrak_bekliyor"
                });
            })))
                return;
            KayitIslemleri.Duyur("basvuru"); KayitIslemleri.Duyur("aday");
            app.Bildir("basari", "Başvurunuz alındı: " + app.GorunumAdi("basvuru", yeni) + ". Evrak listesindeki belgeleri yükleyin.");
            // The parameters are cleared so that stale tab or selection values do not carry over
            // into the refresh.
            b.Parametreler.Clear();
            b.Parametreler["sekme"] = "ozet";
            // In the staff view, the new application's candidate is selected, so the refreshed
            // summary opens on that candidate.
            if (adayId == 0)
                b.Parametreler["aday"] = Br.N(app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", yeni));
            b.Yenile();
        });

        return Ui.Dikey(16,
            Ui.Kart(Ui.Form((yet, AlanGenisligi.Tam), (kapsam, AlanGenisligi.Yarim), (birimler, AlanGenisligi.Yarim)), "1 · Yeterlilik ve birim"),
            Ui.Kart(Ui.Form((ad, AlanGenisligi.Yarim), (soyad, AlanGenisligi.Yarim), (tckn, AlanGenisligi.Yarim), (dogum, AlanGenisligi.Yarim), (tel, AlanGenisligi.Yarim), (eposta, AlanGenisligi.Yarim)), "2 · Kimlik bilgileri",
                null, aday is null ? "TC kimlik numarası algoritmayla doğrulanır; kayıtlı aday varsa onun kartı kullanılır." : "Kimlik bilgileri aday kartınızdan gelir."),
            Ui.Kart(Ui.Dikey(8, onKosul, kvkk, video, paylas), "3 · Ön koşul, KVKK ve açık rıza"),
            Ui.Kart(Ui.Form((yer, AlanGenisligi.Yarim), (tarih, AlanGenisligi.Yarim)), "4 · Sınav yeri ve tarih tercihi"),
            Ui.Kart(Ui.Dikey(8, tesvik, ucret, gonder), "5 · Ücret, teşvik ve gönderim"));
    }
}
