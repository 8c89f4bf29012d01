/*
 * Registers the sector's behaviour tests, one per business rule. Each test builds its own
 * qualification, candidates, applications and sessions through app.Kaydet with the silent option,
 * then drives one rule and asserts the outcome with app.Dogrula. The private helpers form a chain
 * that follows the real workflow: Kurulum sets up a qualification with units, evaluators and an
 * exam place; Aday and Basvuru open a candidate and an application; Onayli approves the documents,
 * pays the balance and approves; Oturum books a session; Yoklama records attendance; SonucT and
 * SonucP enter results; Kilitle locks them. Expected refusals are checked with Engellendi, which
 * counts only an Hata exception as a block. The static counter _n, bumped by Tckn, Kurulum and
 * Aday, keeps codes, names and identity numbers apart between calls, and a few tests read sample
 * data already in the database and skip their checks when none is found.
 */
using CY.Veri;

namespace JaltaLio;

/// <summary>
/// Sektörün kendi testleri. Her biri bir iş kuralını sınıyor — TCKN, son tarih,
/// teşvik, görev ayrılığı, kapı şartı, itiraz akışı, aktarım, hak ediş.
/// </summary>
public static class BrTestler
{
    /// <summary>
    /// Shared by every test in the run and not reset here. Tckn, Kurulum and Aday increment it, and
    /// its value is appended to codes, names and identity bases so that records made by separate
    /// calls don't repeat the same text or number.
    /// </summary>
    static int _n;

    /// <summary>O günden bugüne göre geçmiş ya da gelecek tarih.</summary>
    static string T(int gun) => Br.T(Saat.Bugun.AddDays(gun));

    /// <summary>
    /// Runs the action and reports whether it was refused. It returns true only when the action
    /// throws Hata and false when it completes. Any other exception type is not caught and reaches
    /// the test, so a crash is not mistaken for a rule that blocked the save.
    /// </summary>
    static bool Engellendi(Action fn)
    {
        try { fn(); }
        catch (Hata) { return true; }
        return false;
    }

    /// <summary>Geçerli bir TCKN üretir; sayaçtan ve saniyeden türer.</summary>
    static string Tckn()
    {
        // The counter moves before the base is built, so two numbers made within the same second
        // still start from different bases.
        _n++;
        // Each call steps the base by 7919, and the current second adds variation between runs.
        // Example: with _n at 1 and the second at 0, the base is 31000000 + 7919 = 31007919.
        var temel = 31000000 + _n * 7919 + Saat.Simdi.Second;
        var h = new int[11];
        // The first digit is fixed at 7, which keeps the number from starting with zero, as a T.C.
        // identity number must not.
        h[0] = 7;
        // PadLeft guarantees at least 8 characters, so the slice below always applies and keeps
        // only the last 8 digits if the base ever grows longer. Those 8 digits fill positions 1 to
        // 8.
        var s = temel.ToString(Br.Inv).PadLeft(8, '0');
        var t = s.Length >= 8 ? s[^8..] : s;
        for (var i = 0; i < 8; i++) h[i + 1] = t[i] - '0';
        // The tenth digit follows the T.C. identity checksum: seven times the sum of positions 0,
        // 2, 4, 6 and 8, minus the sum of positions 1, 3, 5 and 7, taken mod 10. C#'s % keeps the
        // sign of a negative difference, so the +10 and the second mod pull the result back into
        // 0–9. For base 31007919 the digits 7,3,1,0,0,7,9,1,9 give 26×7 − 11 = 171, so the digit
        // is 1.
        h[9] = (((h[0] + h[2] + h[4] + h[6] + h[8]) * 7
                 - (h[1] + h[3] + h[5] + h[7])) % 10 + 10) % 10;
        // The eleventh digit is the sum of the first ten digits mod 10. Continuing the example,
        // 7+3+1+0+0+7+9+1+9+1 = 38 gives 8, and the full number is 73100791918.
        h[10] = h.Take(10).Sum() % 10;
        return string.Concat(h.Select(x => x.ToString(Br.Inv)));
    }

    /// <summary>
    /// Bir yeterlilik kurar: birimleriyle birlikte, kendi değerlendiricileri ve
    /// sınav yeriyle.
    /// </summary>
    static Kur Kurulum(Uygulama app, int asgariSecmeli = 0, bool tesvik = true,
        string evrak = "kimlik,fotograf", int istasyon = 2, int teorikKapasite = 10)
    {
        // Bumped once per setup, so the qualification code, its name and the exam place code share
        // this value. Each evaluator made later by P sees a higher value, because Tckn bumps the
        // counter again.
        _n++;
        // The qualification stays authorised for about 700 more days and is in the incentive
        // scheme when tesvik is true. Its fees, VAT rate, 12-month unit validity, minimum age of
        // 18, 24-month surveillance and 5-year certificate life feed the fee, age, validity and
        // certificate tests below. zorunlu_evraklar is the comma list from evrak, and the document
        // test expects one required document row per entry.
        var yet = app.Kaydet("yeterlilik", new Kayit
        {
            ["uy_kodu"] = "99UY" + (1000 + _n).ToString(Br.Inv) + "-3",
            ["ad"] = "Test yeterliliği " + Br.N(_n),
            ["seviye"] = "3",
            ["yetki_durumu"] = "yetkili",
            ["yetki_bitis"] = T(700),
            ["tesvik_kapsaminda"] = tesvik ? 1 : 0,
            ["tesvik_azami_tutar"] = 5000m,
            ["sinav_ucreti_tam"] = 3000m,
            ["belge_masrafi"] = 500m,
            ["kdv_orani"] = 20m,
            ["birim_gecerlilik_ay"] = 12,
            ["asgari_secmeli_birim"] = asgariSecmeli,
            ["asgari_yas"] = 18,
            ["zorunlu_evraklar"] = evrak,
            ["gozetim_ay"] = 24,
            ["belge_gecerlilik_yil"] = 5,
            ["aktif"] = 1,
        }, null, null, KaydetSecenek.SessizSecenek);

        // Local helper that saves one evaluator with current confidentiality and impartiality
        // pledges, a contract running one more year, and a per-candidate fee of 100. When yetkin
        // is true, it adds a child row naming this qualification, which the assignment tests treat
        // as competence. Without that row, the evaluator is refused for this qualification.
        long P(string ad, string gorev, bool yetkin) => app.Kaydet("degerlendirici", new Kayit
        {
            ["ad_soyad"] = ad + " " + Br.N(_n),
            ["tckn"] = Tckn(),
            ["gorevler"] = gorev,
            ["calisma_sekli"] = "sozlesmeli",
            ["sozlesme_bitis"] = T(365),
            ["gizlilik_taahhut_tarihi"] = T(-30),
            ["tarafsizlik_taahhut_tarihi"] = T(-30),
            ["gunluk_azami_aday"] = 20,
            ["aktif"] = 1,
            ["ucret_modeli"] = "aday_basi",
            ["birim_ucret"] = 100m,
        }, null, yetkin
            ? new[] { new Kayit { ["yeterlilik_id"] = yet } }
            : null, KaydetSecenek.SessizSecenek);

        // Unit A1 is mandatory and theory only: 20 questions, a 60% pass mark and a fee of 1000.
        // It is the cheapest mandatory unit and is used alone by theory-only sessions.
        var b = app.Kaydet("birim", new Kayit
        {
            ["yeterlilik_id"] = yet,
            ["kisa_kod"] = "A1",
            ["sira"] = 1,
            ["ad"] = "İSG",
            ["tur"] = "zorunlu",
            ["teorik_var"] = 1,
            ["teorik_soru_sayisi"] = 20,
            ["teorik_esik_yuzde"] = 60m,
            ["performans_var"] = 0,
            ["birim_ucreti"] = 1000m,
        }, null, null, KaydetSecenek.SessizSecenek);
        // Unit A2 is mandatory, with theory plus a P1 performance part of 45 minutes per
        // candidate, an 80% mark and a fee of 2000. Its three criteria total 100 points, and the
        // first, worth 20, is critical, so missing it fails the part whatever the total. The 45
        // minutes also drives the performance capacity check.
        var c = app.Kaydet("birim", new Kayit
        {
            ["yeterlilik_id"] = yet,
            ["kisa_kod"] = "A2",
            ["sira"] = 2,
            ["ad"] = "Uygulama",
            ["tur"] = "zorunlu",
            ["teorik_var"] = 1,
            ["teorik_soru_sayisi"] = 20,
            ["teorik_esik_yuzde"] = 60m,
            ["performans_var"] = 1,
            ["performans_bilesen"] = "P1",
            ["performans_sure_dk"] = 45,
            ["performans_esik_yuzde"] = 80m,
            ["birim_ucreti"] = 2000m,
        }, null, new[]
            {
                Mb("1", "Güvenlik önlemi", 20m, true),
                Mb("2", "İşlem", 40m),
                Mb("3", "Kontrol", 40m),
            }, KaydetSecenek.SessizSecenek);
        // Unit B1 is an elective, performance-only unit with two 50-point criteria and a fee of
        // 1500. It only stands between a candidate and a certificate when asgariSecmeli requires
        // electives, as in the missing-unit test.
        var d = app.Kaydet("birim", new Kayit
        {
            ["yeterlilik_id"] = yet,
            ["kisa_kod"] = "B1",
            ["sira"] = 3,
            ["ad"] = "Seçmeli uygulama",
            ["tur"] = "secmeli",
            ["teorik_var"] = 0,
            ["performans_var"] = 1,
            ["performans_bilesen"] = "P1",
            ["performans_sure_dk"] = 45,
            ["performans_esik_yuzde"] = 80m,
            ["birim_ucreti"] = 1500m,
        }, null, new[] { Mb("1", "Hazırlık", 50m), Mb("2", "Uygulama", 50m) },
            KaydetSecenek.SessizSecenek);

        // A fixed-site exam place, linked to the qualification through its child row. Its theory
        // seats and performance stations are the inputs that bound session capacity.
        var yer = app.Kaydet("sinav_yeri", new Kayit
        {
            ["kod"] = "TST-" + Br.N(_n),
            ["ad"] = "Test sınav yeri " + Br.N(_n),
            ["tur"] = "sabit_merkez",
            ["teorik_kapasite"] = teorikKapasite,
            ["performans_istasyon_sayisi"] = istasyon,
            ["aktif"] = 1,
            ["adres"] = "Test adresi",
        }, null, new[] { new Kayit { ["yeterlilik_id"] = yet } }, KaydetSecenek.SessizSecenek);

        // The arguments follow the Kur field order. Deg both assesses and decides, Deg2 assesses
        // and sits on the appeal committee, Kv only decides, and Goz supervises. Only the first
        // two get competence rows, so Deg, the default evaluator of Oturum, is the one that
        // clashes with decision and conflict rules.
        return new Kur(yet, yer,
            P("Test Değerlendirici", "degerlendirici,karar_verici", true),
            P("Test İkinci", "degerlendirici,itiraz_komitesi", true),
            P("Test Karar", "karar_verici", false),
            P("Test Gözetmen", "gozetmen,sinav_sorumlusu", false),
            b, c, d);
    }

