/*
 * Builds the read-only detail cards for qualification, firm, candidate, application, staff,
 * session, decision, certificate and appeal records. Each card method takes the record and the
 * application object, pulls related rows through app.Db, app.Listele or Br helpers, and returns
 * one vertical Ui.Dikey stack of warnings, sections, tables and buttons. Buttons and table rows
 * only capture lambdas that call Gezgin to open, create or print records, so nothing runs until
 * the user clicks. The class keeps no state. BirimTablosu is shared by the application and
 * decision cards, which both feed it the summary from Br.BasariHesapla.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CY.Arayuz;
using CY.Veri;

namespace JaltaLio;

/// <summary>Kayıtların detay kartları (arayüz katmanı).</summary>
public static class BrArayuz
{
    /// <summary>
    /// Formats any field value as display text by handing it to Cevir.Metin; used for free-text
    /// explanation fields.
    /// </summary>
    public static string D(object x) => Cevir.Metin(x);
    /// <summary>
    /// Renders a result value as the choice badge defined for the "sonuc" table's "sonuc" field.
    /// </summary>
    public static UIElement Sonuc(Uygulama app, object deger) => Ui.SecimRozeti(app, "sonuc", "sonuc", deger);

    // ------------------------------------------------------- Detay kartları

    public static object YeterlilikDetay(Kayit k, Uygulama app)
    {
        // One table row per unit of this qualification: bold short code, name, type badge, the
        // Br.GerekliBilesenler values joined with " · ", and the unit fee formatted with the lira
        // sign.
        var birimler = Br.Birimler(app, k.Id).Select(b => new object[]
        {
            Ui.Kalin(b.Metin("kisa_kod")),
            b.Metin("ad"),
            Ui.SecimRozeti(app, "birim", "tur", b["tur"]),
            string.Join(" · ", Br.GerekliBilesenler(b)),
            Tr.ParaBicim(b.Ondalik("birim_ucreti"), "₺"),
        }).ToList();
        // Counts this qualification's sessions dated on or after Tr.Bugun() whose status is
        // planlandi or onaylandi; the two arguments bind to the two "?" placeholders in order.
        long yaklasan = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `yeterlilik_id` = ? AND `tarih` >= ? AND `durum` IN ('planlandi','onaylandi')",
            k.Id, Tr.Bugun());

        // The authority-end tile shows "—" and grey when Br.M of yetki_bitis is empty. Otherwise
        // it turns orange once Tr.GunFarki from today is 60 or less, so a result of 60 is orange
        // and 61 is grey.
        UIElement[] bilgi =
        {
            Ui.Istatistik("Bu yıl başvuru", Br.N(k.Tam("yil_basvuru")), "belge", "mavi"),
            Ui.Istatistik("Geçerli belge", Br.N(k.Tam("gecerli_belge")), "sertifika", "yesil"),
            Ui.Istatistik("Yaklaşan oturum", Br.N(yaklasan), "takvim", "mor"),
            Ui.Istatistik("Yetki bitişi", Br.M(k["yetki_bitis"]).Length > 0 ? Tr.TarihBicim(k["yetki_bitis"]) : "—", "kalkan",
                Br.M(k["yetki_bitis"]).Length > 0 && Tr.GunFarki(Tr.Bugun(), k["yetki_bitis"]) <= 60 ? "turuncu" : "gri"),
        };
        // The fixed layout is the summary grid (two columns), the units table with the last column
        // flagged, then the add-unit and audit-package buttons, each carrying this record's id.
        return Ui.Dikey(12,
            Ui.Bolum("Özet", Ui.Izgara(bilgi, 2, 10)),
            Ui.Bolum("Birimler ve bileşenler", Ui.Tablo(
                new TabloSutunu[] { "Kod", "Birim", "Tür", "Bileşen", new TabloSutunu("Ücret", true) }, birimler, bosMetin: "Henüz birim tanımlanmadı.")),
            Ui.Yatay(8,
                Ui.Buton("Birim ekle", "ikincil", "ekle", () => Gezgin.YeniKayit("birim", new { yeterlilik_id = k.Id })),
                Ui.Buton("Denetim paketi", "hayalet", "arsiv", () => Gezgin.Sayfa("denetim-paketi", new { yeterlilik = k.Id }))));
    }

    /// <summary>
    /// Composes the firm card from a list so the account section and the portal notice can be left
    /// out conditionally.
    /// </summary>
    public static object FirmaDetay(Kayit k, Uygulama app)
    {
        var govde = new List<UIElement>();
        // The account section with the four money tiles is added only when Br.ParaGorur allows it
        // for the current app.
        if (Br.ParaGorur(app))
        {
            // Bakiye above zero turns its tile orange and vadesi above zero turns the overdue tile
            // red; zero or negative values stay grey.
            var (tahakkuk, tahsilat, bakiye, vadesi) = Br.KurumBakiye(app, k.Id);
            govde.Add(Ui.Bolum("Hesap", Ui.Izgara(new UIElement[]
            {
                Ui.Istatistik("Tahakkuk", Tr.ParaBicim(tahakkuk, "₺"), "hesap", "mavi"),
                Ui.Istatistik("Tahsilat", Tr.ParaBicim(tahsilat, "₺"), "cuzdan", "yesil"),
                Ui.Istatistik("Bakiye", Tr.ParaBicim(bakiye, "₺"), "para", bakiye > 0 ? "turuncu" : "gri"),
                Ui.Istatistik("Vadesi geçen", Tr.ParaBicim(vadesi, "₺"), "uyari", vadesi > 0 ? "kirmizi" : "gri",
                    Br.N(k.Tam("odeme_vade_gun")) + " gün vade"),
            })));
        }
        // Fetches at most the 8 newest applications of this firm, joined to the candidate for the
        // name shown in the Aday column.
        var basvurular = app.Db.Satirlar(
            "SELECT b.`id`, b.`basvuru_no`, b.`durum`, b.`toplam`, a.`ad`, a.`soyad` FROM `basvuru` b JOIN `aday` a ON a.`id` = b.`aday_id` WHERE b.`firma_id` = ? ORDER BY b.`basvuru_tarihi` DESC LIMIT 8",
            k.Id);
        // The row action indexes basvurular by the clicked row, so the rows must stay in the same
        // order as the query result.
        govde.Add(Ui.Bolum("Son başvurular", Ui.Tablo(new TabloSutunu[] { "Başvuru", "Aday", "Durum" },
            basvurular.Select(b => new object[] { b.Metin("basvuru_no"), b.Metin("ad") + " " + b.Metin("soyad"), Ui.SecimRozeti(app, "basvuru", "durum", b["durum"]) }).ToList(),
            aksiyon: i => Gezgin.Ac("basvuru", basvurular[i].Id), bosMetin: "Kurumdan başvuru yok.")));
        // The informational notice appears only while portal_aktif is false.
        if (!k.Bool("portal_aktif"))
        {
            govde.Add(Ui.Uyari("Kurum portalı kapalı: kurum temsilcisi kullanıcısı bağlanırsa adaylarını ve (rıza varsa) sonuçlarını kendisi izler.", "bilgi"));
        }
        govde.Add(Ui.Yatay(8,
            Ui.Buton("Hesap ekstresi", "ikincil", "pdf", () => Gezgin.Yazdir("firma", k.Id, "kurum-ekstresi")),
            Ui.Buton("Toplu aday yükle", "hayalet", "excel", () => Gezgin.Sayfa("aday-portali", new { sekme = "kurum", firma = k.Id }))));
        // Returns the sections in the order they were added: account, recent applications,
        // optional notice, buttons.
        return Ui.Dikey(12, govde.ToArray());
    }

    public static object AdayDetay(Kayit k, Uygulama app)
    {
        // Collects each missing candidate item as a phrase; all of them are joined into one
        // warning at the top.
        var eksik = new List<string>();
        // The photo, KVKK time and birth date checks test whether Br.M of the field has length
        // zero, while the video consent check reads the boolean flag directly.
        if (Br.M(k["fotograf"]).Length == 0) { eksik.Add("fotoğraf yok (MYK aktarımı için zorunlu)"); }
        if (Br.M(k["kvkk_aydinlatma_zamani"]).Length == 0) { eksik.Add("KVKK aydınlatma zamanı girilmemiş"); }
        if (!k.Bool("video_acik_riza")) { eksik.Add("video kaydı açık rızası yok"); }
        if (Br.M(k["dogum_tarihi"]).Length == 0) { eksik.Add("doğum tarihi yok (yaş ve teşvik denetlenemez)"); }

        // Both lists take at most 10 rows for this candidate, newest first by their own date
        // column.
        var basvurular = app.Listele("basvuru", new Kosul { ["aday_id"] = k.Id }, "basvuru_tarihi DESC", 10);
        var belgeler = app.Listele("belge", new Kosul { ["aday_id"] = k.Id }, "duzenleme_tarihi DESC", 10);
        // When nothing is missing, null is passed in place of the warning.
        return Ui.Dikey(12,
            eksik.Count > 0 ? Ui.Uyari("Eksik: " + string.Join(", ", eksik) + ".") : null,
            Ui.Bolum("Başvurular", Ui.Tablo(new TabloSutunu[] { "Başvuru", "Yeterlilik", "Durum" },
                basvurular.Select(b => new object[] { b.Metin("basvuru_no"), app.GorunumAdi("yeterlilik", b.Tam("yeterlilik_id")), Ui.SecimRozeti(app, "basvuru", "durum", b["durum"]) }).ToList(),
                aksiyon: i => Gezgin.Ac("basvuru", basvurular[i].Id), bosMetin: "Başvuru yok.")),
            Ui.Bolum("Belgeler", Ui.Tablo(new TabloSutunu[] { "Belge no", "Yeterlilik", "Geçerlilik", "Durum" },
                belgeler.Select(b => new object[]
                {
                    Br.M(b["myk_belge_no"]).Length > 0 ? b.Metin("myk_belge_no") : "(talep edildi)",
                    app.GorunumAdi("yeterlilik", b.Tam("yeterlilik_id")), Tr.TarihBicim(b["gecerlilik_bitis"]),
                    Ui.SecimRozeti(app, "belge", "durum", b["durum"]),
                }).ToList(),
                aksiyon: i => Gezgin.Ac("belge", belgeler[i].Id), bosMetin: "Belge yok.")),
            Ui.Yatay(8,
                Ui.Buton("Yeni başvuru", "ikincil", "ekle", () => Gezgin.YeniKayit("basvuru", new { aday_id = k.Id, firma_id = k.Tam("firma_id") > 0 ? (long?)k.Tam("firma_id") : null })),
                Ui.Buton("KVKK formu", "hayalet", "pdf", () => Gezgin.Yazdir("aday", k.Id, "kvkk-riza"))));
    }

    /// <summary>
    /// For each required component, the cell shows ✓ if Basarilar has a non-null entry for it and ·
    /// otherwise. Durum picks both the label and the colour. "girmedi" gets its own label but falls
    /// to grey, and any other value reads "Sınav yok" in grey.
    /// </summary>
    public static UIElement BirimTablosu(Uygulama app, Br.BasariOzeti o) => Ui.Tablo(new TabloSutunu[] { "Birim", "Ad", "Bileşenler", "Durum" },
        o.Birimler.Select(b => new object[]
        {
            Ui.Kalin(b.Birim.Metin("kisa_kod")),
            b.Birim.Metin("ad") + (b.Birim.Metin("tur") == "secmeli" ? " (seçmeli)" : string.Empty),
            string.Join(" ", b.Gerekli.Select(x => x + (b.Basarilar[x] != null ? " ✓" : " ·"))),
            Ui.Rozet(b.Durum switch { "basarili" => "Başarılı", "basarisiz" => "Başarısız", "girmedi" => "Girmedi", "kismi" => "Kısmen", _ => "Sınav yok" },
                b.Durum switch { "basarili" => "yesil", "basarisiz" => "kirmizi", "kismi" => "sari", _ => "gri" }, true),
        }).ToList(), bosMetin: "Birim tanımı yok.");

    /// <summary>
    /// Composes the application card; which sections appear depends on the status string read once
    /// into durum.
    /// </summary>
    public static object BasvuruDetay(Kayit k, Uygulama app)
    {
        var govde = new List<UIElement>();
        string durum = k.Metin("durum");
        // Only the three pre-approval statuses show the readiness check, which runs
        // Br.OnayEksikleri over the record and its line items.
        if (durum is "taslak" or "evrak_bekliyor" or "evrak_tamam")
        {
            // An empty list gives the success notice. Otherwise the missing items are joined with
            // " · " into the default warning.
            var eksik = Br.OnayEksikleri(app, k, app.Kalemler("basvuru", k.Id));
            govde.Add(eksik.Count == 0 ? Ui.Uyari("Başvuru onaya hazır: evrak, ön koşul, sözleşme ve ücret tamam.", "basari")
                : Ui.Uyari("Onay için eksik: " + string.Join(" · ", eksik)));
        }
        // The incentive and fee section is always shown; toplam and kalan are formatted separately
        // and joined with " / ".
        govde.Add(Ui.Bolum("Teşvik ve ücret", Ui.TanimListesi(
            ("Teşvik", Ui.SecimRozeti(app, "basvuru", "tesvik_uygunluk", k["tesvik_uygunluk"])),
            ("Değerlendirme", D(k["tesvik_aciklama"])),
            ("İlk sınav", k.Bool("ilk_sinav_mi") ? "Evet" : "Hayır"),
            ("Toplam / kalan", Tr.ParaBicim(k.Ondalik("toplam"), "₺") + " / " + Tr.ParaBicim(k.Ondalik("kalan"), "₺")))));
        // Unit success is computed only after the application leaves the draft and document stages
        // and is neither onaylandi nor iptal.
        if (durum is not ("taslak" or "evrak_bekliyor" or "evrak_tamam" or "onaylandi" or "iptal"))
        {
            var ozet = Br.BasariHesapla(app, k.Id);
            govde.Add(Ui.Bolum("Birim başarısı", Ui.Dikey(8,
                Ui.Yazi("Birim geçerlilik bitişi: " + (ozet.GecerlilikBitis == null ? "—" : Tr.TarihBicim(ozet.GecerlilikBitis))
                    + (ozet.SuresiDoldu ? " (doldu)" : string.Empty) + " · " + (ozet.BelgeHakki ? "Belge hakkı var" : "Belge hakkı yok"), true, 13),
                BirimTablosu(app, ozet))));
            // The follow-up button needs all of these: no certificate right, at least one missing
            // unit, validity not expired, status sonuclandi or karar_verildi, and one of the two
            // roles checked by Br.RolMu.
            if (!ozet.BelgeHakki && ozet.Eksik.Count > 0 && !ozet.SuresiDoldu && durum is "sonuclandi" or "karar_verildi"
                && Br.RolMu(app, "belgelendirme_sorumlusu", "basvuru_ofisi"))
            {
                govde.Add(Ui.Buton("Eksik birim başvurusu aç (" + Br.BirimKodlari(ozet.Eksik) + ")", "ana", "ekle", () =>
                {
                    // yeni is set inside the lambda handed to KayitIslemleri.Dene. The announce,
                    // notify and open steps run only when Dene returns true, so a failed attempt
                    // opens nothing.
                    long yeni = 0;
                    if (KayitIslemleri.Dene(app, () => yeni = Br.EksikBirimBasvurusuAc(app, k.Id)))
                    {
                        KayitIslemleri.Duyur("basvuru");
                        app.Bildir("basari", "Eksik birim başvurusu açıldı: " + app.GorunumAdi("basvuru", yeni));
                        Gezgin.Ac("basvuru", yeni);
                    }
                }));
            }
        }
        // The sessions section and the admission-document button both depend on this list being
        // non-empty.
        var oturumlar = Br.BasvuruOturumlari(app, k.Id);
        if (oturumlar.Count > 0)
        {
            govde.Add(Ui.Bolum("Sınav oturumları", Ui.Tablo(new TabloSutunu[] { "Oturum", "Tarih", "Yer", "Durum" },
                oturumlar.Select(o => new object[] { o.Metin("oturum_no"), Tr.TarihBicim(o["tarih"]) + " " + o.Metin("baslangic"), app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id")), Ui.SecimRozeti(app, "oturum", "durum", o["durum"]) }).ToList(),
                aksiyon: i => Gezgin.Ac("oturum", oturumlar[i].Id), bosMetin: "Kayıt bulunamadı.")));
        }
        // Hidden buttons are passed as null. The payment button needs a positive kalan and write
        // permission on tahsilat, and it pre-fills the amount with the full remaining balance.
        govde.Add(Ui.Yatay(8,
            Ui.Buton("Başvuru formu", "ikincil", "pdf", () => Gezgin.Yazdir("basvuru", k.Id, "basvuru-formu")),
            oturumlar.Count > 0 ? Ui.Buton("Giriş belgesi", "hayalet", "pdf", () => Gezgin.Yazdir("basvuru", k.Id, "giris-belgesi")) : null,
            k.Ondalik("kalan") > 0 && app.Kimlik.Izin("tahsilat", "yaz") ? Ui.Buton("Tahsilat", "hayalet", "cuzdan", () => Gezgin.YeniKayit("tahsilat", new { basvuru_id = k.Id, aday_id = k.Tam("aday_id"), tutar = k.Ondalik("kalan") })) : null));
        return Ui.Dikey(12, govde.ToArray());
    }

    public static object PersonelDetay(Kayit k, Uygulama app)
    {
        // Lists up to 6 upcoming planned or approved sessions, earliest first. The staff filter is
        // a SQL fragment from Br.PersonelOturumSql that is concatenated into the query text rather
        // than bound as a parameter.
        var gorevler = app.Db.Satirlar(
            "SELECT `id`, `oturum_no`, `tarih`, `baslangic`, `durum`, `yeterlilik_id` FROM `oturum` WHERE `tarih` >= ? AND `durum` IN ('planlandi','onaylandi') AND "
            + Br.PersonelOturumSql(k.Id) + " ORDER BY `tarih` LIMIT 6", Tr.Bugun());
        // Local formatter for date fields: "—" when empty, otherwise the formatted date with "
        // (geçti)" appended when Br.TarihGecti reports true.
        string Tarih(string alan) => Br.M(k[alan]).Length == 0 ? "—" : Tr.TarihBicim(k[alan]) + (Br.TarihGecti(k[alan]) ? " (geçti)" : string.Empty);
        // Counts this evaluator's conflict-of-interest rows that have no end date or end on or
        // after a cut-off. The cut-off is today shifted by Br.AyEkle by the negated
        // tarafsizlik_bakis_ay setting, read with 24 as the extra argument.
        long iliskiSayisi = app.Db.DegerTam("SELECT COUNT(*) FROM `cikar_iliskisi` WHERE `degerlendirici_id` = ? AND (`bitis` IS NULL OR `bitis` >= ?)",
            k.Id, Br.AyEkle(Tr.Bugun(), -Br.AyarTam(app, "tarafsizlik_bakis_ay", 24)));
        // Br.DegerlendiriciSapmalari is evaluated for everyone and then filtered to this staff
        // member.
        var sapmalar = Br.DegerlendiriciSapmalari(app).Where(s => s.Personel == k.Id).ToList();
        return Ui.Dikey(12,
            Ui.Bolum("Geçerlilikler", Ui.TanimListesi(
                ("Sözleşme", Tarih("sozlesme_bitis")),
                ("Taahhüt yenileme", Tarih("taahhut_yenileme")),
                ("Sonraki izleme", Tarih("sonraki_izleme")),
                ("Çıkar ilişkisi (geriye bakış)", Br.N(iliskiSayisi) + " kayıt"))),
            sapmalar.Any(s => s.Uyari)
                ? Ui.Uyari("Sapma uyarısı: " + string.Join("; ", sapmalar.Where(s => s.Uyari)
                    .Select(s => s.YeterlilikAdi + " — değerlendirici %" + Tr.SayiKisa(s.DegOran, 4) + ", kuruluş %" + Tr.SayiKisa(s.KurumOran, 4))), "hata")
                : null,
            Ui.Bolum("Yaklaşan görevler", Ui.Tablo(new TabloSutunu[] { "Oturum", "Tarih", "Yeterlilik" },
                gorevler.Select(o => new object[] { o.Metin("oturum_no"), Tr.TarihBicim(o["tarih"]) + " " + o.Metin("baslangic"), app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")) }).ToList(),
                aksiyon: i => Gezgin.Ac("oturum", gorevler[i].Id), bosMetin: "Yaklaşan görev yok.")),
            Ui.Yatay(8, Ui.Buton("Çıkar ilişkisi ekle", "ikincil", "kalkan", () => Gezgin.YeniKayit("cikar_iliskisi", new { degerlendirici_id = k.Id }))));
    }

    public static object OturumDetay(Kayit k, Uygulama app)
    {
        // Br.KapasiteHesapla is used here only for its Aciklama text, cut to 60 characters as the
        // capacity tile's subtitle.
        var kapasite = Br.KapasiteHesapla(app, k, true);
        var govde = new List<UIElement>();
        string myk = k.Metin("myk_bildirim_durumu");
        // The notification deadline warning is shown only for the three pending MYK notification
        // states.
        if (myk is "bildirilecek" or "degisiklik_bildirilecek" or "iptal_bildirilecek")
        {
            // A non-negative business-day count is printed, for example "(3 iş günü)". A negative
            // one prints "(geçti)" and switches the warning to error style.
            int kalan = Br.IsGunuFarki(app, Tr.Bugun(), Br.M(k["myk_bildirim_son_tarih"]));
            govde.Add(Ui.Uyari("MYK bildirimi bekleniyor — son gün " + Tr.TarihBicim(k["myk_bildirim_son_tarih"])
                + (kalan >= 0 ? " (" + Br.N(kalan) + " iş günü)" : " (geçti)") + ".", kalan < 0 ? "hata" : "uyari"));
        }
        // An impartiality block adds an error notice quoting the stored explanation.
        if (k.Metin("tarafsizlik_kontrolu") == "engel")
        {
            govde.Add(Ui.Uyari("Tarafsızlık engeli: " + D(k["tarafsizlik_aciklama"]), "hata"));
        }
        govde.Add(Ui.Bolum("Kapasite ve kanıt", Ui.Izgara(new UIElement[]
        {
            Ui.Istatistik("Aday", Br.N(k.Tam("katilimci_sayisi")) + " / " + Br.N(k.Tam("kapasite")), "kullanicilar",
                k.Tam("katilimci_sayisi") >= k.Tam("kapasite") ? "turuncu" : "mavi",
                Tr.Kisalt(kapasite.Aciklama, 60)),
            Ui.Istatistik("Video", Br.N(k.Tam("video_yuklenen")) + " / " + Br.N(k.Tam("video_beklenen")), "goz",
                k.Tam("video_yuklenen") < k.Tam("video_beklenen") ? "kirmizi" : "yesil"),
            Ui.Istatistik("Beyan", k.Bool("beyan_imzalandi") || Br.M(k["tarafsizlik_beyan_dosya"]).Length > 0 ? "İmzalı" : "Bekliyor", "kalkan",
                k.Bool("beyan_imzalandi") ? "yesil" : "sari"),
            Ui.Istatistik("Sonuç", Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `oturum_id` = ? AND `sonuc` IS NOT NULL", k.Id)), "onay", "mor",
                k.Metin("durum") == "sonuc_girildi" ? "kilitli" : "son gün " + Tr.TarihBicim(k["sonuc_giris_son"])),
        })));
        // The session card always ends with the exam-day, planning and roll-call buttons.
        govde.Add(Ui.Yatay(8,
            Ui.Buton("Sınav günü", "ana", "onay", () => Gezgin.Sayfa("sinav-gunu", new { oturum = k.Id })),
            Ui.Buton("Planlama", "ikincil", "kullanicilar", () => Gezgin.Sayfa("oturum-planlama", new { oturum = k.Id })),
            Ui.Buton("Yoklama listesi", "hayalet", "pdf", () => Gezgin.Yazdir("oturum", k.Id, "yoklama-listesi"))));
        return Ui.Dikey(12, govde.ToArray());
    }

    public static object KararDetay(Kayit k, Uygulama app)
    {
        // The decision card is built entirely from the linked application; when that row is not
        // found the method returns null instead of a card.
        var basvuru = app.Bul("basvuru", k.Tam("basvuru_id"));
        if (basvuru == null) { return null; }
        var ozet = Br.BasariHesapla(app, basvuru.Id);
        // The same success summary feeds both the pre-check and the units table, so they reflect
        // one computation.
        var problemler = Br.OnKontrol(app, basvuru, ozet, true);
        return Ui.Dikey(12,
            problemler.Count == 0 ? Ui.Uyari("Ön kontrol tamam: evrak, tarafsızlık beyanı, video, sonuç kilidi ve belge hakkı.", "basari")
                : Ui.Uyari("Ön kontrol eksikleri: " + string.Join(" · ", problemler)),
            Ui.Bolum("Birimler", BirimTablosu(app, ozet)),
            Ui.Yatay(8,
                Ui.Buton("Karar formu", "ikincil", "pdf", () => Gezgin.Yazdir("karar", k.Id, "karar-formu")),
                Ui.Buton("Sonuç bildirimi", "hayalet", "pdf", () => Gezgin.Yazdir("karar", k.Id, "sonuc-bildirim"))));
    }

    public static object BelgeDetay(Kayit k, Uygulama app)
    {
        // Looks up one certificate that names this one as its predecessor; with LIMIT 1, only a
        // single renewal is ever linked.
        var sonraki = app.Db.Satir("SELECT `id`, `myk_belge_no` FROM `belge` WHERE `onceki_belge_id` = ? LIMIT 1", k.Id);
        // Validity shows the formatted end date plus the Tr.GunFarki count from today, or a
        // waiting text when the field is empty.
        var alanlar = new List<(string, object)>
        {
            ("Geçerlilik", Br.M(k["gecerlilik_bitis"]).Length > 0 ? Tr.TarihBicim(k["gecerlilik_bitis"]) + " (" + Br.N(Tr.GunFarki(Tr.Bugun(), k["gecerlilik_bitis"])) + " gün)" : "Düzenleme tarihi bekleniyor"),
            ("Gözetim", Br.M(k["gozetim_tarihi"]).Length > 0 ? Tr.TarihBicim(k["gozetim_tarihi"]) : "—"),
            ("Doğrulama", Br.BelgeDogrulama(app, k)),
        };
        // The predecessor link appears only for a positive onceki_belge_id.
        if (k.Tam("onceki_belge_id") > 0)
        {
            alanlar.Add(("Önceki belge", Ui.Baglanti(app.GorunumAdi("belge", k.Tam("onceki_belge_id")), () => Gezgin.Ac("belge", k.Tam("onceki_belge_id")))));
        }
        if (sonraki != null)
        {
            // A renewal without an MYK number is labelled "(talep)".
            alanlar.Add(("Yenileme", Ui.Baglanti(sonraki.Metin("myk_belge_no").Length > 0 ? sonraki.Metin("myk_belge_no") : "(talep)", () => Gezgin.Ac("belge", sonraki.Id))));
        }
        return Ui.Dikey(12,
            Ui.Bolum("Yaşam döngüsü", Ui.TanimListesi(alanlar.ToArray())),
            k.Metin("basim_durumu") == "kurulusa_ulasti" ? Ui.Buton("Teslim tutanağı", "ikincil", "pdf", () => Gezgin.Yazdir("belge", k.Id, "teslim-tutanagi")) : null);
    }

    public static object ItirazDetay(Kayit k, Uygulama app)
    {
        var govde = new List<UIElement>();
        // The deadline countdown is shown only while the appeal is received or under review.
        if (k.Metin("durum") is "alindi" or "incelemede")
        {
            // A result of -2 prints "2 gün gecikti" as an error. 3 or less prints the remaining
            // days as a warning, and 4 or more as information.
            int kalan = Tr.GunFarki(Tr.Bugun(), k["son_cevap_tarihi"]);
            govde.Add(Ui.Uyari("Cevap için " + (kalan >= 0 ? Br.N(kalan) + " gün kaldı" : Br.N(-kalan) + " gün gecikti")
                + " (son gün " + Tr.TarihBicim(k["son_cevap_tarihi"]) + ").", kalan < 0 ? "hata" : kalan <= 3 ? "uyari" : "bilgi"));
        }
        if (k.Bool("sure_disi"))
        {
            govde.Add(Ui.Uyari("Süre dışı başvuru: sonuç bildiriminden sonraki itiraz süresi aşılmış.", "uyari"));
        }
        // The locked-results table and the acceptance note require a candidate on the appeal.
        if (k.Tam("aday_id") > 0)
        {
            // Takes at most 8 locked results of that candidate, newest exam first. A null
            // puan_yuzde is shown as "—".
            var kilitli = app.Listele("sonuc", new Kosul { ["aday_id"] = k.Tam("aday_id"), ["kilitli"] = 1 }, "sinav_tarihi DESC", 8);
            govde.Add(Ui.Bolum("Adayın kilitli sonuçları", Ui.Tablo(new TabloSutunu[] { "Birim", "Bileşen", new TabloSutunu("Puan", true), "Sonuç" },
                kilitli.Select(s => new object[]
                {
                    app.GorunumAdi("birim", s.Tam("birim_id")), s.Metin("bilesen"),
                    s.OndalikVeyaNull("puan_yuzde") is { } p ? Br.Yuzde(p) : "—", Sonuc(app, s["sonuc"]),
                }).ToList(), aksiyon: i => Gezgin.Ac("sonuc", kilitli[i].Id), bosMetin: "Kilitli sonuç yok.")));
            // The correction note appears only for kabul or kismi_kabul decisions.
            if (k.Metin("karar") is "kabul" or "kismi_kabul")
            {
                govde.Add(Ui.Uyari("Kabul edilen itiraz: kilitli sonuç yönetici tarafından bu kayıt seçilerek düzeltilebilir (eski ve yeni değer işlem kaydına yazılır).", "bilgi"));
            }
        }
        // The print button is always added last, after any conditional sections.
        govde.Add(Ui.Buton("Değerlendirme formu ve cevap yazısı", "ikincil", "pdf", () => Gezgin.Yazdir("itiraz", k.Id, "itiraz-formu")));
        return Ui.Dikey(12, govde.ToArray());
    }
}
