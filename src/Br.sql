-- Br sektörünün şeması (SQLite). BrSektor.Kur her açılışta çalıştırır; tablolar yalnızca yoksa kurulur.

CREATE TABLE IF NOT EXISTS `yeterlilik` (`id` INTEGER PRIMARY KEY, `uy_kodu` TEXT, `ad` TEXT, `seviye` TEXT, `revizyon_no` INTEGER DEFAULT 0,
  `yayin_tarihi` TEXT, `yetki_baslangic` TEXT, `yetki_bitis` TEXT, `yetki_durumu` TEXT, `belge_zorunlu_meslek` INTEGER DEFAULT 0,
  `tesvik_kapsaminda` INTEGER DEFAULT 0, `tesvik_azami_tutar` REAL, `belge_gecerlilik_yil` INTEGER, `gozetim_ay` INTEGER, `birim_gecerlilik_ay` INTEGER,
  `asgari_secmeli_birim` INTEGER DEFAULT 0, `asgari_yas` INTEGER DEFAULT 18, `zorunlu_evraklar` TEXT, `sinav_ucreti_tam` REAL, `belge_masrafi` REAL,
  `kdv_orani` REAL, `on_kosullar` TEXT, `degerlendirici_nitelik` TEXT, `aktif` INTEGER DEFAULT 1);

CREATE TABLE IF NOT EXISTS `birim` (`id` INTEGER PRIMARY KEY, `yeterlilik_id` INTEGER, `kisa_kod` TEXT, `birim_kodu` TEXT, `sira` INTEGER, `ad` TEXT,
  `tur` TEXT DEFAULT 'zorunlu', `birim_ucreti` REAL, `teorik_var` INTEGER DEFAULT 0, `teorik_soru_sayisi` INTEGER, `teorik_sure_dk` INTEGER,
  `teorik_esik_yuzde` REAL DEFAULT 60, `performans_var` INTEGER DEFAULT 0, `performans_bilesen` TEXT DEFAULT 'P1', `performans_sure_dk` INTEGER,
  `performans_esik_yuzde` REAL DEFAULT 80, `kritik_adim_sayisi` INTEGER, `kontrol_listesi_toplam_puan` REAL);
CREATE TABLE IF NOT EXISTS `birim_madde` (`id` INTEGER PRIMARY KEY, `birim_id` INTEGER, `madde_no` TEXT, `aciklama` TEXT, `puan` REAL,
  `kritik` INTEGER DEFAULT 0, `bilesen` TEXT);

CREATE TABLE IF NOT EXISTS `sinav_yeri` (`id` INTEGER PRIMARY KEY, `kod` TEXT, `ad` TEXT, `tur` TEXT, `il` TEXT, `ilce` TEXT, `adres` TEXT,
  `teorik_kapasite` INTEGER, `performans_istasyon_sayisi` INTEGER, `kamera_sayisi` INTEGER, `sorumlu_kisi` TEXT, `telefon` TEXT,
  `myk_bildirildi` INTEGER DEFAULT 0, `son_uygunluk_kontrol` TEXT, `sonraki_uygunluk_kontrol` TEXT, `ekipman_listesi` TEXT, `aktif` INTEGER DEFAULT 1);
CREATE TABLE IF NOT EXISTS `yer_yeterlilik` (`id` INTEGER PRIMARY KEY, `sinav_yeri_id` INTEGER, `yeterlilik_id` INTEGER);

CREATE TABLE IF NOT EXISTS `firma` (`id` INTEGER PRIMARY KEY, `unvan` TEXT, `kisa_ad` TEXT, `tur` TEXT, `vkn` TEXT, `vergi_dairesi` TEXT,
  `yetkili_kisi` TEXT, `telefon` TEXT, `eposta` TEXT, `il` TEXT, `adres` TEXT, `sozlesme_no` TEXT, `sozlesme_bitis` TEXT,
  `indirim_yuzde` REAL DEFAULT 0, `odeme_vade_gun` INTEGER DEFAULT 30, `faturali_calisir` INTEGER DEFAULT 0, `kullanici_id` INTEGER,
  `portal_aktif` INTEGER DEFAULT 0);

