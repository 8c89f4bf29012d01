/*
 * Checks business rules against the shared sample database, with each test body wrapped in
 * app.Db.GeriAlarak. Most tests pick an existing row by SQL, try a forbidden change and then an
 * allowed one, and read the rows back to check the derived fields. Engellendi turns a rejected
 * save into a boolean, and Rolle runs a step under another user's session. Together they let one
 * test check both the refusal and the success path.
 */
using CY.Veri;
using JaltaLio;
using Xunit;

namespace JaltaLio.Testler;

/// <summary>BrTestler'in dokunmadığı kurallar: teşvik fonu ödemesi, MYK aktarımı, belge teslimi, rol erişimi, adayın itiraz düzenlemesi, video imhası.</summary>
[Collection("OrnekVeri")]
public sealed class KuralTestleri(OrnekVeri veri)
{
    readonly Uygulama app = veri.App;

    /// <summary>
    /// Returns true only when the action throws Hata, so the rejection counts as the expected
    /// outcome. Any other exception escapes and fails the test rather than passing as "blocked".
    /// </summary>
    static bool Engellendi(Action islem)
    {
        try { islem(); return false; }
        catch (Hata) { return true; }
    }

    /// <summary>
    /// Switches the session to the named user and then restores the previous one in finally, even
    /// when the action throws. Without that, later tests sharing the fixture would run as the wrong
    /// user.
    /// </summary>
    void Rolle(string kullanici, Action islem)
    {
        var onceki = app.Kimlik.Kullanici;
        app.Kimlik.OturumAc(app.Kimlik.KullaniciBul(kullanici));
        try { islem(); } finally { app.Kimlik.OturumAc(onceki); }
    }

    [Fact]
    public void Tesvik_fonu_odemesi_hakedisi_kapatir_basvuru_kalanini_dusurur_silinince_geri_alinir() => app.Db.GeriAlarak(() =>
    {
        // Needs a partially paid hakedis in the sample data, since the ! dereference fails the
        // test if there is none.
        var h = app.Db.Satir("SELECT * FROM `hakedis` WHERE `durum` = 'kismi_odendi'")!;
        // A fund payment that gives no tesvik_hakedis_id must be refused.
        Assert.True(Engellendi(() => app.Kaydet("tahsilat", new Kayit { ["tutar"] = 100m, ["odeme_turu"] = "tesvik_fon" })), "Hak edişsiz fon ödemesi engellenmeli.");
        var basvuru = app.Db.DegerTam("SELECT `basvuru_id` FROM `hakedis_kalem` WHERE `hakedis_id` = ? AND `kalem_durumu` = 'kabul' LIMIT 1", h.Id);
        var kalanOnce = app.Bul("basvuru", basvuru)!.Ondalik("kalan");

        // The payment is exactly the outstanding "fark". The hakedis should therefore end as
        // "odendi", with fark 0 and odenen_tutar equal to toplam_tesvik.
        var odeme = app.Kaydet("tahsilat", new Kayit { ["tesvik_hakedis_id"] = h.Id, ["tutar"] = h.Ondalik("fark"), ["odeme_turu"] = "tesvik_fon", ["basvuru_id"] = basvuru });
        var hk = app.Bul("hakedis", h.Id)!;
        Assert.Equal(("odendi", 0m, hk.Ondalik("toplam_tesvik")), (hk.Metin("durum"), hk.Ondalik("fark"), hk.Ondalik("odenen_tutar")));
        // The basvuru_id passed in is not kept on the payment row, yet the next assertion still
        // expects that application's kalan to drop.
        Assert.Null(app.Bul("tahsilat", odeme)!["basvuru_id"]);
        Assert.True(app.Bul("basvuru", basvuru)!.Ondalik("kalan") < kalanOnce, "Ödenen teşvik başvurunun kalanından düşmeli.");

        // Deleting the payment must reverse both effects: the status returns to kismi_odendi and
        // kalan returns exactly to its earlier value.
        app.Sil("tahsilat", odeme);
        Assert.Equal("kismi_odendi", app.Bul("hakedis", h.Id)!.Metin("durum"));
        Assert.Equal(kalanOnce, app.Bul("basvuru", basvuru)!.Ondalik("kalan"));
    });

