/*
 * Builds the MYK transfer and incentive page from SayfaBaglami parameters: two role flags decide
 * which tabs exist and which tab key is shown. The three transfer tabs share one routine. It
 * splits rows into flagged and clean ones, exports only the clean rows, records a batch with a log
 * line, and lists recent batches with a button that marks all their items transferred. The
 * incentive tab lists items of a period that defaults to the previous calendar month, totals their
 * capped incentive, can create a draft and lists recent incentive files. Page state lives in
 * b.Parametreler (sekme, bas, bit); the tab and period handlers write these keys and call b.Yenile
 * to redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace JaltaLio;

public static class MykAktarimSayfasi
{
    public static object Ciz(Uygulama app, SayfaBaglami b)
    {
        // Both flags come from Br.RolMu and decide the tabs. A user with neither still gets a
        // body: the default "tesvik" is turned into "bildirim" below and reaches the default
        // switch arm with an empty tab list.
        bool belgeci = Br.RolMu(app, "belgelendirme_sorumlusu"), muhasebeci = Br.RolMu(app, "muhasebe");
        string sekme = b.Al("sekme", null) ?? (belgeci ? "bildirim" : "tesvik");
        if (!belgeci && sekme != "tesvik") sekme = "tesvik";
        // Order matters: this runs after the belgeci check. A belgeci without muhasebeci asking
        // for "tesvik" lands on "bildirim", while a muhasebeci-only user asking for "sonuc" was
        // already moved to "tesvik".
        if (!muhasebeci && sekme == "tesvik") sekme = "bildirim";
        var sekmeler = new List<(string, bool, Action)>();
        if (belgeci)
        {
            sekmeler.Add(("Sınav bildirimi", sekme == "bildirim", () => b.Parametre("sekme", "bildirim").Yenile()));
            sekmeler.Add(("Sonuç listesi", sekme == "sonuc", () => b.Parametre("sekme", "sonuc").Yenile()));
            sekmeler.Add(("Belge talebi", sekme == "belge", () => b.Parametre("sekme", "belge").Yenile()));
        }
        if (muhasebeci) sekmeler.Add(("Teşvik hak edişi", sekme == "tesvik", () => b.Parametre("sekme", "tesvik").Yenile()));
        // Tab keys differ from transfer types: "belge" passes "belge_talebi", and "bildirim", or
        // any other key reaching here, takes the default arm with "sinav_bildirimi".
        UIElement govde = sekme switch
        {
            "sonuc" => AktarimSekmesi(app, b, "sonuc", Br.SonucBasliklari, Br.SonucSatirlari(app), "Sonuç listesi", "Kararı verilmiş başvuruların birim / bileşen sonuçları"),
            "belge" => AktarimSekmesi(app, b, "belge_talebi", Br.BelgeTalepBasliklari, Br.BelgeTalepSatirlari(app), "Belge talep listesi", "Sonucu aktarılmış 'belge verilsin' kararları"),
            "tesvik" => TesvikSekmesi(app, b),
            _ => AktarimSekmesi(app, b, "sinav_bildirimi", Br.SinavBildirimBasliklari, Br.SinavBildirimSatirlari(app), "Sınav bildirim listesi", "Bildirilecek, değişikliği ya da iptali bildirilecek oturumlar"),
        };
        return new SayfaIcerigi(Ui.Dikey(16, Ui.Segment(sekmeler), govde), "MYK aktarım ve teşvik merkezi")
        {
            AltBaslik = "Portal alan sırasına uygun dosya, ön kontrol ve aktarım durumu (MYK Portal'a gerçek bağlantı yoktur; dosya portala elle yüklenir)",
        };
    }

    /// <summary>
    /// Any type other than the first two, including "belge_talebi", gives "belge-talebi"; "sonuc"
    /// yields a file name of "myk-sonuc-listesi-" followed by Tr.Bugun().
    /// </summary>
    static string TurAdi(string tur) => tur switch { "sinav_bildirimi" => "sinav-bildirimi", "sonuc" => "sonuc-listesi", _ => "belge-talebi" };

    static UIElement AktarimSekmesi(Uygulama app, SayfaBaglami b, string tur, string[] basliklar, List<Br.MykSatir> satirlar, string baslik, string aciklama)
    {
        var hatali = satirlar.Where(s => s.Hatalar.Count > 0).ToList();
        // A row is clean only if no flagged row has the same OturumId and KararId, so a flagged
        // row also holds back error-free rows that share its pair. With A (1, 5, no errors) and B
        // (1, 5, one error), neither is exported.
        var temiz = satirlar.Where(s => !hatali.Any(h => h.OturumId == s.OturumId && h.KararId == s.KararId)).ToList();
        // The screen shows at most 150 rows and 8 columns, while the export uses every clean row
        // with all its cells and all headers; the index lambda marks flagged rows "kirmizi".
        var tablo = Ui.Tablo(basliklar.Take(8).Select(x => (TabloSutunu)x), satirlar.Take(150).Select(s => s.Hucreler.Take(8).Cast<object>().ToArray()).ToList(),
            null, null, "Aktarılacak kayıt yok.", true, i => i < satirlar.Count && satirlar[i].Hatalar.Count > 0 ? "kirmizi" : null, true);
        // Messages from all rows are de-duplicated and capped at 40, so one message shared by
        // several rows appears once.
        var hataListesi = satirlar.SelectMany(s => s.Hatalar).Distinct().Take(40).Select(h => new object[] { h }).ToList();
        var butonlar = Ui.Yatay(8, Ui.Buton("Dosyayı hazırla (Excel / CSV)", "ana", "excel",
            () =>
            {
                if (temiz.Count == 0) { app.Bildir("uyari", "Hatasız kayıt yok; önce hata listesindeki eksikleri tamamlayın."); return; }
                string ad = "myk-" + TurAdi(tur) + "-" + Tr.Bugun();
                // A null path returns before any batch or log entry is made.
                string yol = DisaAktar.Tablo(app, ad, baslik, basliklar, temiz.Select(s => s.Hucreler.Cast<object>().ToList()));
                if (yol is null) return;
                // Batch creation and the log entry run as one Dene action; the announcement,
                // notice and redraw follow only when it returns true.
                if (KayitIslemleri.Dene(app, () =>
                {
                    long aktarimId = Br.AktarimOlustur(app, tur, temiz, Path.GetFileName(yol));
                    // The held-back count is all rows minus clean rows, so it includes error-free
                    // rows blocked by a flagged sibling: 10 rows with 7 clean give 7 taken and 3
                    // held back.
                    app.KayitEkle("myk_dosya", "aktarim", aktarimId, app.GorunumAdi("aktarim", aktarimId)
                        + ": " + Br.N(temiz.Count) + " kayıt dosyaya alındı, " + Br.N(satirlar.Count - temiz.Count) + " kayıt ön kontrolde kaldı.");
                }))
                {
                    KayitIslemleri.Duyur("aktarim");
                    app.Bildir("basari", "Dosya hazırlandı ve aktarım partisi açıldı. Portala yükledikten sonra sonucu aşağıdan işaretleyin.");
                    b.Yenile();
                }
            }),
            Ui.Ipucu(Br.N(temiz.Count) + " kayıt hazır · " + Br.N(satirlar.Count - temiz.Count) + " kayıt hatalı (dosyaya alınmaz)"));
        var partiler = app.Listele("aktarim", new Kosul { ["tur"] = tur }, "tarih DESC", 8);
        var liste = Ui.Tablo(new TabloSutunu[] { "Aktarım", "Tarih", new("Kayıt", true), new("Hatalı", true), "Durum", "" },
            partiler.Select(p => new object[]
            {
                p.Metin("aktarim_no"), Tr.TarihBicim(p["tarih"]), Br.N(p.Tam("kayit_sayisi")), Br.N(p.Tam("hata_sayisi")),
                Ui.SecimRozeti(app, "aktarim", "durum", p["durum"]),
                p.Metin("durum") == "hazirlandi" && app.Kimlik.Izin("aktarim", "yaz")
                    ? Ui.Buton("Tümü aktarıldı", "basari", "onay", () =>
                    {
                        // Each batch item goes through Kopya().Birlestir with a Kayit holding
                        // durum "aktarildi", and the save below passes an empty header, so only
                        // the items carry changes.
                        var kalem = app.Kalemler("aktarim", p.Id).Select(x => x.Kopya().Birlestir(new Kayit { ["durum"] = "aktarildi" })).ToList();
                        if (KayitIslemleri.Dene(app, () => app.Kaydet("aktarim", new Kayit(), p.Id, kalem)))
                        {
                            KayitIslemleri.Duyur("aktarim");
                            KayitIslemleri.Duyur(tur == "sinav_bildirimi" ? "oturum" : "karar");
                            app.Bildir("basari", p.Metin("aktarim_no") + " aktarıldı olarak işlendi.");
                            b.Yenile();
                        }
                    })
                    : null
            }).ToList(), null, i => Gezgin.Ac("aktarim", partiler[i].Id), "Bu türde aktarım yok.", true, null, false);
        return Ui.Dikey(16,
            Ui.Kart(Ui.Dikey(10, tablo, butonlar), baslik, null, aciklama + " — portal alan sırası: " + string.Join(", ", basliklar)),
            hataListesi.Count > 0
                ? Ui.Kart(Ui.Tablo(new TabloSutunu[] { "Eksik alan — kayıt" }, hataListesi, null, null, "Kayıt bulunamadı.", true, null, false), "Ön kontrol hata listesi", null, "Bu kayıtlar dosyaya alınmadı; eksik alanı tamamlayıp yeniden hazırlayın.")
                : Ui.Uyari("Ön kontrol: eksik alan yok.", "basari"),
            Ui.Kart(liste, "Aktarım partileri", null, "Kalem bazında hata için partiyi açıp ilgili satırın durumunu 'hata' yapın ve portal açıklamasını yazın.")
        );
    }

    static UIElement TesvikSekmesi(Uygulama app, SayfaBaglami b)
    {
        // The start is the first of this month moved back one month, and the end is the day before
        // the first of this month; in January, AddMonths and AddDays roll back to December of the
        // prior year.
        var oncekiAyBasi = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddMonths(-1);
        var oncekiAySonu = new DateTime(Saat.Bugun.Year, Saat.Bugun.Month, 1).AddDays(-1);
        var bas = Tr.TarihCoz(b.Al("bas", null)) ?? oncekiAyBasi;
        var bit = Tr.TarihCoz(b.Al("bit", null)) ?? oncekiAySonu;
        var tBas = Ui.Tarih("Dönem başı", bas); var tBit = Ui.Tarih("Dönem sonu", bit);
        tBas.Width = 150; tBit.Width = 150;

        var adaylar = Br.HakedisAdaylari(app, Br.T(bas), Br.T(bit));
        var kalemler = Br.HakedisKalemleri(app, adaylar);
        var satirlar = kalemler.Select(k => new object[]
        {
            Br.AdayAdi(app, k.Tam("aday_id")), Br.TcknMaske(k.Metin("tckn")),
            Tr.Kisalt(app.GorunumAdi("yeterlilik", k.Tam("yeterlilik_id")), 30), Tr.TarihBicim(k["sonuc_tarihi"]),
            Tr.ParaBicim(k.Ondalik("sinav_ucreti"), "₺"), Tr.ParaBicim(k.Ondalik("belge_masrafi"), "₺"),
            Tr.ParaBicim(TesvikTutari(k), "₺"), Ui.SecimRozeti(app, "hakedis_kalem", "kalem_durumu", k["kalem_durumu"])
        }).ToList();
        var toplam = kalemler.Sum(TesvikTutari);
        bool yaz = app.Kimlik.Izin("hakedis", "yaz");
        var onKosul = Ui.Kart(Ui.Dikey(10,
            Ui.Yatay(10, tBas, tBit, Ui.Buton("Listele", "ikincil", "filtre", () =>
            { b.Parametreler["sekme"] = "tesvik"; b.Parametreler["bas"] = Br.T(tBas.Deger ?? bas); b.Parametreler["bit"] = Br.T(tBit.Deger ?? bit); b.Yenile(); })),
            Ui.Tablo(new TabloSutunu[] { "Aday", "TCKN", "Yeterlilik", "Karar", new("Sınav ücreti", true), new("Belge masrafı", true), new("Teşvik", true), "Durum" },
                satirlar, new object[] { "Toplam", null, null, null, null, null, Tr.ParaBicim(toplam, "₺"), null }, null,
                "Bu dönemde hak edişe girecek uygun başvuru yok.", true, null, true),
            yaz ? Ui.Buton("Hak ediş taslağı oluştur", "ana", "hesap", () =>
            {
                long id = 0;
                // The draft uses the current picker values, not the period last listed, so dates
                // changed without pressing Listele give a draft for the new dates; id is read only
                // when Dene returns true.
                if (KayitIslemleri.Dene(app, () => id = Br.HakedisOlustur(app, Br.T(tBas.Deger ?? bas), Br.T(tBit.Deger ?? bit))))
                {
                    KayitIslemleri.Duyur("hakedis");
                    app.Bildir("basari", app.GorunumAdi("hakedis", id) + " hazırlandı.");
                    Gezgin.Ac("hakedis", id);
                }
            }) : null), "Döneme girecek başvurular",
            null, "Teşvike uygun, 'belge verilsin' kararlı, karar tarihi dönemde ve başka hak edişte olmayanlar");

        var hakedisler = app.Listele("hakedis", new Kosul(), "donem_baslangic DESC", 10);
        var fonlar = Ui.Kart(Ui.Tablo(new TabloSutunu[] { "Hak ediş", "Dönem", new("Aday", true), new("Teşvik", true), new("Ödenen", true), new("Kalan", true), "Durum", "" },
            hakedisler.Select(h =>
            {
                object no = h.Metin("hakedis_no");
                object donem = Tr.TarihBicim(h["donem_baslangic"]) + " – " + Tr.TarihBicim(h["donem_bitis"]);
                object adet = Br.N(h.Tam("kalem_sayisi")), toplamT = Tr.ParaBicim(h.Ondalik("toplam_tesvik"), "₺"), odenen = Tr.ParaBicim(h.Ondalik("odenen_tutar"), "₺"), fark = Tr.ParaBicim(h.Ondalik("fark"), "₺");
                object durum = Ui.SecimRozeti(app, "hakedis", "durum", h["durum"]);
                var rapor = Ui.Buton("Rapor", "hayalet", "pdf", () => Gezgin.Yazdir("hakedis", h.Id, "hakedis-raporu"));
                // Payment entry needs a positive fark, durum "bildirildi" or "kismi_odendi", and
                // tahsilat write permission; a "kismi_odendi" file with fark 0 gets no button. The
                // page redraws only when YeniKayit returns a value.
                bool odeme = h.Ondalik("fark") > 0 && (h.Metin("durum") == "bildirildi" || h.Metin("durum") == "kismi_odendi");
                return new object[] { no, donem, adet, toplamT, odenen, fark, durum,
                    Ui.Yatay(4, rapor, odeme && app.Kimlik.Izin("tahsilat", "yaz")
                        ? Ui.Buton("Ödeme gir", "hayalet", "cuzdan", () =>
                        { if (Gezgin.YeniKayit("tahsilat", new { odeme_turu = "tesvik_fon", tesvik_hakedis_id = h.Id, tutar = h.Ondalik("fark"), efatura_durumu = "gerekmez", aciklama = "Teşvik fonu ödemesi — " + h.Metin("hakedis_no") }) is not null) b.Yenile(); })
                        : null) };
            }).ToList(), null, i => Gezgin.Ac("hakedis", hakedisler[i].Id), "Hak ediş dosyası yok.", true, null, true),
            "Hak edişler ve teşvik alacağı");
        return Ui.Dikey(16, onKosul, fonlar);
    }

    /// <summary>
    /// Exam fee plus certificate cost, capped by azami_tutar only when the cap is positive: 1500 +
    /// 300 gives 1200 with a cap of 1200, 1800 with a cap of 2000, and 1800 uncapped with a cap of
    /// 0.
    /// </summary>
    internal static decimal TesvikTutari(Kayit k) => k.Ondalik("azami_tutar") > 0 ? Math.Min(k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"), k.Ondalik("azami_tutar")) : k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi");
}
