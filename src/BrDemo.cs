/*
 * Builds a complete demo data set for one certification period through the application's save API,
 * with every generated date placed relative to Saat.Bugun. Yukle writes two settings and then runs
 * the loaders in a fixed order. Each loader stores the ids it creates in one shared Ortam instance
 * under short string keys, and later loaders look those keys up, so reordering the calls breaks
 * the lookups. Surecler then moves applications through a chain of helpers, from application and
 * documents through session, attendance, video, results, decision, transfer and certificate. Each
 * helper reads back what the previous step saved, so the steps must run in that order. Candidate
 * photos are drawn in memory as small PNG images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CY.Veri;

namespace JaltaLio;

/// <summary>Demo: bir belgelendirme dönemi — kullanıcılar, yeterlilikler, sınav yerleri, kurumlar, personel,
/// adaylar, oturumlar, sonuçlar, belgeler, tahsilatlar ve teşvik hakedişleri. Tarihler Saat.Bugun'e göredir.</summary>
public static class BrDemo
{
   // ======================= YARDIMCILAR
   static string? T(int gun) => Br.T(Saat.Bugun.AddDays(gun));
   /// <summary>
   /// Uses only the date part of the shifted day and then adds hours and minutes, so any time of
   /// day on Bugun is dropped; for example, TS(-3, 10, 15) gives 10:15 three days before today.
   /// </summary>
   static string? TS(int gun, int saat, int dk = 0) => Br.TS(Saat.Bugun.AddDays(gun).Date.AddHours(saat).AddMinutes(dk));

   // ======================= YÜKLE
   public static void Yukle(Uygulama app)
   {
      // One Ortam instance carries every id produced below; all loaders and process helpers
      // receive this same object.
      var o = new Ortam();
      // The accreditation end is stored as a date 290 days after today, using the T helper, so it
      // moves with Saat.Bugun.
      app.AyarYaz("sektor_kurulus_kodu", "BK-0147");
      app.AyarYaz("sektor_akreditasyon_bitis", T(290));

      // Order matters here. Qualifications must exist before sites and personnel, which look up
      // o.Yet by key and throw KeyNotFoundException on a missing key. Users must exist before
      // institutions and personnel, which store user ids.
      Kullanicilar(app, o);
      Yeterlilikler(app, o);
      SinavYerleri(app, o);
      Kurumlar(app, o);
      Personel(app, o);
      Surecler(app, o);
   }

   static void Kullanicilar(Uygulama app, Ortam o)
   {
      // Each call returns the new user id, which Ortam keeps for later links. The fourth argument
      // is the role code, and every demo account gets the same password.
      o.Sorumlu = app.KullaniciOlustur("Elif Arslan", "sorumlu@demo.local", "Demo1234", "belgelendirme_sorumlusu", "0532 412 18 40");
      o.Ofis = app.KullaniciOlustur("Burcu Yıldız", "ofis@demo.local", "Demo1234", "basvuru_ofisi", "0533 271 66 05");
      o.DegKullanici = app.KullaniciOlustur("Murat Kaya", "degerlendirici@demo.local", "Demo1234", "degerlendirici", "0535 640 22 17");
      o.KararKullanici = app.KullaniciOlustur("Ayten Demirci", "karar@demo.local", "Demo1234", "karar_verici", "0532 908 47 31");
      o.Muhasebe = app.KullaniciOlustur("Serkan Aydın", "muhasebe@demo.local", "Demo1234", "muhasebe", "0542 118 70 63");
      o.Kalite = app.KullaniciOlustur("Gülşen Polat", "kalite@demo.local", "Demo1234", "kalite_sorumlusu", "0530 355 12 98");
      o.KurumKullanici = app.KullaniciOlustur("Hakan Öztürk", "kurum@demo.local", "Demo1234", "kurum_temsilcisi", "0532 701 44 26");
      o.AdayKullanici = app.KullaniciOlustur("Emre Şahin", "aday@demo.local", "Demo1234", "aday", "0545 230 91 74");
   }

   // ======================= YETERLİLİKLER
   static Kayit[] Maddeler(string[] tanimlar, string bilesen = "P1") => tanimlar.Select((m, i) =>
   {
      // Each definition is "description|points" with an optional third field. Any third field,
      // whatever it contains, marks the item critical. For example, "X|10|k" gives aciklama X,
      // puan 10 and kritik 1. Points are parsed with Br.Inv, so the decimal format does not depend
      // on the machine culture.
      var p = m.Split('|');
      return new Kayit
      {
         ["madde_no"] = (bilesen == "P2" ? "P2." : "") + (i + 1).ToString(Br.Inv),
         ["aciklama"] = p[0], ["puan"] = decimal.Parse(p[1], Br.Inv), ["kritik"] = p.Length > 2 ? 1 : 0,
         ["bilesen"] = bilesen
      };
   }).ToArray();

   /// <summary>
   /// Saves the qualification header first, because every unit row needs its id. It then saves one
   /// unit per BirimTanim, numbering sira from 1 in list order, and returns the qualification id.
   /// </summary>
   static long Yeterlilik(Uygulama app, Kayit y, IEnumerable<BirimTanim> birimler)
   {
      var id = app.Kaydet("yeterlilik", y);
      var sira = 0;
      foreach (var b in birimler)
      {
         sira++;
         var maddeler = new List<Kayit>();
         // Only performance units get checklist items. For a P1_P2 unit, a fixed four-item P2 list
         // is appended after the unit's own P1 items, so every P1_P2 unit shares the same P2
         // items, numbered P2.1 to P2.4.
         if (b.Performans)
         {
            maddeler.AddRange(Maddeler(b.Maddeler));
            if (b.PBilesen == "P1_P2")
               maddeler.AddRange(Maddeler(["Ölçüm ve test cihazıyla yalıtım ve süreklilik testini yapar|30|k",
                  "Test sonuçlarını kayıt formuna doğru işler|20", "Arızalı devreyi tespit edip giderir|30", "İşi düzenli ve güvenli teslim eder|20"], "P2"));
         }

         // Theory duration is derived at two minutes per question; for example, 20 questions give
         // 40 minutes. Units without theory or performance get zero counts and durations. The pass
         // thresholds are fixed for every unit: 60 percent for theory and 80 percent for
         // performance.
         app.Kaydet("birim", new Kayit
         {
            ["yeterlilik_id"] = id, ["kisa_kod"] = b.Kod, ["sira"] = sira, ["ad"] = b.Ad, ["tur"] = b.Tur,
            ["birim_ucreti"] = b.Ucret,
            ["teorik_var"] = b.Teorik ? 1 : 0, ["teorik_soru_sayisi"] = b.Teorik ? b.Soru : 0,
            ["teorik_sure_dk"] = b.Teorik ? b.Soru * 2 : 0, ["teorik_esik_yuzde"] = 60m,
            ["performans_var"] = b.Performans ? 1 : 0, ["performans_bilesen"] = b.PBilesen,
            ["performans_sure_dk"] = b.Performans ? b.PSure : 0, ["performans_esik_yuzde"] = 80m
         }, null, maddeler);
      }

      return id;
   }

   /// <summary>
   /// Soru is the theory question count and PSure the performance minutes. PBilesen is either P1 or
   /// P1_P2, and Maddeler holds the item definitions in the format Maddeler parses.
   /// </summary>
   sealed record BirimTanim(string Kod, string Ad, string Tur, bool Teorik, int Soru, bool Performans, string PBilesen, int PSure, decimal Ucret, string[] Maddeler);

   /// <summary>
   /// Override for one unit component of one application. The default is a pass with no critical
   /// failure. Kritik halves the critical items' points, and Dogru fixes the theory correct-answer
   /// count instead of drawing it.
   /// </summary>
   sealed record Sonuc(bool Basarili = true, bool Kritik = false, int? Dogru = null);

   /// <summary>
   /// Shared id registry filled by the loaders. Its dictionaries use ordinal comparison, so keys
   /// must match exactly, including case and Turkish letters.
   /// </summary>
   sealed class Ortam
   {
      public long Ofis;
      public long Sorumlu;
      public long DegKullanici;
      public long KararKullanici;
      public long Muhasebe;
      public long Kalite;
      public long KurumKullanici;
      public long AdayKullanici;
      /// <summary>
      /// Incremented once per generated candidate; its value seeds the name, surname, district and
      /// photo choices.
      /// </summary>
      public int AdaySayac;
      public readonly Dictionary<string, long> Yet = new(StringComparer.Ordinal);
      public readonly Dictionary<string, long> Yer = new(StringComparer.Ordinal);
      public readonly Dictionary<string, long> Firma = new(StringComparer.Ordinal);
      /// <summary>
      /// Personnel ids keyed by first-name keys; Oturum, Karar and CikarEkle look staff up here.
      /// </summary>
      public readonly Dictionary<string, long> P = new(StringComparer.Ordinal);
   }

   /// <summary>
   /// Creates six qualifications with their units and items and records each under a short key in
   /// o.Yet. Those keys are the only way the later loaders refer to them.
   /// </summary>
   static void Yeterlilikler(Uygulama app, Ortam o)
   {
      // Shared empty item list for units that have no performance part and therefore no checklist.
      var maddesiz = Array.Empty<string>();

      // 1) KAYNAKÇI
      o.Yet["kaynak"] = Yeterlilik(app, new Kayit
      {
         ["uy_kodu"] = "11UY0011-3", ["ad"] = "Kaynakçı", ["seviye"] = "3", ["revizyon_no"] = 2,
         ["yayin_tarihi"] = "2021-06-12", ["yetki_baslangic"] = "2015-03-02", ["yetki_bitis"] = T(620), ["yetki_durumu"] = "yetkili",
         ["belge_zorunlu_meslek"] = 1, ["tesvik_kapsaminda"] = 1, ["belge_gecerlilik_yil"] = 5, ["gozetim_ay"] = 24,
         ["birim_gecerlilik_ay"] = 12, ["asgari_secmeli_birim"] = 1, ["asgari_yas"] = 18,
         ["zorunlu_evraklar"] = "kimlik,fotograf,isg_egitim,saglik_raporu",
         ["sinav_ucreti_tam"] = 4500m, ["belge_masrafi"] = 760m, ["tesvik_azami_tutar"] = 5000m,
         ["aktif"] = 1,
         ["on_kosullar"] = "18 yaşını doldurmuş olmak; iş sağlığı ve güvenliği eğitimi (en az 8 saat, son 1 yıl); çalışmaya engel hâli olmadığını gösteren sağlık raporu.",
         ["degerlendirici_nitelik"] = "Kaynak teknolojisi alanında en az 5 yıl deneyimli kaynak mühendisi / teknikeri ya da IWS / IWT belgeli personel; ölçme-değerlendirme eğitimi."
      },
      [
         new("A1", "İş sağlığı ve güvenliği, çevre koruma", "zorunlu", true, 20, false, "P1", 0, 900m, maddesiz),
         new("A2", "Kaynak öncesi hazırlık ve kalite kontrol", "zorunlu", true, 20, true, "P1", 45, 1500m,
            ["Kişisel koruyucu donanımı eksiksiz kullanır|10|k", "Kaynak ağzını ölçüsüne uygun hazırlar|25",
             "Akım ve elektrot seçimini WPS'e uygun yapar|20", "Puntalama ve fikstürlemeyi doğru yapar|25",
             "Görsel muayeneyle hataları belirler|20"]),
         new("B1", "Elektrik ark kaynağı (EAK) ile kaynak", "secmeli", true, 15, true, "P1", 60, 2100m,
            ["Çalışma alanında yangın ve havalandırma önlemini alır|10|k", "Kök pasoyu nüfuziyetli çeker|30",
             "Dolgu ve kapak pasolarını kurala uygun çeker|30", "Cüruf temizliği ve paso arası kontrolü yapar|15",
             "Parça ölçü ve görünüş kontrolünü yapar|15"]),
         new("B2", "Gaz altı (MAG) kaynağı ile kaynak", "secmeli", true, 15, true, "P1", 60, 2100m,
            ["Gaz tüpü ve regülatör güvenliğini sağlar|10|k", "Tel sürme ve gaz debisini ayarlar|20",
             "Pozisyona uygun torç açısıyla kaynak yapar|35", "Kaynak dikişini hatasız tamamlar|25", "Ekipmanı kapatıp alanı düzenler|10"])
      ]);

      // 2) ELEKTRİK TESİSATÇISI — P1 ve P2 performans bileşenli
      o.Yet["elektrik"] = Yeterlilik(app, new Kayit
      {
         ["uy_kodu"] = "12UY0047-3", ["ad"] = "Elektrik Tesisatçısı", ["seviye"] = "3", ["revizyon_no"] = 1,
         ["yayin_tarihi"] = "2020-02-18", ["yetki_baslangic"] = "2016-05-10", ["yetki_bitis"] = T(540), ["yetki_durumu"] = "yetkili",
         ["belge_zorunlu_meslek"] = 1, ["tesvik_kapsaminda"] = 1, ["belge_gecerlilik_yil"] = 5, ["gozetim_ay"] = 24,
         ["birim_gecerlilik_ay"] = 12, ["asgari_secmeli_birim"] = 0, ["asgari_yas"] = 18,
         ["zorunlu_evraklar"] = "kimlik,fotograf,isg_egitim",
         ["sinav_ucreti_tam"] = 3900m, ["belge_masrafi"] = 760m, ["tesvik_azami_tutar"] = 4500m, ["aktif"] = 1,
         ["on_kosullar"] = "18 yaşını doldurmuş olmak; İSG eğitimi.", ["degerlendirici_nitelik"] = "Elektrik mühendisi / teknikeri, en az 5 yıl saha deneyimi."
      },
      [
         new("A1", "İş sağlığı ve güvenliği, kalite ve çevre", "zorunlu", true, 20, false, "P1", 0, 800m, maddesiz),
         new("A2", "Bina iç tesisatı kurulumu ve test", "zorunlu", true, 25, true, "P1_P2", 60, 3100m,
            ["Enerjiyi keser, kilitleme ve etiketleme yapar|15|k", "Kablo kesitini ve sigorta değerini doğru seçer|20",
             "Buat ve priz bağlantılarını şemaya uygun yapar|30", "Topraklama bağlantısını eksiksiz yapar|20|k",
             "Malzemeyi ve alanı düzenli bırakır|15"])
      ]);

      // 3) SIHHİ TESİSATÇI
      o.Yet["tesisat"] = Yeterlilik(app, new Kayit
      {
         ["uy_kodu"] = "13UY0145-3", ["ad"] = "Sıhhi Tesisatçı", ["seviye"] = "3", ["revizyon_no"] = 0,
         ["yayin_tarihi"] = "2019-09-03", ["yetki_baslangic"] = "2017-01-16", ["yetki_bitis"] = T(410), ["yetki_durumu"] = "yetkili",
         ["belge_zorunlu_meslek"] = 0, ["tesvik_kapsaminda"] = 1, ["belge_gecerlilik_yil"] = 5, ["gozetim_ay"] = 0,
         ["birim_gecerlilik_ay"] = 12, ["asgari_secmeli_birim"] = 0, ["asgari_yas"] = 18,
         ["zorunlu_evraklar"] = "kimlik,fotograf", ["sinav_ucreti_tam"] = 3400m, ["belge_masrafi"] = 760m, ["tesvik_azami_tutar"] = 4000m, ["aktif"] = 1
      },
      [
         new("A1", "İş sağlığı ve güvenliği", "zorunlu", true, 20, false, "P1", 0, 700m, maddesiz),
         new("A2", "Temiz ve pis su tesisatı", "zorunlu", true, 20, true, "P1", 45, 2700m,
            ["Boru ölçüsünü projeye göre alır|15", "PPRC boru kaynağını doğru sıcaklıkta yapar|30|k",
             "Eğim ve sabitlemeyi kurala uygun yapar|25", "Sızdırmazlık testini yapar|30"]),
         new("B1", "Isıtma tesisatı", "secmeli", false, 0, true, "P1", 45, 1900m,
            ["Kombi bağlantısını yapar|40", "Radyatör montajını yapar|30", "Hava alma ve basınç testini yapar|30"])
      ]);

      // 4) FORKLİFT OPERATÖRÜ
      o.Yet["forklift"] = Yeterlilik(app, new Kayit
      {
         ["uy_kodu"] = "16UY0244-3", ["ad"] = "Forklift Operatörü", ["seviye"] = "3", ["revizyon_no"] = 1,
         ["yayin_tarihi"] = "2022-04-21", ["yetki_baslangic"] = "2018-02-05", ["yetki_bitis"] = T(700), ["yetki_durumu"] = "yetkili",
         ["belge_zorunlu_meslek"] = 1, ["tesvik_kapsaminda"] = 1, ["belge_gecerlilik_yil"] = 5, ["gozetim_ay"] = 24,
         ["birim_gecerlilik_ay"] = 12, ["asgari_secmeli_birim"] = 0, ["asgari_yas"] = 18,
         ["zorunlu_evraklar"] = "kimlik,fotograf,saglik_raporu", ["sinav_ucreti_tam"] = 3200m, ["belge_masrafi"] = 760m, ["tesvik_azami_tutar"] = 3800m, ["aktif"] = 1
      },
      [
         new("A1", "İş sağlığı ve güvenliği ve trafik kuralları", "zorunlu", true, 20, false, "P1", 0, 900m, maddesiz),
         new("A2", "Forklift kullanımı ve yük taşıma", "zorunlu", false, 0, true, "P1", 30, 2300m,
            ["Günlük kontrol listesini uygular|15", "Emniyet kemerini takar, yükü dengeler|20|k",
             "Yükü belirlenen rafa güvenle istifler|35", "Manevra parkurunu hatasız tamamlar|30"])
      ]);

      // 5) İNŞAAT BOYACISI — teşvik kapsamı dışında
      o.Yet["boyaci"] = Yeterlilik(app, new Kayit
      {
         ["uy_kodu"] = "13UY0137-3", ["ad"] = "İnşaat Boyacısı", ["seviye"] = "3", ["revizyon_no"] = 0,
         ["yayin_tarihi"] = "2018-11-27", ["yetki_baslangic"] = "2019-03-11", ["yetki_bitis"] = T(380), ["yetki_durumu"] = "yetkili",
         ["belge_zorunlu_meslek"] = 1, ["tesvik_kapsaminda"] = 0, ["belge_gecerlilik_yil"] = 5, ["gozetim_ay"] = 0,
         ["birim_gecerlilik_ay"] = 12, ["asgari_secmeli_birim"] = 0, ["asgari_yas"] = 18,
         ["zorunlu_evraklar"] = "kimlik,fotograf", ["sinav_ucreti_tam"] = 2900m, ["belge_masrafi"] = 760m, ["aktif"] = 1
      },
      [
         new("A1", "İş sağlığı ve güvenliği", "zorunlu", true, 20, false, "P1", 0, 700m, maddesiz),
         new("A2", "Yüzey hazırlığı ve boya uygulaması", "zorunlu", true, 15, true, "P1", 40, 2200m,
            ["İskele ve merdiven güvenliğini sağlar|15|k", "Yüzeyi zımparalayıp astarlar|30",
             "Boyayı katmanlar hâlinde homojen uygular|35", "Alanı temiz teslim eder|20"])
      ]);

      // 6) TESVİYECİ — yetki bitişi 45 gün sonra
      o.Yet["tesviye"] = Yeterlilik(app, new Kayit
      {
         ["uy_kodu"] = "12UY0078-3", ["ad"] = "Tesviyeci", ["seviye"] = "3", ["revizyon_no"] = 0,
         ["yayin_tarihi"] = "2017-08-14", ["yetki_baslangic"] = "2021-11-08", ["yetki_bitis"] = T(45), ["yetki_durumu"] = "yetkili",
         ["belge_zorunlu_meslek"] = 0, ["tesvik_kapsaminda"] = 1, ["belge_gecerlilik_yil"] = 5, ["gozetim_ay"] = 24,
         ["birim_gecerlilik_ay"] = 12, ["asgari_secmeli_birim"] = 0, ["asgari_yas"] = 18,
         ["zorunlu_evraklar"] = "kimlik,fotograf,diploma", ["sinav_ucreti_tam"] = 3300m, ["belge_masrafi"] = 760m, ["tesvik_azami_tutar"] = 3900m, ["aktif"] = 1
      },
      [
         new("A1", "İş sağlığı ve güvenliği", "zorunlu", true, 20, false, "P1", 0, 700m, maddesiz),
         new("A2", "Eğeleme, delme ve montaj", "zorunlu", true, 20, true, "P1", 60, 2600m,
            ["Teknik resmi okuyup markalama yapar|20", "Eğeleme ve ölçü toleransını tutturur|40",
             "Delik delme ve kılavuz çekmeyi yapar|25", "Tezgâh güvenliğini sağlar|15|k"])
      ]);
   }

   // ======================= SINAV YERLERİ / KURUMLAR / PERSONEL
   static void SinavYerleri(Uygulama app, Ortam o)
   {
      // Camera count is always one more than the station count. The next suitability check is 38
      // days ahead for GS-01 and 45 plus 20 days per station for every other site; for example, 6
      // stations give 165 days. The item list links the site to each qualification key, and an
      // unknown key throws.
      long YerEkle(string kod, string ad, string tur, string ilce, string adres, int teorik, int istasyon, string sorumlu, string tel, string[] yet) =>
         app.Kaydet("sinav_yeri", new Kayit
         {
            ["kod"] = kod, ["ad"] = ad, ["tur"] = tur, ["il"] = "Bursa", ["ilce"] = ilce, ["adres"] = adres,
            ["teorik_kapasite"] = teorik, ["performans_istasyon_sayisi"] = istasyon, ["kamera_sayisi"] = istasyon + 1,
            ["sorumlu_kisi"] = sorumlu, ["telefon"] = tel, ["myk_bildirildi"] = 1,
            ["son_uygunluk_kontrol"] = T(-320), ["sonraki_uygunluk_kontrol"] = kod == "GS-01" ? T(38) : T(45 + istasyon * 20),
            ["aktif"] = 1, ["ekipman_listesi"] = "Kaynak kabinleri, havalandırma, yangın söndürücüler, kamera ve kayıt cihazı (NAS), optik okuyucu."
         },
         null, yet.Select(y => new Kayit { ["yeterlilik_id"] = o.Yet[y] }).ToList());

      // The site keys stored here are the ones Basvur, Oturum and Videolar later pass as yer.
      o.Yer["nilufer"] = YerEkle("SM-01", "Nilüfer Sınav Merkezi", "sabit_merkez", "Nilüfer", "Beşevler Mah. Küçük Sanayi Bulvarı No: 41", 30, 6, "Tülay Er", "0224 443 12 80", ["kaynak", "elektrik", "tesisat", "boyaci", "tesviye"]);
      o.Yer["inegol"] = YerEkle("SM-02", "İnegöl Uygulama Atölyesi", "sabit_merkez", "İnegöl", "Organize Sanayi Bölgesi 3. Cadde No: 12", 20, 4, "Yavuz Kılınç", "0224 715 40 22", ["kaynak", "tesisat", "forklift"]);
      o.Yer["gemlik"] = YerEkle("GS-01", "Gemlik Geçici Sınav Yeri", "gecici_sinav_yeri", "Gemlik", "Hamidiye Mah. Tersane Yolu No: 7 (Gemlik Halk Eğitim Merkezi)", 16, 3, "Nesrin Akar", "0224 513 20 44", ["elektrik", "boyaci"]);
      o.Yer["marmara"] = YerEkle("IS-01", "Marmara Lojistik Saha Sınav Alanı", "isyeri_saha", "Osmangazi", "Demirtaş OSB Lacivert Cad. No: 18 depo sahası", 12, 4, "Kadir Ünal", "0224 261 88 10", ["forklift"]);
   }

   static void Kurumlar(Uygulama app, Ortam o)
   {
      // The e-mail is derived from the short name through Tr.KisaAdYap with ı replaced by i. The
      // contract ends in 24 days for short names starting with "Nilüfer" and in 200 days
      // otherwise. The portal is active only when a user id is passed, and the tax number and
      // contract suffix are random.
      long KurumEkle(string unvan, string kisa, string tur, decimal ind, bool faturali, string yetkili, string tel, string ilce, int vade, long? kullanici = null) =>
         app.Kaydet("firma", new Kayit
         {
            ["unvan"] = unvan, ["kisa_ad"] = kisa, ["tur"] = tur, ["vkn"] = Demo.Vkn(), ["vergi_dairesi"] = ilce,
            ["yetkili_kisi"] = yetkili, ["telefon"] = tel, ["eposta"] = "egitim@" + Tr.KisaAdYap(kisa, "").Replace("ı", "i") + ".com.tr",
            ["il"] = "Bursa", ["adres"] = ilce + " / Bursa", ["sozlesme_no"] = "CS-" + Saat.Bugun.Year.ToString(Br.Inv) + "-" + Demo.Sayi(10, 99).ToString(Br.Inv),
            ["sozlesme_bitis"] = T(kisa.StartsWith("Nilüfer", StringComparison.Ordinal) ? 24 : 200), ["indirim_yuzde"] = ind, ["odeme_vade_gun"] = vade,
            ["faturali_calisir"] = faturali ? 1 : 0, ["kullanici_id"] = kullanici, ["portal_aktif"] = kullanici != null ? 1 : 0
         });

      // Only this first institution is linked to the institution-representative user, so it is the
      // only one with portal access.
      o.Firma["bursa_metal"] = KurumEkle("Bursa Metal Konstrüksiyon San. ve Tic. A.Ş.", "Bursa Metal", "isveren", 10m, true, "Hakan Öztürk", "0224 243 55 10", "Osmangazi", 30, o.KurumKullanici);
      o.Firma["uludag_mem"] = KurumEkle("Uludağ Mesleki Eğitim ve Kurs Merkezi", "Uludağ MEM", "egitim_kurumu", 5m, false, "Sevgi Karaca", "0224 224 18 90", "Yıldırım", 15);
      o.Firma["nilufer_bld"] = KurumEkle("Nilüfer Belediyesi Fen İşleri Müdürlüğü", "Nilüfer Belediyesi", "belediye", 15m, true, "Ercan Başaran", "0224 441 00 00", "Nilüfer", 45);
      o.Firma["marmara"] = KurumEkle("Marmara Lojistik ve Depoculuk Ltd. Şti.", "Marmara Lojistik", "isveren", 8m, true, "Kadir Ünal", "0224 261 88 10", "Osmangazi", 30);
      o.Firma["gemlik"] = KurumEkle("Gemlik Tersane Hizmetleri A.Ş.", "Gemlik Tersane", "isveren", 10m, false, "Sinan Durmaz", "0224 513 66 20", "Gemlik", 30);
      o.Firma["yildirim_koop"] = KurumEkle("Yıldırım Tesisatçılar Esnaf Kooperatifi", "Yıldırım Tesisat Koop.", "proje_ortagi", 0m, false, "Recep Altun", "0224 360 72 15", "Yıldırım", 30);
   }

   static void Personel(Uygulama app, Ortam o)
   {
      // taahhut, sozlesme and izleme are day offsets from today. Permanent (kadrolu) staff get a
      // null contract end, so their sozlesme argument is ignored. Each qualification key becomes
      // an authorization item with a random past date, and the key must exist in o.Yet.
      long PersonelEkle(string ad, string gorev, string sekil, string[] yet, int taahhut, int sozlesme, int izleme, string model, decimal ucret, long? kullanici = null, int azami = 12, string izlemeSonucu = "yeterli") =>
         app.Kaydet("degerlendirici", new Kayit
         {
            ["ad_soyad"] = ad, ["tckn"] = Demo.Tckn(), ["telefon"] = Demo.Telefon(),
            ["eposta"] = Tr.KisaAdYap(ad, ".").Replace("ı", "i") + "@kurulus.example",
            ["gorevler"] = gorev, ["calisma_sekli"] = sekil, ["mesleki_deneyim_yil"] = Demo.Sayi(8, 26),
            ["gunluk_azami_aday"] = azami, ["aktif"] = 1,
            ["olcme_degerlendirme_egitim_tarihi"] = T(-(int)Demo.Sayi(500, 1400)), ["yetki_onay_tarihi"] = T(-(int)Demo.Sayi(400, 1200)),
            ["sozlesme_bitis"] = sekil == "kadrolu" ? null : T(sozlesme), ["gizlilik_taahhut_tarihi"] = T(taahhut),
            ["tarafsizlik_taahhut_tarihi"] = T(taahhut), ["son_izleme_tarihi"] = T(izleme), ["izleme_sonucu"] = izlemeSonucu,
            ["ucret_modeli"] = model, ["birim_ucret"] = ucret, ["iban"] = Demo.Iban(), ["kullanici_id"] = kullanici
         },
         null, yet.Select(y => new Kayit { ["yeterlilik_id"] = o.Yet[y], ["yetki_tarihi"] = T(-(int)Demo.Sayi(300, 1100)), ["aciklama"] = "Kuruluş değerlendirici yetkilendirme kararı" }).ToList());

      // For example, this assessor signed commitments 150 days ago, has a contract ending in 260
      // days and was last monitored 120 days ago. The entry is also linked to the assessor user
      // account.
      o.P["murat"] = PersonelEkle("Murat Kaya", "degerlendirici", "sozlesmeli", ["kaynak", "forklift"], -150, 260, -120, "aday_basi", 450m, o.DegKullanici);
      o.P["kemal"] = PersonelEkle("Kemal Yurt", "degerlendirici,gozetmen", "sozlesmeli", ["kaynak", "tesisat"], -95, 300, -200, "oturum_basi", 2500m);
      o.P["selin"] = PersonelEkle("Selin Aksoy", "degerlendirici", "sozlesmeli", ["elektrik", "boyaci"], -60, 340, -90, "aday_basi", 400m);
      o.P["orhan"] = PersonelEkle("Orhan Çelik", "degerlendirici", "sozlesmeli", ["tesisat", "forklift", "kaynak"], -345, 120, -300, "gunluk", 3000m);
      o.P["derya"] = PersonelEkle("Derya Koç", "gozetmen,sinav_sorumlusu", "kadrolu", [], -110, 0, -150, "oturum_basi", 1200m);
      o.P["hasan"] = PersonelEkle("Hasan Tekin", "gozetmen,sinav_sorumlusu", "sozlesmeli", [], -80, 230, -60, "oturum_basi", 1000m);
      o.P["ayten"] = PersonelEkle("Ayten Demirci", "karar_verici,itiraz_komitesi", "kadrolu", [], -130, 0, -100, "oturum_basi", 0m, o.KararKullanici);
      o.P["levent"] = PersonelEkle("Levent Ergin", "karar_verici", "sozlesmeli", [], -70, 410, -50, "oturum_basi", 0m);
      o.P["nurten"] = PersonelEkle("Nurten Şimşek", "itiraz_komitesi", "kadrolu", [], -40, 0, -30, "oturum_basi", 0m);
      // Sözleşmesi bitmiş, izleme sonucu "geliştirilmeli" olan değerlendirici.
      o.P["cengiz"] = PersonelEkle("Cengiz Bulut", "degerlendirici", "sozlesmeli", ["kaynak"], -200, -20, -400, "aday_basi", 400m, azami: 10, izlemeSonucu: "gelistirilmeli");
   }

   // ---- aday üretimi
   static readonly string[] Erkek = ["Ahmet", "Mehmet", "Mustafa", "Ali", "Hüseyin", "Hasan", "İbrahim", "Ömer", "Yusuf", "Burak", "Serkan", "Volkan", "Onur", "Fatih",
      "Kadir", "Halil", "Recep", "Erkan", "Gökhan", "Tolga", "Uğur", "Barış", "Cem", "Sinan", "Engin", "Yasin", "Taner", "Kenan", "Erdem", "Furkan", "Okan", "Selim", "Tuncay", "Mert", "Oğuz", "Batuhan"];
   static readonly string[] Kadin = ["Ayşe", "Fatma", "Zeynep", "Elif", "Hatice", "Merve", "Esra", "Derya", "Gül", "Seda", "Büşra", "Kübra"];
   static readonly string[] Soyad = ["Yılmaz", "Demir", "Şahin", "Çelik", "Yıldız", "Öztürk", "Aydın", "Özdemir", "Arslan", "Doğan", "Kılıç", "Aslan", "Çetin", "Kara", "Koç",
      "Kurt", "Özkan", "Polat", "Korkmaz", "Erdoğan", "Güneş", "Aksoy", "Tekin", "Bulut", "Avcı", "Turan", "Karaca", "Uçar", "Ateş", "Bozkurt", "Keskin", "Taş", "Uysal", "Er", "Sarı", "Kalkan"];
   /// <summary>
   /// Name, surname and district pools are indexed by the candidate counter, so the same run order
   /// always produces the same names.
   /// </summary>
   static readonly string[] Ilceler = ["Osmangazi", "Nilüfer", "Yıldırım", "İnegöl", "Gemlik", "Mudanya", "Gürsu", "Kestel", "Mustafakemalpaşa"];

   /// <summary>
   /// Creates one candidate and returns its id. Explicit ad, soyad and dogumGun win over the
   /// generated values. Otherwise the birth date is a random offset between yasMin*365+20 and
   /// yasMax*365 days before today, giving an age roughly in the range yasMin to yasMax.
   /// </summary>
   static long Aday(Uygulama app, Ortam o, long? firma, bool kadin = false, int yasMin = 20, int yasMax = 48, bool foto = true, string kaynak = "ofis",
      string? ad = null, string? soyad = null, long? kullanici = null, int? dogumGun = null)
   {
      // The counter is incremented before use, so the first candidate gets i = 1 and the pools
      // start at their second entry.
      o.AdaySayac++;
      var i = o.AdaySayac;
      ad ??= kadin ? Kadin[i % Kadin.Length] : Erkek[i % Erkek.Length];
      // With 36 surnames, i = 1 gives index 7 and i = 5 gives 35. For i = 36, (252 + 5) % 36 gives
      // 5. The i / Length term shifts the sequence after each full cycle so names do not simply
      // repeat.
      soyad ??= Soyad[(i * 7 + i / Soyad.Length * 5) % Soyad.Length];
      var dogum = dogumGun != null
         ? T(dogumGun.Value)
         : T(-(int)Demo.Sayi(yasMin * 365 + 20, yasMax * 365));
      var ilce = Ilceler[i % Ilceler.Length];

      // Vesikalık PNG geçici dosyaya yazılıp aday dosyası olarak kaydedilir.
      string? fotograf = null;
      // The photo is written to a uniquely named temp file because DosyaKaydet takes a path. The
      // finally block deletes that file even when saving throws. With foto false, fotograf stays
      // null and the candidate has no photo.
      if (foto)
      {
         var yol = Path.Combine(Path.GetTempPath(), "br-demo-" + Guid.NewGuid().ToString("N") + ".png");
         File.WriteAllBytes(yol, Vesikalik(i, kadin));
         try { fotograf = app.DosyaKaydet(yol, "aday", true, Tr.KisaAdYap(ad + " " + soyad, "-") + ".png"); }
         finally { File.Delete(yol); }
      }

      // E-mail is set only when Demo.Olasilik(70) returns true. Result sharing with the
      // institution can be 1 only when a firm is given. The portal flag follows whether a user id
      // was passed.
      return app.Kaydet("aday", new Kayit
      {
         ["ad"] = ad, ["soyad"] = soyad, ["uyruk"] = "tc", ["tckn"] = Demo.Tckn(), ["dogum_tarihi"] = dogum,
         ["cinsiyet"] = kadin ? "kadin" : "erkek", ["telefon"] = Demo.Telefon(),
         ["eposta"] = Demo.Olasilik(70) ? Tr.KisaAdYap(ad + "." + soyad, ".").Replace("ı", "i") + Br.N(i) + "@gmail.com" : null,
         ["ogrenim_durumu"] = Demo.Sec<string>(["ortaokul", "lise", "meslek_lisesi", "meslek_lisesi", "onlisans"]),
         ["firma_id"] = firma, ["il"] = "Bursa", ["ilce"] = ilce, ["adres"] = Demo.Sec<string>(["Atatürk Cad.", "Cumhuriyet Mah. Gül Sok.", "Yeni Mah. Fidan Sok.", "Hürriyet Mah. Okul Cad.", "Fatih Mah. Lale Sok."]) + " No: " + Br.N(Demo.Sayi(1, 80)) + " " + ilce + " / Bursa",
         ["fotograf"] = fotograf, ["kvkk_aydinlatma_zamani"] = TS(-(int)Demo.Sayi(3, 260), 10), ["video_acik_riza"] = 1,
         ["firma_ile_sonuc_paylasim"] = firma != null && Demo.Olasilik(85) ? 1 : 0, ["kaynak"] = kaynak,
         ["kullanici_id"] = kullanici, ["portal_aktif"] = kullanici != null ? 1 : 0
      }, null, null, KaydetSecenek.SessizSecenek);
   }

   /// <summary>Açık renk zeminli basit vesikalık çizimi — PNG, yalnız .NET ile (CRC'li, sıkıştırılmış).</summary>
   static byte[] Vesikalik(int tohum, bool kadin)
   {
      (byte R, byte G, byte B)[] zeminler = [(222, 232, 242), (230, 236, 228), (238, 232, 226), (226, 230, 238)];
      // Background and clothing tone both derive from the seed, so each candidate counter gives a
      // stable look. The background cycles through the four colours by seed modulo 4.
      var zemin = zeminler[tohum % zeminler.Length];
      // Evaluated as 70 + ((tohum * 23) % 60), which lies between 70 and 129 for a non-negative
      // seed; for example, seed 3 gives 69 % 60 = 9, so the tone is 79. The later offsets of -30
      // and +10 therefore stay inside a byte.
      var ton = (byte)(70 + tohum * 23 % 60);
      // Raw scanline buffer: 150 rows, each holding one filter byte plus 120 pixels of three
      // bytes, which is 361 bytes per row and 54,150 in total.
      var satir = new byte[150 * (1 + 120 * 3)];
      for (var y = 0; y < 150; y++)
      {
         var o = y * (1 + 120 * 3);
         // Filter byte 0 means the row is stored unfiltered, so the pixel bytes follow it as they
         // are.
         satir[o] = 0;
         for (var x = 0; x < 120; x++)
         {
            // The head is an ellipse centred at (60, 60) with semi-axes 24 and 29, since 576 = 24²
            // and 841 = 29². The hair, shoulder and neck tests below use the same ellipse form
            // with their own centres and axes.
            var dx = x - 60.0; var dy = y - 60.0; var ovalKafa = dx * dx / 576.0 + dy * dy / 841.0 <= 1;
            // Women get a larger hair ellipse centred lower, which reaches down to row 104 beside
            // the face. Men get a smaller one, cut off above row 50 so it covers only the crown.
            var ovalSac = kadin ? dx * dx / 961.0 + (y - 64.0) * (y - 64.0) / 1600.0 <= 1 && y < 104 : dx * dx / 676.0 + (y - 52.0) * (y - 52.0) / 625.0 <= 1 && y < 50;
            // The shoulder ellipse is centred at row 156, below the 150-row image, so only its top
            // arc shows at the bottom edge.
            var omuz = dx * dx / 2916.0 + (y - 156.0) * (y - 156.0) / 3364.0 <= 1;
            var boyun = Math.Abs(dx) < 10 && y > 82 && y < 104;
            var (r, g, b) = zemin;
            // Paint order sets the layering: shoulders first, then hair, then skin over the hair,
            // then hair again over the head above row 46 to form a hairline. Changing the order
            // changes the picture.
            if (omuz) { r = (byte)(ton - 30); g = (byte)(ton - 20); b = (byte)(ton + 10); }
            if (ovalSac) { r = 60; g = 44; b = 36; }
            if (ovalKafa || boyun) { r = 224; g = 190; b = 160; }
            if (ovalKafa && ovalSac && y < 46) { r = 60; g = 44; b = 36; }
            satir[o + 1 + x * 3] = r; satir[o + 2 + x * 3] = g; satir[o + 3 + x * 3] = b;
         }
      }

      // The output stream is filled chunk by chunk and returned as one byte array at the end.
      using var png = new MemoryStream();
      // Each PNG chunk is written as a four-byte big-endian data length, the ASCII type, the data,
      // and a CRC of type plus data.
      void Parca(string tur, byte[] veri)
      {
         // BitConverter follows machine byte order, so the bytes are reversed on little-endian
         // machines to give the big-endian order PNG requires.
         byte[] Uz(int d) { var b = BitConverter.GetBytes(d); if (BitConverter.IsLittleEndian) Array.Reverse(b); return b; }
         png.Write(Uz(veri.Length)); var tb = Encoding.ASCII.GetBytes(tur); png.Write(tb); png.Write(veri);
         // The CRC covers type and data but not the length field. Casting the uint to int keeps
         // the bit pattern, so the four bytes written are the exact CRC value.
         var crc = Crc([.. tb, .. veri]); png.Write(Uz((int)crc));
      }
      // Fixed eight-byte PNG file signature, which must come before the first chunk.
      png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
      // IHDR: the width of 120 and height of 150 go in the low bytes of two big-endian ints,
      // followed by bit depth 8 and colour type 2 for RGB truecolour. The compression, filter and
      // interlace bytes stay 0.
      var ihdr = new byte[13]; ihdr[3] = 120; ihdr[7] = 150; ihdr[8] = 8; ihdr[9] = 2;
      Parca("IHDR", ihdr);
      using (var sikistir = new MemoryStream())
      {
         // leaveOpen is true so sikistir stays readable after z is disposed. Disposing z at the
         // end of this statement flushes the final zlib block, so ToArray must come after it.
         using (var z = new ZLibStream(sikistir, CompressionLevel.Optimal, true)) z.Write(satir);
         Parca("IDAT", sikistir.ToArray());
      }
      // An empty IEND chunk ends the file.
      Parca("IEND", []);
      return png.ToArray();
   }

   /// <summary>
   /// Bitwise CRC-32 with the reflected polynomial PNG uses. It starts from all ones, processes
   /// each byte low bit first and applies a final inversion.
   /// </summary>
   static uint Crc(byte[] veri)
   {
      var crc = 0xffffffffu;
      foreach (var x in veri) { crc ^= x; for (var j = 0; j < 8; j++) crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1; }
      return crc ^ 0xffffffffu;
   }

   /// <summary>
   /// Generates the period's activity in time order, passing the ids returned by each helper on to
   /// the next. Later steps query rows written by earlier ones, so statements cannot be reordered
   /// freely.
   /// </summary>
   static void Surecler(Uygulama app, Ortam o)
   {
      // Çıkar ilişkileri — personel beyanları ve içe aktarılan kayıtlar.
      void CikarEkle(string p, string tur, long? aday, long? firma, int bas, int? bit, string kaynak, string aciklama) => app.Kaydet("cikar_iliskisi", new Kayit
      {
         ["degerlendirici_id"] = o.P[p], ["iliski_turu"] = tur, ["aday_id"] = aday, ["firma_id"] = firma,
         ["baslangic"] = T(bas), ["bitis"] = bit == null ? null : T(bit.Value), ["kaynak"] = kaynak, ["aciklama"] = aciklama,
         ["kaydeden"] = o.Sorumlu, ["kayit_zamani"] = TS(bas + 2, 14)
      }, null, null, KaydetSecenek.SessizSecenek);
      // A null end offset leaves the relationship open-ended. The record time is set two days
      // after the start, at 14:00.
      CikarEkle("selin", "danismanlik", null, o.Firma["gemlik"], -1400, -900, "personel_beyani", "Tersanenin kalite el kitabı danışmanlığı (sona erdi).");
      CikarEkle("derya", "ticari_iliski", null, o.Firma["bursa_metal"], -1500, -1000, "personel_beyani", "Eşinin şirketi tedarikçiydi (sona erdi).");
      CikarEkle("levent", "isveren_veya_yonetici", null, o.Firma["marmara"], -600, null, "personel_beyani", "Marmara Lojistik yönetim kurulu üyesi; bu kurumun adaylarına karar veremez.");
      CikarEkle("orhan", "ayni_isyeri", null, o.Firma["nilufer_bld"], -500, null, "personel_beyani", "Nilüfer Belediyesi teknik işlerinde yarı zamanlı danışman.");

      // ---------------------------------------------------------------
      // ARŞİV — önceki sistemden aktarılan 2015 ve 2016 performans
      // oturumları ve istasyon video kayıtları
      // ---------------------------------------------------------------
      var arsiv2015 = app.Kaydet("oturum", new Kayit
      {
         ["yeterlilik_id"] = o.Yet["kaynak"], ["sinav_yeri_id"] = o.Yer["inegol"], ["tarih"] = "2015-09-16",
         ["baslangic"] = "09:00", ["bitis"] = "16:30", ["bilesen"] = "performans",
         ["degerlendirici_id"] = o.P["murat"], ["myk_bildirim_durumu"] = "bildirildi", ["myk_bildirim_tarihi"] = "2015-08-28",
         ["durum"] = "kapandi", ["video_beklenen"] = 3,
         ["notlar"] = "Önceki sistemden aktarılan arşiv oturumu; aday kayıtları kağıt dosyada."
      }, null, null, KaydetSecenek.SessizSecenek);
      // Archive sessions use literal dates and have no candidate items; they exist only to own the
      // archived video rows below.
      var arsiv2016 = app.Kaydet("oturum", new Kayit
      {
         ["yeterlilik_id"] = o.Yet["kaynak"], ["sinav_yeri_id"] = o.Yer["inegol"], ["tarih"] = "2016-06-21",
         ["baslangic"] = "09:00", ["bitis"] = "16:30", ["bilesen"] = "performans",
         ["degerlendirici_id"] = o.P["kemal"], ["myk_bildirim_durumu"] = "bildirildi", ["myk_bildirim_tarihi"] = "2016-06-02",
         ["durum"] = "kapandi", ["video_beklenen"] = 2,
         ["notlar"] = "Önceki sistemden aktarılan arşiv oturumu; aday kayıtları kağıt dosyada."
      }, null, null, KaydetSecenek.SessizSecenek);
      // Collects only the first archive session's video ids, which become the items of the
      // destruction record.
      var imhaEdilecek = new List<long>();
      // One video per station s, with the camera number equal to the station. The times are built
      // as "10:0" + s, which gives a valid minute only while s is a single digit.
      foreach (var (os, tarih, n) in new (long Os, string Tarih, int N)[] { (arsiv2015, "2015-09-16", 3), (arsiv2016, "2016-06-21", 2) })
         for (var s = 1; s <= n; s++)
         {
            var video = app.Kaydet("video", new Kayit
            {
               ["oturum_id"] = os, ["istasyon_no"] = s, ["kamera_no"] = s,
               ["baslangic_zamani"] = tarih + " 10:0" + Br.N(s) + ":00", ["bitis_zamani"] = tarih + " 13:3" + Br.N(s) + ":00",
               ["depolama_yolu"] = "\\\\nas01\\arsiv\\" + tarih[..4] + "\\" + tarih + "\\kamera-" + Br.N(s) + ".mp4",
               ["boyut_mb"] = Demo.Ondalik(1800, 3200, 1), ["sha256"] = Hex64(), ["yukleme_zamani"] = tarih + " 18:00:00"
            }, null, null, KaydetSecenek.SessizSecenek);
            // Videos of the second archive session are created but never added to the destruction
            // list.
            if (os == arsiv2015) imhaEdilecek.Add(video);
         }

      // ---------------------------------------------------------------
      // VİDEO İMHA — saklama süresi dolan 2015 kayıtları, komisyon
      // tutanağıyla imha edilip onaylanır.
      // ---------------------------------------------------------------
      var imha = app.Kaydet("imha", new Kayit
      {
         ["tarih"] = T(-25), ["yontem"] = "guvenli_silme", ["komisyon"] = "Gülşen Polat (Kalite Sorumlusu), Elif Arslan (Sınav ve Belgelendirme Sorumlusu), Tolga Erim (Bilgi İşlem)",
         ["durum"] = "taslak", ["aciklama"] = "2015 yılı performans sınavı kayıtları; 10 yıllık saklama süresi doldu."
      }, null, imhaEdilecek.Select(v => new Kayit { ["video_id"] = v, ["not"] = "NAS üzerinden üzerine yazılarak silindi." }).ToList(), KaydetSecenek.SessizSecenek);
      // The record is created as a draft with its items and then saved again under its id with
      // only the status changed, so it passes through both states.
      app.Kaydet("imha", new Kayit { ["durum"] = "onaylandi" }, imha, null, KaydetSecenek.SessizSecenek);

      // ---------------------------------------------------------------
      // 1) GEÇMİŞ DÖNEM — FORKLİFT: kurum sahasında iki oturum, tüm belgeler teslim
      // ---------------------------------------------------------------
      foreach (var (gun, n) in new[] { (-230, 3), (-140, 3) })
      {
         // Past-period forklift sessions: each (day offset, count) pair creates count applications
         // 40 days before the session at the institution's site.
         var b = new List<long>();
         for (var i = 0; i < n; i++)
            b.Add(HazirBasvuru(app, o, Aday(app, o, o.Firma["marmara"]), "forklift", gun - 40, yer: "marmara"));
         // The session is closed with kapat true. Decisions follow a week later, transfers 9 and
         // 10 days after, and every certificate is marked as received and handed over through the
         // institution.
         var ot = Oturum(app, o, "forklift", "marmara", gun, "09:00", "15:00", "teorik_ve_performans", null, "murat", "derya", null, b, firma: "marmara");
         Yoklama(app, ot);
         Videolar(app, ot);
         Sonuclar(app, ot);
         Kilitle(app, ot, kapat: true);
         // Karar reads the saved results to propose a decision, so it must run after Sonuclar and
         // Kilitle.
         var kararlar = b.Select(k => Karar(app, o, k, gun + 7, "ayten")).ToList();
         Aktar(app, "sonuc", gun + 9, kararlar);
         Aktar(app, "belge_talebi", gun + 10, kararlar);
         foreach (var k in kararlar) BelgeGeldi(app, k, gun + 30, "kurulusa_ulasti", gun + 44, "kurum_araciligiyla", gun + 50, "Kadir Ünal (Marmara Lojistik İK)");
      }

      // --- Forklift, bu dönem: 6 teşvikli aday; 5. aday kritik adımda başarısız
      var bFork = new List<long>();
      // Current forklift group: six incentive applications dated 80 days ago for a session 45 days
      // ago.
      for (var i = 0; i < 6; i++)
         bFork.Add(HazirBasvuru(app, o, Aday(app, o, o.Firma["marmara"]), "forklift", -80, tesvik: true, yer: "marmara"));
      var oFork = Oturum(app, o, "forklift", "marmara", -45, "09:00", "16:00", "teorik_ve_performans", null, "murat", "derya", "hasan", bFork, firma: "marmara");
      Yoklama(app, oFork);
      Videolar(app, oFork);
      // Override keys are (application, unit short code, component). Here the fifth application
      // fails A2 P1 with a critical failure, so its critical items get half points.
      Sonuclar(app, oFork, new()
      {
         [(bFork[4], "A2", "P1")] = new(false, true)
      });
      // kapat is false, so this session remains at sonuc_girildi and is not closed.
      Kilitle(app, oFork, false);
      var kFork = bFork.Select(k => Karar(app, o, k, -38, "ayten")).ToList();
      Aktar(app, "sonuc", -36, kFork);
      // The fifth decision, index 4, is left out of the certificate request because that candidate
      // failed.
      Aktar(app, "belge_talebi", -35, kFork.Where((_, i) => i != 4));

      // --- Kaynakçı, İnegöl: 8 aday; biri kritik adımda, biri teorikte başarısız → eksik birim başvuruları
      var metal = o.Firma["bursa_metal"];
      var mem = o.Firma["uludag_mem"];
      // Index 5 is the portal candidate linked to the candidate user with fixed name fields;
      // indices 6 and 7 have no institution.
      var adayKaynak = new List<long>
      {
         Aday(app, o, metal), Aday(app, o, metal), Aday(app, o, metal), Aday(app, o, metal),
         Aday(app, o, mem),
         Aday(app, o, mem, kaynak: "portal", ad: "Emre", soyad: "Şahin", kullanici: o.AdayKullanici),
         Aday(app, o, null), Aday(app, o, null)
      };
      // The assessor's training link to the fifth candidate is recorded with the import source.
      CikarEkle("kemal", "egitim_verdi", adayKaynak[4], null, -200, -150, "egitim_kaydi_ice_aktarim", "Uludağ MEM kaynak kursunda eğitmeni (içe aktarılan eğitim listesi).");
      var bKaynak = new List<long>();
      // Application dates step one day per candidate from -165. Incentive is requested for indices
      // 0, 1, 4, 5 and 6.
      for (var i = 0; i < adayKaynak.Count; i++)
         bKaynak.Add(HazirBasvuru(app, o, adayKaynak[i], "kaynak", -165 + i, i is <= 1 or (>= 4 and <= 6), "tam", null, "inegol"));
      // The booklet number is given explicitly, so Oturum does not draw a random one.
      var oKay = Oturum(app, o, "kaynak", "inegol", -120, "08:30", "17:30", "teorik_ve_performans", "A1, A2, B1", "murat", "derya", "hasan", bKaynak, kitapcik: "K-2604");
      Yoklama(app, oKay);
      Videolar(app, oKay);
      // The seventh application fails B1 on a critical step. The eighth fails A1 theory with
      // exactly 9 correct answers of 20, below the pass mark of ceil(20 * 0.6) = 12.
      Sonuclar(app, oKay, new()
      {
         [(bKaynak[6], "B1", "P1")] = new(false, true),
         [(bKaynak[7], "A1", "T1")] = new(false, false, 9)
      });
      Kilitle(app, oKay, true);
      var kKaynak = bKaynak.Select(b => Karar(app, o, b, -110, "ayten")).ToList();
      Aktar(app, "sonuc", -108, kKaynak);
      // Only the first six decisions go into the certificate request; the last two are the
      // failures.
      Aktar(app, "belge_talebi", -105, kKaynak.Take(6));
      // Delivery differs by index: the first four go through the institution, the fifth is handed
      // over in person, and the sixth keeps the default teslim value "bekliyor" with no delivery
      // date.
      for (var i = 0; i < 6; i++)
      {
         if (i < 4) BelgeGeldi(app, kKaynak[i], -85, "kurulusa_ulasti", -70, "kurum_araciligiyla", -60, "Hakan Öztürk (Bursa Metal)");
         else if (i == 4) BelgeGeldi(app, kKaynak[i], -85, "kurulusa_ulasti", -70, "elden", -65);
         else BelgeGeldi(app, kKaynak[i], -85, "kurulusa_ulasti", -70);
      }
      // A follow-up application is opened for the missing unit. eksik1 is approved here and later
      // placed first in today's session.
      var eksik1 = Br.EksikBirimBasvurusuAc(app, bKaynak[6]);
      Onayla(app, o, eksik1, -95, "kredi_karti");
      var eksik2 = Br.EksikBirimBasvurusuAc(app, bKaynak[7]);
      Onayla(app, o, eksik2, -12, "nakit");

      // --- Elektrik, Nilüfer: 7 aday; biri gelmedi, biri geç kaldı, P2 itirazı kabul edildi
      var belediye = o.Firma["nilufer_bld"];
      // The last candidate is created without a photo, and this matches the photo-format error on
      // kElk[4] below.
      var adayElk = new List<long>
      {
         Aday(app, o, belediye), Aday(app, o, belediye, kadin: true), Aday(app, o, belediye), Aday(app, o, belediye),
         Aday(app, o, null, kadin: true), Aday(app, o, null), Aday(app, o, null, foto: false)
      };
      var bElk = new List<long>();
      for (var i = 0; i < adayElk.Count; i++)
         bElk.Add(HazirBasvuru(app, o, adayElk[i], "elektrik", -118 + i, i <= 4, "tam", null, "nilufer", i == 5 ? "kredi_karti" : "havale_eft"));
      var oElk = Oturum(app, o, "elektrik", "nilufer", -75, "09:00", "17:00", "teorik_ve_performans", null, "selin", "hasan", "derya", bElk);
      // The seventh candidate is absent and gets no results; the fourth is late but still sits the
      // exam.
      Yoklama(app, oElk, new() { [bElk[6]] = "gelmedi", [bElk[3]] = "gec_kaldi" });
      Videolar(app, oElk);
      // The sixth candidate fails A2 P2 without a critical failure, so Sonuclar deducts 30 points
      // from the non-critical items.
      Sonuclar(app, oElk, new() { [(bElk[5], "A2", "P2")] = new(false, false) });
      Kilitle(app, oElk, true);
      var kElk = bElk.Select(b => Karar(app, o, b, -62, "levent")).ToList();
      // Only the first five decisions are transferred as results, and kElk[4] is marked as an
      // error with the given message. The certificate request that follows covers the first four.
      Aktar(app, "sonuc", -60, kElk.Take(5), new() { [kElk[4]] = "Aday fotoğrafı portal biçimine uymuyor (en az 300×400 piksel, JPEG)." });
      Aktar(app, "belge_talebi", -55, kElk.Take(4));
      BelgeGeldi(app, kElk[0], -40, "basildi");
      BelgeGeldi(app, kElk[1], -40, "basildi");
      BelgeGeldi(app, kElk[2], -40, "kurulusa_ulasti", -20);
      BelgeGeldi(app, kElk[3], -40, "kurulusa_ulasti", -20, "kargo", -14);
      // The appeal against the sixth candidate's P2 result is stored as accepted and closed; its
      // id is linked to the corrected result below.
      var itiraz = app.Kaydet("itiraz", new Kayit
      {
         ["tur"] = "itiraz", ["basvuran_tur"] = "aday", ["konu"] = "sinav_sonucu", ["basvuru_id"] = bElk[5],
         ["oturum_id"] = oElk, ["alinma_tarihi"] = T(-52), ["inceleyen_id"] = o.P["nurten"],
         ["aciklama"] = "P2 ölçüm ve test aşamasında yalıtım testini doğru yaptığım hâlde 'arızalı devreyi tespit' maddesinden puan kırıldı; video kaydının yeniden incelenmesini talep ediyorum.",
         ["inceleme_notu"] = "İstasyon 6 video kaydı izlendi; aday arızayı süresi içinde tespit edip gidermiş, puanlama hatalı.", ["karar"] = "kabul",
         ["sonuc_aciklama"] = "P2 madde 3 puanı 30 olarak düzeltildi; aday birimden başarılıdır.",
         ["duzeltici_faaliyet"] = "P2 kontrol listesinin 3. maddesi için değerlendiricilerle kalibrasyon toplantısı yapıldı (değerlendirici izleme formu güncellendi).",
         ["cevap_tarihi"] = T(-38), ["durum"] = "kapatildi"
      }, null, null, KaydetSecenek.SessizSecenek);
      // Finds the sixth candidate's P2 result row. The guard skips the correction when the lookup
      // gives no positive id.
      var p2 = app.Db.DegerTam("SELECT s.`id` FROM `sonuc` s JOIN `birim` b ON b.`id` = s.`birim_id` WHERE s.`basvuru_id` = ? AND s.`bilesen` = 'P2'", bElk[5]);
      if (p2 > 0)
      {
         // Every checklist item is rewritten with alinan_puan equal to azami_puan. The result row
         // is then saved with the appeal id and a null sonuc.
         var maddeler = app.Kalemler("sonuc", p2).Select(m => m.Kopya().Birlestir(new Kayit { ["alinan_puan"] = m["azami_puan"] })).ToList();
         app.Kaydet("sonuc", new Kayit { ["itiraz_id"] = itiraz, ["sonuc"] = null }, p2, maddeler, KaydetSecenek.SessizSecenek);
      }

      // --- Tesisat, İnegöl: 6 aday; bir istasyonun videosu eksik, bir şikâyet alındı
      var koop = o.Firma["yildirim_koop"];
      var adayTes = new List<long>
      {
         Aday(app, o, koop), Aday(app, o, koop), Aday(app, o, koop), Aday(app, o, koop),
         Aday(app, o, null), Aday(app, o, null)
      };
      // The sixth application covers only units A1 and A2, so its expected components come from
      // that list. Incentive is requested for the first four.
      var bTes = adayTes.Select((x, i) => HazirBasvuru(app, o, x, "tesisat", -70 + i, i < 4, i == 5 ? "birim" : "tam", i == 5 ? "A1, A2" : null, "inegol")).ToList();
      var oTes = Oturum(app, o, "tesisat", "inegol", -30, "09:00", "16:00", "teorik_ve_performans", "A1, A2", "orhan", "kemal", "derya", bTes);
      Yoklama(app, oTes);
      // eksik: 1 drops the last station in the sorted station list, so that station has no video
      // and its results get no video_id.
      Videolar(app, oTes, eksik: 1);
      // The fifth candidate fails A2 P1 without a critical failure; the session is then left
      // unclosed.
      Sonuclar(app, oTes, new() { [(bTes[4], "A2", "P1")] = new(false, false) });
      Kilitle(app, oTes, false);
      app.Kaydet("itiraz", new Kayit
      {
         ["tur"] = "sikayet", ["basvuran_tur"] = "aday", ["konu"] = "degerlendirici_tutumu", ["basvuru_id"] = bTes[5],
         ["oturum_id"] = oTes, ["alinma_tarihi"] = T(-27),
         ["aciklama"] = "Performans sınavı sırasında değerlendiricinin sert tutumu nedeniyle dikkatimin dağıldığını belirtmek istiyorum.",
         ["durum"] = "alindi"
      }, null, null, KaydetSecenek.SessizSecenek);

      // --- Boyacı, Gemlik: 5 aday; biri gelmedi, birinde kopya ihlali
      var gem = o.Firma["gemlik"];
      var adayBoy = new List<long>
      {
         Aday(app, o, gem), Aday(app, o, gem), Aday(app, o, gem),
         Aday(app, o, null, kadin: true), Aday(app, o, null, foto: false)
      };
      // No application in this group requests incentive; the fourth pays in cash.
      var bBoy = adayBoy.Select((x, i) => HazirBasvuru(app, o, x, "boyaci", -45 + i, false, "tam", null, "gemlik", i == 3 ? "nakit" : "havale_eft")).ToList();
      var oBoya = Oturum(app, o, "boyaci", "gemlik", -12, "09:30", "16:30", "teorik_ve_performans", null, "selin", "hasan", null, bBoy);
      Yoklama(app, oBoya, new() { [bBoy[3]] = "gelmedi" });
      Videolar(app, oBoya);
      // Results are entered in three passes. First the first three candidates get full results;
      // then the third's T1 row is marked as a cheating violation; finally the fifth gets theory
      // results only, so its performance results stay missing.
      Sonuclar(app, oBoya, yalniz: [bBoy[0], bBoy[1], bBoy[2]]);
      // Looks up the third candidate's theory result; the guard skips the update when the lookup
      // gives no positive id.
      var t1 = app.Db.DegerTam("SELECT `id` FROM `sonuc` WHERE `basvuru_id` = ? AND `bilesen` = 'T1'", bBoy[2]);
      if (t1 > 0) app.Kaydet("sonuc", new Kayit { ["sonuc"] = "kopya_ihlal" }, t1, null, KaydetSecenek.SessizSecenek);
      Sonuclar(app, oBoya, yalniz: [bBoy[4]], yalnizTeorik: true);

      // --- Kaynakçı, bugün Nilüfer'de süren oturum (eksik birim adayı dahil)
      var adayBugun = new List<long>
      {
         Aday(app, o, metal), Aday(app, o, metal), Aday(app, o, null), Aday(app, o, null, kadin: true), Aday(app, o, gem)
      };
      // eksik1 is placed first, so bBugun[1] to bBugun[5] correspond to adayBugun[0] to
      // adayBugun[4].
      var bBugun = new List<long> { eksik1 };
      // adayBugun[3], which is bBugun[4], applies for units A1, A2 and B2 only. Incentive is
      // requested for adayBugun[0] and adayBugun[2].
      bBugun.AddRange(adayBugun.Select((x, i) => HazirBasvuru(app, o, x, "kaynak", -40 + i, i == 0 || i == 2, i == 3 ? "birim" : "tam", i == 3 ? "A1, A2, B2" : null, "nilufer")));
      // The conflict is recorded against adayBugun[3], the same candidate that sits as bBugun[4]
      // in today's session.
      CikarEkle("ayten", "egitim_verdi", adayBugun[3], null, -300, -280, "personel_beyani", "Adayın kaynak eğitimi kursunda eğitmenlik yaptı; bu adayın kararını veremez.");
      var oBugun = Oturum(app, o, "kaynak", "nilufer", 0, "09:00", "17:00", "teorik_ve_performans", null, "murat", "derya", "hasan", bBugun);
      // Attendance is marked only for the four listed applications, so bBugun[3] stays
      // "bekleniyor". yapildi is false, so the session status is not set to yapildi.
      Yoklama(app, oBugun, new() { [bBugun[4]] = "gec_kaldi" }, false, [bBugun[0], bBugun[1], bBugun[2], bBugun[4]]);
      // Today's session gets partial results: full results for bBugun[1] and theory only for
      // bBugun[2]. No video exists, so video_id stays empty.
      Sonuclar(app, oBugun, yalniz: [bBugun[1]]);
      Sonuclar(app, oBugun, yalniz: [bBugun[2]], yalnizTeorik: true);

      // --- Planlanan oturumlar
      var bElk2 = new List<long>();
      // Only the first two candidates belong to the institution, and the fourth is female.
      // Incentive is requested for the first three.
      for (var i = 0; i < 4; i++)
         bElk2.Add(HazirBasvuru(app, o, Aday(app, o, i >= 2 ? null : belediye, kadin: i == 3), "elektrik", -30 + i, i < 3, "tam", null, "nilufer"));
      // onayli false leaves the session at planlandi with a pending notification and no
      // notification date.
      Oturum(app, o, "elektrik", "nilufer", 5, "09:00", "17:00", "teorik_ve_performans", null, "selin", "derya", null, bElk2, false);

      var bTes2 = new List<long>();
      for (var i = 0; i < 3; i++)
         bTes2.Add(HazirBasvuru(app, o, Aday(app, o, i != 0 ? null : koop), "tesisat", -20 + i, true, "tam", null, "inegol"));
      // The candidate id is read back from the application, because HazirBasvuru returns only the
      // application id.
      CikarEkle("hasan", "akrabalik", app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", bTes2[1]), null, -3000, null, "sinav_oncesi_beyan", "Adayın dayısıdır.");
      Oturum(app, o, "tesisat", "inegol", 18, "09:00", "16:00", "teorik_ve_performans", "A1, A2", "orhan", "kemal", null, bTes2, false);

      var bFork2 = new List<long>();
      for (var i = 0; i < 4; i++)
         bFork2.Add(HazirBasvuru(app, o, Aday(app, o, o.Firma["marmara"]), "forklift", -25 + i, true, "tam", null, "marmara"));
      // An institution-site session with a rotation justification text; it stays approved by
      // default.
      Oturum(app, o, "forklift", "marmara", 20, "09:00", "15:00", "teorik_ve_performans", null, "murat", "derya", null, bFork2, firma: "marmara",
         rotasyon: "Kurumun saha sınavında forklift yeterliliğinde yetkin ikinci değerlendirici (Orhan Çelik) aynı gün İnegöl'de görevli; kalite sorumlusu onayıyla görevlendirildi.");
      // An empty list gives a session with no candidate items.
      Oturum(app, o, "kaynak", "inegol", 30, "08:30", "17:30", "teorik_ve_performans", "A1, A2, B1, B2", "kemal", "hasan", "derya", new List<long>(), false);
      var oIptal = Oturum(app, o, "boyaci", "gemlik", 9, "09:30", "16:30", "teorik_ve_performans", null, "selin", "hasan", null, new List<long>());
      // The session is created approved and then saved again under its id as cancelled, with a
      // note.
      app.Kaydet("oturum", new Kayit { ["durum"] = "iptal", ["notlar"] = "Yeterli başvuru olmadığından iptal edildi; MYK'ya iptal bildirimi yapılacak." }, oIptal, null, KaydetSecenek.SessizSecenek);
      // The exam notification transfer has a single item for today's session. Its file name embeds
      // the formatted date, and its record number comes from GorunumAdi.
      app.Kaydet("aktarim", new Kayit { ["tur"] = "sinav_bildirimi", ["tarih"] = T(-18), ["dosya_adi"] = "myk-sinav-bildirimi-" + T(-18) + ".xlsx" }, null,
         new[] { new Kayit { ["oturum_id"] = oBugun, ["kayit_no"] = app.GorunumAdi("oturum", oBugun), ["durum"] = "aktarildi" } }, KaydetSecenek.SessizSecenek);

      // --- Oturuma atanmamış başvurular
      var bKay2 = new List<long>();
      for (var i = 0; i < 4; i++)
         bKay2.Add(HazirBasvuru(app, o, Aday(app, o, i >= 2 ? null : mem), "kaynak", -15 + i, i < 2, "tam", null, "inegol"));
      CikarEkle("murat", "akrabalik", app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", bKay2[2]), null, -5000, null, "personel_beyani", "Adayın kuzenidir.");
      HazirBasvuru(app, o, Aday(app, o, null), "tesviye", -10, true, "tam", null, "nilufer");

      // --- Evrak aşamasındaki başvurular
      var bRapor = Basvur(app, o, Aday(app, o, metal), "kaynak", -6, true, "tam", null, "nilufer");
      // Documents are checked the day after the application; only the health report is rejected,
      // with the given reason.
      Evrak(app, o, bRapor, -5, "saglik_raporu", "Sağlık raporu okunmuyor; kaşe ve imzalı aslının taranmış hâlini yükleyin.");
      var bIsg = Basvur(app, o, Aday(app, o, null, foto: false), "kaynak", -4, false, "tam", null, "inegol");
      // The ISG training document is left unchecked and the contract stays unsigned, so the
      // application waits in the document stage.
      Evrak(app, o, bIsg, -3, null, null, false, "isg_egitim");
      // The birth date is fixed at 6,325 days ago, about 17.3 years, under the asgari_yas of 18
      // set on this qualification.
      Basvur(app, o, Aday(app, o, null, yasMin: 17, yasMax: 17, dogumGun: -6325), "forklift", -3, false, "tam", null, "marmara");
      // No preferred site is given, so tercih_sinav_yeri_id is null, and the channel is passed as
      // kurum_toplu directly.
      Basvur(app, o, Aday(app, o, koop), "tesisat", -2, true, "tam", null, null, 35, "kurum_toplu");
      // The portal candidate from the welding group applies again, this time through the portal
      // for the electrical qualification.
      var bPortal = Basvur(app, o, adayKaynak[5], "elektrik", -3, true, "tam", null, "nilufer", 35, "portal");
      // The photo is rejected and the contract left unsigned; all other documents are approved.
      Evrak(app, o, bPortal, -2, "fotograf", "Fotoğraf son altı ayda çekilmiş, beyaz fonlu vesikalık olmalı.", false);

      // --- Sınavdan vazgeçen aday: iptal ve tam iade
      var bIptal = HazirBasvuru(app, o, Aday(app, o, null), "boyaci", -50, false, "tam", null, "gemlik");
      // The amount actually collected is read before cancelling, so the refund equals what was
      // paid.
      var odenen = app.Db.DegerOndalik("SELECT `tahsil_edilen` FROM `basvuru` WHERE `id` = ?", bIptal);
      app.Kaydet("basvuru", new Kayit { ["durum"] = "iptal", ["iptal_gerekcesi"] = "Aday yurt dışında iş bulduğu için sınavdan vazgeçti (dilekçe ekte)." }, bIptal, null, KaydetSecenek.SessizSecenek);
      Tahsil(app, o, bIptal, -44, odenen, "havale_eft", true, "Sınavdan vazgeçme — prosedür gereği tam iade");

      // --- Geçmiş dönem belgeleri ve belge yenileme
      var yenileyen = Aday(app, o, metal);
      // The old certificate was issued 5 years minus 22 days ago, so under a five-year validity
      // its end is about 22 days ahead. The renewal application below references it.
      var eskiBelge = Gecmis(app, yenileyen, "kaynak", o, Br.T(Saat.Bugun.AddYears(-5).AddDays(22)), "gecerli", null, "tamamlandi");
      var bYenileme = Basvur(app, o, yenileyen, "kaynak", -8, false, "tam", null, "inegol", 35, "ofis", "belge_yenileme", eskiBelge);
      Evrak(app, o, bYenileme, -7, null, null, true, "saglik_raporu");
      // Further past certificates with different ages and states; the electrical one is suspended
      // with a reason, through Gecmis's second save.
      Gecmis(app, Aday(app, o, o.Firma["marmara"]), "forklift", o, Br.T(Saat.Bugun.AddMonths(-24).AddDays(37)));
      Gecmis(app, Aday(app, o, belediye), "elektrik", o, Br.T(Saat.Bugun.AddMonths(-43)), "askida", "Gözetim kanıtı (SGK hizmet dökümü) süresinde sunulmadı; 3 ay içinde sunulmazsa iptal edilecek.");
      Gecmis(app, Aday(app, o, null), "kaynak", o, Br.T(Saat.Bugun.AddYears(-6).AddMonths(-5)));
      Gecmis(app, Aday(app, o, o.Firma["marmara"]), "forklift", o, Br.T(Saat.Bugun.AddMonths(-28)), "gecerli", null, "tamamlandi");
      // Runs after all certificates exist, so every certificate created above is included in its
      // update.
      Br.BelgeSureleriniGuncelle(app);

      // Rejected, closed appeal against the eighth welding candidate's theory result.
      app.Kaydet("itiraz", new Kayit
      {
         ["tur"] = "itiraz", ["basvuran_tur"] = "aday", ["konu"] = "sinav_sonucu", ["basvuru_id"] = bKaynak[7],
         ["oturum_id"] = oKay, ["alinma_tarihi"] = T(-84), ["inceleyen_id"] = o.P["nurten"],
         ["aciklama"] = "A1 teorik sınavında iki sorunun birden fazla doğru cevabı olduğunu düşünüyorum.",
         ["inceleme_notu"] = "Sorular soru bankası komisyonunca incelendi; tek doğru cevaplıdır. Başvuru ayrıca süre dışıdır.", ["karar"] = "ret",
         ["sonuc_aciklama"] = "İtiraz süre dışında yapılmış ve sorular incelenerek hatasız bulunmuştur.", ["cevap_tarihi"] = T(-70), ["durum"] = "kapatildi"
      }, null, null, KaydetSecenek.SessizSecenek);

      // --- Kurum toplu ödemeleri
      foreach (var (firma, gun, tutar, fatura) in new (string Firma, int Gun, decimal Tutar, string? Fatura)[]
      {
         ("bursa_metal", -90, 12000m, "GIB2026000004812"), ("bursa_metal", -30, 8500m, "GIB2026000006120"),
         ("marmara", -120, 16000m, "GIB2026000003377"), ("marmara", -20, 9000m, null)
      })
         app.Kaydet("tahsilat", new Kayit
         {
            ["tarih"] = T(gun), ["firma_id"] = o.Firma[firma], ["tutar"] = tutar, ["odeme_turu"] = "kurum_faturali", ["fatura_no"] = fatura,
            ["efatura_durumu"] = fatura == null ? "kesilecek" : "kesildi", ["aciklama"] = "Kurum toplu sınav ücreti ödemesi", ["kaydeden"] = o.Muhasebe
         }, null, null, KaydetSecenek.SessizSecenek);

      // --- Teşvik hakedişleri
      var gun1 = Saat.Bugun.AddDays(-110);
      // The incentive period is the whole calendar month containing the day 110 days ago; for
      // example, a day of 14 March gives 1 March to 31 March. The end is the first of the next
      // month minus one day, so month lengths are handled.
      var donem1 = new DateTime(gun1.Year, gun1.Month, 1);
      var hakedis1 = Br.HakedisOlustur(app, Br.T(donem1), Br.T(donem1.AddMonths(1).AddDays(-1)));
      app.Kaydet("hakedis", new Kayit { ["durum"] = "bildirildi", ["myk_bildirim_tarihi"] = T(-95), ["odeme_beklenen_tarih"] = T(-35) }, hakedis1, null, KaydetSecenek.SessizSecenek);
      // The total written by HakedisOlustur is read back and paid in full as one incentive-fund
      // collection.
      var tesvik1 = app.Db.DegerOndalik("SELECT `toplam_tesvik` FROM `hakedis` WHERE `id` = ?", hakedis1);
      app.Kaydet("tahsilat", new Kayit
      {
         ["tarih"] = T(-48), ["tesvik_hakedis_id"] = hakedis1, ["tutar"] = tesvik1, ["odeme_turu"] = "tesvik_fon",
         ["efatura_durumu"] = "gerekmez", ["aciklama"] = "İŞKUR teşvik ödemesi", ["kaydeden"] = o.Muhasebe
      }, null, null, KaydetSecenek.SessizSecenek);

      var gun2 = Saat.Bugun.AddDays(-62);
      var donem2 = new DateTime(gun2.Year, gun2.Month, 1);
      // The second entitlement is created only when the period has candidates, so no empty
      // entitlement is saved.
      if (Br.HakedisAdaylari(app, Br.T(donem2), Br.T(donem2.AddMonths(1).AddDays(-1))).Count > 0)
      {
         var hakedis2 = Br.HakedisOlustur(app, Br.T(donem2), Br.T(donem2.AddMonths(1).AddDays(-1)));
         // The second item, index 1, is copied with a rejection status and reason; all other items
         // are passed back unchanged.
         var kalemler = app.Kalemler("hakedis", hakedis2).Select((x, i) => i != 1 ? x : x.Kopya().Birlestir(new Kayit
         {
            ["kalem_durumu"] = "ret", ["ret_gerekcesi"] = "Aday aynı yıl içinde başka bir yeterlilikte teşvikten yararlanmış (İŞKUR sorgusu)."
         })).ToList();
         app.Kaydet("hakedis", new Kayit { ["durum"] = "bildirildi", ["myk_bildirim_tarihi"] = T(-40), ["odeme_beklenen_tarih"] = T(20) }, hakedis2, kalemler, KaydetSecenek.SessizSecenek);
         var tesvik2 = app.Db.DegerOndalik("SELECT `toplam_tesvik` FROM `hakedis` WHERE `id` = ?", hakedis2);
         // Only half of the second total is collected, rounded to two decimals by Br.Yuvarla.
         app.Kaydet("tahsilat", new Kayit
         {
            ["tarih"] = T(-10), ["tesvik_hakedis_id"] = hakedis2, ["tutar"] = Br.Yuvarla(tesvik2 / 2, 2), ["odeme_turu"] = "tesvik_fon",
            ["efatura_durumu"] = "gerekmez", ["aciklama"] = "İŞKUR teşvik ödemesi (kısmi)", ["kaydeden"] = o.Muhasebe
         }, null, null, KaydetSecenek.SessizSecenek);
      }

      // --- Değerlendirici ücret hakedişleri
      var ucret = app.Kaydet("ucret_hakedis", new Kayit { ["degerlendirici_id"] = o.P["murat"], ["donem_baslangic"] = T(-60), ["donem_bitis"] = T(-31), ["durum"] = "taslak" }, null, null, KaydetSecenek.SessizSecenek);
      // The fee entitlement is created as a draft and then saved again under its id as paid.
      app.Kaydet("ucret_hakedis", new Kayit { ["durum"] = "odendi", ["odeme_tarihi"] = T(-25) }, ucret, null, KaydetSecenek.SessizSecenek);
      app.Kaydet("ucret_hakedis", new Kayit { ["degerlendirici_id"] = o.P["selin"], ["donem_baslangic"] = T(-90), ["donem_bitis"] = T(-61), ["durum"] = "taslak", ["aciklama"] = "Elektrik tesisatçısı oturumu" }, null, null, KaydetSecenek.SessizSecenek);
      app.Kaydet("ucret_hakedis", new Kayit { ["degerlendirici_id"] = o.P["derya"], ["donem_baslangic"] = T(-150), ["donem_bitis"] = T(-31), ["durum"] = "onaylandi" }, null, null, KaydetSecenek.SessizSecenek);
   }

   /// <summary>
   /// Creates an application in the evrak_bekliyor state and returns its id. The preferred date is
   /// tercih days after the application, 35 by default, and previous-certificate links are kept for
   /// renewals.
   /// </summary>
   static long Basvur(Uygulama app, Ortam o, long aday, string yet, int gun, bool tesvik = false, string kapsam = "tam",
      string? birimler = null, string? yer = null, int tercih = 35, string kanal = "ofis", string tur = "ilk_belge",
      long? oncekiBelge = null)
   {
      // COALESCE makes a candidate without an institution read as 0. The value 0 then gives a null
      // firma_id and keeps the passed channel.
      var firma = app.Db.DegerTam("SELECT COALESCE(`firma_id`,0) FROM `aday` WHERE `id` = ?", aday);
      return app.Kaydet("basvuru", new Kayit
      {
         ["aday_id"] = aday, ["yeterlilik_id"] = o.Yet[yet], ["basvuru_tarihi"] = T(gun), ["basvuru_turu"] = tur,
         ["kanal"] = firma > 0 && kanal == "ofis" ? "kurum_toplu" : kanal,
         ["firma_id"] = firma > 0 ? firma : null, ["kapsam"] = kapsam,
         ["secilen_birimler"] = birimler, ["tercih_sinav_yeri_id"] = yer != null ? o.Yer[yer] : null,
         ["tercih_tarih"] = T(gun + tercih),
         ["on_kosul_beyan"] = 1, ["tesvik_talep"] = tesvik ? 1 : 0, ["kvkk_onay"] = 1,
         ["sozlesme_imzali"] = 0, ["durum"] = "evrak_bekliyor", ["sorumlu"] = o.Ofis, ["onceki_belge_id"] = oncekiBelge
      }, null, null, KaydetSecenek.SessizSecenek);
   }

   /// <summary>
   /// Reviews every document item of an application. The item whose type is redTur is rejected, the
   /// one whose type is bekleyenTur is left untouched, and all others are approved. Both reviews
   /// are stamped the day after gun.
   /// </summary>
   static void Evrak(Uygulama app, Ortam o, long b, int gun, string? redTur = null, string? redGerekce = null, bool imza = true, string? bekleyenTur = null)
   {
      var kalemler = app.Kalemler("basvuru", b).Select(e =>
      {
         var tur = e.Metin("evrak_turu");
         if (tur == redTur) return e.Kopya().Birlestir(new Kayit { ["durum"] = "reddedildi", ["red_gerekcesi"] = redGerekce, ["kontrol_eden"] = o.Ofis, ["kontrol_zamani"] = TS(gun + 1, 11, 20) });
         if (tur == bekleyenTur) return e; // bekleyen evrak kontrol edilmeden kalır
         return e.Kopya().Birlestir(new Kayit
         {
            ["durum"] = "onaylandi", ["kontrol_eden"] = o.Ofis, ["kontrol_zamani"] = TS(gun + 1, 10, 15),
            ["gecerlilik_bitis"] = tur == "isg_egitim" || tur == "saglik_raporu" ? T(gun + 300) : null
         });
      }).ToList();
      // All reviewed items are saved back in one call together with the contract-signed flag.
      app.Kaydet("basvuru", new Kayit { ["sozlesme_imzali"] = imza ? 1 : 0 }, b, kalemler, KaydetSecenek.SessizSecenek);
   }

   /// <summary>Teşviksiz ve faturasız çalışılan başvuruda kalan ücreti tahsil eder, ardından başvuruyu onaylar.</summary>
   static void Onayla(Uygulama app, Ortam o, long b, int gun, string odeme = "havale_eft")
   {
      // Reads the current application state, including the remaining amount and incentive
      // eligibility, which the application computed on save.
      var bs = app.Bul("basvuru", b)!;
      // An institution counts as invoiced only when a firm is linked and its faturali_calisir flag
      // is 1.
      var faturali = bs.Tam("firma_id") > 0 && app.Db.DegerTam("SELECT `faturali_calisir` FROM `firma` WHERE `id` = ?", bs.Tam("firma_id")) == 1;
      // A collection is made only when the application is not incentive-eligible, not invoiced and
      // has a positive remaining amount. It is dated the day after the approval offset.
      if (bs.Metin("tesvik_uygunluk") != "uygun" && !faturali && bs.Ondalik("kalan") > 0)
         Tahsil(app, o, b, gun + 1, bs.Ondalik("kalan"), odeme);
      app.Kaydet("basvuru", new Kayit { ["durum"] = "onaylandi" }, b, null, KaydetSecenek.SessizSecenek);
   }

   /// <summary>
   /// An invoice number is generated only for payments more than 20 days back. For example, day -44
   /// gets a number and the "kesildi" status, while day -10 gets none and "kesilecek".
   /// </summary>
   static long Tahsil(Uygulama app, Ortam o, long b, int gun, decimal tutar, string odeme = "havale_eft", bool iade = false, string? aciklama = null) => app.Kaydet("tahsilat", new Kayit
   {
      ["tarih"] = T(gun), ["basvuru_id"] = b, ["tutar"] = tutar, ["odeme_turu"] = odeme, ["iade"] = iade ? 1 : 0, ["kaydeden"] = o.Ofis,
      ["fatura_no"] = gun < -20 ? ("EAR" + Saat.Bugun.Year.ToString(Br.Inv) + Br.N(Demo.Sayi(100_000_000, 999_999_999))) : null,
      ["efatura_durumu"] = gun < -20 ? "kesildi" : "kesilecek",
      ["aciklama"] = aciklama ?? (iade ? "Sınav ücreti iadesi" : "Sınav ücreti")
   }, null, null, KaydetSecenek.SessizSecenek);

   /// <summary>
   /// Runs the normal path for one application: it applies on day gun, documents are reviewed on
   /// gun+1, approval comes on gun+2 and any payment on gun+3.
   /// </summary>
   static long HazirBasvuru(Uygulama app, Ortam o, long aday, string yet, int gun, bool tesvik = false, string kapsam = "tam",
      string? birimler = null, string? yer = null, string odeme = "havale_eft")
   {
      var b = Basvur(app, o, aday, yet, gun, tesvik, kapsam, birimler, yer);
      Evrak(app, o, b, gun + 1);
      Onayla(app, o, b, gun + 2, odeme);
      return b;
   }

   static long Oturum(Uygulama app, Ortam o, string yet, string yer, int gun, string bas, string bit, string bilesen,
      string? birimler, string deg, string? goz, string? sor, List<long> basvurular, bool onayli = true,
      string? firma = null, string? rotasyon = null, string? kitapcik = null)
   {
      // The site's station count sets how candidates are distributed over performance stations.
      var istasyon = (int)app.Db.DegerTam("SELECT `performans_istasyon_sayisi` FROM `sinav_yeri` WHERE `id` = ?", o.Yer[yer]);
      var perf = Br.PerformansVar(bilesen);
      var kalemler = new List<Kayit>();
      // sira_no runs from 1. Stations cycle through 1 to the station count; for example, 6
      // applications over 4 stations get 1, 2, 3, 4, 1, 2. Sessions without performance get no
      // station.
      for (var i = 0; i < basvurular.Count; i++)
      {
         var b = basvurular[i];
         kalemler.Add(new Kayit
         {
            ["basvuru_id"] = b,
            ["aday_id"] = app.Db.DegerTam("SELECT `aday_id` FROM `basvuru` WHERE `id` = ?", b),
            ["sira_no"] = i + 1,
            ["istasyon_no"] = perf ? (i % istasyon + 1) : null,
            ["yoklama"] = "bekleniyor"
         });
      }

      // Approved sessions are notified 18 days before the exam day. A booklet number is drawn at
      // random only when the session has theory and none was given.
      return app.Kaydet("oturum", new Kayit
      {
         ["yeterlilik_id"] = o.Yet[yet], ["sinav_yeri_id"] = o.Yer[yer], ["tarih"] = T(gun), ["baslangic"] = bas, ["bitis"] = bit, ["bilesen"] = bilesen,
         ["kapsanan_birimler"] = birimler, ["degerlendirici_id"] = o.P[deg], ["gozetmen_id"] = goz != null ? o.P[goz] : null,
         ["sinav_sorumlusu_id"] = sor != null ? o.P[sor] : null, ["kurum_ici_firma_id"] = firma != null ? o.Firma[firma] : null,
         ["myk_bildirim_durumu"] = onayli ? "bildirildi" : "bildirilecek", ["myk_bildirim_tarihi"] = onayli ? T(gun - 18) : null,
         ["durum"] = onayli ? "onaylandi" : "planlandi", ["rotasyon_gerekcesi"] = rotasyon,
         ["kitapcik_no"] = kitapcik ?? (Br.TeorikVar(bilesen) ? "K-" + Br.N(Demo.Sayi(1000, 9999)) : null)
      }, null, kalemler, KaydetSecenek.SessizSecenek);
   }

   // ---- Yoklama / video / sonuç

   static void Yoklama(Uygulama app, long oturum, Dictionary<long, string>? ozel = null, bool yapildi = true, IEnumerable<long>? yalniz = null)
   {
      // Attendance times are derived from the session's start time in minutes.
      var ot = app.Bul("oturum", oturum)!;
      var bas = Br.Dakika(ot["baslangic"]);
      var secili = yalniz != null ? yalniz.ToHashSet() : null;
      var kalemler = app.Kalemler("oturum", oturum).Select((k, i) =>
      {
         // Items outside the yalniz set are returned unchanged, so their earlier attendance stays
         // as it was.
         if (secili != null && !secili.Contains(k.Tam("basvuru_id")))
            return k;
         var yoklama = ozel != null && ozel.TryGetValue(k.Tam("basvuru_id"), out var y) ? y : "geldi";
         // Present candidates arrive 25 minutes before the start plus 2 minutes per item position.
         // Late ones arrive 12 minutes after the start, and absent ones get -1, which leaves no
         // time. For example, start 09:00 is 540, so i = 3 gives 521, shown as "08:41".
         var giris = yoklama switch { "geldi" => bas - 25 + i * 2, "gec_kaldi" => bas + 12, _ => -1 };
         return k.Kopya().Birlestir(new Kayit
         {
            ["yoklama"] = yoklama, ["kimlik_kontrol"] = yoklama is "geldi" or "gec_kaldi" ? 1 : 0,
            ["giris_saati"] = giris >= 0 ? (giris / 60).ToString("00", Br.Inv) + ":" + (giris % 60).ToString("00", Br.Inv) : null,
            ["aciklama"] = yoklama == "gec_kaldi" ? "Trafik nedeniyle geç geldi; sınav süresi uzatılmadı." : yoklama == "gelmedi" ? "Sınava gelmedi, mazeret bildirmedi." : null
         });
      }).ToList();
      // The declaration flag is always set; the status becomes yapildi only when yapildi is true.
      var durum = new Kayit { ["beyan_imzalandi"] = 1 };
      if (yapildi) durum["durum"] = "yapildi";
      app.Kaydet("oturum", durum, oturum, kalemler, KaydetSecenek.SessizSecenek);
   }

   /// <summary>
   /// Joins eight eight-digit hex words, each a random value XORed with i times a constant, into a
   /// 64-character string.
   /// </summary>
   static string Hex64()
   {
      var s = new StringBuilder();
      // Each random value is XORed with i times the constant before formatting, so the eight words
      // differ even if the same random value repeats.
      for (var i = 0; i < 8; i++) s.Append(((uint)Demo.MtRand(0, 2147483647) ^ (uint)(i * 2654435761L)).ToString("x8", Br.Inv));
      return s.ToString();
   }

   /// <summary>
   /// Creates one video per occupied station and then marks it verified. With hataliBir, the first
   /// video is marked as a hash mismatch instead.
   /// </summary>
   static void Videolar(Uygulama app, long oturum, int eksik = 0, bool hataliBir = false)
   {
      var ot = app.Bul("oturum", oturum)!;
      // Converts the session date back to a day offset from today, so TS can place the video times
      // on that date.
      var gun = (int)(Tr.TarihCoz(ot.Metin("tarih"))!.Value - Saat.Bugun).TotalDays;
      // Stations of present, late or not-yet-marked candidates are collected without duplicates
      // and in ascending order; absent candidates' stations are left out.
      var istasyonlar = app.Kalemler("oturum", oturum).Where(k => k.Metin("yoklama") is "geldi" or "gec_kaldi" or "bekleniyor")
         .Select(k => k.Tam("istasyon_no")).Where(x => x > 0).Distinct().OrderBy(x => x).ToList();
      // Recording starts at minute 5 of the hour after the session start hour; for example, 09:00
      // gives 10:05.
      var bas = Br.Dakika(ot["baslangic"]) / 60 + 1;
      var t = 0;
      // eksik removes stations from the end of the sorted list, so the highest-numbered stations
      // lose their videos.
      foreach (var ist in istasyonlar.Take(istasyonlar.Count - eksik))
      {
         t++;
         // n counts every candidate item on this station, so the recording ends at minute 40, n
         // hours after the start hour.
         var n = app.Kalemler("oturum", oturum).Count(k => k.Tam("istasyon_no") == ist);
         var id = app.Kaydet("video", new Kayit
         {
            ["oturum_id"] = oturum, ["istasyon_no"] = ist, ["kamera_no"] = ist,
            ["baslangic_zamani"] = TS(gun, bas, 5), ["bitis_zamani"] = TS(gun, bas + n, 40),
            ["depolama_yolu"] = "\\\\nas01\\sinav-video\\" + ot.Metin("oturum_no") + "\\istasyon-" + Br.N(ist) + ".mp4",
            ["boyut_mb"] = Demo.Ondalik(900, 2600, 1), ["sha256"] = Hex64(), ["yukleme_zamani"] = TS(gun, 19, 10 + t),
            ["durum"] = "yuklendi"
         }, null, null, KaydetSecenek.SessizSecenek);
         // İstenirse ilk istasyonun kaydı bütünlük doğrulamasından geçemez.
         var durum = hataliBir && t == 1 ? "hash_uyusmuyor" : "dogrulandi";
         // The status update runs inside Br.Bayrakla with the "sistem_video" key, as a separate
         // save after the upload record.
         Br.Bayrakla("sistem_video", () =>
         {
            app.Kaydet("video", new Kayit { ["durum"] = durum, ["son_dogrulama"] = TS(gun + 1, 9, 30) }, id, null, KaydetSecenek.SessizSecenek);
         });
      }
   }

   /// <summary>
   /// Writes results for present and late candidates: one theory row per T1 component and one
   /// checklist row per performance component. yalniz limits which applications are handled, and
   /// yalnizTeorik limits writing to T1.
   /// </summary>
   static void Sonuclar(Uygulama app, long oturum, Dictionary<(long, string, string), Sonuc>? ozel = null, IEnumerable<long>? yalniz = null, bool yalnizTeorik = false)
   {
      var ot = app.Bul("oturum", oturum)!;
      var videolar = app.Listele("video", new() { ["oturum_id"] = oturum });
      var secili = yalniz != null ? yalniz.ToHashSet() : null;
      foreach (var k in app.Kalemler("oturum", oturum).Where(x => x.Metin("yoklama") is "geldi" or "gec_kaldi"))
      {
         var b = k.Tam("basvuru_id");
         if (secili != null && !secili.Contains(b)) continue;
         // The expected (unit, component) pairs come from Br.BeklenenBilesenler for the session
         // and application, so unit-scoped applications only get their chosen units.
         foreach (var (birim, bilesen) in Br.BeklenenBilesenler(app, ot, b))
         {
            if (yalnizTeorik && bilesen != "T1") continue;
            // The lookup key uses the unit short code, so overrides must name codes such as "A2"
            // and components such as "P1" or "T1".
            var s = ozel != null && ozel.TryGetValue((b, birim.Metin("kisa_kod"), bilesen), out var o) ? o : new Sonuc();
            if (bilesen == "T1")
            {
               var n = (int)birim.Tam("teorik_soru_sayisi");
               // The pass mark rounds up, so 15 questions need 9 and 20 need 12.
               var gecer = (int)Math.Ceiling(n * 0.6);
               // An explicit Dogru wins. Otherwise, with n = 20, a pass draws Demo.Sayi(12, 20)
               // and a failure Demo.Sayi(6, 11).
               var dogru = s.Dogru ?? (s.Basarili ? (int)Demo.Sayi(gecer, n) : (int)Demo.Sayi(n / 3, gecer - 1));
               app.Kaydet("sonuc", new Kayit
               {
                  ["basvuru_id"] = b, ["oturum_id"] = oturum, ["birim_id"] = birim.Id, ["bilesen"] = "T1",
                  ["soru_sayisi"] = n, ["dogru_sayisi"] = dogru
               }, null, null, KaydetSecenek.SessizSecenek);
            }
            else
            {
               var maddeler = Br.BirimMaddeleri(app, birim.Id, bilesen);
               // kalan is the budget of points to deduct: 30 for a failure, and 5 or 0 for a pass
               // depending on Demo.Olasilik(50).
               var kalan = s.Basarili ? (Demo.Olasilik(50) ? 5m : 0m) : 30m;
               var kalemler = new List<Kayit>();
               foreach (var m in maddeler)
               {
                  var azami = m.Ondalik("puan");
                  var alinan = azami;
                  if (m.Bool("kritik") && s.Kritik) alinan = Math.Floor(azami / 2); // kritik adım puanının yarısı
                  else if (!m.Bool("kritik") && kalan > 0 && azami >= 20)
                  {
                     // Deductions apply only to non-critical items worth at least 20 and leave
                     // each at least 5. With items 30k, 20, 30 and 20 and a budget of 30, the
                     // critical item keeps 30, the first 20 loses 15 to become 5, the next 30
                     // loses the remaining 15, and the result is 70 of 100.
                     var dusen = Math.Min(kalan, azami - 5);
                     alinan = azami - dusen;
                     kalan -= dusen;
                  }

                  kalemler.Add(new Kayit { ["madde_no"] = m["madde_no"], ["aciklama"] = m["aciklama"], ["azami_puan"] = azami, ["alinan_puan"] = alinan, ["kritik"] = m.Bool("kritik") ? 1 : 0 });
               }

               // The video is matched by station number; with no video for that station, video_id
               // is null.
               var vid = videolar.FirstOrDefault(v => v.Tam("istasyon_no") == k.Tam("istasyon_no"));
               app.Kaydet("sonuc", new Kayit
               {
                  ["basvuru_id"] = b, ["oturum_id"] = oturum, ["birim_id"] = birim.Id, ["bilesen"] = bilesen, ["video_id"] = vid?.Id,
                  ["kritik_adim_aciklama"] = s.Kritik ? "Kritik adım tamamlanmadı: " + maddeler.First(m => m.Bool("kritik")).Metin("aciklama") : null
               }, null, kalemler, KaydetSecenek.SessizSecenek);
            }
         }
      }
   }

   /// <summary>
   /// Always moves the session to sonuc_girildi first; closing, when requested, is a second save,
   /// so the session passes through both statuses.
   /// </summary>
   static void Kilitle(Uygulama app, long oturum, bool kapat = false)
   {
      app.Kaydet("oturum", new Kayit { ["durum"] = "sonuc_girildi" }, oturum, null, KaydetSecenek.SessizSecenek);
      if (kapat) app.Kaydet("oturum", new Kayit { ["durum"] = "kapandi" }, oturum, null, KaydetSecenek.SessizSecenek);
   }

   /// <summary>
   /// Records a decision for one application, dated gun and notified the day after. The decision is
   /// kv's unless karar overrides the one suggested by Br.BasariHesapla.
   /// </summary>
   static long Karar(Uygulama app, Ortam o, long b, int gun, string kv, string? karar = null)
   {
      var s = Br.BasariHesapla(app, b);
      // An explicit decision wins over the suggested one. The justification text below follows
      // whichever code results.
      var k = karar ?? s.OnerilenKarar;
      return app.Kaydet("karar", new Kayit
      {
         ["basvuru_id"] = b, ["karar_verici_id"] = o.P[kv], ["karar_tarihi"] = T(gun), ["karar"] = k,
         ["sonuc_bildirim_tarihi"] = T(gun + 1),
         ["gerekce"] = k == "belge_verilsin" ? "Tüm zorunlu birimler ve asgari seçmeli birim başarıyla tamamlandı; ön kontrol tamam."
            : k == "eksik_birim_bekleniyor" ? "Eksik birim: " + Br.BirimKodlari(s.Eksik) + ". Başarılı birimler geçerlilik süresi içinde saklıdır."
            : "Sınava girmedi / başarısız; belge hakkı oluşmadı."
      }, null, null, KaydetSecenek.SessizSecenek);
   }

   /// <summary>
   /// Creates one transfer record with an item per decision. Each item is labelled with the
   /// decision number and candidate name, joined by " · ".
   /// </summary>
   static long Aktar(Uygulama app, string tur, int gun, IEnumerable<long> kararlar, Dictionary<long, string>? hatalar = null)
   {
      var ozetler = kararlar.Select(k => new Kayit
      {
         ["karar_id"] = k, ["kayit_no"] = app.Db.DegerMetin("SELECT `karar_no` FROM `karar` WHERE `id` = ?", k) + " · " + Br.AdayAdi(app, app.Db.DegerTam("SELECT `aday_id` FROM `karar` WHERE `id` = ?", k)),
         ["durum"] = hatalar != null && hatalar.ContainsKey(k) ? "hata" : "aktarildi",
         ["hata_aciklama"] = hatalar != null && hatalar.TryGetValue(k, out var h) ? h : null
      }).ToList();
      // The file name is built from the transfer type and the formatted date.
      return app.Kaydet("aktarim", new Kayit { ["tur"] = tur, ["tarih"] = T(gun), ["dosya_adi"] = "myk-" + (tur == "sonuc" ? "sonuc-listesi" : "belge-talebi") + "-" + T(gun) + ".xlsx", ["hazirlayan"] = null }, null, ozetler, KaydetSecenek.SessizSecenek);
   }


   /// <summary>
   /// Fills in the print and delivery fields of the certificate tied to a decision. Day arguments
   /// are offsets from today; null offsets leave the dates empty.
   /// </summary>
   static void BelgeGeldi(Uygulama app, long karar, int duzenleme, string basim, int? ulasma = null,
      string teslim = "bekliyor", int? teslimGun = null, string? alan = null)
   {
      // Only decisions that produced a certificate row are updated; when the lookup gives 0, the
      // method returns without saving.
      var id = app.Db.DegerTam("SELECT `id` FROM `belge` WHERE `karar_id` = ?", karar);
      if (id == 0) return;
      // The certificate number is the qualification's uy_kodu followed by a slash and six random
      // digits.
      var uy = app.Db.DegerMetin("SELECT y.`uy_kodu` FROM `karar` k JOIN `yeterlilik` y ON y.`id` = k.`yeterlilik_id` WHERE k.`id` = ?", karar);
      app.Kaydet("belge", new Kayit
      {
         ["myk_belge_no"] = uy + "/" + Br.N(Demo.Sayi(100000, 999999)), ["duzenleme_tarihi"] = T(duzenleme),
         ["basim_durumu"] = basim, ["kurulusa_ulasma_tarihi"] = ulasma != null ? T(ulasma.Value) : null,
         ["teslim_sekli"] = teslim, ["teslim_tarihi"] = teslimGun != null ? T(teslimGun.Value) : null,
         ["teslim_alan"] = alan, ["kargo_takip_no"] = teslim == "kargo" ? "YK" + Br.N(Demo.Sayi(10000000, 99999999)) : null
      }, id, null, KaydetSecenek.SessizSecenek);
   }

   // ---- Geçmiş dönem belgeleri

   static long Gecmis(Uygulama app, long aday, string yet, Ortam o, string duzenleme, string durum = "gecerli", string? gerekce = null, string gozetim = "")
   {
      // Creates a past certificate as valid, with arrival 18 days and hand-over 25 days after the
      // issue date string. Status and supervision changes are applied afterwards as a separate
      // update.
      var id = app.Kaydet("belge", new Kayit
      {
         ["aday_id"] = aday, ["yeterlilik_id"] = o.Yet[yet],
         ["myk_belge_no"] = app.Db.DegerMetin("SELECT `uy_kodu` FROM `yeterlilik` WHERE `id` = ?", o.Yet[yet]) + "/" + Br.N(Demo.Sayi(100000, 999999)),
         ["duzenleme_tarihi"] = duzenleme, ["basim_durumu"] = "kurulusa_ulasti",
         ["kurulusa_ulasma_tarihi"] = Tr.TarihEkle(duzenleme, 18, "day"), ["teslim_sekli"] = "elden",
         ["teslim_tarihi"] = Tr.TarihEkle(duzenleme, 25, "day"), ["teslim_alan"] = Br.AdayAdi(app, aday), ["durum"] = "gecerli"
      }, null, null, KaydetSecenek.SessizSecenek);
      var guncelle = new Kayit();
      // An empty gozetim string leaves the supervision status unset; "tamamlandi" also records the
      // evidence type.
      if (gozetim.Length > 0) guncelle["gozetim_durumu"] = gozetim;
      if (gozetim == "tamamlandi") guncelle["gozetim_kanit_turu"] = "sgk_hizmet_dokumu";
      // Only a status other than "gecerli" is written, together with its reason.
      if (durum != "gecerli")
      {
         guncelle["durum"] = durum;
         guncelle["askiya_alma_gerekce"] = gerekce;
      }
      // The second save runs only when there is something to change, so a plain valid certificate
      // is saved just once.
      if (guncelle.Count > 0) app.Kaydet("belge", guncelle, id, null, KaydetSecenek.SessizSecenek);
      return id;
   }
}
