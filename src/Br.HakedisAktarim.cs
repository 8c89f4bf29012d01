/*
 * Keeps hakedis, ucret_hakedis and aktarim records consistent with their line items, and builds
 * the row lists for the portal export. HakedisOlustur gathers applications with a belge_verilsin
 * karar in a period into a taslak hakedis. HakedisOdemeGuncelle later recomputes that hakedis's
 * paid amount and status from tahsilat rows and then refreshes every application on it. UcretOnce
 * validates a fee claim, and UcretSonra fills its lines once from UcretHesapla. AktarimOnce
 * derives a batch's counts and status from its lines, and AktarimSonra copies each processed
 * line's outcome onto the related oturum or karar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace JaltaLio
{
    public static partial class Br
    {
        /// <summary>
        /// Order of precedence: reddedildi is always kept, a positive payment covering a positive
        /// toplam gives odendi, and any other positive payment gives kismi_odendi. With nothing or
        /// a net negative paid, odendi and kismi_odendi fall back to bildirildi, and any other
        /// status is returned as is. Example: toplam 1000 with odenen 400 gives kismi_odendi and
        /// odenen 1000 gives odendi. Toplam 0 with odenen 50 also gives kismi_odendi, because the
        /// full-payment branch needs toplam above zero.
        /// </summary>
        public static string HakedisDurumu(string durum, decimal toplam, decimal odenen)
        {
            return durum == "reddedildi" ? durum
                : odenen > 0 && odenen >= toplam && toplam > 0 ? "odendi"
                : odenen > 0 ? "kismi_odendi"
                : durum == "odendi" || durum == "kismi_odendi" ? "bildirildi" : durum;
        }

        /// <summary>
        /// Tutar nets every linked tahsilat row, counting refunds (iade = 1) as negative, and
        /// rounds to two decimals: 500 paid and 100 refunded gives 400. Tarih is the latest
        /// non-refund date, and SQL MAX yields NULL when there is no such row.
        /// </summary>
        public static (decimal Tutar, string Tarih) HakedisOdenen(Uygulama app, long hakedis)
        {
            return (Yuvarla(app.Db.DegerOndalik("SELECT COALESCE(SUM(CASE WHEN `iade` = 1 THEN -`tutar` ELSE `tutar` END),0) FROM `tahsilat` WHERE `tesvik_hakedis_id` = ?", hakedis), 2),
                app.Db.DegerMetin("SELECT MAX(`tarih`) FROM `tahsilat` WHERE `tesvik_hakedis_id` = ? AND `iade` = 0", hakedis));
        }
        /// <summary>
        /// An unknown id is ignored. fark is toplam_tesvik minus the net paid, so an overpayment
        /// makes it negative.
        /// </summary>
        public static void HakedisOdemeGuncelle(Uygulama app, long hakedis)
        {
            var h = app.Bul("hakedis", hakedis);
            if (h == null) return;
            var oz = HakedisOdenen(app, hakedis);
            var durum = HakedisDurumu(h.Metin("durum"), h.Ondalik("toplam_tesvik"), oz.Tutar);
            app.Db.Guncelle("hakedis", new Kayit { ["odenen_tutar"] = oz.Tutar, ["odeme_tarihi"] = oz.Tarih, ["fark"] = Yuvarla(h.Ondalik("toplam_tesvik") - oz.Tutar, 2), ["durum"] = durum }, hakedis);
            // The hakedis row is updated before TahsilGuncelle runs for each application listed in
            // its hakedis_kalem rows.
            app.Motor.OnbellekTemizle();
            foreach (var basvuru in app.Db.KolonTam("SELECT `basvuru_id` FROM `hakedis_kalem` WHERE `hakedis_id` = ?", hakedis)) TahsilGuncelle(app, basvuru);
            // Compares against the status read before the update, so the log entry is written only
            // when the status really changed.
            if (durum != h.Metin("durum")) app.KayitEkle("tesvik_odeme", "hakedis", hakedis, h.Metin("hakedis_no") + ": " + app.Goster("hakedis", "durum", durum) + " · ödenen " + oz.Tutar.ParaBicim());
        }
        /// <summary>
        /// Only kabul lines count, and only when their hakedis is fully odendi. A kismi_odendi
        /// hakedis adds nothing, and no match yields 0.
        /// </summary>
        public static decimal BasvuruTesvikOdemesi(Uygulama app, long basvuru)
        {
            return app.Db.DegerOndalik("SELECT COALESCE(SUM(hk.`tesvik_tutari`),0) FROM `hakedis_kalem` hk JOIN `hakedis` h ON h.`id` = hk.`hakedis_id` WHERE hk.`basvuru_id` = ? AND hk.`kalem_durumu` = 'kabul' AND h.`durum` = 'odendi'", basvuru);
        }
        public static void HakedisSilOnce(Kayit k, Uygulama app)
        {
            // Any linked tahsilat row blocks deletion. So does any status other than taslak or
            // hazir.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `tahsilat` WHERE `tesvik_hakedis_id` = ?", k.Id) > 0) throw new Hata("Hak edişe bağlı fon ödemesi var; silinemez.");
            var durum = k.Metin("durum"); if (durum != "taslak" && durum != "hazir") throw new Hata("Bildirilmiş hak ediş silinemez.");
        }

        /// <summary>
        /// Both ends of bas..bit are inclusive, and results are ordered by karar_tarihi. An
        /// application already on a hakedis in any status except reddedildi is excluded, so
        /// rejecting a hakedis frees its applications for a later one.
        /// </summary>
        public static List<Kayit> HakedisAdaylari(Uygulama app, string bas, string bit) => app.Db.Satirlar("SELECT b.`id`, b.`basvuru_no`, b.`aday_id`, b.`yeterlilik_id`, b.`net_ucret`, k.`karar_tarihi`, k.`id` AS `karar_id` FROM `basvuru` b JOIN `karar` k ON k.`basvuru_id` = b.`id` WHERE b.`tesvik_uygunluk` = 'uygun' AND k.`karar` = 'belge_verilsin' AND k.`karar_tarihi` >= ? AND k.`karar_tarihi` <= ? AND b.`id` NOT IN (SELECT hk.`basvuru_id` FROM `hakedis_kalem` hk JOIN `hakedis` h ON h.`id` = hk.`hakedis_id` WHERE h.`durum` <> 'reddedildi') ORDER BY k.`karar_tarihi`", bas, bit);
        /// <summary>
        /// Builds one unsaved line per candidate. A missing aday or yeterlilik is replaced by an
        /// empty Kayit, so its fields come out empty instead of throwing. The belge number comes
        /// from the newest belge of the karar. A line without a KimlikNo becomes eksik_bilgi, and
        /// BasvuruTesvikOdemesi never counts such a line.
        /// </summary>
        public static List<Kayit> HakedisKalemleri(Uygulama app, IEnumerable<Kayit> adaylar) => adaylar.Select(r =>
        {
            var aday = app.Bul("aday", r.Tam("aday_id")) ?? new Kayit(); var yet = app.Bul("yeterlilik", r.Tam("yeterlilik_id")) ?? new Kayit();
            var belge = app.Db.DegerMetin("SELECT `myk_belge_no` FROM `belge` WHERE `karar_id` = ? ORDER BY `id` DESC LIMIT 1", r.Tam("karar_id"));
            var tckn = KimlikNo(aday);
            return new Kayit { ["basvuru_id"] = r.Id, ["aday_id"] = aday.Id, ["tckn"] = tckn, ["yeterlilik_id"] = yet.Id, ["seviye"] = yet.Metin("seviye"), ["sonuc_tarihi"] = r["karar_tarihi"], ["myk_belge_no"] = belge, ["sinav_ucreti"] = r.Ondalik("net_ucret"), ["belge_masrafi"] = yet.Ondalik("belge_masrafi"), ["azami_tutar"] = yet.Ondalik("tesvik_azami_tutar"), ["kalem_durumu"] = tckn.Length == 0 ? "eksik_bilgi" : "kabul" };
        }).ToList();
        public static long HakedisOlustur(Uygulama app, string bas, string bit)
        {
            // Nothing is written when the period has no candidates. Otherwise the hakedis is saved
            // as taslak together with its lines in one Kaydet call.
            var adaylar = HakedisAdaylari(app, bas, bit); if (adaylar.Count == 0) throw new Hata("Bu dönemde hak edişe girecek uygun başvuru yok.");
            var id = app.Kaydet("hakedis", new Kayit { ["donem_baslangic"] = bas, ["donem_bitis"] = bit, ["hazirlama_tarihi"] = Tr.Bugun(), ["durum"] = "taslak" }, kalemler: HakedisKalemleri(app, adaylar));
            app.KayitEkle("hakedis_hazirlandi", "hakedis", id, app.GorunumAdi("hakedis", id) + ": " + N(adaylar.Count) + " aday hak edişe toplandı.");
            return id;
        }

        public static Kayit UcretOnce(Kayit k, Kayit eski, Uygulama app)
        {
            // Dates are compared as strings in ordinal order. That ranks them correctly only when
            // all of them share one fixed-width, year-first format.
            if (string.CompareOrdinal(M(k["donem_bitis"]), M(k["donem_baslangic"])) < 0) throw new DogrulamaHatasi("donem_bitis", "Dönem sonu başından önce olamaz.");
            var p = app.Bul("degerlendirici", k.Tam("degerlendirici_id")) ?? throw new Hata("Personel bulunamadı.");
            // Overwritten with the personnel's model label and unit price, so the record holds the
            // terms as they were at save time.
            k["ucret_modeli"] = app.Goster("degerlendirici", "ucret_modeli", p["ucret_modeli"]) + " · " + p.Ondalik("birim_ucret").ParaBicim();
            // Two periods clash when the other one starts on or before this end and ends on or
            // after this start, so sharing a single boundary day is already a clash. The record's
            // own id is excluded on edit, and 0 is used for a new record.
            var cakisma = app.Db.DegerMetin("SELECT `hakedis_no` FROM `ucret_hakedis` WHERE `degerlendirici_id` = ? AND `id` <> ? AND `donem_baslangic` <= ? AND `donem_bitis` >= ?", p.Id, eski?.Id ?? 0, M(k["donem_bitis"]), M(k["donem_baslangic"]));
            if (cakisma != null) throw new Hata("Bu personelin dönemi çakışan ücret hak edişi var: " + cakisma + ".");
            if (k.Metin("durum") == "odendi" && M(k["odeme_tarihi"]).Length == 0) k["odeme_tarihi"] = Tr.Bugun();
            // Once eski is odendi, only a system call may move the record to another status.
            if (eski?.Metin("durum") == "odendi" && !Sistem(app) && k.Metin("durum") != "odendi") throw new Hata("Ödenmiş hak ediş geri alınamaz.");
            return k;
        }
        public static void UcretSonra(Kayit k, Uygulama app)
        {
            // Lines are built only while the record has none, so a later change of period or
            // person does not recompute existing lines.
            if (app.Kalemler("ucret_hakedis", k.Id).Count > 0) return;
            var kalemler = UcretHesapla(app, k.Tam("degerlendirici_id"), M(k["donem_baslangic"]), M(k["donem_bitis"]));
            if (kalemler.Count == 0) { app.Bildir("bilgi", "Dönemde personelin görev aldığı yapılmış oturum yok."); return; }
            // The total and lines are written back onto the same record, k.Id, with the
            // DenetimsizSecenek option.
            app.Kaydet("ucret_hakedis", new Kayit { ["toplam"] = kalemler.Sum(x => x.Ondalik("tutar")) }, k.Id, kalemler, KaydetSecenek.DenetimsizSecenek);
        }
        /// <summary>
        /// Produces one line per session and per role the person held in it. Only sessions in
        /// bas..bit (inclusive) with status yapildi, sonuc_girildi or kapandi count, in date and
        /// start order. An unknown person yields an empty list.
        /// </summary>
        public static List<Kayit> UcretHesapla(Uygulama app, long personel, string bas, string bit)
        {
            var p = app.Bul("degerlendirici", personel); if (p == null) return new List<Kayit>();
            var model = p.Metin("ucret_modeli"); var birim = p.Ondalik("birim_ucret");
            var oturumlar = app.Db.Satirlar("SELECT * FROM `oturum` WHERE `tarih` >= ? AND `tarih` <= ? AND `durum` IN ('yapildi','sonuc_girildi','kapandi') AND " + PersonelOturumSql(personel) + " ORDER BY `tarih`, `baslangic`", bas, bit);
            var r = new List<Kayit>(); var gunler = new HashSet<string>(StringComparer.Ordinal);
            foreach (var o in oturumlar) foreach (var g in Gorevler.Where(g => o.Tam(g) == personel))
                {
                    // Any role column other than the first three maps to sinav_sorumlusu.
                    var gorev = g switch { "degerlendirici_id" => "degerlendirici", "ikinci_degerlendirici_id" => "ikinci_degerlendirici", "gozetmen_id" => "gozetmen", _ => "sinav_sorumlusu" };
                    // aday_basi counts the session's attendees marked geldi or gec_kaldi. gunluk
                    // pays 1 only for the first line on each date, because the set rejects a
                    // repeated date. Any other model pays 1 per line. Example under gunluk: two
                    // sessions on one day give 1 and then 0. Under aday_basi, two roles in a
                    // session of 8 attendees give two lines of 8.
                    decimal miktar = model == "aday_basi" ? app.Db.DegerTam("SELECT COUNT(*) FROM `oturum_aday` WHERE `oturum_id` = ? AND `yoklama` IN ('geldi','gec_kaldi')", o.Id) : model == "gunluk" ? (gunler.Add(o.Metin("tarih")) ? 1 : 0) : 1;
                    // Lines with zero miktar, such as repeated days or sessions nobody attended,
                    // are dropped.
                    if (miktar != 0) r.Add(new Kayit { ["oturum_id"] = o.Id, ["tarih"] = o["tarih"], ["gorev"] = gorev, ["miktar"] = miktar, ["birim_ucret"] = birim, ["tutar"] = miktar * birim });
                }
            return r;
        }

        public static Kayit AktarimOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
        {
            // Lines passed in with the save take priority. Without them the stored lines of the
            // existing record are used, and a new record gets an empty list.
            var kalem = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("aktarim", eski.Id));
            var sinavBildirimi = k.Metin("tur") == "sinav_bildirimi";
            // Each line must point to an oturum in sinav_bildirimi batches and to a karar in any
            // other type. An error line also needs its portal error text.
            foreach (var s in kalem) { if (sinavBildirimi && s.Tam("oturum_id") == 0) throw new Hata("Sınav bildirimi aktarımında her satır bir oturuma bağlanmalı."); if (!sinavBildirimi && s.Tam("karar_id") == 0) throw new Hata("Sonuç ve belge talebi aktarımında her satır bir belgelendirme kararına bağlanmalı."); if (s.Metin("durum") == "hata" && M(s["hata_aciklama"]).Length == 0) throw new Hata("Hatalı aktarım satırında portal hata açıklaması zorunludur."); }
            k["kayit_sayisi"] = kalem.Count;
            k["hata_sayisi"] = kalem.Count(s => s.Metin("durum") == "hata");
            var basarili = kalem.Count(s => s.Metin("durum") == "aktarildi" || s.Metin("durum") == "duzeltildi");
            var hata = k.Tam("hata_sayisi");
            // No lines gives hazirlandi, all successful (aktarildi or duzeltildi) gives aktarildi,
            // and all errors gives hata. Any other mix containing an error or a success gives
            // kismi_hata, and only all-pending lines leave hazirlandi. Example: two aktarildi
            // lines and one bekliyor gives kismi_hata.
            k["durum"] = kalem.Count == 0 ? "hazirlandi" : basarili == kalem.Count ? "aktarildi" : hata == kalem.Count ? "hata" : hata > 0 ? "kismi_hata" : basarili > 0 ? "kismi_hata" : "hazirlandi";
            return k;
        }

        /// <summary>
        /// Each update is dated with the batch's tarih, and bekliyor lines change nothing.
        /// </summary>
        public static void AktarimSonra(Kayit k, Uygulama app)
        {
            var sinavBildirimi = k.Metin("tur") == "sinav_bildirimi";
            var tarih = M(k["tarih"]);
            foreach (var s in app.Kalemler("aktarim", k.Id))
            {
                var d = s.Metin("durum"); if (d == "bekliyor") continue;
                var basarili = d == "aktarildi" || d == "duzeltildi";
                if (sinavBildirimi && s.Tam("oturum_id") > 0)
                {
                    // A session changes only on a successful line. A pending notification state
                    // becomes its notified counterpart, and any other state is written back
                    // unchanged with a fresh date.
                    var o = app.Bul("oturum", s.Tam("oturum_id")); if (o == null) continue; if (!basarili) continue;
                    var sonDurum = o.Metin("myk_bildirim_durumu") switch { "degisiklik_bildirilecek" => "degisiklik_bildirildi", "iptal_bildirilecek" => "iptal_bildirildi", "bildirilecek" => "bildirildi", _ => o.Metin("myk_bildirim_durumu") };
                    app.Db.Guncelle("oturum", new Kayit { ["myk_bildirim_durumu"] = sonDurum, ["myk_bildirim_tarihi"] = tarih }, o.Id);
                    continue;
                }
                // Reached by lines of other batch types and by sinav_bildirimi lines without an
                // oturum. A line whose karar cannot be found is skipped.
                if (s.Tam("karar_id") <= 0) continue; var kr = app.Bul("karar", s.Tam("karar_id")); if (kr == null) continue;
                var guncelle = new Kayit();
                // For sonuc batches the karar mirrors the line status, takes the line's error text
                // on failure or keeps its own, and gets a transfer date only on success. For other
                // types only a successful line sets belge_talep_tarihi, and an existing date is
                // never overwritten.
                if (k.Metin("tur") == "sonuc") { guncelle["myk_aktarim_durumu"] = d == "hata" ? "hata" : d; guncelle["myk_hata_aciklama"] = d == "hata" ? s["hata_aciklama"] : kr["myk_hata_aciklama"]; if (basarili) guncelle["myk_aktarim_tarihi"] = tarih; }
                else if (basarili && M(kr["belge_talep_tarihi"]).Length == 0) guncelle["belge_talep_tarihi"] = tarih;
                // A karar with no changes is not saved. The others are saved quietly inside
                // Bayrakla with sistem_karar.
                if (guncelle.Count > 0) Bayrakla("sistem_karar", () => app.Kaydet("karar", guncelle, kr.Id, null, KaydetSecenek.SessizSecenek));
            }
            app.Motor.OnbellekTemizle();
        }

        /// <summary>
        /// Builds one export row per session awaiting notification, oldest first, each with its
        /// problems suffixed by the session number. A cancelled session is exported only when its
        /// pending notification is the cancellation itself.
        /// </summary>
        public static List<MykSatir> SinavBildirimSatirlari(Uygulama app)
        {
            var r = new List<MykSatir>(); var kurulusKodu = AyarMetin(app, "kurulus_kodu", "");
            foreach (var o in app.Listele("oturum", new Kosul { ["myk_bildirim_durumu"] = new[] { "bildirilecek", "degisiklik_bildirilecek", "iptal_bildirilecek" } }, "tarih ASC"))
            {
                if (o.Metin("durum") == "iptal" && o.Metin("myk_bildirim_durumu") != "iptal_bildirilecek") continue;
                var yet = app.Bul("yeterlilik", o.Tam("yeterlilik_id")) ?? new Kayit(); var yer = app.Bul("sinav_yeri", o.Tam("sinav_yeri_id")) ?? new Kayit();
                var degerlendirici = app.Bul("degerlendirici", o.Tam("degerlendirici_id"));
                var birimKodlari = OturumBirimleri(app, o).Select(b => b.Metin("birim_kodu")).ToList();
                // Any value other than teorik or performans, including an empty one, maps to T+P.
                var bilesen = o.Metin("bilesen") switch { "teorik" => "T", "performans" => "P", _ => "T+P" };
                var e = new List<string>(); if (kurulusKodu.Length == 0) e.Add("Kuruluş kodu (ayarlar)");
                if (degerlendirici == null) e.Add("Değerlendirici"); else if (M(degerlendirici["tckn"]).Length == 0) e.Add("Değerlendirici TCKN");
                if (birimKodlari.Count == 0 || birimKodlari.Any(x => x.Length == 0)) e.Add("Birim kodu");
                if (M(yer["adres"]).Length == 0) e.Add("Sınav yeri adresi");
                // A zero participant count is not a problem for a cancellation notice.
                if (o.Tam("katilimci_sayisi") == 0 && o.Metin("myk_bildirim_durumu") != "iptal_bildirilecek") e.Add("Aday yok");
                // Newlines in the address become spaces. A missing degerlendirici leaves its TCKN
                // and name cells empty.
                r.Add(new MykSatir(o.Id, 0, o.Metin("oturum_no"), app.GorunumAdi("yeterlilik", yet.Id), new List<string> { kurulusKodu, yet.Metin("uy_kodu"), yet.Metin("ad"), N(yet.Tam("revizyon_no")), string.Join(";", birimKodlari), bilesen, Tr.TarihBicim(o["tarih"]), o.Metin("baslangic"), o.Metin("bitis"), yer.Metin("ad"), yer.Metin("il"), yer.Metin("ilce"), yer.Metin("adres").Replace('\n', ' '), degerlendirici?.Metin("tckn") ?? "", degerlendirici?.Metin("ad_soyad") ?? "", N(o.Tam("katilimci_sayisi")), app.Goster("oturum", "myk_bildirim_durumu", o["myk_bildirim_durumu"]) }, e.Select(h => h + " — " + o.Metin("oturum_no")).ToList()));
            }
            return r;
        }
        private static List<string> AdayEksikleri(Kayit a)
        {
            // Missing candidate fields are shared by the sonuc and belge talebi rows, and the ID
            // label depends on uyruk.
            var e = new List<string>(); if (KimlikNo(a).Length == 0) e.Add(a.Metin("uyruk") == "yabanci" ? "Yabancı kimlik no" : "TCKN"); if (M(a["ad"]).Length == 0) e.Add("Ad"); if (M(a["soyad"]).Length == 0) e.Add("Soyad"); if (M(a["dogum_tarihi"]).Length == 0) e.Add("Doğum tarihi"); if (M(a["fotograf"]).Length == 0) e.Add("Fotoğraf"); return e;
        }
        /// <summary>
        /// Covers karar records in hazirlanacak or hata, oldest first. Results come from every
        /// application in the Zincir of the karar's basvuru, one row per result.
        /// </summary>
        public static List<MykSatir> SonucSatirlari(Uygulama app)
        {
            var r = new List<MykSatir>();
            foreach (var kr in app.Listele("karar", new Kosul { ["myk_aktarim_durumu"] = new[] { "hazirlanacak", "hata" } }, "karar_tarihi ASC"))
            {
                var aday = app.Bul("aday", kr.Tam("aday_id")) ?? new Kayit(); var yet = app.Bul("yeterlilik", kr.Tam("yeterlilik_id")) ?? new Kayit();
                var onEksik = AdayEksikleri(aday);
                var sonuclar = app.Db.Satirlar("SELECT s.*, b.`birim_kodu` FROM `sonuc` s JOIN `birim` b ON b.`id` = s.`birim_id` WHERE s.`basvuru_id` IN (" + string.Join(",", Zincir(app, kr.Tam("basvuru_id"))) + ") ORDER BY s.`sinav_tarihi`, b.`sira`, s.`bilesen`");
                if (sonuclar.Count == 0) onEksik.Add("Sonuç kaydı");
                foreach (var s in sonuclar)
                {
                    // Each row starts from a copy of the candidate problems, so per-result
                    // additions do not leak into the next row.
                    var e = new List<string>(onEksik); if (M(s["birim_kodu"]).Length == 0) e.Add("Birim kodu"); if (M(s["sinav_tarihi"]).Length == 0) e.Add("Sınav tarihi");
                    r.Add(new MykSatir(0, kr.Id, kr.Metin("karar_no"), (aday.Metin("ad") + " " + aday.Metin("soyad")).Trim(), new List<string> { KimlikNo(aday), aday.Metin("ad"), aday.Metin("soyad"), Tr.TarihBicim(aday["dogum_tarihi"]), yet.Metin("uy_kodu"), s.Metin("birim_kodu"), s.Metin("bilesen"), Tr.TarihBicim(s["sinav_tarihi"]), s.OndalikVeyaNull("puan_yuzde")?.SayiKisa(2) ?? "", app.Goster("sonuc", "sonuc", s["sonuc"]), kr.Metin("karar_no"), Tr.TarihBicim(kr["karar_tarihi"]) }, e.Distinct().Select(h => h + " — " + kr.Metin("karar_no")).ToList()));
                }
                // A karar without results still gets one row, with one empty cell per
                // SonucBasliklari entry so the columns stay aligned.
                if (sonuclar.Count == 0) r.Add(new MykSatir(0, kr.Id, kr.Metin("karar_no"), (aday.Metin("ad") + " " + aday.Metin("soyad")).Trim(), SonucBasliklari.Select(_ => "").ToList(), onEksik.Select(h => h + " — " + kr.Metin("karar_no")).ToList()));
            }
            return r;
        }
        /// <summary>
        /// Covers belge_verilsin decisions whose transfer succeeded, with belge_talep_tarihi given
        /// as null in the filter, oldest first. The last cell only states whether a photo exists.
        /// </summary>
        public static List<MykSatir> BelgeTalepSatirlari(Uygulama app)
        {
            var r = new List<MykSatir>();
            foreach (var kr in app.Listele("karar", new Kosul { ["karar"] = "belge_verilsin", ["myk_aktarim_durumu"] = new[] { "aktarildi", "duzeltildi" }, ["belge_talep_tarihi"] = null }, "karar_tarihi ASC"))
            {
                var aday = app.Bul("aday", kr.Tam("aday_id")) ?? new Kayit(); var yet = app.Bul("yeterlilik", kr.Tam("yeterlilik_id")) ?? new Kayit();
                var e = AdayEksikleri(aday); if (M(kr["basarili_birimler"]).Length == 0) e.Add("Başarılı birim");
                r.Add(new MykSatir(0, kr.Id, kr.Metin("karar_no"), (aday.Metin("ad") + " " + aday.Metin("soyad")).Trim(), new List<string> { KimlikNo(aday), aday.Metin("ad"), aday.Metin("soyad"), Tr.TarihBicim(aday["dogum_tarihi"]), yet.Metin("uy_kodu"), yet.Metin("ad"), yet.Metin("seviye"), kr.Metin("basarili_birimler"), kr.Metin("karar_no"), Tr.TarihBicim(kr["karar_tarihi"]), M(aday["fotograf"]).Length > 0 ? "Var" : "Yok" }, e.Select(h => h + " — " + kr.Metin("karar_no")).ToList()));
            }
            return r;
        }
    }
}
