/*
 * Validates and derives fields for birim, sinav_yeri, degerlendirici, cikar_iliskisi, firma and
 * aday records, and holds the shared helpers. Each ...Once routine normalises the incoming k,
 * checks it against the database, throws Hata or DogrulamaHatasi on a broken rule and returns k.
 * Each ...SilOnce throws when dependent rows exist. Among the record routines, CikarSonra is the
 * one that updates other rows: it re-checks upcoming sessions after a conflict of interest is
 * added. The helpers cover text and number formatting, role tests on app.Kimlik, lookup of the row
 * linked to the current user, the Bayrak counters and Erisim, which builds a per-role row filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;

namespace JaltaLio
{
    public static partial class Br
    {
        // ===================== OLAYLARDAN (uygulama doğrulama kancası) =====================
        public static Kayit BirimOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
        {
            // The yeterlilik is needed for its uy_kodu, which builds birim_kodu below.
            var ulusal = app.Bul("yeterlilik", k.Tam("yeterlilik_id")) ?? throw new Hata("Ulusal yeterlilik bulunamadı.");
            // kisa_kod is trimmed and upper-cased with TrBuyuk before any check. The duplicate
            // query compares it with UPPER(kisa_kod).
            k["kisa_kod"] = Tr.TrBuyuk(M(k["kisa_kod"]));
            if (k.Metin("kisa_kod").Contains(',') || k.Metin("kisa_kod").Contains(' '))
                throw new DogrulamaHatasi("kisa_kod", "Kısa kod boşluk ya da virgül içeremez.");
            // For a new record id is 0, so the id <> ? filter leaves the other rows in the
            // comparison.
            long id = eski?.Id ?? 0;
            // aynı yeterliliğin birimi aynı kısa kodu taşıyamaz
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `birim` WHERE `yeterlilik_id` = ? AND UPPER(`kisa_kod`) = ? AND `id` <> ?", ulusal.Id, k.Metin("kisa_kod"), id) > 0)
                throw new DogrulamaHatasi("kisa_kod", "Bu yeterlilikte aynı kısa kodlu bir birim var.");
            // For example, uy_kodu X with kisa_kod A1 gives X/A1.
            k["birim_kodu"] = ulusal.Metin("uy_kodu") + "/" + k.Metin("kisa_kod");
            if (!k.Bool("teorik_var") && !k.Bool("performans_var"))
                throw new Hata("Birimde en az bir sınav bileşeni (teorik ya da performans) olmalıdır.");
            // Each enabled bilesen needs its own positive size field: a question count for teorik
            // and a per-candidate time for performans.
            if (k.Bool("teorik_var") && k.Tam("teorik_soru_sayisi") <= 0) throw new DogrulamaHatasi("teorik_soru_sayisi", "Teorik sınavın soru sayısı girilmelidir.");
            if (k.Bool("performans_var") && k.Tam("performans_sure_dk") <= 0) throw new DogrulamaHatasi("performans_sure_dk", "Performans sınavının aday başı süresi girilmelidir.");
            // kontrol listesi: madde no tekil; kritik sayısı ve toplam puan oradan türetilir
            var ks = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("birim", eski.Id));
            // Empty madde_no values are left out of the duplicate test.
            var tekrar = ks.Select(s => M(s["madde_no"])).GroupBy(x => x).FirstOrDefault(g => g.Key.Length > 0 && g.Count() > 1);
            if (tekrar != null) throw new Hata("Kontrol listesinde aynı madde numarası iki kez girilmiş: " + tekrar.Key);
            // kritik_adim_sayisi is always recomputed. The point total is set only when rows exist
            // and is rounded to one decimal away from zero, so 2.25 + 3.1 = 5.35 becomes 5.4.
            k["kritik_adim_sayisi"] = ks.Count(s => s.Bool("kritik"));
            if (ks.Count > 0) k["kontrol_listesi_toplam_puan"] = Yuvarla(ks.Sum(s => s.Ondalik("puan")), 1);
            return k;
        }

        public static void BirimSilOnce(Kayit k, Uygulama app)
        {
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `birim_id` = ?", k.Id) > 0)
                throw new Hata("Bu birim için sınav sonucu var; silinemez.");
        }

        // Bir sınav bileşeni için maddeleri getirir; bileşen alanı boşsa P1 kabul edilir.
        public static List<Kayit> BirimMaddeleri(Uygulama app, long birim, string bilesen)
        {
            // With P1, rows marked P1 or with an empty bilesen are chosen. When nothing matches,
            // all rows are returned, except for P2, which returns the empty list.
            var tum = app.Kalemler("birim", birim);
            var secili = tum.Where(m => M(m["bilesen"]) == bilesen || (M(m["bilesen"]).Length == 0 && bilesen == "P1")).ToList();
            return secili.Count > 0 || bilesen == "P2" ? secili : tum;
        }

        public static Kayit SinavYeriOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
        {
            k["kod"] = Tr.TrBuyuk(M(k["kod"]));
            var ks = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("sinav_yeri", eski.Id));
            // Duplicate yeterlilik_id values among the rows are rejected; ids of 0 are ignored.
            var tekrar = ks.GroupBy(s => s.Tam("yeterlilik_id")).FirstOrDefault(g => g.Key > 0 && g.Count() > 1);
            if (tekrar != null) throw new Hata("Aynı yeterlilik uygun yeterlilikler listesine iki kez eklenmiş: " + app.GorunumAdi("yeterlilik", tekrar.Key));
            // son uygunluk kontrol doluyken sonraki kontrol boş kalmışsa yıl sonrası önerilir (kaydı engellemez)
            if (M(k["son_uygunluk_kontrol"]).Length > 0 && M(k["sonraki_uygunluk_kontrol"]).Length == 0)
                k["sonraki_uygunluk_kontrol"] = YilEkle(k["son_uygunluk_kontrol"], 1);
            return k;
        }

        public static void SinavYeriSilOnce(Kayit k, Uygulama app)
        {
            // Any oturum on this place blocks deletion.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `sinav_yeri_id` = ?", k.Id) > 0)
                throw new Hata("Bu sınav yerinde oturum kaydı var; silinemez. Kullanımı kapatın.");
        }

        /// <summary>
        /// Returns true when a yer_yeterlilik row links the place to the yeterlilik.
        /// </summary>
        public static bool YerUygun(Uygulama app, long yer, long yeterlilik)
            => app.Db.DegerTam("SELECT COUNT(*) FROM `yer_yeterlilik` WHERE `sinav_yeri_id` = ? AND `yeterlilik_id` = ?", yer, yeterlilik) > 0;

        public static Kayit PersonelOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler)
        {
            // gorevler must be non-empty.
            if (M(k["gorevler"]).Length == 0) throw new DogrulamaHatasi("gorevler", "En az bir görev seçin.");
            // taahhut_yenileme is always recomputed. sonraki_izleme is AyEkle(son_izleme_tarihi,
            // 12), or null when there is no last date.
            k["taahhut_yenileme"] = TaahhutYenileme(k);
            k["sonraki_izleme"] = M(k["son_izleme_tarihi"]).Length > 0 ? AyEkle(k["son_izleme_tarihi"], 12) : null;
            var ks = kalemler ?? (eski == null ? new List<Kayit>() : app.Kalemler("degerlendirici", eski.Id));
            var tekrar = ks.GroupBy(s => s.Tam("yeterlilik_id")).FirstOrDefault(g => g.Key > 0 && g.Count() > 1);
            if (tekrar != null) throw new Hata("Aynı yeterlilik yetkinlik listesine iki kez eklenmiş.");
            long? kullanici = k.TamVeyaNull("kullanici_id");
            // A null or 0 kullanici_id fails the > 0 test, so only real links must be unique
            // across degerlendirici rows.
            if (kullanici > 0 && app.Db.DegerTam("SELECT COUNT(*) FROM `degerlendirici` WHERE `kullanici_id` = ? AND `id` <> ?", kullanici.Value, eski?.Id ?? 0) > 0)
                throw new DogrulamaHatasi("kullanici_id", "Bu kullanıcı başka bir personel kaydına bağlı.");
            return k;
        }

        // Taahhüdün bir yıllık yenileme hatırlatması, gizlilik ya da tarafsızlık taahhütlerinden erken olanıyla
        public static string TaahhutYenileme(Kayit p)
        {
            // Each non-empty commitment date gets 12 months added. The earliest by ordinal order
            // is returned, or null when neither date is set.
            var liste = new[] { M(p["gizlilik_taahhut_tarihi"]), M(p["tarafsizlik_taahhut_tarihi"]) }.Where(x => x.Length > 0)
                .Select(x => AyEkle(x, 12)).Where(x => x.Length > 0).ToList();
            return liste.Count != 0 ? liste.Min(StringComparer.Ordinal) : null;
        }

        public static void PersonelSilOnce(Kayit k, Uygulama app)
        {
            // Session duties in any of the four columns and karar_verici_id are added together,
            // and any use blocks deletion.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE " + PersonelOturumSql(k.Id)) +
                app.Db.DegerTam("SELECT COUNT(*) FROM `karar` WHERE `karar_verici_id` = ?", k.Id) > 0)
                throw new Hata("Bu personel oturum ya da kararda görev almış; silinemez. Aktif işaretini kaldırın.");
        }

        /// <summary>
        /// The requested gorev is compared in TrBuyuk form with the codes stored in gorevler.
        /// </summary>
        public static bool Gorevli(Kayit p, string gorev) => Kodlar(p["gorevler"]).Contains(Tr.TrBuyuk(gorev));
        public static bool Yetkin(Uygulama app, long personel, long yeterlilik)
            => app.Db.DegerTam("SELECT COUNT(*) FROM `yetkinlik` WHERE `degerlendirici_id` = ? AND `yeterlilik_id` = ?", personel, yeterlilik) > 0;

        public static Kayit CikarOnce(Kayit k, Kayit eski, Uygulama app)
        {
            // At least one of aday_id and firma_id is required. bitis is compared with baslangic
            // only when both are present.
            if (Cevir.Bos(k["aday_id"]) && Cevir.Bos(k["firma_id"])) throw new Hata("Çıkar ilişkisinde aday ya da kurumdan en az biri seçilmelidir.");
            if (M(k["baslangic"]).Length > 0 && M(k["bitis"]).Length > 0 && string.CompareOrdinal(M(k["bitis"]), M(k["baslangic"])) < 0) throw new DogrulamaHatasi("bitis", "Bitiş başlangıçtan önce olamaz.");
            // değerlendirici yalnızca kendi beyanını girebilir
            if (Rol(app) == "degerlendirici" && !Sistem(app))
            {
                long benim = KullaniciPersoneli(app);
                // When the user has no linked degerlendirici row, KullaniciPersoneli gives 0, so
                // any other degerlendirici_id is rejected.
                if (k.Tam("degerlendirici_id") != benim) throw new Hata("Değerlendirici yalnızca kendi çıkar ilişkisi beyanını girebilir.");
            }
            return k;
        }

        // çıkar ilişkisi sonradan eklenmişse ilgili değerlendiricinin yaklaşmakta/yürüyen oturumları engellenir
        public static void CikarSonra(Kayit k, Uygulama app)
        {
            // The search covers planlandi or onaylandi sessions with tarih >= Tr.Bugun() where the
            // person holds any of the four duties. Each session is tested with TarafsizlikEngeli
            // against its rows' positive aday_id values.
            long p = k.Tam("degerlendirici_id");
            var oturumlar = app.Db.Satirlar("SELECT `id` FROM `oturum` WHERE `durum` IN ('planlandi','onaylandi') AND `tarih` >= ? AND " + PersonelOturumSql(p), Tr.Bugun());
            var engellenen = new List<string>();
            foreach (var o in oturumlar)
            {
                var ot = app.Bul("oturum", o.Id);
                if (ot == null) continue;
                var adaylar = app.Kalemler("oturum", ot.Id).Select(a => a.Tam("aday_id")).Where(x => x > 0).ToList();
                var (engel, neden) = TarafsizlikEngeli(app, p, ot, adaylar);
                if (engel)
                {
                    // A blocked session is marked engel, and the reason is passed through
                    // Tr.Kisalt with 240. OturumOnce resets the marking on the next save that
                    // passes its checks.
                    app.Db.Guncelle("oturum", new Kayit { ["tarafsizlik_kontrolu"] = "engel", ["tarafsizlik_aciklama"] = Tr.Kisalt(neden, 240) }, ot.Id);
                    engellenen.Add(ot.Metin("oturum_no"));
                }
            }
            if (engellenen.Count > 0)
            {
                // One log entry and one notice list every blocked session together.
                app.KayitEkle("tarafsizlik_engeli", "cikar_iliskisi", k.Id, "Yeni çıkar ilişkisi oturumlarda engel oluşturdu: " + string.Join(", ", engellenen));
                app.Bildir("uyari", "Çıkar ilişkisi şu oturumlarda tarafsızlık engeli oluşturdu: " + string.Join(", ", engellenen) + ". Personeli değiştirin ya da adayı başka oturuma taşıyın.");
            }
        }

        public static Kayit FirmaOnce(Kayit k, Kayit eski, Uygulama app)
        {
            string vkn = M(k["vkn"]);
            // A 10-character value goes to Tr.VknGecerli and an 11-character value to
            // Tr.TcknGecerli. Any other non-empty length fails.
            if (vkn.Length > 0 && !(vkn.Length == 10 ? Tr.VknGecerli(vkn) : vkn.Length == 11 && Tr.TcknGecerli(vkn, false)))
                throw new DogrulamaHatasi("vkn", "Vergi kimlik numarası (10 hane) ya da şahıs firmasında TCKN (11 hane) geçerli değil.");
            long? u = k.TamVeyaNull("kullanici_id");
            if (u > 0 && app.Db.DegerTam("SELECT COUNT(*) FROM `firma` WHERE `kullanici_id` = ? AND `id` <> ?", u.Value, eski?.Id ?? 0) > 0)
                throw new DogrulamaHatasi("kullanici_id", "Bu portal kullanıcısı başka bir kuruma bağlı.");
            // portal_aktif is set when a user is linked but is not cleared when the link is
            // removed.
            if (u > 0) k["portal_aktif"] = 1;
            return k;
        }

        public static void FirmaSilOnce(Kayit k, Uygulama app)
        {
            // One query adds the basvuru and tahsilat counts.
            if (app.Db.DegerTam("SELECT (SELECT COUNT(*) FROM `basvuru` WHERE `firma_id` = ?) + (SELECT COUNT(*) FROM `tahsilat` WHERE `firma_id` = ?)", k.Id, k.Id) > 0)
                throw new Hata("Kuruma bağlı başvuru ya da tahsilat var; silinemez.");
        }

        // Kurum bakiyesi: toplam(alacak) - tahsilat(iadeler düşülür, teşvik fonu hariç); vadesi geçmiş = vade gününden eski başvuruların kalanı
        public static (decimal Toplam, decimal Odenen, decimal Kalan, decimal Vadesi) KurumBakiye(Uygulama app, long firma)
        {
            // iptal basvuru are excluded, refunds count as negative and tesvik_fon is ignored. A
            // null odeme_vade_gun falls back to 30. For example, 1000 with 100 written off, paid
            // 500 and refunded 50 gives toplam 900, odenen 450 and kalan 450.
            decimal toplam = app.Db.DegerOndalik("SELECT COALESCE(SUM(`toplam` - COALESCE(`silinen_alacak`,0)),0) FROM `basvuru` WHERE `firma_id` = ? AND `durum` <> 'iptal'", firma);
            decimal odenen = app.Db.DegerOndalik("SELECT COALESCE(SUM(CASE WHEN `iade` = 1 THEN -`tutar` ELSE `tutar` END),0) FROM `tahsilat` WHERE `firma_id` = ? AND `odeme_turu` <> 'tesvik_fon'", firma);
            long vade = app.Db.DegerTam("SELECT COALESCE(`odeme_vade_gun`,30) FROM `firma` WHERE `id` = ?", firma);
            // The negated vade is passed to Tr.TarihEkle, and basvuru dated before the resulting
            // limit add their kalan to vadesi.
            string sinir = Tr.TarihEkle(Tr.Bugun(), -(int)vade, "day");
            decimal vadesi = app.Db.DegerOndalik("SELECT COALESCE(SUM(`kalan`),0) FROM `basvuru` WHERE `firma_id` = ? AND `durum` <> 'iptal' AND `basvuru_tarihi` < ?", firma, sinir);
            return (Yuvarla(toplam), Yuvarla(odenen), Yuvarla(toplam - odenen), Yuvarla(vadesi));
        }

        /// <summary>
        /// Sistem users always pass, as RolMu checks that first.
        /// </summary>
        public static bool ParaGorur(Uygulama app) => RolMu(app, "muhasebe", "basvuru_ofisi", "belgelendirme_sorumlusu", "kurum_temsilcisi");

        public static Kayit AdayOnce(Kayit k, Kayit eski, Uygulama app)
        {
            // ad goes through TrBasBuyuk and soyad through TrBuyuk before storing.
            k["ad"] = Tr.TrBasBuyuk(M(k["ad"]));
            k["soyad"] = Tr.TrBuyuk(M(k["soyad"]));
            long id = eski?.Id ?? 0;
            // Any uyruk other than yabanci, including empty, requires a TCKN. The other identity
            // field is cleared, so only one is stored.
            if (k.Metin("uyruk") != "yabanci")
            {
                string tc = M(k["tckn"]);
                if (tc.Length == 0) throw new DogrulamaHatasi("tckn", "T.C. uyruklu adayda TC kimlik numarası zorunludur.");
                if (!Tr.TcknGecerli(tc, false)) throw new DogrulamaHatasi("tckn", "TC kimlik numarası geçerli değil (11 hane, ilk hane 0 olamaz, 10. ve 11. hane denetimi).");
                // An existing aday with the same TCKN is named in the error, using its aday_no and
                // name.
                var mevcut = app.Db.Satir("SELECT `id`, `aday_no`, `ad`, `soyad` FROM `aday` WHERE `tckn` = ? AND `id` <> ?", tc, id);
                if (mevcut != null) throw new Hata("Bu TC kimlik numarasıyla kayıtlı bir aday zaten var: " + mevcut.Metin("aday_no") + " " + mevcut.Metin("ad") + " " + mevcut.Metin("soyad") + ".");
                k["yabanci_kimlik_no"] = null;
            }
            else
            {
                string yk = M(k["yabanci_kimlik_no"]);
                if (yk.Length == 0) throw new DogrulamaHatasi("yabanci_kimlik_no", "Yabancı uyruklu adayda yabancı kimlik / pasaport numarası zorunludur.");
                if (app.Db.DegerTam("SELECT COUNT(*) FROM `aday` WHERE `yabanci_kimlik_no` = ? AND `id` <> ?", yk, id) > 0)
                    throw new Hata("Bu yabancı kimlik numarasıyla kayıtlı bir aday zaten var.");
                k["tckn"] = null;
            }
            // Compared as text with Tr.Bugun(), so the two values must share the same year-first
            // form.
            if (M(k["dogum_tarihi"]).Length > 0 && string.CompareOrdinal(M(k["dogum_tarihi"]), Tr.Bugun()) > 0)
                throw new DogrulamaHatasi("dogum_tarihi", "Doğum tarihi bugünden sonra olamaz.");
            long? u = k.TamVeyaNull("kullanici_id");
            if (u > 0 && app.Db.DegerTam("SELECT COUNT(*) FROM `aday` WHERE `kullanici_id` = ? AND `id` <> ?", u.Value, id) > 0)
                throw new DogrulamaHatasi("kullanici_id", "Bu portal kullanıcısı başka bir adaya bağlı.");
            if (u > 0) k["portal_aktif"] = 1;
            // A kurum_temsilcisi cannot edit another firm's aday, and firma_id is forced to their
            // own. kaynak becomes kurum_toplu for new records or when it is empty.
            if (Rol(app) == "kurum_temsilcisi" && !Sistem(app))
            {
                long firma = KullaniciKurumu(app);
                if (eski != null && eski.Tam("firma_id") != firma) throw new Hata("Yalnızca kendi kurumunuzun adaylarını düzenleyebilirsiniz.");
                k["firma_id"] = firma;
                if (M(k["kaynak"]).Length == 0 || eski == null) k["kaynak"] = "kurum_toplu";
            }
            // The consent time is set only for a new record with kaynak portal and no value given.
            if (eski == null && M(k["kvkk_aydinlatma_zamani"]).Length == 0 && k.Metin("kaynak") == "portal")
                k["kvkk_aydinlatma_zamani"] = Tr.Simdi();
            return k;
        }

        public static void AdaySilOnce(Kayit k, Uygulama app)
        {
            // Any basvuru blocks deleting the aday.
            if (app.Db.DegerTam("SELECT COUNT(*) FROM `basvuru` WHERE `aday_id` = ?", k.Id) > 0)
                throw new Hata("Adayın başvurusu var; aday kartı silinemez (kayıtlar ISO/IEC 17024 gereği saklanır).");
        }

        // ===================== YARDIMCILAR =====================
        public static bool Bayrak(string ad) => Bayraklar.Value.TryGetValue(ad, out int n) && n > 0;
        /// <summary>
        /// Calls nest: inside two Bayrakla("x") calls the count is 2. The finally block lowers it
        /// even when fn throws, so Bayrak("x") turns false only after the outermost call ends.
        /// </summary>
        public static void Bayrakla(string ad, Action fn)
        {
            var d = Bayraklar.Value;
            d[ad] = (d.TryGetValue(ad, out int n) ? n : 0) + 1;
            try { fn(); } finally { d[ad]--; }
        }

        /// <summary>
        /// M trims the text from Cevir.Metin, so values made only of spaces count as empty in the
        /// Length checks.
        /// </summary>
        public static string M(object x) => Cevir.Metin(x).Trim();
        /// <summary>
        /// Midpoints round away from zero, so 2.345 becomes 2.35.
        /// </summary>
        public static decimal Yuvarla(decimal x, int n = 2) => Math.Round(x, n, MidpointRounding.AwayFromZero);
        /// <summary>
        /// Gun keeps the first 10 characters, or the whole text when it is shorter.
        /// </summary>
        public static string Gun(object ts) { string m = M(ts); return m.Length < 10 ? m : m[..10]; }
        public static string T(DateTime t) => t.ToString("yyyy-MM-dd", Inv);
        public static string TS(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", Inv);
        public static string N(long x) => x.ToString(Inv);
        public static string Yuzde(decimal x) => "%" + Tr.SayiKisa(x, 1);

        public static string Rol(Uygulama app) => app.Kimlik.Rol ?? "";
        /// <summary>
        /// With no user, or with an admin user, every role test passes.
        /// </summary>
        public static bool Sistem(Uygulama app) => app.Kimlik.Kullanici == null || app.Kimlik.Yonetici;
        public static bool RolMu(Uygulama app, params string[] roller) => Sistem(app) || roller.Contains(Rol(app));
        /// <summary>
        /// The lowest matching id is taken. When KullaniciId is not a long, the result is 0.
        /// </summary>
        public static long KullaniciPersoneli(Uygulama app) => app.Kimlik.KullaniciId is long k ? app.Db.DegerTam("SELECT `id` FROM `degerlendirici` WHERE `kullanici_id` = ? ORDER BY `id` LIMIT 1", k) : 0;
        public static long KullaniciAdayi(Uygulama app) => app.Kimlik.KullaniciId is long k ? app.Db.DegerTam("SELECT `id` FROM `aday` WHERE `kullanici_id` = ? ORDER BY `id` LIMIT 1", k) : 0;
        public static long KullaniciKurumu(Uygulama app) => app.Kimlik.KullaniciId is long k ? app.Db.DegerTam("SELECT `id` FROM `firma` WHERE `kullanici_id` = ? ORDER BY `id` LIMIT 1", k) : 0;

        // oturumdaki kişi = değerlendirici / ikinci değerlendirici / gözetmen / sınav sorumlusu
        public static string PersonelOturumSql(long p, string onek = "")
            => $"({onek}`degerlendirici_id` = {p} OR {onek}`ikinci_degerlendirici_id` = {p} OR {onek}`gozetmen_id` = {p} OR {onek}`sinav_sorumlusu_id` = {p})";

        // Rol → veri kısıtı; sistem ve yönetici için kısıt yoktur.
        public static Kosul Erisim(Uygulama app, string v)
        {
            // A null return means no filter. Unlisted tables get 1=0, which matches no rows.
            if (Sistem(app)) return null;
            switch (Rol(app))
            {
                case "aday":
                    long aday = KullaniciAdayi(app);
                    return v switch
                    {
                        "aday" => new Kosul { ["id"] = aday },
                        "basvuru" or "sonuc" or "karar" or "belge" or "tahsilat" or "itiraz" => new Kosul { ["aday_id"] = aday },
                        "oturum" => new Kosul { $"`id` IN (SELECT `oturum_id` FROM `oturum_aday` WHERE `aday_id` = {aday})" },
                        _ => new Kosul { "1=0" },
                    };
                case "kurum_temsilcisi":
                    long firma = KullaniciKurumu(app);
                    // sonuc and karar are visible only for aday rows with firma_ile_sonuc_paylasim
                    // = 1; belge and itiraz do not depend on that flag.
                    string kurumu = $"`aday_id` IN (SELECT `id` FROM `aday` WHERE `firma_id` = {firma} AND `firma_ile_sonuc_paylasim` = 1)";
                    return v switch
                    {
                        "firma" => new Kosul { ["id"] = firma },
                        "aday" or "basvuru" or "tahsilat" => new Kosul { ["firma_id"] = firma },
                        "sonuc" or "karar" => new Kosul { kurumu },
                        "belge" or "itiraz" => new Kosul { $"`aday_id` IN (SELECT `id` FROM `aday` WHERE `firma_id` = {firma})" },
                        "oturum" => new Kosul { $"`id` IN (SELECT oa.`oturum_id` FROM `oturum_aday` oa JOIN `aday` a ON a.`id` = oa.`aday_id` WHERE a.`firma_id` = {firma})" },
                        _ => new Kosul { "1=0" },
                    };
                case "degerlendirici":
                    long p = KullaniciPersoneli(app);
                    // PersonelOturumSql puts p directly into the text and wraps the four duty
                    // tests in parentheses. onek prefixes each column, so onek "o." gives
                    // o.`degerlendirici_id` = p, and so on for the other three.
                    string onOturum = "SELECT `id` FROM `oturum` WHERE " + PersonelOturumSql(p);
                    return v switch
                    {
                        "oturum" => new Kosul { PersonelOturumSql(p) },
                        "degerlendirici" => new Kosul { ["id"] = p },
                        "cikar_iliskisi" => new Kosul { ["degerlendirici_id"] = p },
                        "sonuc" or "video" => new Kosul { $"`oturum_id` IN ({onOturum})" },
                        "aday" => new Kosul { $"`id` IN (SELECT `aday_id` FROM `oturum_aday` WHERE `oturum_id` IN ({onOturum}))" },
                        "basvuru" => new Kosul { $"`id` IN (SELECT `basvuru_id` FROM `oturum_aday` WHERE `oturum_id` IN ({onOturum}))" },
                        "itiraz" => new Kosul { ["inceleyen_id"] = p },
                        "ucret_hakedis" => new Kosul { ["degerlendirici_id"] = p },
                        _ => new Kosul { "1=0" },
                    };
                default: return null;
            }
        }

        /// <summary>
        /// The result of app.SektorAyarTam is cast to int.
        /// </summary>
        public static int AyarTam(Uygulama app, string k, int vars) => (int)app.SektorAyarTam(k, vars);
    }
}