    /// <summary>
    /// Opens a T.C. candidate with a fresh identity number and a photo path. dogum can be null to
    /// test a missing birth date, and firma links the candidate to a company for discounts and
    /// portal views. The surname takes a bumped counter value, so it differs on every call.
    /// </summary>
    static long Aday(Uygulama app, long? firma = null, string? dogum = "1990-05-05")
        => app.Kaydet("aday", new Kayit
        {
            ["ad"] = "Test",
            ["soyad"] = "Aday" + Br.N(++_n),
            ["uyruk"] = "tc",
            ["tckn"] = Tckn(),
            ["dogum_tarihi"] = dogum,
            ["firma_id"] = firma,
            ["fotograf"] = "aday/test.png",
        }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>
    /// Opens a first-certificate application dated 60 days back, waiting for documents, with the
    /// prerequisite declaration already set. With kapsam 'tam' it covers the whole qualification;
    /// with 'birim', the codes in birimler decide which unit fees make up the price.
    /// </summary>
    static long Basvuru(Uygulama app, Kur k, long aday, bool tesvik = false,
        string kapsam = "tam", string? birimler = null)
        => app.Kaydet("basvuru", new Kayit
        {
            ["aday_id"] = aday,
            ["yeterlilik_id"] = k.Yet,
            ["basvuru_tarihi"] = T(-60),
            ["basvuru_turu"] = "ilk_belge",
            ["kapsam"] = kapsam,
            ["secilen_birimler"] = birimler,
            ["tercih_tarih"] = T(-50),
            ["on_kosul_beyan"] = 1,
            ["tesvik_talep"] = tesvik ? 1 : 0,
            ["durum"] = "evrak_bekliyor",
        }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>Bütün evrak kalemlerini onaylar.</summary>
    static void EvrakOnayla(Uygulama app, long b)
    {
        // Copies each stored document row and marks the copy approved. The copies go back as the
        // child rows of the same save, so row ids and other fields are kept.
        var kalemler = app.Kalemler("basvuru", b).Select(e => e.Kopya()
            .Birlestir(new Kayit { ["durum"] = "onaylandi" })).ToList();
        // The signed-contract flag is set in the same save as the approved document rows.
        app.Kaydet("basvuru", new Kayit { ["sozlesme_imzali"] = 1 }, b,
            kalemler, KaydetSecenek.SessizSecenek);
    }

    static long Onayli(Uygulama app, Kur k, long? aday = null, string kapsam = "tam",
        string? birimler = null)
    {
        // Runs the approval path in the order the rules require: documents first, then payment,
        // then status. The age and document test shows that approving before either of the first
        // two steps throws.
        var b = Basvuru(app, k, aday ?? Aday(app), kapsam: kapsam, birimler: birimler);
        EvrakOnayla(app, b);
        // Read again after the document save, so the stored balance reflects the fee the save
        // computed.
        var kayit = app.Bul("basvuru", b)!;
        // Pays only when something is owed; a zero balance needs no collection row. The payment is
        // dated 58 days back, after the application date of 60 days back.
        if (kayit.Ondalik("kalan") > 0)
            app.Kaydet("tahsilat", new Kayit
            {
                ["basvuru_id"] = b,
                ["tutar"] = kayit.Ondalik("kalan"),
                ["odeme_turu"] = "nakit",
                ["tarih"] = T(-58),
            }, null, null, KaydetSecenek.SessizSecenek);
        // Approval comes last, once documents and payment are in place.
        app.Kaydet("basvuru", new Kayit { ["durum"] = "onaylandi" }, b, null,
            KaydetSecenek.SessizSecenek);
        return b;
    }

    /// <summary>Uygun bir oturum kurar.</summary>
    static long Oturum(Uygulama app, Kur k, int gun, IEnumerable<long> basvurular,
        string bilesen = "teorik_ve_performans", string birimler = "A1, A2",
        long? deg = null, string bas = "09:00", string bit = "17:00", bool onayli = true,
        long? ikinci = null, long? firma = null, string? rotasyon = null)
    {
        // Materialised once, because both the row count and each index are needed when building
        // the attendee rows.
        var liste = basvurular.ToList();
        // By default the session is both approved and notified. With onayli false it stays planned
        // with notification pending, which the notification test shows is accepted. deg falls back
        // to Deg, and the supervisor is always Goz.
        return app.Kaydet("oturum", new Kayit
        {
            ["yeterlilik_id"] = k.Yet,
            ["sinav_yeri_id"] = k.Yer,
            ["tarih"] = T(gun),
            ["baslangic"] = bas,
            ["bitis"] = bit,
            ["bilesen"] = bilesen,
            ["kapsanan_birimler"] = birimler,
            ["degerlendirici_id"] = deg ?? k.Deg,
            ["ikinci_degerlendirici_id"] = ikinci,
            ["gozetmen_id"] = k.Goz,
            ["kurum_ici_firma_id"] = firma,
            ["rotasyon_gerekcesi"] = rotasyon,
            ["myk_bildirim_durumu"] = onayli ? "bildirildi" : "bildirilecek",
            ["durum"] = onayli ? "onaylandi" : "planlandi",
        }, null, liste.Select((b, i) => (Kayit)new()
        {
            // One attendee row per application, with running numbers starting at 1 in list order.
            ["basvuru_id"] = b,
            // Performansı olan bileşende istasyon doldurulur.
            ["istasyon_no"] = Br.PerformansVar(bilesen) ? 1 : null,
            ["sira_no"] = i + 1,
        }).ToList(), KaydetSecenek.SessizSecenek);
    }

    /// <summary>Oturumdaki adaya yoklama girer; listede olmayanlar “geldi” sayılır.</summary>
    static void Yoklama(Uygulama app, long o, Dictionary<long, string>? ozel = null)
    {
        // Starts from the stored attendee rows, so row ids, seats and stations are kept and only
        // attendance is added.
        var adaylar = app.Kalemler("oturum", o);
        // Candidates named in ozel get the given status, for example 'gelmedi'. Everyone else,
        // including everyone when ozel is null, is recorded as present with the identity check
        // done.
        var kalemler = adaylar.Select(x => x.Kopya().Birlestir(new Kayit
        {
            ["yoklama"] = ozel is not null && ozel.TryGetValue(x.Tam("basvuru_id"), out var ozelDurum)
                          ? (object)ozelDurum : "geldi",
            ["kimlik_kontrol"] = 1,
        })).ToList();
        // Moves the session to 'yapildi' with the declaration signed in the same save as
        // attendance. The absence test shows that absent candidates then receive 'girmedi' results
        // for each component of the session.
        app.Kaydet("oturum", new Kayit { ["durum"] = "yapildi", ["beyan_imzalandi"] = 1 },
            o, kalemler, KaydetSecenek.SessizSecenek);
    }

    /// <summary>
    /// Enters a T1 theory result out of 20 questions; the save works out the stored percentage and
    /// pass or fail. For example, 12 correct gives 60%. Passing id updates that result instead of
    /// adding a new one, which the threshold and locking tests rely on.
    /// </summary>
    static long SonucT(Uygulama app, long b, long o, long birim, int dogru, long? id = null)
        => app.Kaydet("sonuc", new Kayit
        {
            ["basvuru_id"] = b,
            ["oturum_id"] = o,
            ["birim_id"] = birim,
            ["bilesen"] = "T1",
            ["soru_sayisi"] = 20,
            ["dogru_sayisi"] = dogru,
        }, id, null, KaydetSecenek.SessizSecenek);

    /// <summary>Maddeler gösterge listesinden geliyor; alınan puan ayrı verilir.</summary>
    static long SonucP(Uygulama app, long b, long o, long birim, params decimal[] alinan)
    {
        // Reads the unit's P1 criteria, so each result row copies the number, text, maximum points
        // and critical flag from the unit's definition.
        var maddeler = Br.BirimMaddeleri(app, birim, "P1");
        // Scores in alinan are matched to criteria by position, and criteria beyond the supplied
        // scores get full marks, so calling with no scores gives a perfect result. For A2 with 10,
        // 40 and 40, the total is 90 of 100, but the critical first step gets only 10 of its 20.
        var kalemler = maddeler.Select((m, i) => (Kayit)new()
        {
            ["madde_no"] = m["madde_no"],
            ["aciklama"] = m["aciklama"],
            ["azami_puan"] = m["puan"],
            ["alinan_puan"] = i < alinan.Length ? alinan[i] : m.Ondalik("puan"),
            ["kritik"] = m["kritik"],
        }).ToList();
        // The result header carries no score; the save derives it from the criterion rows.
        return app.Kaydet("sonuc", new Kayit
        {
            ["basvuru_id"] = b,
            ["oturum_id"] = o,
            ["birim_id"] = birim,
            ["bilesen"] = "P1",
        }, null, kalemler, KaydetSecenek.SessizSecenek);
    }

    /// <summary>Bir oturumda bütün bileşenleri başarılı sonuçlandırır.</summary>
    static void TamBasarili(Uygulama app, Kur k, long b, long o,
        params decimal[] p)
    {
        // A1 at 15/20 (75%) and A2 at 16/20 (80%) both clear the 60% mark. p goes to the A2
        // performance part and means full marks when empty.
        SonucT(app, b, o, k.A1, 15);
        SonucT(app, b, o, k.A2, 16);
        SonucP(app, b, o, k.A2, p);
    }

    /// <summary>
    /// Adds a recording for the given station from 10:00 to 11:30 on the session's own date, read
    /// twice from the database, so the video falls on the session day. The pre-check test adds one
    /// so that a certificate decision can pass.
    /// </summary>
    static void Video(Uygulama app, long o, int istasyon = 1)
        => app.Kaydet("video", new Kayit
        {
            ["oturum_id"] = o,
            ["istasyon_no"] = istasyon,
            ["baslangic_zamani"] = app.Db.DegerMetin(
                "SELECT `tarih` FROM `oturum` WHERE `id` = ?", o) + " 10:00:00",
            ["bitis_zamani"] = app.Db.DegerMetin(
                "SELECT `tarih` FROM `oturum` WHERE `id` = ?", o) + " 11:30:00",
            ["depolama_yolu"] = "\\\\nas\\test\\" + Br.N(o) + ".mp4",
            ["sha256"] = new string('a', 64),
        }, null, null, KaydetSecenek.SessizSecenek);

    /// <summary>Oturumu “sonuç girildi” duruma getirip sonuçları kilitler.</summary>
    static void Kilitle(Uygulama app, long o)
        => app.Kaydet("oturum", new Kayit { ["durum"] = "sonuc_girildi" }, o, null,
            KaydetSecenek.SessizSecenek);

    /// <summary>
    /// Writes a sector setting under the 'sektor_' prefix. A null value is passed on as null;
    /// anything else is stored as text through Cevir.Metin.
    /// </summary>
    static void Ayar(Uygulama app, string k, object? v)
        => app.AyarYaz("sektor_" + k, v is null ? null : Cevir.Metin(v));

    /// <summary>
    /// Registers every test with the runner; each lambda receives the app it builds data in and
    /// asserts against.
    /// </summary>
    public static void Kaydet(Davranis d)
    {
        d.Test("TCKN algoritması doğrulanır ve aynı kimlikle ikinci aday açılamaz", app =>
        {
            // '12345678901' fails the checksum: its first nine digits give 25×7 − 20 = 155, so the
            // tenth digit should be 5 but is 0. The save must therefore throw.
            app.Dogrula(Engellendi(() => app.Kaydet("aday", new Kayit
            {
                ["ad"] = "Ali",
                ["soyad"] = "Deneme",
                ["uyruk"] = "tc",
                ["tckn"] = "12345678901",
            })), "Geçersiz TCKN kabul edilmemeli.");
            // A generated valid number is saved once, then reused for a second candidate to prove
            // that duplicates are refused.
            var tc = Tckn();
            app.Kaydet("aday", new Kayit
            {
                ["ad"] = "Ali",
                ["soyad"] = "Deneme",
                ["uyruk"] = "tc",
                ["tckn"] = tc,
            });
            app.Dogrula(Engellendi(() => app.Kaydet("aday", new Kayit
            {
                ["ad"] = "Veli",
                ["soyad"] = "Deneme",
                ["uyruk"] = "tc",
                ["tckn"] = tc,
            })), "Aynı TCKN ile ikinci aday açılamamalı.");
            // The foreign candidate is refused here because no foreign identity number is given;
            // the T.C. case below is refused for a missing TCKN.
            app.Dogrula(Engellendi(() => app.Kaydet("aday", new Kayit
            {
                ["ad"] = "John",
                ["soyad"] = "Smith",
                ["uyruk"] = "yabanci",
            })), "Yabancı adayda kimlik numarası zorunlu olmalı.");
            app.Dogrula(Engellendi(() => app.Kaydet("aday", new Kayit
            {
                ["ad"] = "Ali",
                ["soyad"] = "Deneme",
                ["uyruk"] = "tc",
            })), "T.C. adayda TCKN zorunlu olmalı.");
        });

        d.Test("Başvuruda zorunlu evraklar kalem olarak eklenir; reddedilen evrakta gerekçe zorunludur",
            app =>
        {
            // Three required documents are configured, so the application must start with three
            // pending rows.
            var k = Kurulum(app, evrak: "kimlik,fotograf,isg_egitim");
            var b = Basvuru(app, k, Aday(app));
            var kalemler = app.Kalemler("basvuru", b);
            app.Dogrula(kalemler.Count == 3 && kalemler.All(x =>
                        x.Bool("zorunlu") && x.Metin("durum") == "bekliyor"),
                "Üç zorunlu evrak kalemi bekliyor durumunda eklenmeli, bulunan: " + kalemler.Count);
            // Only the first row is rejected, without a reason; the other rows are sent back
            // unchanged.
            var red = kalemler.Select((x, i) => i == 0
                ? x.Kopya().Birlestir(new Kayit { ["durum"] = "reddedildi" })
                : x).ToList();
            app.Dogrula(Engellendi(() => app.Kaydet("basvuru", new Kayit(), b,
                    kalemler: red)),
                "Gerekçesiz red kabul edilmemeli.");
            // Adding the reason to the same copied row lets the save pass, and the application's
            // document status becomes 'reddedildi'.
            red[0]["red_gerekcesi"] = "Okunmuyor";
            app.Kaydet("basvuru", new Kayit(), b, kalemler: red);
            app.Dogrula(app.Bul("basvuru", b)!.Metin("evrak_durumu") == "reddedildi",
                "Evrak durumu 'reddedilen var' olmalı.");
        });

        d.Test("Ücret: birim bazlı brüt, kurumsal indirim, KDV, tahsilat ve kalan hesaplanır", app =>
        {
            var k = Kurulum(app, evrak: "kimlik,fotograf");
            // The company's 10% discount applies to every candidate linked to it.
            var firma = app.Kaydet("firma", new Kayit
            {
                ["unvan"] = "Test İşveren " + Br.N(_n),
                ["kisa_ad"] = "Test İşv " + Br.N(_n),
                ["tur"] = "isveren",
                ["indirim_yuzde"] = 10m,
            });
            // Scope 'birim' with the untidy list 'a1 , A2' tests unit-based pricing and code
            // normalisation to 'A1, A2' in one save.
            var b = Basvuru(app, k, Aday(app, firma), kapsam: "birim", birimler: "a1 , A2");
            var kayit = app.Bul("basvuru", b)!;
            // Gross is the A1 fee of 1000 plus the A2 fee of 2000, which is 3000. The 10% discount
            // is 300, leaving a net of 2700. VAT of 20% on the net is 540, giving a total of 3240.
            app.Dogrula(kayit.Ondalik("brut_ucret") == 3000m
                        && kayit.Ondalik("indirim") == 300m
                        && kayit.Ondalik("net_ucret") == 2700m
                        && kayit.Ondalik("kdv") == 540m
                        && kayit.Ondalik("toplam") == 3240m,
                "Ücret 3000 − 300 + 540 = 3240 olmalı, bulunan toplam: "
                + kayit.Ondalik("toplam"));
            app.Dogrula(kayit.Metin("secilen_birimler") == "A1, A2",
                "Birim kodları normalleşmeli.");
            // A payment of 1000 leaves 3240 − 1000 = 2240 to pay.
            app.Kaydet("tahsilat", new Kayit
            {
                ["basvuru_id"] = b,
                ["tutar"] = 1000m,
                ["odeme_turu"] = "nakit",
                ["tarih"] = T(0),
            });
            kayit = app.Bul("basvuru", b)!;
            app.Dogrula(kayit.Ondalik("tahsil_edilen") == 1000m
                        && kayit.Ondalik("kalan") == 2240m,
                "Tahsilat sonrası kalan 2240 olmalı, bulunan: " + kayit.Ondalik("kalan"));
            // A refund of 200 reduces the collected sum to 800, so the balance rises to 2440.
            app.Kaydet("tahsilat", new Kayit
            {
                ["basvuru_id"] = b,
                ["tutar"] = 200m,
                ["odeme_turu"] = "nakit",
                ["iade"] = 1,
                ["tarih"] = T(0),
            });
            app.Dogrula(app.Bul("basvuru", b)!.Ondalik("kalan") == 2440m,
                "İade kalanı artırmalı.");
            // A refund of 5000 exceeds the 800 collected so far and must be refused.
            app.Dogrula(Engellendi(() => app.Kaydet("tahsilat", new Kayit
            {
                ["basvuru_id"] = b,
                ["tutar"] = 5000m,
                ["odeme_turu"] = "nakit",
                ["iade"] = 1,
            })), "Tahsil edilenden büyük iade engellenmeli.");
        });

        d.Test("Teşvik uygunluğu ayarlara, ilk sınava ve uyruğa göre belirlenir", app =>
        {
            var k = Kurulum(app);
            var b = Basvuru(app, k, Aday(app), tesvik: true);
            // Reads the stored incentive eligibility of an application.
            string md(long baz) => app.Bul("basvuru", baz)!.Metin("tesvik_uygunluk");
            app.Dogrula(md(b) == "uygun",
                "T.C. ilk sınav ve teşvik kapsamı: uygun olmalı.");
            app.Dogrula(md(Basvuru(app, k, Aday(app), tesvik: false)) == "uygun_degil",
                "Talep yoksa uygun değil olmalı.");
            // Without a birth date, eligibility is left as 'kontrol_edilecek' instead of being
            // decided.
            app.Dogrula(md(Basvuru(app, k, Aday(app, dogum: null), tesvik: true))
                        == "kontrol_edilecek",
                "Doğum tarihi yoksa kontrol edilecek olmalı.");
            // A foreign candidate with a birth date. Eligibility is expected to be 'uygun_degil'
            // while that nationality is not listed in the settings.
            var yabanci = app.Kaydet("aday", new Kayit
            {
                ["ad"] = "Ivan",
                ["soyad"] = "Petrov",
                ["uyruk"] = "yabanci",
                ["yabanci_kimlik_no"] = "99" + Br.N(_n + 100000000),
                ["dogum_tarihi"] = "1988-02-02",
            });
            app.Dogrula(md(Basvuru(app, k, yabanci, tesvik: true)) == "uygun_degil",
                "Uyruk ayarda yoksa uygun değil olmalı.");
            // The certificate-mandatory switch is turned on only around one check. finally writes
            // 0 back even if the assertion throws, so later saves see the switch off.
            Ayar(app, "tesvik_belge_zorunlu_sarti", 1);
            try
            {
                app.Dogrula(md(Basvuru(app, k, Aday(app), tesvik: true)) == "uygun_degil",
                    "Belge zorunlu şartı açıkken zorunlu olmayan meslek uygun değil olmalı.");
            }
            finally
            {
                Ayar(app, "tesvik_belge_zorunlu_sarti", 0);
            }
            // Daha önce sonucu çıkmış adaya artık “ilk belge” teşviki verilmemeli.
            var once = app.Db.Satir(
                "SELECT s.`aday_id`, b.`yeterlilik_id` FROM `sonuc` s"
                + " JOIN `birim` b ON b.`id` = s.`birim_id` WHERE s.`sonuc` = 'basarili' LIMIT 1");
            // Depends on a successful result already being in the database; when there is none,
            // the check is skipped.
            if (once is not null)
                app.Dogrula(!Br.IlkSinav(app, once.Tam("aday_id"), once.Tam("yeterlilik_id"),
                        0, Tr.Bugun()),
                    "Daha önce sonucu olan aday ilk sınav sayılmamalı.");
        });

        d.Test("Asgari yaşın altındaki ya da evrakı eksik başvuru onaylanamaz", app =>
        {
            var k = Kurulum(app);
            // The birth date is exactly 17 years before today, below the qualification's minimum
            // age of 18.
            var genc = Basvuru(app, k, Aday(app, dogum: Br.T(Saat.Bugun.AddYears(-17))));
            // Documents are approved first, so age is the only reason left for the prerequisite to
            // fail.
            EvrakOnayla(app, genc);
            app.Dogrula(!app.Bul("basvuru", genc)!.Bool("on_kosul_uygun"),
                "17 yaşındaki adayda ön koşul uygun olmamalı.");
            app.Dogrula(Engellendi(() => app.Kaydet("basvuru", new Kayit { ["durum"] = "onaylandi" },
                    genc)),
                "Yaşı tutmayan başvuru onaylanamamalı.");
            var b = Basvuru(app, k, Aday(app));
            // The checks that follow show the order of conditions: documents, then advance
            // payment, and only then approval.
            app.Dogrula(Engellendi(() => app.Kaydet("basvuru", new Kayit { ["durum"] = "onaylandi" },
                    b)),
                "Evrakı eksik başvuru onaylanamamalı.");
            EvrakOnayla(app, b);
            app.Dogrula(Engellendi(() => app.Kaydet("basvuru", new Kayit { ["durum"] = "onaylandi" },
                    b)),
                "Ücret tahsil edilmeden (peşin tahsilat şartı) onaylanamamalı.");
            // Paying exactly the remaining balance satisfies the advance-payment condition.
            app.Kaydet("tahsilat", new Kayit
            {
                ["basvuru_id"] = b,
                ["tutar"] = app.Bul("basvuru", b)!.Ondalik("kalan"),
                ["odeme_turu"] = "nakit",
            });
            app.Kaydet("basvuru", new Kayit { ["durum"] = "onaylandi" }, b);
            app.Dogrula(app.Bul("basvuru", b)!.Metin("durum") == "onaylandi",
                "Tamamlanan başvuru onaylanmalı.");
        });

        d.Test("Geçerli belgesi olan adayda ilk belge başvurusu ve aynı yeterlilikte ikinci açık başvuru engellenir",
            app =>
        {
            var k = Kurulum(app);
            var aday = Aday(app);
            // A valid certificate for the same qualification exists before any application is
            // opened.
            var belge = app.Kaydet("belge", new Kayit
            {
                ["aday_id"] = aday,
                ["yeterlilik_id"] = k.Yet,
                ["myk_belge_no"] = "TST/" + Br.N(_n),
                ["duzenleme_tarihi"] = T(-100),
                ["durum"] = "gecerli",
            });
            app.Dogrula(Engellendi(() => Basvuru(app, k, aday)),
                "Geçerli belgesi olan adayda ilk belge başvurusu engellenmeli.");
            // A renewal that points to that certificate is allowed and stays open, waiting for
            // documents.
            app.Kaydet("basvuru", new Kayit
            {
                ["aday_id"] = aday,
                ["yeterlilik_id"] = k.Yet,
                ["basvuru_turu"] = "belge_yenileme",
                ["onceki_belge_id"] = belge,
                ["durum"] = "evrak_bekliyor",
            });
            // With the renewal still open, a scope-extension application for the same
            // qualification is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("basvuru", new Kayit
            {
                ["aday_id"] = aday,
                ["yeterlilik_id"] = k.Yet,
                ["basvuru_turu"] = "kapsam_genisletme",
                ["durum"] = "evrak_bekliyor",
            })), "Aynı yeterlilikte ikinci açık başvuru engellenmeli.");
        });