CREATE TABLE IF NOT EXISTS `degerlendirici` (`id` INTEGER PRIMARY KEY, `ad_soyad` TEXT, `tckn` TEXT, `telefon` TEXT, `eposta` TEXT, `gorevler` TEXT,
  `calisma_sekli` TEXT, `mesleki_deneyim_yil` INTEGER, `gunluk_azami_aday` INTEGER, `olcme_degerlendirme_egitim_tarihi` TEXT,
  `yetki_onay_tarihi` TEXT, `sozlesme_bitis` TEXT, `gizlilik_taahhut_tarihi` TEXT, `tarafsizlik_taahhut_tarihi` TEXT, `taahhut_yenileme` TEXT,
  `son_izleme_tarihi` TEXT, `sonraki_izleme` TEXT, `izleme_sonucu` TEXT, `ucret_modeli` TEXT, `birim_ucret` REAL, `iban` TEXT,
  `kullanici_id` INTEGER, `aktif` INTEGER DEFAULT 1);
CREATE TABLE IF NOT EXISTS `yetkinlik` (`id` INTEGER PRIMARY KEY, `degerlendirici_id` INTEGER, `yeterlilik_id` INTEGER, `yetki_tarihi` TEXT,
  `aciklama` TEXT);

CREATE TABLE IF NOT EXISTS `cikar_iliskisi` (`id` INTEGER PRIMARY KEY, `degerlendirici_id` INTEGER, `iliski_turu` TEXT, `aday_id` INTEGER,
  `firma_id` INTEGER, `baslangic` TEXT, `bitis` TEXT, `kaynak` TEXT DEFAULT 'personel_beyani', `aciklama` TEXT, `kaydeden` INTEGER,
  `kayit_zamani` TEXT DEFAULT CURRENT_TIMESTAMP);

CREATE TABLE IF NOT EXISTS `aday` (`id` INTEGER PRIMARY KEY, `aday_no` TEXT, `ad` TEXT, `soyad` TEXT, `uyruk` TEXT DEFAULT 'tc', `tckn` TEXT,
  `yabanci_kimlik_no` TEXT, `dogum_tarihi` TEXT, `cinsiyet` TEXT, `telefon` TEXT, `eposta` TEXT, `ogrenim_durumu` TEXT, `firma_id` INTEGER,
  `il` TEXT, `ilce` TEXT, `adres` TEXT, `fotograf` TEXT, `ozel_gereksinim` TEXT, `kvkk_aydinlatma_zamani` TEXT, `video_acik_riza` INTEGER DEFAULT 0,
  `firma_ile_sonuc_paylasim` INTEGER DEFAULT 0, `kaynak` TEXT DEFAULT 'ofis', `kullanici_id` INTEGER, `portal_aktif` INTEGER DEFAULT 0);

CREATE TABLE IF NOT EXISTS `basvuru` (`id` INTEGER PRIMARY KEY, `basvuru_no` TEXT, `aday_id` INTEGER, `yeterlilik_id` INTEGER,
  `basvuru_tarihi` TEXT DEFAULT CURRENT_DATE, `basvuru_turu` TEXT DEFAULT 'ilk_belge', `kanal` TEXT DEFAULT 'ofis', `firma_id` INTEGER,
  `kapsam` TEXT DEFAULT 'tam', `secilen_birimler` TEXT, `tercih_sinav_yeri_id` INTEGER, `tercih_tarih` TEXT, `on_kosul_beyan` INTEGER DEFAULT 0,
  `on_kosul_uygun` INTEGER DEFAULT 0, `yas` INTEGER, `tesvik_talep` INTEGER DEFAULT 0, `tesvik_uygunluk` TEXT, `tesvik_aciklama` TEXT,
  `ilk_sinav_mi` INTEGER, `kvkk_onay` INTEGER DEFAULT 0, `sozlesme_imzali` INTEGER DEFAULT 0, `evrak_durumu` TEXT DEFAULT 'eksik',
  `durum` TEXT DEFAULT 'taslak', `iptal_gerekcesi` TEXT, `sorumlu` INTEGER, `onceki_belge_id` INTEGER, `ust_basvuru_id` INTEGER,
  `brut_ucret` REAL, `indirim` REAL, `net_ucret` REAL, `kdv_orani` REAL, `kdv` REAL, `toplam` REAL, `tahsil_edilen` REAL DEFAULT 0,
  `silinen_alacak` REAL DEFAULT 0, `kalan` REAL, `birim_gecerlilik_bitis` TEXT, `eksik_birim_var` INTEGER DEFAULT 0, `kaydeden` INTEGER);
