/*
 * Installs the sector's database schema from an embedded SQL script, then configures each table on
 * the host application through chained calls. Those calls set a display pattern, a numbering
 * column with prefix, a line-item child table, two role lists, choice lists and hook methods from
 * Br. The schema is installed first, before any table is configured. After the tables, the access
 * rule, demo-data loader and behaviour tests are attached to the app. Pages, reports, dashboard
 * cards, detail views and print forms are then registered on Gezgin rather than on the app
 * instance.
 */
using CY.Arayuz;
using CY.Veri;

namespace JaltaLio;

/// <summary>
/// Sektörün başlangıcı: host bu sınıfı çağırır. Şemayı kurar; tabloları (görünüm adı, numara, kalem tablosu, roller,
/// seçim etiketleri, kancalar), erişim kuralını, örnek veriyi ve davranış testlerini host'a verir.
/// </summary>
public static class BrSektor
{
    /// <summary>
    /// Role names are plain strings that are joined with commas into the lists passed to Roller. In
    /// every Roller call below, the second list is a subset of the first.
    /// </summary>
    const string Sorumlu = "belgelendirme_sorumlusu", Ofis = "basvuru_ofisi", Deg = "degerlendirici", Kv = "karar_verici",
        Muhasebe = "muhasebe", Kalite = "kalite_sorumlusu", Kurum = "kurum_temsilcisi", AdayRol = "aday";
    /// <summary>
    /// Personel joins the six staff roles. Herkes adds the institution and candidate roles, giving
    /// all eight. Both are const, so the concatenation is folded at compile time into one
    /// comma-separated string.
    /// </summary>
    const string Personel = Sorumlu + "," + Ofis + "," + Deg + "," + Kv + "," + Muhasebe + "," + Kalite;
    const string Herkes = Personel + "," + Kurum + "," + AdayRol;