    [Fact]
    public void Sinav_bildirimi_aktarimi_hatasiz_oturumlari_alir_aktarilinca_oturum_bildirildi_olur() => app.Db.GeriAlarak(() =>
    {
        var satirlar = Br.SinavBildirimSatirlari(app);
        // The sample data must yield at least one row flagged "Aday yok…". Only rows with no
        // errors are expected to become transfer items, as the sorted session-id comparison below
        // checks.
        Assert.Contains(satirlar, s => s.Hatalar.Any(h => h.StartsWith("Aday yok", StringComparison.Ordinal)));
        var temiz = satirlar.Where(s => s.Hatalar.Count == 0).ToList();
        Assert.NotEmpty(temiz);
        var akt = Br.AktarimOlustur(app, "sinav_bildirimi", satirlar, "test.xlsx");
        var kalemler = app.Kalemler("aktarim", akt);
        Assert.Equal(temiz.Select(s => s.OturumId).Order(), kalemler.Select(k => k.Tam("oturum_id")).Order());

        // Copies the items, marks the first as "hata" and the rest as "aktarildi". Kopya keeps the
        // original kalemler list unchanged.
        var hatali = kalemler.Select((k, i) => k.Kopya().Birlestir(new Kayit { ["durum"] = i == 0 ? "hata" : "aktarildi" })).ToList();
        // An item marked "hata" without hata_aciklama must be refused. The next line fills that
        // description in so the save can succeed.
        Assert.True(Engellendi(() => app.Kaydet("aktarim", new Kayit(), akt, hatali)), "Hatalı satırda portal açıklaması zorunlu olmalı.");
        hatali[0]["hata_aciklama"] = "Portal: sınav yeri onaysız";
        app.Kaydet("aktarim", new Kayit(), akt, hatali);
        // With one clean row, the only item is the failed one, so the whole transfer is "hata".
        // With more rows it is "kismi_hata".
        Assert.Equal(temiz.Count > 1 ? "kismi_hata" : "hata", app.Bul("aktarim", akt)!.Metin("durum"));
        // The failed session stays "bildirilecek". Each successful one gets a status ending in
        // "bildirildi" and today's date.
        Assert.Equal("bildirilecek", app.Bul("oturum", hatali[0].Tam("oturum_id"))!.Metin("myk_bildirim_durumu"));
        foreach (var k in hatali.Skip(1))
        {
            var o = app.Bul("oturum", k.Tam("oturum_id"))!;
            Assert.Equal((true, Tr.Bugun()), (o.Metin("myk_bildirim_durumu").EndsWith("bildirildi", StringComparison.Ordinal), o.Metin("myk_bildirim_tarihi")));
        }
    });

    [Fact]
    public void Belge_kurulusa_ulasmadan_teslim_edilemez_kargoda_takip_no_ister_teslimde_basvuru_tamamlanir() => app.Db.GeriAlarak(() =>
    {
        var b = app.Db.Satir("SELECT * FROM `belge` WHERE `basim_durumu` = 'basildi' LIMIT 1")!;
        // A document that is printed but still at "basildi" cannot be handed over.
        Assert.True(Engellendi(() => app.Kaydet("belge", new Kayit { ["teslim_sekli"] = "elden" }, b.Id)), "Basılmış ama ulaşmamış belge teslim edilememeli.");
        // Choosing kargo without a tracking number is refused even when arrival is set in the same
        // save.
        Assert.True(Engellendi(() => app.Kaydet("belge", new Kayit { ["basim_durumu"] = "kurulusa_ulasti", ["teslim_sekli"] = "kargo" }, b.Id)), "Kargoda takip no zorunlu olmalı.");
        app.Kaydet("belge", new Kayit { ["basim_durumu"] = "kurulusa_ulasti", ["teslim_sekli"] = "elden" }, b.Id);
        var k = app.Bul("belge", b.Id)!;
        // A hand delivery stamps teslim_tarihi with today and sets teslim_son_tarih to today plus
        // 15 days. teslim_alan is filled with the candidate's name.
        Assert.Equal((Tr.Bugun(), Tr.TarihEkle(Tr.Bugun(), 15), Br.AdayAdi(app, b.Tam("aday_id"))), (k.Metin("teslim_tarihi"), k.Metin("teslim_son_tarih"), k.Metin("teslim_alan")));
        Assert.Equal("tamamlandi", app.Bul("basvuru", b.Tam("basvuru_id"))!.Metin("durum"));
    });