CREATE TABLE IF NOT EXISTS `basvuru_evrak` (`id` INTEGER PRIMARY KEY, `basvuru_id` INTEGER, `evrak_turu` TEXT, `zorunlu` INTEGER DEFAULT 0,
  `dosya` TEXT, `durum` TEXT DEFAULT 'bekliyor', `gecerlilik_bitis` TEXT, `red_gerekcesi` TEXT, `kontrol_eden` INTEGER, `kontrol_zamani` TEXT);

CREATE TABLE IF NOT EXISTS `tahsilat` (`id` INTEGER PRIMARY KEY, `makbuz_no` TEXT, `tarih` TEXT DEFAULT CURRENT_DATE, `basvuru_id` INTEGER,
  `aday_id` INTEGER, `firma_id` INTEGER, `tesvik_hakedis_id` INTEGER, `tutar` REAL, `odeme_turu` TEXT DEFAULT 'nakit', `iade` INTEGER DEFAULT 0,
  `fatura_no` TEXT, `fatura_tarihi` TEXT, `efatura_durumu` TEXT DEFAULT 'kesilecek', `aciklama` TEXT, `kaydeden` INTEGER);

CREATE TABLE IF NOT EXISTS `oturum` (`id` INTEGER PRIMARY KEY, `oturum_no` TEXT, `yeterlilik_id` INTEGER, `sinav_yeri_id` INTEGER, `tarih` TEXT,
  `baslangic` TEXT, `bitis` TEXT, `bilesen` TEXT DEFAULT 'teorik_ve_performans', `kapsanan_birimler` TEXT, `kapasite` INTEGER,
  `katilimci_sayisi` INTEGER DEFAULT 0, `degerlendirici_id` INTEGER, `ikinci_degerlendirici_id` INTEGER, `gozetmen_id` INTEGER,
  `sinav_sorumlusu_id` INTEGER, `kurum_ici_firma_id` INTEGER, `rotasyon_gerekcesi` TEXT, `kitapcik_no` TEXT,
  `myk_bildirim_durumu` TEXT DEFAULT 'bildirilecek', `myk_bildirim_tarihi` TEXT, `myk_bildirim_son_tarih` TEXT, `sonuc_giris_son` TEXT,
  `video_beklenen` INTEGER DEFAULT 0, `video_yuklenen` INTEGER DEFAULT 0, `beyan_imzalandi` INTEGER DEFAULT 0, `tarafsizlik_beyan_dosya` TEXT,
  `tarafsizlik_kontrolu` TEXT DEFAULT 'temiz', `tarafsizlik_aciklama` TEXT, `durum` TEXT DEFAULT 'planlandi', `notlar` TEXT);
CREATE TABLE IF NOT EXISTS `oturum_aday` (`id` INTEGER PRIMARY KEY, `oturum_id` INTEGER, `basvuru_id` INTEGER, `aday_id` INTEGER,
  `sira_no` INTEGER, `istasyon_no` INTEGER, `yoklama` TEXT DEFAULT 'bekleniyor', `kimlik_kontrol` INTEGER DEFAULT 0, `giris_saati` TEXT,
  `aciklama` TEXT);