        d.Test("MYK bildirim son tarihi iş günü ve resmî tatile göre hesaplanır; bildirilmemiş oturum onaylanamaz",
            app =>
        {
            // Saves the current holiday list so that finally can restore it. The date checks run
            // first with an empty list and then with a one-day list.
            var o = Br.AyarMetin(app, "resmi_tatiller", "");
            try
            {
                var sinav = T(40);
                Ayar(app, "resmi_tatiller", "");
                // Counts 10 working days back from an exam 40 days ahead.
                var son = Br.IsGunuGeri(app, sinav, 10);
                // Nine working days remain between the deadline and the day before the exam, so
                // the deadline itself is the tenth working day.
                app.Dogrula(Br.IsGunuFarki(app, son, Tr.TarihEkle(sinav, -1)) == 9,
                    "Son tarih ile sınav günü arasında 9 iş günü kalmalı (son tarih 10. iş günü).");
                app.Dogrula(Tr.TarihCoz(son)!.Value.DayOfWeek
                            is not (DayOfWeek.Saturday or DayOfWeek.Sunday),
                    "Son tarih hafta sonuna düşmemeli.");
                // Making the deadline a holiday removes one working day, so walking back again
                // must land earlier. The ordinal string compare works because the dates are
                // year-month-day text.
                Ayar(app, "resmi_tatiller", son);
                var daha = Br.IsGunuGeri(app, sinav, 10);
                app.Dogrula(string.CompareOrdinal(daha, son) < 0,
                    "Resmî tatil son tarihi geriye itmeli: " + son + " → " + daha);
            }
            finally
            {
                // Restored even on failure, so the test's holiday list doesn't carry into later
                // tests.
                Ayar(app, "resmi_tatiller", o);
            }
            var k = Kurulum(app);
            // An approved session whose notification is still pending is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("oturum", new Kayit
            {
                ["yeterlilik_id"] = k.Yet,
                ["sinav_yeri_id"] = k.Yer,
                ["tarih"] = T(30),
                ["baslangic"] = "09:00",
                ["bitis"] = "12:00",
                ["bilesen"] = "teorik",
                ["degerlendirici_id"] = k.Deg,
                ["myk_bildirim_durumu"] = "bildirilecek",
                ["durum"] = "onaylandi",
            })), "Bildirilmemiş oturum onaylanamamalı.");
            // An unapproved session with no attendees saves. Its deadline must equal the
            // working-day walk-back from the exam date using myk_bildirim_gun, with 10 passed as
            // the fallback.
            var oturum = Oturum(app, k, 30, Array.Empty<long>(), bilesen: "teorik",
                birimler: "A1", bas: "09:00", bit: "17:00", onayli: false);
            app.Dogrula(app.Bul("oturum", oturum)!.Metin("myk_bildirim_son_tarih") ==
                Br.IsGunuGeri(app, T(30), Br.AyarTam(app, "myk_bildirim_gun", 10)),
                "Oturumda son bildirim tarihi hesaplanmalı.");
        });

        d.Test("Oturum kapasitesi teorik kapasite ve istasyon × süre ile sınırlanır", app =>
        {
            var k = Kurulum(app);
            // 45 dk × 2 istasyon / 2 saat = 4 aday.
            var kap = Br.KapasiteHesapla(app, new Kayit
            {
                ["sinav_yeri_id"] = k.Yer,
                ["yeterlilik_id"] = k.Yet,
                ["bilesen"] = "performans",
                ["baslangic"] = "09:00",
                ["bitis"] = "11:00",
                ["kapsanan_birimler"] = "A2",
            }, true);
            // The performance limit comes from A2's 45-minute part and the place's 2 stations over
            // the two-hour window.
            app.Dogrula(kap.Sinir == 4,
                "2 istasyon × ⌊120 / 45⌋ = 4 olmalı, bulunan: " + kap.Sinir);
            var teo = Br.KapasiteHesapla(app, new Kayit
            {
                ["sinav_yeri_id"] = k.Yer,
                ["yeterlilik_id"] = k.Yet,
                ["bilesen"] = "teorik",
                ["baslangic"] = "09:00",
                ["bitis"] = "11:00",
            }, true);
            // Theory seats come straight from the place's teorikKapasite of 10.
            app.Dogrula(teo.Sinir == 10, "Teorik kapasite 10 olmalı.");
            // Five fully approved applications, one more than the performance limit for
            // 09:00–11:00.
            var basvurular = Enumerable.Range(0, 5).Select(_ => Onayli(app, k)).ToList();
            app.Dogrula(Engellendi(() => Oturum(app, k, 12, basvurular,
                    bilesen: "performans", birimler: "A2", bit: "11:00")),
                "5 aday 4 kapasiteli performans oturumuna atanamamalı.");
            // Four fit the limit, so the same session saves.
            Oturum(app, k, 12, basvurular.Take(4), bilesen: "performans", birimler: "A2",
                bit: "11:00");
        });

        d.Test("Yetkinliği, taahhüdü ya da saati uymayan değerlendirici atanamaz", app =>
        {
            var k = Kurulum(app);
            // An evaluator with valid pledges but no competence row for the qualification.
            var yetkisiz = app.Kaydet("degerlendirici", new Kayit
            {
                ["ad_soyad"] = "Yetkisiz " + Br.N(_n),
                ["gorevler"] = "degerlendirici",
                ["calisma_sekli"] = "kadrolu",
                ["gizlilik_taahhut_tarihi"] = T(-10),
                ["tarafsizlik_taahhut_tarihi"] = T(-10),
                ["aktif"] = 1,
            });
            var oturum = new Kayit
            {
                ["yeterlilik_id"] = k.Yet,
                ["tarih"] = T(20),
                ["baslangic"] = "09:00",
                ["bitis"] = "12:00",
                ["bilesen"] = "teorik",
            };
            // PersonelUygunluk returns reason texts, and the missing-competence reason contains
            // 'yetkin'.
            app.Dogrula(Br.PersonelUygunluk(app, yetkisiz, "degerlendirici", oturum, 0)
                        .Any(x => x.Contains("yetkin")),
                "Yetkinliği olmayan uygun sayılmamalı.");
            app.Dogrula(Engellendi(() => Oturum(app, k, 20, Array.Empty<long>(),
                    bilesen: "teorik", birimler: "A1", deg: yetkisiz, bit: "17:00",
                    onayli: false)),
                "Yetkinliği olmayan değerlendirici atanamamalı.");
            // The confidentiality pledge is 500 days old and expected to be expired, while the
            // impartiality pledge is recent. The competence row is present, so the pledge is the
            // only problem.
            var taahhutsuz = app.Kaydet("degerlendirici", new Kayit
            {
                ["ad_soyad"] = "Eski taahhüt " + Br.N(_n),
                ["gorevler"] = "degerlendirici",
                ["calisma_sekli"] = "kadrolu",
                ["gizlilik_taahhut_tarihi"] = T(-500),
                ["tarafsizlik_taahhut_tarihi"] = T(-20),
                ["aktif"] = 1,
            }, kalemler: new[] { new Kayit { ["yeterlilik_id"] = k.Yet } });
            app.Dogrula(Br.PersonelUygunluk(app, taahhutsuz, "degerlendirici", oturum, 0)
                        .Any(x => x.Contains("süresi dolmuş")),
                "Taahhüdü dolan personel uygun sayılmamalı.");
            // Aynı gün iki uygulama üst üste olamaz.
            Oturum(app, k, 21, Array.Empty<long>(), bilesen: "teorik", birimler: "A1",
                deg: k.Deg, bas: "09:00", bit: "12:00", onayli: false);
            // 11:00–14:00 overlaps the stored 09:00–12:00 session of the same evaluator on day 21.
            app.Dogrula(Engellendi(() => Oturum(app, k, 21, Array.Empty<long>(),
                    bilesen: "teorik", birimler: "A1", deg: k.Deg, bas: "11:00",
                    bit: "14:00", onayli: false)),
                "Saat çakışan ikinci oturuma aynı değerlendirici atanamamalı.");
            // 13:00–15:00 starts after 12:00, so the same evaluator is accepted.
            Oturum(app, k, 21, Array.Empty<long>(), bilesen: "teorik", birimler: "A1",
                deg: k.Deg, bas: "13:00", bit: "15:00", onayli: false);
        });

        d.Test("Çıkar ilişkisi olan değerlendirici atanamaz; geriye bakış süresi dışındaki ilişki engel değildir", app =>
        {
            var k = Kurulum(app);
            var aday = Aday(app);
            var eski = Aday(app);
            // A training relation that ended 900 days ago; the test expects it to fall outside the
            // look-back period and not block.
            app.Kaydet("cikar_iliskisi", new Kayit
            {
                ["degerlendirici_id"] = k.Deg,
                ["iliski_turu"] = "egitim_verdi",
                ["aday_id"] = aday,
                ["baslangic"] = T(-1200),
                ["bitis"] = T(-900),
            });
            // Kinship with no end date; the test expects it to block.
            app.Kaydet("cikar_iliskisi", new Kayit
            {
                ["degerlendirici_id"] = k.Deg,
                ["iliski_turu"] = "akrabalik",
                ["aday_id"] = eski,
                ["baslangic"] = T(-3000),
            });
            // Approved applications for both candidates: baskaAday belongs to the trained
            // candidate and eskisi to the relative.
            var baskaAday = Onayli(app, k, aday);
            var eskisi = Onayli(app, k, eski);
            Oturum(app, k, 15, new[] { baskaAday }, bilesen: "teorik", birimler: "A1");
            app.Dogrula(Engellendi(() => Oturum(app, k, 16, new[] { eskisi },
                    bilesen: "teorik", birimler: "A1")),
                "Akrabası olan adayın oturumuna atanamamalı.");
            // Deg2 has no relation to this candidate, so the same session saves with Deg2.
            Oturum(app, k, 16, new[] { eskisi }, bilesen: "teorik", birimler: "A1",
                deg: k.Deg2);
        });

        d.Test("Aynı kurumda art arda oturumda rotasyon gerekçesi istenir", app =>
        {
            var k = Kurulum(app);
            var firma = app.Kaydet("firma", new Kayit
            {
                ["unvan"] = "Rotasyon işveren " + Br.N(_n),
                ["kisa_ad"] = "Rot " + Br.N(_n),
                ["tur"] = "isveren",
            });
            // Three sessions for the same in-house company with the default evaluator, ten days
            // apart.
            foreach (var gun in new[] { -60, -50, -40 })
                Oturum(app, k, gun, Array.Empty<long>(), bilesen: "teorik", birimler: "A1",
                    onayli: false, firma: firma);
            // A fourth consecutive session without a rotation reason is refused.
            app.Dogrula(Engellendi(() => Oturum(app, k, -30, Array.Empty<long>(),
                    bilesen: "teorik", birimler: "A1", onayli: false, firma: firma)),
                "Dördüncü art arda oturumda gerekçe istenmeli.");
            // With a reason, the session saves but carries the 'uyari' impartiality mark.
            var b = Oturum(app, k, -30, Array.Empty<long>(), bilesen: "teorik",
                birimler: "A1", onayli: false, firma: firma,
                rotasyon: "Başka yetkin değerlendirici yok.");
            app.Dogrula(app.Bul("oturum", b)!.Metin("tarafsizlik_kontrolu") == "uyari",
                "Gerekçeli oturum 'rotasyon uyarısı' olmalı.");
            // A different evaluator breaks the run and needs no reason.
            Oturum(app, k, -20, Array.Empty<long>(), bilesen: "teorik", birimler: "A1",
                deg: k.Deg2, onayli: false, firma: firma);
        });

        d.Test("Teorik ve performans sonucu eşikten, kritik adım puandan bağımsız hesaplanır",
            app =>
        {
            var k = Kurulum(app, evrak: "kimlik,fotograf");
            var b = Onayli(app, k);
            // A past session with the default components, so results can be entered against it.
            var o = Oturum(app, k, -3, new[] { b });
            Yoklama(app, o);
            // 12 of 20 is 60%, exactly the pass mark, so the mark is inclusive.
            var t = SonucT(app, b, o, k.A1, 12);
            app.Dogrula(app.Bul("sonuc", t)!.Metin("sonuc") == "basarili"
                        && app.Bul("sonuc", t)!.Ondalik("puan_yuzde") == 60m,
                "12/20 = %60 eşikte başarılı olmalı.");
            // Updating the same result to 11 correct gives 55% and a fail.
            SonucT(app, b, o, k.A1, 11, t);
            app.Dogrula(app.Bul("sonuc", t)!.Metin("sonuc") == "basarisiz",
                "11/20 başarısız olmalı.");
            // 25 correct out of 20 questions is refused.
            app.Dogrula(Engellendi(() => SonucT(app, b, o, k.A1, 25, t)),
                "Doğru sayısı soru sayısını aşamamalı.");
            // Kritik adım — puan %90 olsa da başarısız.
            var perf = SonucP(app, b, o, k.A2, 10m, 40m, 40m);
            var pk = app.Bul("sonuc", perf)!;
            // 10 + 40 + 40 is 90 of 100, yet the critical step scored 10 of 20, so the part fails
            // and a non-empty critical-step note is stored.
            app.Dogrula(pk.Ondalik("puan_yuzde") == 90m
                        && pk.Metin("sonuc") == "basarisiz"
                        && pk.Bool("kritik_adim_basarisiz")
                        && Br.M(pk["kritik_adim_aciklama"]).Length > 0,
                "%90 puanlı ama kritik adımı eksik sonuç başarısız olmalı.");
        });

        d.Test("Gelmedi yoklaması girmedi sonuçları üretir; kopya ihlali sonuçları geçersiz kılar ve şikâyet açar",
            app =>
        {
            var k = Kurulum(app);
            var b = Onayli(app, k);
            var c = Onayli(app, k);
            var o = Oturum(app, k, -4, new[] { b, c });
            // Only c is marked absent.
            Yoklama(app, o, new Dictionary<long, string> { [c] = "gelmedi" });
            // The absent candidate gets one 'girmedi' per component of the session: A1 theory, A2
            // theory and A2 performance.
            var girmedi = app.Db.DegerTam(
                "SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ? AND `sonuc` = 'girmedi'", c);
            app.Dogrula(girmedi == 3, "Gelmeyen aday için 3 bileşende 'girmedi' oluşmalı, bulunan: "
                                      + girmedi);
            var s1 = SonucT(app, b, o, k.A1, 15);
            SonucT(app, b, o, k.A2, 15);
            SonucP(app, b, o, k.A2);
            // Marking one of b's results as a cheating breach turns b's other two results
            // 'gecersiz' and opens one automatic complaint for the session.
            app.Kaydet("sonuc", new Kayit { ["sonuc"] = "kopya_ihlal" }, s1);
            app.Dogrula(app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ? AND `sonuc` = 'gecersiz'",
                    b) == 2, "Diğer iki sonuç geçersiz olmalı.");
            app.Dogrula(app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `itiraz` WHERE `otomatik` = 1 AND `oturum_id` = ?"
                    + " AND `tur` = 'sikayet'", o) == 1, "Kural ihlali şikâyet kaydı açılmalı.");
        });

        d.Test("Birim başarısı, birim geçerlilik bitişi ve belge hakkı hesaplanır; süresi geçen başarı sayılmaz",
            app =>
        {
            var k = Kurulum(app);
            var b = Onayli(app, k);
            // A1 çok eski bir oturumda, A2 yakın tarihte geçildi.
            var eski = Oturum(app, k, -400, new[] { b }, bilesen: "teorik", birimler: "A1");
            // A1 is passed in a session 400 days ago and A2 ten days ago.
            Yoklama(app, eski);
            SonucT(app, b, eski, k.A1, 18);
            var on = Oturum(app, k, -10, new[] { b }, birimler: "A2");
            Yoklama(app, on);
            SonucT(app, b, on, k.A2, 18);
            SonucP(app, b, on, k.A2);
            // Validity counts from the first success. 400 days ago plus 12 months is already past,
            // so A2's later pass lies outside the window and no certificate right follows.
            var ozet = Br.BasariHesapla(app, b);
            app.Dogrula(ozet.GecerlilikBitis == Br.AyEkle(T(-400), 12),
                "Birim geçerlilik bitişi ilk başarı + 12 ay olmalı.");
            app.Dogrula(ozet.SuresiDoldu && !ozet.BelgeHakki
                        && !ozet.Birimler.First(x => x.Birim.Id == k.A2).Basarili,
                "Geçerlilik sonrası başarı sayılmamalı.");
            // A second application that passes every mandatory unit five days ago gets the right
            // and the 'belge_verilsin' suggestion. Its validity end is five days ago plus 12
            // months, and it is also written to the application.
            var b2 = Onayli(app, k);
            var bu = Oturum(app, k, -5, new[] { b2 });
            Yoklama(app, bu);
            TamBasarili(app, k, b2, bu);
            var o2 = Br.BasariHesapla(app, b2);
            app.Dogrula(o2.BelgeHakki && o2.OnerilenKarar == "belge_verilsin"
                        && o2.GecerlilikBitis == Br.AyEkle(T(-5), 12),
                "Tüm zorunlu birimlerde başarılı adayın belge hakkı olmalı.");
            app.Dogrula(app.Bul("basvuru", b2)!.Metin("birim_gecerlilik_bitis")
                        == Br.AyEkle(T(-5), 12),
                "Başvuruya birim geçerlilik bitişi yazılmalı.");
        });

        d.Test("Görev ayrılığı: değerlendirici aynı adaya karar veremez", app =>
        {
            var k = Kurulum(app);
            var b = Onayli(app, k);
            var o = Oturum(app, k, -6, new[] { b });
            Yoklama(app, o);
            // Full marks on the performance part. Deg is the session's default evaluator.
            TamBasarili(app, k, b, o, 20m, 20m, 20m);
            Kilitle(app, o);
            // Deg both assessed this candidate and holds the decider role, so an overlap is
            // reported.
            app.Dogrula(Br.GorevAyriligiIhlali(app, b, k.Deg).Count > 0,
                "Değerlendirici için görev ayrılığı ihlali bulunmalı.");
            app.Dogrula(Engellendi(() => app.Kaydet("karar", new Kayit
            {
                ["basvuru_id"] = b,
                ["karar_verici_id"] = k.Deg,
                ["karar"] = "eksik_birim_bekleniyor",
            })), "Değerlendirici aynı adaya karar verememeli.");
            // Kv did not assess this session, so the decision saves and moves the application to
            // 'karar_verildi'.
            app.Kaydet("karar", new Kayit
            {
                ["basvuru_id"] = b,
                ["karar_verici_id"] = k.Kv,
                ["karar"] = "eksik_birim_bekleniyor",
            });
            app.Dogrula(app.Bul("basvuru", b)!.Metin("durum") == "karar_verildi",
                "Başka karar vericinin kararı kaydedilmeli.");
        });

        d.Test("Ön kontrol eksikse belge verilsin kararı kaydedilmez", app =>
        {
            var k = Kurulum(app);
            var b = Onayli(app, k);
            var o = Oturum(app, k, -7, new[] { b });
            Yoklama(app, o);
            TamBasarili(app, k, b, o);
            Kilitle(app, o);
            // Without a video for the session the pre-check is incomplete, so 'belge_verilsin' is
            // refused.
            app.Dogrula(Engellendi(() => app.Kaydet("karar", new Kayit
            {
                ["basvuru_id"] = b,
                ["karar_verici_id"] = k.Kv,
                ["karar"] = "belge_verilsin",
            })), "Video eksikken belge verilsin kararı engellenmeli.");
            // Adding a recording for station 1 completes the pre-check, and the same decision then
            // saves.
            Video(app, o);
            var karar = app.Kaydet("karar", new Kayit
            {
                ["basvuru_id"] = b,
                ["karar_verici_id"] = k.Kv,
                ["karar"] = "belge_verilsin",
            });
            app.Dogrula(app.Bul("karar", karar)!.Bool("on_kontrol_tamam"),
                "Video eklenince ön kontrol tamamlanmalı.");
        });

        d.Test("Kilitli sonuç yalnızca kabul edilen itirazla ve yönetici tarafından değiştirilir",
            app =>
        {
            var k = Kurulum(app);
            var b = Onayli(app, k);
            var o = Oturum(app, k, -8, new[] { b });
            Yoklama(app, o);
            // A1 at 10 of 20 is 50%, a fail.
            var t = SonucT(app, b, o, k.A1, 10);
            SonucT(app, b, o, k.A2, 15);
            SonucP(app, b, o, k.A2);
            Kilitle(app, o);
            app.Dogrula(app.Bul("sonuc", t)!.Bool("kilitli"), "Sonuç kilitlenmeli.");
            var aday = app.Bul("basvuru", b)!.Tam("aday_id");
            // Once the result is locked, editing without an objection is refused.
            app.Dogrula(Engellendi(() => SonucT(app, b, o, k.A1, 14, t)),
                "İtirazsız değişiklik engellenmeli.");
            // An objection decided 'ret' cannot authorise a change.
            var ret = app.Kaydet("itiraz", new Kayit
            {
                ["tur"] = "itiraz",
                ["konu"] = "sinav_sonucu",
                ["basvuru_id"] = b,
                ["aciklama"] = "Test",
                ["alinma_tarihi"] = T(0),
                ["karar"] = "ret",
            });
            app.Dogrula(Engellendi(() => app.Kaydet("sonuc",
                    new Kayit { ["dogru_sayisi"] = 14, ["itiraz_id"] = ret }, t)),
                "Reddedilen itirazla değişiklik engellenmeli.");
            var kabul = app.Kaydet("itiraz", new Kayit
            {
                ["tur"] = "itiraz",
                ["konu"] = "sinav_sonucu",
                ["basvuru_id"] = b,
                ["aciklama"] = "Test",
                ["alinma_tarihi"] = T(0),
                ["karar"] = "kabul",
            });
            // Keeps the current user so it can be restored after acting as 'sorumlu'.
            var kendi = app.Kimlik.Kullanici!;
            var sorumlu = app.Kimlik.KullaniciBul("sorumlu");
            // The role check runs only when that sample user exists.
            if (sorumlu is not null)
            {
                app.Kimlik.OturumAc(sorumlu);
                try
                {
                    app.Dogrula(Engellendi(() => app.Kaydet("sonuc",
                            new Kayit { ["dogru_sayisi"] = 14, ["itiraz_id"] = kabul }, t)),
                        "Yönetici olmayan kullanıcı kilitli sonucu değiştirememeli.");
                }
                finally
                {
                    // Restored in finally, so a failed assertion doesn't leave the session logged
                    // in as another user.
                    app.Kimlik.OturumAc(kendi);
                }
            }
            // Sending sonuc as null together with the new count and the accepted objection lets
            // the outcome be worked out again from 14 correct.
            app.Kaydet("sonuc", new Kayit { ["dogru_sayisi"] = 14, ["itiraz_id"] = kabul, ["sonuc"] = null }, t);
            // Doğru 14 → %70 ≥ eşik.
            app.Dogrula(app.Bul("sonuc", t)!.Metin("sonuc") == "basarili",
                "İtirazla düzeltilen sonuç başarılı olmalı.");
            // Exactly one 'sonuc_duzeltme' audit row must exist for this result.
            app.Dogrula(app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `sistem_kayit` WHERE `islem` = 'sonuc_duzeltme'"
                    + " AND `kayit_id` = ?", t) == 1,
                "Eski / yeni değer işlem kaydına yazılmalı.");
            // aday is read before the changes and only checked to exist.
            app.Dogrula(aday > 0, "Aday bulunmalı.");
        });

        d.Test("Eksik birim başvurusu yalnızca eksik birim ücretiyle açılır", app =>
        {
            // One elective is required, so B1 must pass as well.
            var k = Kurulum(app, asgariSecmeli: 1);
            var b = Onayli(app, k);
            var o = Oturum(app, k, -9, new[] { b }, birimler: "A1, A2, B1");
            Yoklama(app, o);
            TamBasarili(app, k, b, o);
            SonucP(app, b, o, k.B1, 20m, 20m);   // 40 < 80
            Kilitle(app, o);
            var ozet = Br.BasariHesapla(app, b);
            // A1 and A2 pass and B1 fails, so B1 is the only missing unit.
            app.Dogrula(!ozet.BelgeHakki && ozet.Eksik.Count == 1
                        && ozet.Eksik[0].Id == k.B1,
                "Yalnızca B1 eksik olmalı.");
            // The follow-up application carries only B1: gross 1500, type 'eksik_birim_tamamlama'
            // and parent id b. The main application is closed as 'tamamlandi'.
            var eb = Br.EksikBirimBasvurusuAc(app, b);
            var ek = app.Bul("basvuru", eb)!;
            app.Dogrula(ek.Ondalik("brut_ucret") == 1500m
                        && ek.Metin("secilen_birimler") == "B1"
                        && ek.Metin("basvuru_turu") == "eksik_birim_tamamlama"
                        && ek.Tam("ust_basvuru_id") == b,
                "Eksik birim başvurusu yalnızca B1 ücretiyle açılmalı.");
            app.Dogrula(app.Bul("basvuru", b)!.Metin("durum") == "tamamlandi",
                "Ana başvuru tamamlanmalı.");
        });

        d.Test("Video süresi, saklama bitişi ve SHA-256 doğrulaması; süresi dolmadan imha edilemez",
            app =>
        {
            var k = Kurulum(app);
            // An unapproved performance session two days back with no candidates, enough to attach
            // a video to.
            var o = Oturum(app, k, -2, Array.Empty<long>(), bilesen: "performans",
                birimler: "A2", onayli: false);
            // Writes a 4096-byte temporary file and stores it through DosyaKaydet. The temporary
            // copy is deleted in finally whether or not storing succeeds.
            var tmp = Path.Combine(Path.GetTempPath(),
                "br-test-video-" + Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllBytes(tmp, Enumerable.Range(0, 4096).Select(i => (byte)(i * 31)).ToArray());
            string dos;
            try
            {
                dos = app.DosyaKaydet(tmp, "video");
            }
            finally
            {
                File.Delete(tmp);
            }
            // 10:00 to 10:50 gives 50 minutes. The retention end is the session date plus
            // video_saklama_yil years, with 10 passed as the fallback.
            var v = app.Kaydet("video", new Kayit
            {
                ["oturum_id"] = o,
                ["istasyon_no"] = 1,
                ["baslangic_zamani"] = T(-2) + " 10:00:00",
                ["bitis_zamani"] = T(-2) + " 10:50:00",
                ["dosya"] = dos,
            });
            var kayit = app.Bul("video", v)!;
            app.Dogrula(kayit.Tam("sure_dk") == 50
                        && kayit.Metin("saklama_bitis") == Br.YilEkle(T(-2), Br.AyarTam(app,
                            "video_saklama_yil", 10)),
                "Süre 50 dk ve saklama bitişi oturum + yıl olmalı.");
            // The hash is computed from the stored file, not supplied by the caller.
            app.Dogrula(kayit.Metin("sha256") == Br.Sha256Dosya(app.DosyaYolu(dos)),
                "SHA-256 özeti dosyadan hesaplanmalı.");
            Br.VideoDogrula(app, v);
            app.Dogrula(app.Bul("video", v)!.Metin("durum") == "dogrulandi",
                "Bütün dosya doğrulanmalı.");
            // Overwriting the stored file with three bytes changes its hash, so verification must
            // report a mismatch.
            File.WriteAllBytes(app.DosyaYolu(dos), new byte[] { 1, 2, 3 });
            Br.VideoDogrula(app, v);
            app.Dogrula(app.Bul("video", v)!.Metin("durum") == "hash_uyusmuyor",
                "Değişen dosyada özet uyuşmamalı.");
            // A destruction record listing this video is refused while retention is still running.
            app.Dogrula(Engellendi(() => app.Kaydet("imha",
                    new Kayit { ["tarih"] = T(0), ["komisyon"] = "Test" }, kalemler: new[]
                    {
                        new Kayit { ["video_id"] = v },
                    })), "Saklama süresi dolmadan imha engellenmeli.");
            // Setting 'imha_edildi' directly, without a destruction record, is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("video",
                    new Kayit { ["durum"] = "imha_edildi" }, v)),
                "Video tutanaksız imha edilememeli.");
        });

        d.Test("Belge geçerlilik ve gözetim tarihleri hesaplanır; yenileme önceki belgeyi kapatır",
            app =>
        {
            var k = Kurulum(app);
            var aday = Aday(app);
            // With a 5-year certificate life and 24-month surveillance, validity is expected to
            // end the day before the fifth anniversary of issue. Surveillance falls on the second
            // anniversary, with status 'bekleniyor'.
            var b1 = app.Kaydet("belge", new Kayit
            {
                ["aday_id"] = aday,
                ["yeterlilik_id"] = k.Yet,
                ["myk_belge_no"] = "TB/" + Br.N(_n) + "-1",
                ["duzenleme_tarihi"] = "2026-01-15",
            });
            var b1k = app.Bul("belge", b1)!;
            app.Dogrula(b1k.Metin("gecerlilik_bitis") == "2031-01-14"
                        && b1k.Metin("gozetim_tarihi") == "2028-01-15"
                        && b1k.Metin("gozetim_durumu") == "bekleniyor",
                "Geçerlilik 2031-01-14, gözetim 2028-01-15 olmalı.");
            // A new certificate pointing to b1 marks b1 as 'yenilendi'.
            app.Kaydet("belge", new Kayit
            {
                ["aday_id"] = aday,
                ["yeterlilik_id"] = k.Yet,
                ["myk_belge_no"] = "TB/" + Br.N(_n) + "-2",
                ["duzenleme_tarihi"] = T(-1),
                ["onceki_belge_id"] = b1,
            });
            app.Dogrula(app.Bul("belge", b1)!.Metin("durum") == "yenilendi",
                "Önceki belge 'yenilendi' olmalı.");
            // Suspending a certificate without a reason is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("belge",
                    new Kayit { ["durum"] = "askida" }, b1)),
                "Gerekçesiz askı engellenmeli.");
        });

        d.Test("Teşvik hak edişi uygun başvuruları toplar, azami tutarı uygular ve aynı başvuruyu iki kez almaz",
            app =>
        {
            // Relies on sample data: eligible applications not yet in any payment run, over the
            // whole range up to today.
            var uygun = Br.HakedisAdaylari(app, "2000-01-01", Tr.Bugun());
            app.Dogrula(uygun.Count > 0, "Örnek veride hak edişe girmemiş uygun başvuru olmalı.");
            // Creating the run collects them as rows, one per eligible application.
            var hh = Br.HakedisOlustur(app, "2000-01-01", Tr.Bugun());
            var kalemler = app.Kalemler("hakedis", hh);
            app.Dogrula(kalemler.Count == uygun.Count, "Tüm uygun başvurular toplanmalı.");
            // Each incentive is the exam fee plus the certificate cost, capped at the maximum. For
            // example, 3000 + 500 against a cap of 5000 gives 3500, while a cap of 1000 gives
            // 1000.
            app.Dogrula(kalemler.All(x =>
                        x.Ondalik("tesvik_tutari") == Math.Min(
                            x.Ondalik("sinav_ucreti") + x.Ondalik("belge_masrafi"),
                            x.Ondalik("azami_tutar"))),
                "Teşvik = min(sınav + belge, azami) olmalı.");
            // A second run over the same range finds the applications already taken and is
            // refused.
            app.Dogrula(Engellendi(() => Br.HakedisOlustur(app, "2000-01-01", Tr.Bugun())),
                "Aynı başvurular ikinci kez toplanmamalı.");
            // Adding one of those applications by hand to a new run is refused.
            app.Dogrula(Engellendi(() => app.Kaydet("hakedis",
                    new Kayit { ["donem_baslangic"] = T(-10), ["donem_bitis"] = T(0) }, kalemler: new[]
                    {
                        new Kayit { ["basvuru_id"] = kalemler[0]["basvuru_id"], ["sinav_ucreti"] = 100m },
                    })), "Başka hak edişteki başvuru eklenememeli.");
            // Azami tutar düşürülünce teşvik kırpılır.
            var ara = kalemler.Select((x, i) => i == 0
                ? x.Kopya().Birlestir(new Kayit { ["azami_tutar"] = 1000m })
                : x).ToList();
            // Saving the run with the first row's cap lowered to 1000 recomputes that row's
            // incentive to the cap and the run total to the new sum of rows.
            app.Kaydet("hakedis", new Kayit(), hh, kalemler: ara);
            app.Dogrula(app.Kalemler("hakedis", hh)[0].Ondalik("tesvik_tutari") == 1000m,
                "Azami tutar düşükse teşvik azami tutarla sınırlanmalı.");
            var toplam = app.Bul("hakedis", hh)!.Ondalik("toplam_tesvik");
            app.Dogrula(toplam == app.Kalemler("hakedis", hh).Sum(x => x.Ondalik("tesvik_tutari")),
                "Toplam teşvik kalemlerden hesaplanmalı.");
            // The run created here is deleted at the end.
            app.Sil("hakedis", hh);
        });

        d.Test("İtirazı inceleyen kişi o sınavda görevli olamaz; süre dışı itiraz işaretlenir",
            app =>
        {
            var k = Kurulum(app);
            var b = Onayli(app, k);
            // Deg2 sits as second evaluator, so Deg2 may not review an objection about this
            // session.
            var o = Oturum(app, k, -11, new[] { b }, ikinci: k.Deg2);
            app.Dogrula(Engellendi(() => app.Kaydet("itiraz", new Kayit
            {
                ["tur"] = "itiraz",
                ["konu"] = "sinav_sonucu",
                ["basvuru_id"] = b,
                ["oturum_id"] = o,
                ["aciklama"] = "Test",
                ["inceleyen_id"] = k.Deg2,
            })), "Sınavda görevli kişi inceleyen olamamalı.");
            // Needs a decision with a notification date from existing data; without one, the
            // timing checks are skipped.
            var bildiren = app.Db.Satir(
                "SELECT `aday_id`, `sonuc_bildirim_tarihi` FROM `karar`"
                + " WHERE `sonuc_bildirim_tarihi` IS NOT NULL ORDER BY `id` LIMIT 1");
            if (bildiren is not null)
            {
                // The allowed objection period, with 15 passed as the fallback. An objection
                // received 5 days after the limit is out of time; one received 5 days before is
                // within it.
                var sure = Br.AyarTam(app, "itiraz_basvuru_gun", 15);
                var dis = app.Kaydet("itiraz", new Kayit
                {
                    ["tur"] = "itiraz",
                    ["konu"] = "sinav_sonucu",
                    ["aday_id"] = bildiren.Tam("aday_id"),
                    ["aciklama"] = "Test",
                    ["alinma_tarihi"] = Tr.TarihEkle(bildiren.Metin("sonuc_bildirim_tarihi"), sure + 5),
                });
                var ici = app.Kaydet("itiraz", new Kayit
                {
                    ["tur"] = "itiraz",
                    ["konu"] = "sinav_sonucu",
                    ["aday_id"] = bildiren.Tam("aday_id"),
                    ["aciklama"] = "Test",
                    ["alinma_tarihi"] = Tr.TarihEkle(bildiren.Metin("sonuc_bildirim_tarihi"), sure - 5),
                });
                app.Dogrula(app.Bul("itiraz", dis)!.Bool("sure_disi")
                            && !app.Bul("itiraz", ici)!.Bool("sure_disi"),
                    "Süre dışı itiraz işaretlenmeli.");
                // The reply deadline is the received date plus itiraz_cevap_gun, with 30 passed as
                // the fallback.
                app.Dogrula(app.Bul("itiraz", dis)!.Metin("son_cevap_tarihi") == Tr.TarihEkle(
                        Tr.TarihEkle(bildiren.Metin("sonuc_bildirim_tarihi"), sure + 5),
                        Br.AyarTam(app, "itiraz_cevap_gun", 30)),
                    "Son cevap tarihi hesaplanmalı.");
            }
        });

        d.Test("MYK aktarım ön kontrolü eksik alanları hata listesine yazar", app =>
        {
            var k = Kurulum(app);
            // Saved without a photo, unlike candidates made by Aday.
            var aday = app.Kaydet("aday", new Kayit
            {
                ["ad"] = "Fotoğrafsız",
                ["soyad"] = "Aday",
                ["uyruk"] = "tc",
                ["tckn"] = Tckn(),
                ["dogum_tarihi"] = "1990-01-01",
            });
            var b = Onayli(app, k, aday);
            var o = Oturum(app, k, -13, new[] { b });
            Yoklama(app, o);
            TamBasarili(app, k, b, o, 20m, 20m, 20m);
            Kilitle(app, o);
            // A decision is needed because export rows are picked by KararId.
            var karar = app.Kaydet("karar", new Kayit
            {
                ["basvuru_id"] = b,
                ["karar_verici_id"] = k.Kv,
                ["karar"] = "eksik_birim_bekleniyor",
            });
            // Doğum tarihi adaydan siliniyor; hata listesine düşmeli.
            app.Kaydet("aday", new Kayit { ["dogum_tarihi"] = null }, aday);
            // The three rows for this decision, matching the three results entered, must each list
            // both the photo gap and the birth-date gap.
            var satirlar = Br.SonucSatirlari(app).Where(s => s.KararId == karar).ToList();
            app.Dogrula(satirlar.Count == 3 && satirlar.All(s =>
                        s.Hatalar.Any(h => h.StartsWith("Fotoğraf", StringComparison.Ordinal))
                        && s.Hatalar.Any(h => h.StartsWith("Doğum tarihi", StringComparison.Ordinal))),
                "Fotoğraf ve doğum tarihi eksikleri hata listesine düşmeli.");
            // While any row still has errors, the whole export is refused.
            app.Dogrula(Engellendi(() => Br.AktarimOlustur(app, "sonuc", satirlar, "test.xlsx")),
                "Hatalı satırlar dosyaya alınmamalı.");
            // Eksikleri tamamla → aktarım geçmişi.
            app.Kaydet("aday", new Kayit { ["fotograf"] = "aday/test.png", ["dogum_tarihi"] = "1991-01-01" }, aday);
            var temiz = Br.SonucSatirlari(app).Where(s => s.KararId == karar).ToList();
            app.Dogrula(temiz.All(s => s.Hatalar.Count == 0), "Eksikler tamamlanınca hata kalmamalı.");
            // A record 'with' copy injects an error into the first row only; that one bad row is
            // enough to refuse the file.
            app.Dogrula(Engellendi(() => Br.AktarimOlustur(app, "sonuc", temiz.Select((s, i) => i == 0 ? s with { Hatalar = ["Birim kodu"] } : s), "test.xlsx")),
                "Bir satırı hatalı karar dosyaya alınmamalı.");
            // Clean rows create the export, and marking every row 'aktarildi' carries through to
            // the decision's export status.
            var akt = Br.AktarimOlustur(app, "sonuc", temiz, "test.xlsx");
            app.Kaydet("aktarim", new Kayit(), akt, kalemler: app.Kalemler("aktarim", akt)
                .Select(x => x.Kopya().Birlestir(new Kayit { ["durum"] = "aktarildi" })).ToList());
            app.Dogrula(app.Bul("karar", karar)!.Metin("myk_aktarim_durumu") == "aktarildi",
                "Aktarım sonucu karara yansımalı.");
        });

        d.Test("Personel ücret hak edişi ücret modeline göre hesaplanır", app =>
        {
            var k = Kurulum(app);
            // Three applications in a two-hour theory session; the third is marked absent.
            var basvurular = Enumerable.Range(0, 3).Select(_ => Onayli(app, k)).ToList();
            var o = Oturum(app, k, -14, basvurular, bilesen: "teorik", birimler: "A1",
                bas: "09:00", bit: "11:00");
            Yoklama(app, o, new Dictionary<long, string> { [basvurular[2]] = "gelmedi" });
            // Ücret yalnız uygulanan oturumlardan doğar.
            var bos = Oturum(app, k, -14, Array.Empty<long>(), bilesen: "teorik", birimler: "A1",
                bas: "13:00", bit: "15:00");
            // The empty afternoon session on the same day is marked held directly, so it counts
            // for per-session and daily pay.
            app.Kaydet("oturum", new Kayit { ["durum"] = "yapildi", ["beyan_imzalandi"] = 1 }, bos);
            // Aday başı → 3 aday − gelmeyen.
            var ac = Br.UcretHesapla(app, k.Deg, T(-20), T(0));
            // The sum of quantity times unit rate is 2 × 100 = 200; the empty session adds no
            // candidates.
            app.Dogrula(ac.Sum(x => x.Ondalik("miktar")) == 2
                        && ac.Sum(x => x.Ondalik("miktar") * x.Ondalik("birim_ucret")) == 200m,
                "Aday başı: 2 gelen × 100 = 200 olmalı.");
            // Switching the evaluator's pay model changes the calculation: the two held sessions
            // count.
            app.Kaydet("degerlendirici", new Kayit { ["ucret_modeli"] = "oturum_basi" }, k.Deg);
            app.Dogrula(Br.UcretHesapla(app, k.Deg, T(-20), T(0)).Sum(x => x.Ondalik("miktar")) == 2,
                "Oturum başı: 2 oturum olmalı.");
            // Both sessions fall on the same day, so daily pay counts 1.
            app.Kaydet("degerlendirici", new Kayit { ["ucret_modeli"] = "gunluk" }, k.Deg);
            app.Dogrula(Br.UcretHesapla(app, k.Deg, T(-20), T(0)).Sum(x => x.Ondalik("miktar")) == 1,
                "Günlük: aynı gün tek gün sayılmalı.");
            // Creating a pay run for the period fills its rows by itself; under the daily model
            // that is one row of 1 × 100.
            var hh = app.Kaydet("ucret_hakedis", new Kayit
            {
                ["degerlendirici_id"] = k.Deg,
                ["donem_baslangic"] = T(-20),
                ["donem_bitis"] = T(0),
            });
            app.Dogrula(app.Bul("ucret_hakedis", hh)!.Ondalik("toplam") == 100m
                        && app.Kalemler("ucret_hakedis", hh).Count == 1,
                "Ücret hak edişi kalemleri kendiliğinden oluşmalı.");
        });

        d.Test("Aday ve kurum temsilcisi yalnızca kendi kayıtlarını görür; sonuç rıza ile paylaşılır", app =>
        {
            // Keeps the current user so finally can restore it.
            var yedek = app.Kimlik.Kullanici;
            var aday = app.Kimlik.KullaniciBul("aday");
            var kurum = app.Kimlik.KullaniciBul("kurum");
            // The test needs both sample portal users and returns early when either is missing.
            if (aday is null || kurum is null) return;
            // Links the portal users to their candidate and company rows.
            var adayId = app.Db.DegerTam("SELECT `id` FROM `aday` WHERE `kullanici_id` = ?", aday.Id);
            var firma = app.Db.DegerTam("SELECT `id` FROM `firma` WHERE `kullanici_id` = ?", kurum.Id);
            try
            {
                app.Kimlik.OturumAc(aday);
                // As the candidate, every listed application must carry this candidate's id, and
                // exactly one candidate card is visible.
                var basvurular = app.Motor.ListeSorgula("basvuru", new ListeIstegi { Adet = 0 });
                app.Dogrula(basvurular.Kayitlar.Count > 0
                            && basvurular.Kayitlar.All(x => x.Tam("aday_id") == adayId),
                    "Aday yalnızca kendi başvurularını görmeli.");
                app.Dogrula(app.Motor.ListeSorgula("aday", new ListeIstegi { Adet = 0 }).Kayitlar.Count == 1,
                    "Aday yalnızca kendi kartını görmeli.");
                // Video and conflict-of-interest records must not be readable from the candidate's
                // account.
                app.Dogrula(!app.Kimlik.Izin("video", "oku") && !app.Kimlik.Izin("cikar_iliskisi", "oku"),
                    "Video ve çıkar ilişkisi portala kapalı olmalı.");
                app.Kimlik.OturumAc(kurum);
                // As the company user, every listed candidate must belong to that company.
                var adaylar = app.Motor.ListeSorgula("aday", new ListeIstegi { Adet = 0 });
                app.Dogrula(adaylar.Kayitlar.Count > 0
                            && adaylar.Kayitlar.All(x => x.Tam("firma_id") == firma),
                    "Kurum yalnızca kendi adaylarını görmeli.");
                var sonuclar = app.Motor.ListeSorgula("sonuc", new ListeIstegi { Adet = 0 }).Kayitlar;
                // Each visible result must belong to a candidate of this company who agreed to
                // share results.
                app.Dogrula(sonuclar.All(s =>
                            app.Db.DegerTam("SELECT `firma_ile_sonuc_paylasim` FROM `aday`"
                                + " WHERE `id` = ? AND `firma_id` = ?",
                                s.Tam("aday_id"), firma) == 1),
                    "Kurum yalnızca rızalı adayların sonucunu görmeli.");
                // rizali counts this company's results whose candidate has sharing set to 0, and
                // the visible count must equal all the company's results minus these.
                var rizali = app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `sonuc` s JOIN `aday` a ON a.`id` = s.`aday_id`"
                    + " WHERE a.`firma_id` = ? AND a.`firma_ile_sonuc_paylasim` = 0", firma);
                var toplam = app.Db.DegerTam(
                    "SELECT COUNT(*) FROM `sonuc` s JOIN `aday` a ON a.`id` = s.`aday_id`"
                    + " WHERE a.`firma_id` = ?", firma);
                app.Dogrula(sonuclar.Count == toplam - rizali,
                    "Rızasız adayların sonuçları gizlenmeli.");
            }
            finally
            {
                // Restored even on failure, so later tests run as the original user.
                app.Kimlik.OturumAc(yedek);
            }
        });
    }

    /// <summary>
    /// Builds one P1 criterion row for a unit's child list; k sets the critical flag as 1 or 0.
    /// </summary>
    static Kayit Mb(string no, string ad, decimal p, bool k = false) => new()
    {
        ["madde_no"] = no,
        ["aciklama"] = ad,
        ["puan"] = p,
        ["kritik"] = k ? 1 : 0,
        ["bilesen"] = "P1",
    };

    /// <summary>Testin kurduğu kayıtların id'leri.</summary>
    sealed record Kur(long Yet, long Yer, long Deg, long Deg2, long Kv, long Goz,
        long A1, long A2, long B1);
}