    public static void Kur(Uygulama app)
    {
        // The resource name has to match the embedded resource exactly. If it does not,
        // GetManifestResourceStream returns null and the StreamReader constructor throws
        // ArgumentNullException. The whole script is read into one string and handed to SemaKur,
        // and both using blocks dispose the stream and reader afterwards.
        using (var akim = typeof(BrSektor).Assembly.GetManifestResourceStream("JaltaLio.Br.sql")!)
        using (var okur = new StreamReader(akim))
            app.SemaKur(okur.ReadToEnd());

        // Hesapla adds computed columns defined as correlated SQL subqueries that refer back to
        // the outer `yeterlilik`.`id`. yil_basvuru counts non-cancelled applications whose
        // basvuru_tarihi starts with the current local year: the first four characters are
        // compared with SQLite's strftime('%Y', 'now', 'localtime'). This only works if stored
        // dates begin with a four-digit year. gecerli_belge counts certificates whose durum is
        // 'gecerli'. Each Secim string holds key=label pairs separated by '|'.
        app.Tablo("yeterlilik").Gorunum("{uy_kodu} {ad}").Roller(Herkes, Sorumlu + "," + Kalite)
            .Hesapla("yil_basvuru", "SELECT COUNT(*) FROM `basvuru` b WHERE b.`yeterlilik_id` = `yeterlilik`.`id` AND b.`durum` <> 'iptal' AND substr(b.`basvuru_tarihi`, 1, 4) = strftime('%Y', 'now', 'localtime')")
            .Hesapla("gecerli_belge", "SELECT COUNT(*) FROM `belge` g WHERE g.`yeterlilik_id` = `yeterlilik`.`id` AND g.`durum` = 'gecerli'")
            .Secim("yetki_durumu", "yetkili=Yetkili|askida=Askıda|kapsam_disi=Kapsam dışı")
            .Secim("seviye", "2=2. seviye|3=3. seviye|4=4. seviye|5=5. seviye|6=6. seviye")
            .Once(Br.YeterlilikOnce).SilOnce(Br.YeterlilikSilOnce);
        // Kalem names a line-item child table and the column in it that points back to this table.
        // The column name follows the parent table name plus _id, as in birim_id here.
        app.Tablo("birim").Gorunum("{kisa_kod} {ad}").Kalem("birim_madde", "birim_id").Roller(Herkes, Sorumlu + "," + Kalite)
            .Secim("tur", "zorunlu=Zorunlu|secmeli=Seçmeli").Secim("performans_bilesen", "P1=P1|P1_P2=P1 ve P2")
            .Once(Br.BirimOnce).SilOnce(Br.BirimSilOnce);
        // Exam-site records are editable only by the certification lead, and the child table
        // yer_yeterlilik links a site to qualifications.
        app.Tablo("sinav_yeri").Gorunum("{ad}").Kalem("yer_yeterlilik", "sinav_yeri_id").Roller(Herkes, Sorumlu)
            .Secim("tur", "sabit_merkez=Sabit sınav merkezi|gecici_sinav_yeri=Geçici sınav yeri|isyeri_saha=İşyeri / saha")
            .Once(Br.SinavYeriOnce).SilOnce(Br.SinavYeriSilOnce);
        // Companies are hidden from the candidate role because the first list is Personel plus the
        // institution role, without aday.
        app.Tablo("firma").Gorunum("{kisa_ad}").Roller(Personel + "," + Kurum, Sorumlu + "," + Ofis + "," + Muhasebe)
            .Secim("tur", "isveren=İşveren|egitim_kurumu=Eğitim kurumu|belediye=Belediye|proje_ortagi=Proje ortağı")
            .Once(Br.FirmaOnce).SilOnce(Br.FirmaSilOnce);
        // The table is named degerlendirici, the same string as the Deg role, but its hooks and
        // detail view use the Personel names. Neither role list includes the institution or
        // candidate roles.
        app.Tablo("degerlendirici").Gorunum("{ad_soyad}").Kalem("yetkinlik", "degerlendirici_id").Roller(Personel, Sorumlu + "," + Kalite)
            .Secim("calisma_sekli", "kadrolu=Kadrolu|sozlesmeli=Sözleşmeli")
            .Secim("ucret_modeli", "aday_basi=Aday başı|oturum_basi=Oturum başı|gunluk=Günlük")
            .Secim("izleme_sonucu", "yeterli=Yeterli|gelistirilmeli=Geliştirilmeli|yetersiz=Yetersiz")
            .Once(Br.PersonelOnce).SilOnce(Br.PersonelSilOnce);
        // This is one of the few tables with a Sonra hook and no SilOnce hook. The iliski_turu
        // choice string is split across a concatenation only for length; it forms one list.
        app.Tablo("cikar_iliskisi").Gorunum("{iliski_turu}").Roller(Sorumlu + "," + Kalite + "," + Kv + "," + Deg, Sorumlu + "," + Kalite + "," + Deg)
            .Secim("iliski_turu", "akrabalik=Akrabalık|egitim_verdi=Eğitim verdi|danismanlik=Danışmanlık|ticari_iliski=Ticari ilişki"
                + "|isveren_veya_yonetici=İşveren / yönetici|ayni_isyeri=Aynı işyeri")
            .Secim("kaynak", "personel_beyani=Personel beyanı|sinav_oncesi_beyan=Sınav öncesi beyan|egitim_kaydi_ice_aktarim=Eğitim kaydı (içe aktarım)")
            .Once(Br.CikarOnce).Sonra(Br.CikarSonra);
        // Numara names the column that receives a generated number and the prefix used for it,
        // here ADY for aday_no.
        app.Tablo("aday").Gorunum("{ad} {soyad}").Numara("aday_no", "ADY").Roller(Personel + "," + Kurum + "," + AdayRol, Sorumlu + "," + Ofis + "," + Kurum)
            .Secim("uyruk", "tc=T.C.|yabanci=Yabancı").Secim("cinsiyet", "kadin=Kadın|erkek=Erkek")
            .Secim("ogrenim_durumu", "ilkokul=İlkokul|ortaokul=Ortaokul|lise=Lise|meslek_lisesi=Meslek lisesi|onlisans=Ön lisans|lisans=Lisans")
            .Secim("kaynak", "ofis=Ofis|portal=Portal|kurum_toplu=Kurum (toplu)")
            .Once(Br.AdayOnce).SilOnce(Br.AdaySilOnce);
        // The status list is built from an ordered array of keys, each mapped to key=label through
        // Br.BasvuruDurumAdi. For example, "taslak" becomes "taslak=" followed by Br's label for
        // it. string.Join keeps the array order, so reordering the array reorders the choices. The
        // kanal choices repeat the aday kaynak choices key for key.
        app.Tablo("basvuru").Gorunum("{basvuru_no}").Numara("basvuru_no", "BSV").Kalem("basvuru_evrak", "basvuru_id")
            .Roller(Herkes, Sorumlu + "," + Ofis + "," + Kurum + "," + AdayRol)
            .Secim("durum", string.Join("|", new[] { "taslak", "evrak_bekliyor", "evrak_tamam", "onaylandi", "oturuma_atandi", "sinava_girdi",
                "sonuclandi", "karar_verildi", "belge_talep_edildi", "tamamlandi", "iptal" }.Select(d => d + "=" + Br.BasvuruDurumAdi(d))))
            .Secim("basvuru_turu", "ilk_belge=İlk belge|belge_yenileme=Belge yenileme|kapsam_genisletme=Kapsam genişletme|eksik_birim_tamamlama=Eksik birim tamamlama")
            .Secim("kanal", "ofis=Ofis|portal=Portal|kurum_toplu=Kurum (toplu)").Secim("kapsam", "tam=Tam yeterlilik|birim=Seçilen birimler")
            .Secim("evrak_durumu", "eksik=Eksik|tamam=Tamam|reddedildi=Reddedilen var")
            .Secim("tesvik_uygunluk", "uygun=Uygun|uygun_degil=Uygun değil|kontrol_edilecek=Kontrol edilecek")
            .Once(Br.BasvuruOnce).Sonra(Br.BasvuruSonra).SilOnce(Br.BasvuruSilOnce);
        // evrak_turu choices come from Br.EvrakAdlari key/value pairs, in that collection's
        // enumeration order. Like every table here configured without Roller, basvuru_evrak is
        // registered as a Kalem child of another table.
        app.Tablo("basvuru_evrak").Gorunum("{evrak_turu}")
            .Secim("evrak_turu", string.Join("|", Br.EvrakAdlari.Select(x => x.Key + "=" + x.Value)))
            .Secim("durum", "bekliyor=Bekliyor|yuklendi=Yüklendi|onaylandi=Onaylandı|reddedildi=Reddedildi");
        // Payments are the only table that registers SilSonra instead of SilOnce. Only the office
        // and accounting roles appear in the second role list.
        app.Tablo("tahsilat").Gorunum("{makbuz_no}").Numara("makbuz_no", "MKB").Roller(Sorumlu + "," + Ofis + "," + Muhasebe + "," + Kurum + "," + AdayRol, Ofis + "," + Muhasebe)
            .Secim("odeme_turu", "nakit=Nakit|kredi_karti=Kredi kartı|havale_eft=Havale / EFT|kurum_faturali=Kurum faturalı|tesvik_fon=Teşvik fonu")
            .Secim("efatura_durumu", "kesilecek=Kesilecek|kesildi=Kesildi|gerekmez=Gerekmez")
            .Once(Br.TahsilatOnce).Sonra(Br.TahsilatSonra).SilSonra(Br.TahsilatSilSonra);
        // Sessions carry three separate state fields: durum, myk_bildirim_durumu and
        // tarafsizlik_kontrolu. Each has its own choice list.
        app.Tablo("oturum").Gorunum("{oturum_no}").Numara("oturum_no", "OTR").Kalem("oturum_aday", "oturum_id")
            .Roller(Herkes, Sorumlu + "," + Deg)
            .Secim("durum", "planlandi=Planlandı|onaylandi=Onaylandı|yapildi=Yapıldı|sonuc_girildi=Sonuçlar kilitlendi|kapandi=Kapandı|iptal=İptal")
            .Secim("bilesen", "teorik=Teorik|performans=Performans|teorik_ve_performans=Teorik ve performans")
            .Secim("myk_bildirim_durumu", "bildirilecek=Bildirilecek|bildirildi=Bildirildi|degisiklik_bildirilecek=Değişiklik bildirilecek"
                + "|degisiklik_bildirildi=Değişiklik bildirildi|iptal_bildirilecek=İptal bildirilecek|iptal_bildirildi=İptal bildirildi")
            .Secim("tarafsizlik_kontrolu", "temiz=Temiz|uyari=Rotasyon uyarısı|engel=Engel")
            .Once(Br.OturumOnce).Sonra(Br.OturumSonra).SilOnce(Br.OturumSilOnce);
        // Only the attendance choice list is set on this child table of oturum; it gets no display
        // pattern, numbering or roles here.
        app.Tablo("oturum_aday").Secim("yoklama", "bekleniyor=Bekleniyor|geldi=Geldi|gec_kaldi=Geç kaldı|gelmedi=Gelmedi|ihrac=İhraç");
        app.Tablo("video").Gorunum("{kayit_no}").Numara("kayit_no", "VID").Roller(Sorumlu + "," + Deg + "," + Kalite + "," + Kv, Sorumlu + "," + Deg + "," + Kalite)
            .Secim("durum", "yuklendi=Yüklendi|dogrulandi=Doğrulandı|hash_uyusmuyor=Özet uyuşmuyor|eksik=Dosya eksik|imha_edildi=İmha edildi")
            .Once(Br.VideoOnce).Sonra(Br.VideoSonra).SilOnce(Br.VideoSilOnce);
        // Both role lists are identical, so the same two roles appear in both positions.
        app.Tablo("imha").Gorunum("{tutanak_no}").Numara("tutanak_no", "IMH").Kalem("imha_kalem", "imha_id").Roller(Sorumlu + "," + Kalite, Sorumlu + "," + Kalite)
            .Secim("durum", "taslak=Taslak|onaylandi=Onaylandı").Secim("yontem", "guvenli_silme=Güvenli silme|fiziksel_imha=Fiziksel imha")
            .Once(Br.ImhaOnce).Sonra(Br.ImhaSonra).SilOnce(Br.ImhaSilOnce);
        // The display pattern joins the bilesen and sonuc columns with a middle dot, but only
        // sonuc gets a choice list on this table.
        app.Tablo("sonuc").Gorunum("{bilesen} · {sonuc}").Kalem("sonuc_madde", "sonuc_id").Roller(Herkes, Sorumlu + "," + Deg)
            .Secim("sonuc", "basarili=Başarılı|basarisiz=Başarısız|girmedi=Girmedi|gecersiz=Geçersiz|kopya_ihlal=Kopya / kural ihlali")
            .Once(Br.SonucOnce).Sonra(Br.SonucSonra).SilOnce(Br.SonucSilOnce);
        // Kararlar is declared at the end of the class and used here. This is valid because
        // class-level constants in C# do not depend on declaration order. The same list serves
        // both the final and the suggested decision columns.
        app.Tablo("karar").Gorunum("{karar_no}").Numara("karar_no", "KRR").Roller(Herkes, Sorumlu + "," + Kv)
            .Secim("karar", Kararlar).Secim("onerilen_karar", Kararlar)
            .Secim("myk_aktarim_durumu", "hazirlanacak=Hazırlanacak|aktarildi=Aktarıldı|duzeltildi=Düzeltildi|hata=Hata")
            .Once(Br.KararOnce).Sonra(Br.KararSonra).SilOnce(Br.KararSilOnce);
        // Certificates register Once and Sonra hooks but no delete hook, and have no numbering
        // column here.
        app.Tablo("belge").Gorunum("{myk_belge_no}").Roller(Herkes, Sorumlu + "," + Ofis + "," + Kv)
            .Secim("durum", "gecerli=Geçerli|askida=Askıda|iptal=İptal|suresi_doldu=Süresi doldu|yenilendi=Yenilendi")
            .Secim("basim_durumu", "talep_edildi=Talep edildi|basildi=Basıldı|kurulusa_ulasti=Kuruluşa ulaştı")
            .Secim("teslim_sekli", "bekliyor=Bekliyor|elden=Elden|kargo=Kargo|kurum_araciligiyla=Kurum aracılığıyla")
            .Secim("gozetim_durumu", "yok=Gözetim yok|bekleniyor=Bekleniyor|kanit_istendi=Kanıt istendi|tamamlandi=Tamamlandı")
            .Secim("gozetim_kanit_turu", "sgk_hizmet_dokumu=SGK hizmet dökümü|isveren_yazisi=İşveren yazısı|performans_gozlemi=Performans gözlemi")
            .Once(Br.BelgeOnce).Sonra(Br.BelgeSonra);
        // Complaints and appeals attach only an Once hook. The candidate role is included in the
        // second role list.
        app.Tablo("itiraz").Gorunum("{kayit_no}").Numara("kayit_no", "ITR").Roller(Herkes, Sorumlu + "," + Kalite + "," + Kv + "," + AdayRol)
            .Secim("tur", "itiraz=İtiraz|sikayet=Şikâyet").Secim("basvuran_tur", "aday=Aday|kurum=Kurum|ucuncu_kisi=Üçüncü kişi")
            .Secim("konu", "sinav_sonucu=Sınav sonucu|sinav_ortami=Sınav ortamı|degerlendirici_tutumu=Değerlendirici tutumu|belgelendirme_karari=Belgelendirme kararı|diger=Diğer")
            .Secim("karar", "kabul=Kabul|kismi_kabul=Kısmi kabul|ret=Ret")
            .Secim("durum", "alindi=Alındı|incelemede=İncelemede|sonuclandi=Sonuçlandı|kapatildi=Kapatıldı")
            .Once(Br.ItirazOnce);
        app.Tablo("aktarim").Gorunum("{aktarim_no}").Numara("aktarim_no", "AKT").Kalem("aktarim_kalem", "aktarim_id").Roller(Sorumlu + "," + Muhasebe, Sorumlu)
            .Secim("tur", "sinav_bildirimi=Sınav bildirimi|sonuc=Sonuç listesi|belge_talebi=Belge talebi")
            .Secim("durum", "hazirlandi=Hazırlandı|aktarildi=Aktarıldı|kismi_hata=Kısmi hata|hata=Hata")
            .Once(Br.AktarimOnce).Sonra(Br.AktarimSonra);
        app.Tablo("aktarim_kalem").Secim("durum", "bekliyor=Bekliyor|aktarildi=Aktarıldı|duzeltildi=Düzeltildi|hata=Hata");
        // Only accounting appears in the second role list.
        app.Tablo("hakedis").Gorunum("{hakedis_no}").Numara("hakedis_no", "HKD").Kalem("hakedis_kalem", "hakedis_id").Roller(Sorumlu + "," + Muhasebe, Muhasebe)
            .Secim("durum", "taslak=Taslak|hazir=Hazır|bildirildi=Bildirildi|kismi_odendi=Kısmen ödendi|odendi=Ödendi|reddedildi=Reddedildi")
            .Once(Br.HakedisOnce).SilOnce(Br.HakedisSilOnce);
        app.Tablo("hakedis_kalem").Secim("kalem_durumu", "kabul=Kabul|eksik_bilgi=Eksik bilgi|ret=Ret");
        // This table reuses the column name hakedis_no from the hakedis table, but it has its own
        // table and the prefix UHK instead of HKD.
        app.Tablo("ucret_hakedis").Gorunum("{hakedis_no}").Numara("hakedis_no", "UHK").Kalem("ucret_kalem", "ucret_hakedis_id")
            .Roller(Sorumlu + "," + Muhasebe + "," + Deg, Muhasebe)
            .Secim("durum", "taslak=Taslak|onaylandi=Onaylandı|odendi=Ödendi")
            .Once(Br.UcretOnce).Sonra(Br.UcretSonra);
        app.Tablo("ucret_kalem").Secim("gorev", "degerlendirici=Değerlendirici|ikinci_degerlendirici=İkinci değerlendirici|gozetmen=Gözetmen|sinav_sorumlusu=Sınav sorumlusu");

        // These three assignments come after all tables are configured. BrDemo.Yukle is assigned
        // as a method group, so no demo data is loaded at this point.
        app.Motor.Erisim = Br.Erisim;
        app.OrnekVeri = BrDemo.Yukle;
        // Behaviour tests register themselves into the app's Davranis object rather than being run
        // here.
        BrTestler.Kaydet(app.Davranis);

        // Each page takes a route key, a visible title and a draw method passed as a method group.
        Gezgin.SayfaEkle("aday-portali", "Aday ve kurum portalı", AdayPortaliSayfasi.Ciz);
        Gezgin.SayfaEkle("video-arsiv", "Video arşivi", VideoArsivSayfasi.Ciz);
        Gezgin.SayfaEkle("sonuc-karar", "Sonuç ve karar", SonucKararSayfasi.Ciz);
        Gezgin.SayfaEkle("oturum-planlama", "Oturum planlama", OturumPlanlamaSayfasi.Ciz);
        Gezgin.SayfaEkle("sinav-gunu", "Sınav günü", SinavGunuSayfasi.Ciz);
        Gezgin.SayfaEkle("myk-aktarim", "MYK aktarım ve teşvik", MykAktarimSayfasi.Ciz);
        Gezgin.SayfaEkle("denetim-paketi", "Denetim hazırlık paketi", DenetimPaketiSayfasi.Ciz);

        // Reports follow the same key, title and method pattern as pages.
        Gezgin.RaporEkle("gelir-tahsilat", "Gelir ve tahsilat", BrRaporlar.GelirTahsilat);
        Gezgin.RaporEkle("tesvik-alacak", "Teşvik ve alacak", BrRaporlar.TesvikAlacak);
        Gezgin.RaporEkle("video-uyum", "Video arşiv uyumu", BrRaporlar.VideoUyum);
        Gezgin.RaporEkle("itiraz-sikayet", "İtiraz ve şikâyet", BrRaporlar.ItirazSikayet);
        Gezgin.RaporEkle("yetki-kapsami", "Yetki kapsamı", BrRaporlar.YetkiKapsami);
        Gezgin.RaporEkle("personel-ucret", "Personel ücret hak edişi", BrRaporlar.PersonelUcret);
        Gezgin.RaporEkle("yeterlilik-basari", "Yeterlilik başarısı", BrRaporlar.YeterlilikBasari);
        Gezgin.RaporEkle("degerlendirici-sapma", "Değerlendirici sapması", BrRaporlar.DegerlendiriciSapma);
        Gezgin.RaporEkle("oturum-kapasite", "Oturum ve kapasite", BrRaporlar.OturumKapasite);
        Gezgin.RaporEkle("basvuru-hunisi", "Başvuru hunisi", BrRaporlar.BasvuruHunisi);
        Gezgin.RaporEkle("belge-takvimi", "Belge takvimi ve yenileme", BrRaporlar.BelgeTakvimi);

        // Every dashboard card key carries the br- prefix, and each card's content comes from a
        // BrPano method.
        Gezgin.PanoKartiEkle("br-portal", "Portal", BrPano.Portal);
        Gezgin.PanoKartiEkle("br-oturumlar", "Bu hafta sınavlar", BrPano.Oturumlar);
        Gezgin.PanoKartiEkle("br-myk-bildirim", "MYK bildirimi bekleyen oturumlar", BrPano.MykBildirim);
        Gezgin.PanoKartiEkle("br-sonuc-bekleyen", "Sonuç girişi bekleyen oturumlar", BrPano.SonucBekleyen);
        Gezgin.PanoKartiEkle("br-karar-bekleyen", "Karar bekleyen başvurular", BrPano.KararBekleyen);
        Gezgin.PanoKartiEkle("br-myk-aktarim", "MYK aktarımı", BrPano.MykAktarim);
        Gezgin.PanoKartiEkle("br-video-eksik", "Video kaydı eksik oturumlar", BrPano.VideoEksik);
        Gezgin.PanoKartiEkle("br-birim-gecerlilik", "Birim geçerliliği dolacak adaylar", BrPano.BirimGecerlilik);
        Gezgin.PanoKartiEkle("br-belgeler", "Belgeler", BrPano.Belgeler);
        Gezgin.PanoKartiEkle("br-tesvik", "Teşvik alacağı", BrPano.Tesvik);
        Gezgin.PanoKartiEkle("br-aylik", "Aylık özet", BrPano.AylikGrafik);
        Gezgin.PanoKartiEkle("br-degerlendirici", "Değerlendirici uyarıları", BrPano.DegerlendiriciUyarilari);
        Gezgin.PanoKartiEkle("br-itirazlar", "Açık itirazlar", BrPano.Itirazlar);

        // Detail views are keyed by table name. The degerlendirici table maps to PersonelDetay,
        // matching its hook names.
        Gezgin.DetayEkle("yeterlilik", BrArayuz.YeterlilikDetay);
        Gezgin.DetayEkle("firma", BrArayuz.FirmaDetay);
        Gezgin.DetayEkle("aday", BrArayuz.AdayDetay);
        Gezgin.DetayEkle("basvuru", BrArayuz.BasvuruDetay);
        Gezgin.DetayEkle("degerlendirici", BrArayuz.PersonelDetay);
        Gezgin.DetayEkle("oturum", BrArayuz.OturumDetay);
        Gezgin.DetayEkle("karar", BrArayuz.KararDetay);
        Gezgin.DetayEkle("belge", BrArayuz.BelgeDetay);
        Gezgin.DetayEkle("itiraz", BrArayuz.ItirazDetay);

        // Each print form names its table, a key, a title and the method that renders it. Only two
        // forms pass yatay: true.
        Gezgin.BaskiEkle("basvuru", "basvuru-formu", "Başvuru formu", BrBelgeler.BasvuruFormu);
        Gezgin.BaskiEkle("basvuru", "giris-belgesi", "Sınav giriş belgesi", BrBelgeler.GirisBelgesi);
        Gezgin.BaskiEkle("firma", "kurum-ekstresi", "Kurum hesap ekstresi", BrBelgeler.KurumEkstresi);
        Gezgin.BaskiEkle("aday", "kvkk-riza", "KVKK aydınlatma ve açık rıza", BrBelgeler.KvkkRiza);
        Gezgin.BaskiEkle("oturum", "yoklama-listesi", "Yoklama ve imza listesi", BrBelgeler.YoklamaListesi);
        Gezgin.BaskiEkle("oturum", "gorevlendirme", "Görevlendirme tutanağı", BrBelgeler.Gorevlendirme);
        Gezgin.BaskiEkle("oturum", "tarafsizlik-beyani", "Tarafsızlık ve gizlilik beyanı", BrBelgeler.TarafsizlikBeyani);
        Gezgin.BaskiEkle("oturum", "giris-belgeleri", "Sınav giriş belgeleri", BrBelgeler.GirisBelgeleri);
        Gezgin.BaskiEkle("oturum", "teorik-tutanak", "Teorik sınav tutanağı", BrBelgeler.TeorikTutanak);
        Gezgin.BaskiEkle("karar", "karar-formu", "Belgelendirme karar formu", BrBelgeler.KararFormu);
        Gezgin.BaskiEkle("karar", "sonuc-bildirim", "Sınav sonuç bildirimi", BrBelgeler.SonucBildirim);
        Gezgin.BaskiEkle("belge", "teslim-tutanagi", "Belge teslim tutanağı", BrBelgeler.TeslimTutanagi);
        Gezgin.BaskiEkle("itiraz", "itiraz-formu", "İtiraz / şikâyet değerlendirme formu", BrBelgeler.ItirazFormu);
        Gezgin.BaskiEkle("imha", "imha-tutanagi", "Video imha tutanağı", BrBelgeler.ImhaTutanagi);
        Gezgin.BaskiEkle("hakedis", "hakedis-raporu", "Teşvik hak ediş raporu", BrBelgeler.HakedisRaporu, yatay: true);
        Gezgin.BaskiEkle("tahsilat", "makbuz", "Tahsilat makbuzu", BrBelgeler.Makbuz);
        Gezgin.BaskiEkle("yeterlilik", "denetim-dizini", "Denetim kayıt dizini", BrBelgeler.DenetimDizini, yatay: true);
        Gezgin.BaskiEkle("ucret_hakedis", "ucret-cizelgesi", "Personel ücret çizelgesi", BrBelgeler.UcretCizelgesi);
        Gezgin.BaskiEkle("sonuc", "kontrol-listesi", "Performans kontrol listesi", BrBelgeler.KontrolListesi);
    }

    /// <summary>
    /// These decision choices use the same key=label format as the inline Secim strings above.
    /// </summary>
    const string Kararlar = "belge_verilsin=Belge verilsin|belge_verilmesin=Belge verilmesin|eksik_birim_bekleniyor=Eksik birim bekleniyor|ek_inceleme=Ek inceleme";
}