CREATE TABLE IF NOT EXISTS `video` (`id` INTEGER PRIMARY KEY, `kayit_no` TEXT, `oturum_id` INTEGER, `istasyon_no` INTEGER, `kamera_no` INTEGER,
  `baslangic_zamani` TEXT, `bitis_zamani` TEXT, `sure_dk` INTEGER, `dosya` TEXT, `depolama_yolu` TEXT, `boyut_mb` REAL, `sha256` TEXT,
  `yukleme_zamani` TEXT DEFAULT CURRENT_TIMESTAMP, `son_dogrulama` TEXT, `saklama_bitis` TEXT, `durum` TEXT DEFAULT 'yuklendi', `imha_tarihi` TEXT);
CREATE TABLE IF NOT EXISTS `imha` (`id` INTEGER PRIMARY KEY, `tutanak_no` TEXT, `tarih` TEXT DEFAULT CURRENT_DATE, `yontem` TEXT DEFAULT 'guvenli_silme',
  `komisyon` TEXT, `kayit_sayisi` INTEGER DEFAULT 0, `durum` TEXT DEFAULT 'taslak', `aciklama` TEXT);
CREATE TABLE IF NOT EXISTS `imha_kalem` (`id` INTEGER PRIMARY KEY, `imha_id` INTEGER, `video_id` INTEGER, `not` TEXT);

CREATE TABLE IF NOT EXISTS `sonuc` (`id` INTEGER PRIMARY KEY, `basvuru_id` INTEGER, `aday_id` INTEGER, `oturum_id` INTEGER, `birim_id` INTEGER,
  `bilesen` TEXT, `sinav_tarihi` TEXT, `soru_sayisi` INTEGER, `dogru_sayisi` INTEGER, `alinan_puan` REAL, `toplam_puan` REAL, `puan_yuzde` REAL,
  `esik_yuzde` REAL, `sonuc` TEXT, `kritik_adim_basarisiz` INTEGER DEFAULT 0, `kritik_adim_aciklama` TEXT, `degerlendirici_id` INTEGER,
  `video_id` INTEGER, `giris_zamani` TEXT, `kilitli` INTEGER DEFAULT 0, `itiraz_id` INTEGER);
CREATE TABLE IF NOT EXISTS `sonuc_madde` (`id` INTEGER PRIMARY KEY, `sonuc_id` INTEGER, `madde_no` TEXT, `aciklama` TEXT, `azami_puan` REAL,
  `alinan_puan` REAL, `kritik` INTEGER DEFAULT 0);

CREATE TABLE IF NOT EXISTS `karar` (`id` INTEGER PRIMARY KEY, `karar_no` TEXT, `basvuru_id` INTEGER, `aday_id` INTEGER, `yeterlilik_id` INTEGER,
  `karar_verici_id` INTEGER, `karar_tarihi` TEXT DEFAULT CURRENT_DATE, `karar` TEXT, `gerekce` TEXT, `onerilen_karar` TEXT,
  `basarili_birimler` TEXT, `basarisiz_birimler` TEXT, `on_kontrol_tamam` INTEGER DEFAULT 0, `on_kontrol_eksikler` TEXT,
  `sonuc_bildirim_tarihi` TEXT, `aktarim_son_tarih` TEXT, `myk_aktarim_durumu` TEXT DEFAULT 'hazirlanacak', `myk_aktarim_tarihi` TEXT,
  `myk_hata_aciklama` TEXT, `belge_talep_tarihi` TEXT);

CREATE TABLE IF NOT EXISTS `belge` (`id` INTEGER PRIMARY KEY, `aday_id` INTEGER, `yeterlilik_id` INTEGER, `basvuru_id` INTEGER, `karar_id` INTEGER,
  `onceki_belge_id` INTEGER, `myk_belge_no` TEXT, `duzenleme_tarihi` TEXT, `gecerlilik_bitis` TEXT, `gozetim_tarihi` TEXT,
  `gozetim_durumu` TEXT DEFAULT 'yok', `gozetim_kanit` TEXT, `gozetim_kanit_turu` TEXT, `basim_durumu` TEXT DEFAULT 'talep_edildi',
  `kurulusa_ulasma_tarihi` TEXT, `teslim_son_tarih` TEXT, `teslim_sekli` TEXT DEFAULT 'bekliyor', `teslim_tarihi` TEXT, `teslim_alan` TEXT,
  `kargo_takip_no` TEXT, `durum` TEXT DEFAULT 'gecerli', `askiya_alma_gerekce` TEXT);

