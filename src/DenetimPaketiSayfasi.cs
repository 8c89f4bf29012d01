/*
 * Builds an audit-preparation page that checks evidence for each application under one
 * qualification within a date window. Satirlar reads each non-cancelled application in the window
 * and turns its sessions, results, latest decision, latest certificate and candidate photo into
 * pass/fail flags and a list of missing items. Ciz reads the selection from the page context,
 * draws the scope controls, and, when a qualification is found, adds summary figures, an index
 * table, a missing-evidence list and PDF/Excel exports. The "Paketi hazırla" button writes the
 * chosen values back into the context parameters and refreshes the page, so Ciz runs again with
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace JaltaLio;

public static class DenetimPaketiSayfasi
    {
        /// <summary>
        /// Returns one row per application, ordered by application date. The inclusive bounds
        /// compare basvuru_tarihi with the bas and bit strings, which Ciz formats with Br.T.
        /// </summary>
        public static List<DenetimSatiri> Satirlar(Uygulama app, long yeterlilik, string bas,
            string bit)
        {
            List<DenetimSatiri> satirlar = [];
            foreach (Kayit basvuru in app.Listele("basvuru", new Kosul
            {
                ["yeterlilik_id"] = yeterlilik, ["basvuru_tarihi >="] = bas,
                ["basvuru_tarihi <="] = bit, ["durum !="] = "iptal"
            }, "basvuru_tarihi ASC"))
            {
                List<Kayit> oturumlar = Br.BasvuruOturumlari(app, basvuru.Id);
                // sonucSayisi counts only results with a non-null sonuc, while kilitsiz counts
                // every result whose kilitli is 0 or null, including ones not yet scored.
                int sonucSayisi = (int)app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ? AND `sonuc` IS NOT NULL",
                    basvuru.Id);
                long kilitsiz = app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ? AND COALESCE(`kilitli`,0) = 0",
                    basvuru.Id);
                // A declaration counts as done if it is signed or has a non-empty file. All
                // returns true on an empty session list, so an application with no sessions passes
                // both this check and the video check.
                bool beyanTamam = oturumlar.All(x => x.Bool("beyan_imzalandi")
                    || Br.M(x["tarafsizlik_beyan_dosya"]).Length > 0);
                // Only sessions whose component Br.PerformansVar marks as performance need video,
                // and each one must have at least as many uploads as expected.
                bool videoTamam = oturumlar.Where(x => Br.PerformansVar(x.Metin("bilesen")))
                    .All(x => x.Tam("video_yuklenen") >= x.Tam("video_beklenen"));
                // The latest decision and the latest certificate are the rows with the highest id.
                // Each is null when none exists.
                Kayit karar = app.Listele("karar", new Kosul { ["basvuru_id"] = basvuru.Id },
                    "id DESC", 1).FirstOrDefault();
                Kayit belge = app.Listele("belge", new Kosul { ["basvuru_id"] = basvuru.Id },
                    "id DESC", 1).FirstOrDefault();
                // Missing items are added in the order of the checks below, and that order carries
                // into the joined text shown on the page and in the exports.
                List<string> eksik = [];
                bool evrakTamam = basvuru.Metin("evrak_durumu") == "tamam";
                if (!evrakTamam)
                {
                    eksik.Add("evrak");
                }

                if (oturumlar.Count > 0 && !beyanTamam)
                {
                    eksik.Add("tarafsızlık beyanı");
                }

                if (oturumlar.Count > 0 && !videoTamam)
                {
                    eksik.Add("video");
                }

                // Unlocked results are flagged only when at least one scored result exists. For
                // example, sonucSayisi 2 and kilitsiz 1 adds "kilitlenmemiş sonuç", while
                // sonucSayisi 0 adds nothing.
                if (sonucSayisi > 0 && kilitsiz > 0)
                {
                    eksik.Add("kilitlenmemiş sonuç");
                }

                // A missing decision is reported only for applications whose status is
                // "sonuclandi".
                if (basvuru.Metin("durum") == "sonuclandi" && karar == null)
                {
                    eksik.Add("karar");
                }

                // A decision to issue a certificate must also have its pre-check flag set.
                if (karar != null && karar.Metin("karar") == "belge_verilsin"
                    && !karar.Bool("on_kontrol_tamam"))
                {
                    eksik.Add("karar ön kontrolü");
                }

                // The photo counts as missing when the candidate's fotograf value is empty after
                // Br.M.
                if (Br.M(app.Db.DegerMetin(
                        "SELECT `fotograf` FROM `aday` WHERE `id` = ?",
                        basvuru.Tam("aday_id"))).Length == 0)
                {
                    eksik.Add("fotoğraf");
                }

                // Kilit is true only when results exist and none is unlocked. The page and the
                // Excel export show "—" for it when Sonuc is 0.
                satirlar.Add(new DenetimSatiri(basvuru, Br.AdayAdi(app, basvuru.Tam("aday_id")),
                    evrakTamam, oturumlar.Count, oturumlar.Count == 0 || beyanTamam, sonucSayisi,
                    sonucSayisi > 0 && kilitsiz == 0,
                    oturumlar.Count == 0 || videoTamam, karar?.Metin("karar_no") ?? "",
                    karar == null ? "" : app.Goster("karar", "karar", karar["karar"]),
                    belge?.Metin("myk_belge_no") ?? "", eksik));
            }

            return satirlar;
        }

        public static object Ciz(Uygulama app, SayfaBaglami b)
        {
            // The qualification comes from a numeric "yeterlilik" parameter. If there is none, it
            // comes from the context id when the page is opened on a yeterlilik record. Otherwise
            // it is 0, which means nothing is selected.
            long yeterlilikId = Cevir.SayisalMi(b.Al("yeterlilik")) ? Cevir.Tam(b.Al("yeterlilik")) :
                (b.Varlik == "yeterlilik" ? b.Id.GetValueOrDefault() : 0);
            // Missing or unparsable dates fall back to a window from twelve months before today up
            // to today.
            DateTime bas = Tr.TarihCoz(b.Al("bas")) ?? Saat.Bugun.AddMonths(-12);
            DateTime bit = Tr.TarihCoz(b.Al("bit")) ?? Saat.Bugun;
            List<Kayit> yeterlilikler = app.Listele("yeterlilik", new Kosul(), "uy_kodu ASC");
            SecimAlani ySec = Ui.Secim("Ulusal yeterlilik",
                yeterlilikler.Select(y => new SecimOgesi(Br.N(y.Id),
                    y.Metin("uy_kodu") + " " + y.Metin("ad"))),
                yeterlilikId > 0 ? Br.N(yeterlilikId) : null, "Yeterlilik seçin");
            ySec.Width = 360;
            TarihAlani tBas = Ui.Tarih("Başlangıç", bas);
            TarihAlani tBit = Ui.Tarih("Bitiş", bit);
            tBas.Width = 150;
            tBit.Width = 150;
            Yigin kapsam = Ui.Yatay(10, ySec, tBas, tBit, Ui.Buton("Paketi hazırla", "ana",
                "arsiv", () =>
                {
                    // Clearing first means a non-numeric selection removes the qualification from
                    // the parameters. An empty date field keeps the window currently shown.
                    b.Parametreler.Clear();
                    if (Cevir.SayisalMi(ySec.SeciliDeger))
                    {
                        b.Parametreler["yeterlilik"] = ySec.SeciliDeger;
                    }

                    b.Parametreler["bas"] = Br.T(tBas.Deger ?? bas);
                    b.Parametreler["bit"] = Br.T(tBit.Deger ?? bit);
                    b.Yenile();
                }));
            // With no qualification, or an id that finds no record, only the scope card and an
            // empty-state prompt are shown.
            Kayit yet = yeterlilikId > 0 ? app.Bul("yeterlilik", yeterlilikId) : null;
            if (yet == null)
            {
                return new SayfaIcerigi(Ui.Dikey(16,
                    Ui.Kart(kapsam, "Kapsam"), Ui.Bos(
                        "Denetim paketi için yeterlilik ve dönem seçin.", "arsiv")),
                    "Denetim hazırlık paketi");
            }

            // Clicking a row opens its application by row index. Rows with any missing item get
            // the "sari" highlight.
            List<DenetimSatiri> satirlar = Satirlar(app, yet.Id, Br.T(bas), Br.T(bit));
            TabloGorunumu tablo = Ui.Tablo(
                new TabloSutunu[] {
                    new TabloSutunu("Başvuru"), new TabloSutunu("Aday", false, "1.3*"),
                    new TabloSutunu("Evrak"), new TabloSutunu("Oturum", true, "Auto"),
                    new TabloSutunu("Beyan"), new TabloSutunu("Sonuç", true, "Auto"),
                    new TabloSutunu("Kilit"), new TabloSutunu("Video"), new TabloSutunu("Karar"),
                    new TabloSutunu("Belge") },
                satirlar.Select(s => new object[] {
                    s.Basvuru.Metin("basvuru_no"), s.Aday, VarEksik(s.Evrak), Br.N(s.Oturum),
                    VarEksik(s.Beyan), Br.N(s.Sonuc), s.Sonuc == 0 ? "—" : VarEksik(s.Kilit), VarEksik(s.Video),
                    s.KararNo.Length > 0 ? s.KararNo : "—", s.BelgeNo.Length > 0 ? s.BelgeNo : "—"
                }).ToList(),
                null,
                i => Gezgin.Ac("basvuru", satirlar[i].Basvuru.Id),
                "Dönemde başvuru yok.",
                true,
                i => satirlar[i].Eksik.Count > 0 ? "sari" : null,
                true);
            // The count of rows with missing items sets the stat colour (orange or green) and
            // decides between the missing-evidence card and the success alert.
            List<object[]> eksikler = satirlar.Where(s => s.Eksik.Count > 0)
                .Select(s => new object[] { s.Basvuru.Metin("basvuru_no"), s.Aday,
                    string.Join(", ", s.Eksik) })
                .ToList();
            // The session and appeal counts are queried separately from the rows over the same
            // date window. Appeals are matched by receipt date through their application's
            // qualification.
            long oturumlar = app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE "
                    + "`yeterlilik_id` = ? AND `tarih` BETWEEN ? AND ? AND `durum` <> 'iptal'",
                yet.Id, Br.T(bas), Br.T(bit));
            long itirazlar = app.Db.DegerTam("SELECT COUNT(*) FROM `itiraz` i JOIN `basvuru` "
                    + "b ON b.`id` = i.`basvuru_id` WHERE b.`yeterlilik_id` = ? AND "
                    + "i.`alinma_tarihi` BETWEEN ? AND ?",
                yet.Id, Br.T(bas), Br.T(bit));
            EsitIzgara istatistikler = Ui.DengeliIzgara(new UIElement[] {
                Ui.Istatistik("Başvuru", Br.N(satirlar.Count), "belge", "mavi"),
                Ui.Istatistik("Oturum", Br.N(oturumlar), "takvim", "mor"),
                Ui.Istatistik("Kanıtı eksik", Br.N(eksikler.Count), "uyari",
                    eksikler.Count > 0 ? "turuncu" : "yesil"),
                Ui.Istatistik("İtiraz / şikâyet", Br.N(itirazlar), "terazi", "gri") }, 4, 16, 200);
            Yigin butonlar = Ui.Yatay(8, Ui.Buton("PDF dizin", "ana", "pdf",
                () =>
                {
                    // The PDF writer is titled with the qualification code, name and window. Its
                    // content comes from BrBelgeler.DenetimDiziniYaz, the file name includes
                    // today's date, and only after export is an activity record logged with the
                    // row and missing counts.
                    BelgeYazici yazici = BelgeServisi.Yazici(app,
                        "Denetim hazırlık paketi dizini",
                        yet.Metin("uy_kodu") + " " + yet.Metin("ad") + " · "
                        + Tr.TarihBicim(Br.T(bas)) + " – " + Tr.TarihBicim(Br.T(bit)),
                        null, DateTime.Today, true);
                    BrBelgeler.DenetimDiziniYaz(yazici, app, yet, Br.T(bas), Br.T(bit));
                    DisaAktar.Pdf(app, yazici,
                        "denetim-paketi-" + yet.Metin("uy_kodu") + "-" + Tr.Bugun());
                    app.KayitEkle("denetim_paketi", "yeterlilik", yet.Id,
                        yet.Metin("uy_kodu") + ": denetim paketi dizini (" + Br.N(satirlar.Count)
                        + " başvuru, " + Br.N(eksikler.Count) + " eksik kanıt).");
                }),
                Ui.Buton("Excel", "ikincil", "excel",
                    () => DisaAktar.Tablo(app,
                        "denetim-paketi-" + yet.Metin("uy_kodu"), "Dizin",
                        ["Başvuru", "Aday", "Başvuru tarihi", "Durum", "Evrak", "Oturum",
                            "Beyan", "Sonuç", "Kilit", "Video", "Karar no", "Karar", "Belge no",
                            "Eksik kanıt"],
                        satirlar.Select(s => new object[] {
                            s.Basvuru.Metin("basvuru_no"), s.Aday,
                            Tr.TarihBicim(s.Basvuru["basvuru_tarihi"]),
                            app.Goster("basvuru", "durum", s.Basvuru["durum"]),
                            VarEksik(s.Evrak), s.Oturum, VarEksik(s.Beyan), s.Sonuc,
                            s.Sonuc == 0 ? "—" : VarEksik(s.Kilit), VarEksik(s.Video), s.KararNo, s.Karar,
                            s.BelgeNo, string.Join(", ", s.Eksik) }))));
            return new SayfaIcerigi(Ui.Dikey(16,
                Ui.Kart(kapsam, "Kapsam"),
                istatistikler,
                Ui.Kart(Ui.Dikey(10, tablo, butonlar), "Kayıt dizini"),
                eksikler.Count > 0 ? Ui.Kart(Ui.Tablo(new TabloSutunu[] {
                        new TabloSutunu("Başvuru"), "Aday",
                        new TabloSutunu("Eksik kanıt", false, "2*") },
                        eksikler, null, null, "Kayıt bulunamadı.", true, null, false),
                        "Denetimden önce tamamlanacaklar")
                    : Ui.Uyari("Dönemdeki tüm başvurularda kanıt kayıtları tam.", "basari")),
                "Denetim hazırlık paketi")
                { AltBaslik =
                    yet.Metin("uy_kodu") + " " + yet.Metin("ad") + " · " + Tr.TarihBicim(Br.T(bas))
                    + " – " + Tr.TarihBicim(Br.T(bit)) };
        }

        /// <summary>
        /// Maps a flag to the "Var"/"Eksik" label used in the table, the exports and the missing
        /// list.
        /// </summary>
        internal static string VarEksik(bool x)
        {
            return x ? "Var" : "Eksik";
        }

        /// <summary>
        /// One audit row: the application record, the candidate name, the evidence flags, the
        /// counts, the decision and certificate numbers, the decision label, and the missing-item
        /// labels.
        /// </summary>
        public sealed record DenetimSatiri(Kayit Basvuru, string Aday, bool Evrak, int Oturum,
            bool Beyan, int Sonuc, bool Kilit, bool Video, string KararNo, string Karar,
            string BelgeNo, List<string> Eksik);
    }