    [Fact]
    public void Degerlendirici_yalniz_gorevli_oldugu_oturumu_gorur_yeni_oturum_ve_baskasinin_videosunu_acamaz() => app.Db.GeriAlarak(() =>
    {
        // Finds the assessor record linked to the sample user whose e-mail starts with
        // "degerlendirici@".
        var personel = app.Db.DegerTam("SELECT d.`id` FROM `degerlendirici` d JOIN `kullanici` k ON k.`id` = d.`kullanici_id` WHERE k.`eposta` LIKE 'degerlendirici@%'");
        // Picks a non-theory session where no duty column in Br.Gorevler holds this assessor.
        var baskasi = app.Listele("oturum").First(o => o.Metin("bilesen") != "teorik" && !Br.Gorevler.Any(g => o.Tam(g) == personel));
        Rolle("degerlendirici", () =>
        {
            var oturumlar = app.Motor.ListeSorgula("oturum", new ListeIstegi { Adet = 0 }).Kayitlar;
            Assert.NotEmpty(oturumlar);
            // Each session visible to the assessor must name them in at least one duty column.
            Assert.All(oturumlar, o => Assert.Contains(personel, Br.Gorevler.Select(g => o.Tam(g))));
            Assert.False(app.Motor.ErisimVar("oturum", baskasi.Id));
            Assert.Empty(app.Motor.ListeSorgula("firma", new ListeIstegi { Adet = 0 }).Kayitlar);
            // Saving a copy of another session with id nulled attempts to create a new session,
            // which the assessor role must not be able to do.
            Assert.True(Engellendi(() => app.Kaydet("oturum", app.Bul("oturum", baskasi.Id)!.Kopya().Birlestir(new Kayit { ["id"] = null }))), "Değerlendirici oturum açamamalı.");
            Assert.True(Engellendi(() => app.Kaydet("video", new Kayit { ["oturum_id"] = baskasi.Id, ["istasyon_no"] = 1, ["depolama_yolu"] = "\\\\nas\\x.mp4" })),
                "Görevli olmadığı oturuma video eklenememeli.");
        });
    });

    [Fact]
    public void Aday_kendi_sikayetini_duzenleyerek_durumunu_degistiremez() => app.Db.GeriAlarak(() => Rolle("aday", () =>
    {
        // The candidate sends durum "incelemede" both on create and on edit. The assertion shows
        // the supplied value is ignored and the complaint stays "alindi".
        var id = app.Kaydet("itiraz", new Kayit { ["tur"] = "sikayet", ["konu"] = "sinav_ortami", ["aday_id"] = Br.KullaniciAdayi(app), ["aciklama"] = "Test", ["durum"] = "incelemede" });
        app.Kaydet("itiraz", new Kayit { ["durum"] = "incelemede" }, id);
        Assert.Equal("alindi", app.Bul("itiraz", id)!.Metin("durum"));
    }));

    [Fact]
    public void Video_imha_tutanagini_yalniz_kalite_sorumlusu_onaylar_onayla_videolar_imha_edilir() => app.Db.GeriAlarak(() =>
    {
        var adaylar = Br.ImhaAdaylari(app);
        Assert.NotEmpty(adaylar);
        // Creates the destruction record with one line per candidate video, and kayit_sayisi must
        // equal that count.
        var imha = app.Kaydet("imha", new Kayit { ["tarih"] = Tr.Bugun(), ["komisyon"] = "Test Komisyonu" }, null,
            adaylar.Select(v => new Kayit { ["video_id"] = v.Id }).ToList());
        Assert.Equal(adaylar.Count, app.Bul("imha", imha)!.Tam("kayit_sayisi"));
        // The "sorumlu" user is refused approval, while the "kalite" user's approval marks every
        // listed video "imha_edildi" with today's date.
        Rolle("sorumlu", () => Assert.True(Engellendi(() => app.Kaydet("imha", new Kayit { ["durum"] = "onaylandi" }, imha)), "Sorumlu imhayı onaylayamamalı."));
        Rolle("kalite", () => app.Kaydet("imha", new Kayit { ["durum"] = "onaylandi" }, imha));
        foreach (var v in adaylar)
            Assert.Equal(("imha_edildi", Tr.Bugun()), (app.Bul("video", v.Id)!.Metin("durum"), app.Bul("video", v.Id)!.Metin("imha_tarihi")));
        // Once approved, the record can no longer be deleted.
        Assert.True(Engellendi(() => app.Sil("imha", imha)), "Onaylı tutanak silinememeli.");
    });
}