CREATE TABLE IF NOT EXISTS `itiraz` (`id` INTEGER PRIMARY KEY, `kayit_no` TEXT, `tur` TEXT DEFAULT 'itiraz', `basvuran_tur` TEXT DEFAULT 'aday',
  `konu` TEXT, `aday_id` INTEGER, `basvuru_id` INTEGER, `oturum_id` INTEGER, `alinma_tarihi` TEXT DEFAULT CURRENT_DATE, `aciklama` TEXT,
  `inceleyen_id` INTEGER, `inceleme_notu` TEXT, `karar` TEXT, `sonuc_aciklama` TEXT, `duzeltici_faaliyet` TEXT, `cevap_tarihi` TEXT,
  `son_cevap_tarihi` TEXT, `sure_disi` INTEGER DEFAULT 0, `otomatik` INTEGER DEFAULT 0, `durum` TEXT DEFAULT 'alindi');

CREATE TABLE IF NOT EXISTS `aktarim` (`id` INTEGER PRIMARY KEY, `aktarim_no` TEXT, `tur` TEXT, `tarih` TEXT DEFAULT CURRENT_DATE, `dosya_adi` TEXT,
  `hazirlayan` INTEGER, `kayit_sayisi` INTEGER DEFAULT 0, `hata_sayisi` INTEGER DEFAULT 0, `durum` TEXT DEFAULT 'hazirlandi');
CREATE TABLE IF NOT EXISTS `aktarim_kalem` (`id` INTEGER PRIMARY KEY, `aktarim_id` INTEGER, `oturum_id` INTEGER, `karar_id` INTEGER,
  `kayit_no` TEXT, `durum` TEXT DEFAULT 'bekliyor', `hata_aciklama` TEXT);

CREATE TABLE IF NOT EXISTS `hakedis` (`id` INTEGER PRIMARY KEY, `hakedis_no` TEXT, `donem_baslangic` TEXT, `donem_bitis` TEXT,
  `hazirlama_tarihi` TEXT DEFAULT CURRENT_DATE, `kalem_sayisi` INTEGER DEFAULT 0, `toplam_sinav_ucreti` REAL, `toplam_belge_masrafi` REAL,
  `toplam_tesvik` REAL, `reddedilen_tutar` REAL, `odenen_tutar` REAL DEFAULT 0, `fark` REAL, `odeme_tarihi` TEXT, `myk_bildirim_tarihi` TEXT,
  `odeme_beklenen_tarih` TEXT, `durum` TEXT DEFAULT 'taslak');
CREATE TABLE IF NOT EXISTS `hakedis_kalem` (`id` INTEGER PRIMARY KEY, `hakedis_id` INTEGER, `basvuru_id` INTEGER, `aday_id` INTEGER, `tckn` TEXT,
  `yeterlilik_id` INTEGER, `seviye` TEXT, `sonuc_tarihi` TEXT, `myk_belge_no` TEXT, `sinav_ucreti` REAL, `belge_masrafi` REAL,
  `azami_tutar` REAL, `tesvik_tutari` REAL, `kalem_durumu` TEXT DEFAULT 'kabul', `ret_gerekcesi` TEXT);

CREATE TABLE IF NOT EXISTS `ucret_hakedis` (`id` INTEGER PRIMARY KEY, `hakedis_no` TEXT, `degerlendirici_id` INTEGER, `donem_baslangic` TEXT,
  `donem_bitis` TEXT, `ucret_modeli` TEXT, `toplam` REAL DEFAULT 0, `durum` TEXT DEFAULT 'taslak', `odeme_tarihi` TEXT, `aciklama` TEXT);
CREATE TABLE IF NOT EXISTS `ucret_kalem` (`id` INTEGER PRIMARY KEY, `ucret_hakedis_id` INTEGER, `oturum_id` INTEGER, `tarih` TEXT, `gorev` TEXT,
  `miktar` REAL, `birim_ucret` REAL, `tutar` REAL);
