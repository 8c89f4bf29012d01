/*
 * Suggests staff for an exam session, checks and fills in exam result records before they are
 * saved, reacts to saved results, and works out whether an application has earned a certificate.
 * SonucOnce validates a `sonuc` record and derives its percentage, pass/fail outcome and lock
 * state. SonucSonra then applies side effects and always ends with SonucOzetiYaz, which runs
 * BasariHesapla and writes the summary back to `basvuru`. Steps that change rows through raw SQL
 * or `Db.Guncelle` clear the engine cache afterwards, so later reads see the new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CY.Veri;
namespace JaltaLio;
public static partial class Br {
    /// <summary>
    /// Builds one suggestion for each active `degerlendirici` record whose `gorevler` matches the
    /// task code for `alan`. Suitable people (no warnings) come first, then those without a
    /// rotation flag, then lower same-day load, then name in ordinal order. Example: two suitable
    /// people with loads 12 and 30 are listed in that order.
    /// </summary>
    public static List<PersonelOnerisi> PersonelOnerileri(Uygulama app, Kayit oturum, string alan)
    {
        var gorev=GorevKodu(alan);
        var adaylar=OturumAdaylari(app,app.Kalemler("oturum",oturum.Id));
        int katilimci=(int)oturum.Tam("katilimci_sayisi");
        var oneriler=new List<PersonelOnerisi>();
        foreach(var p in app.Listele("degerlendirici",new Kosul{["aktif"]=1,["gorevler ara"]=gorev},"ad_soyad ASC")){
            var uyarilar=PersonelUygunluk(app,p.Id,gorev,oturum,katilimci,oturum.Id);
            // Gorevler holds session field names. If the person's id already fills any role field
            // other than `alan`, that counts as a clash, but only the first clash is named.
            var baska=Gorevler.Where(g=>g!=alan&&oturum.Tam(g)==p.Id).ToList();
            if(baska.Count>0)uyarilar.Add("bu oturumda "+GorevAdi(baska[0])+" olarak görevli");
            var (celiski,celiskiAciklama)=TarafsizlikEngeli(app,p.Id,oturum,adaylar);
            // Keeps the text after the first colon. If there is no colon, IndexOf gives -1, +1
            // gives 0, and the whole text is kept.
            if(celiski)uyarilar.Add("çıkar ilişkisi: "+celiskiAciklama.Substring(celiskiAciklama.IndexOf(':')+1).Trim());
            // Load is the participant total of other non-cancelled sessions on the same date that
            // this person staffs. The current session is excluded so its own size is not counted.
            long yuk=app.Db.DegerTam("SELECT COALESCE(SUM(`katilimci_sayisi`),0) FROM `oturum` WHERE `tarih` = ? AND `durum` <> 'iptal' AND `id` <> ? AND "
                +PersonelOturumSql(p.Id,""),M(oturum["tarih"]),oturum.Id);
            // The rotation check runs only for the `degerlendirici` task code. For any other task
            // it is false.
            bool rot=gorev=="degerlendirici"&&RotasyonUyarisi(app,p.Id,oturum,oturum.Id);
            oneriler.Add(new PersonelOnerisi(p,uyarilar.Count==0,uyarilar,yuk,rot));
        }
        return oneriler.OrderByDescending(x=>x.Uygun).ThenBy(x=>x.Rotasyon).ThenBy(x=>x.GunlukYuk)
            .ThenBy(x=>x.Personel.Metin("ad_soyad"),StringComparer.Ordinal).ToList();
    }
    /// <summary>
    /// Pre-save hook for a result. If `kalemler` is null, the checklist items come from the saved
    /// record, or from an empty list for a new one. The method returns the same `k` after changing
    /// it.
    /// </summary>
    public static Kayit SonucOnce(Kayit k, Kayit eski, Uygulama app, List<Kayit> kalemler){
        var basvuru=app.Bul("basvuru",k.Tam("basvuru_id"))??throw new Hata("Başvuru bulunamadı.");
        var oturum=app.Bul("oturum",k.Tam("oturum_id"))??throw new Hata("Oturum bulunamadı.");
        var birim=app.Bul("birim",k.Tam("birim_id"))??throw new Hata("Birim bulunamadı.");
        // For a new record, 0 is passed to the duplicate check's `id <> ?` filter.
        long id=eski?.Id??0;
        // Read once here. It only lets a locked session skip forcing the lock, further down.
        bool sistem=Bayrak("sistem_sonuc");
        k["aday_id"]=basvuru.Tam("aday_id");
        // The checks run in order: assigned to the session, same qualification, unit within the
        // application's scope, component exists in the unit, session covers the component, then no
        // duplicate. The first one that fails throws.
        if(app.Db.DegerTam("SELECT COUNT(*) FROM `oturum_aday` WHERE `oturum_id` = ? AND `basvuru_id` = ?",oturum.Id,basvuru.Id)==0)
            throw new Hata(basvuru.Metin("basvuru_no")+" bu oturuma atanmamış.");
        if(birim.Tam("yeterlilik_id")!=basvuru.Tam("yeterlilik_id"))throw new Hata("Birim başvurunun yeterliliğine ait değil.");
        if(!BasvuruBirimleri(app,basvuru).Any(x=>x.Id==birim.Id))throw new Hata(birim.Metin("kisa_kod")+" birimi bu başvurunun kapsamında değil.");
        string bil=k.Metin("bilesen");
        if(!GerekliBilesenler(birim).Contains(bil))throw new Hata(birim.Metin("kisa_kod")+" biriminde "+bil+" bileşeni yok.");
        if(!OturumKapsar(oturum.Metin("bilesen"),bil))throw new Hata("Oturum bu bileşeni ("+bil+") kapsamıyor.");
        if(app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `birim_id` = ? AND `bilesen` = ? AND `id` <> ?",
            oturum.Id,basvuru.Id,birim.Id,bil,id)>0)throw new Hata("Bu oturumda bu aday, birim ve bileşen için sonuç zaten girilmiş.");
        k["sinav_tarihi"]=oturum["tarih"];
        // An empty assessor is filled from the session, but only when the session has one.
        if(Cevir.Bos(k["degerlendirici_id"])&&oturum.Tam("degerlendirici_id")>0)k["degerlendirici_id"]=oturum.Tam("degerlendirici_id");
        bool kilitliOturum=oturum.Metin("durum") is "sonuc_girildi" or "kapandi";
        // Users in the `degerlendirici` role, when not in system mode, may only touch sessions
        // they staff. They also cannot edit once the session is `sonuc_girildi` or `kapandi`.
        if(!Sistem(app)&&Rol(app)=="degerlendirici"){
            long pid=KullaniciPersoneli(app);
            if(!Gorevler.Any(g=>oturum.Tam(g)==pid))throw new Hata("Yalnızca görevli olduğunuz oturumun sonuçlarını girebilirsiniz.");
            if(kilitliOturum)throw new Hata("Oturumun sonuçları kilitlendi; kayıtlar salt okunurdur.");
        }
        var km=kalemler??(eski==null?new List<Kayit>():app.Kalemler("sonuc",eski.Id));
        decimal yuzde=0; bool sayisal=true;decimal esik;
        // Theory path. Example: 17 correct out of 20 gives 85%. If `dogru_sayisi` is missing, the
        // result is treated as non-numeric and any score is cleared. A question count that is null
        // or 0 first falls back to the unit's default.
        if(bil=="T1"){
            esik=birim.Ondalik("teorik_esik_yuzde");
            if(k.TamVeyaNull("soru_sayisi")is null or 0)k["soru_sayisi"]=birim.Tam("teorik_soru_sayisi");
            long soru=k.Tam("soru_sayisi");long?d=k.TamVeyaNull("dogru_sayisi");
            if(d==null)sayisal=false;
            else{
                if(soru<=0)throw new DogrulamaHatasi("soru_sayisi","Soru sayısı sıfırdan büyük olmalı.");
                if(k.Tam("dogru_sayisi")>soru)throw new DogrulamaHatasi("dogru_sayisi","Doğru sayısı soru sayısını ("+N(soru)+") aşamaz.");
                yuzde=Yuvarla((decimal)k.Tam("dogru_sayisi")/soru*100);
            }
            k["alinan_puan"]=null;k["toplam_puan"]=null;k["kritik_adim_basarisiz"]=0;
        }else{
            esik=birim.Ondalik("performans_esik_yuzde");
            // Item totals are summed and rounded to one decimal. Any critical item scored below
            // its maximum marks the critical step as failed. It also fills a description listing
            // those items, unless one was already entered.
            if(km.Count>0){
                k["alinan_puan"]=Yuvarla(km.Sum(m=>m.Ondalik("alinan_puan")),1);
                k["toplam_puan"]=Yuvarla(km.Sum(m=>m.Ondalik("azami_puan")),1);
                var kritikHatali=km.Where(m=>m.Bool("kritik")&&m.Ondalik("alinan_puan")<m.Ondalik("azami_puan")).ToList();
                if(km.Any(m=>m.Ondalik("alinan_puan")>m.Ondalik("azami_puan")))throw new Hata("Madde puanı azami puanı aşamaz.");
                if(kritikHatali.Count>0){
                    k["kritik_adim_basarisiz"]=1;
                    if(M(k["kritik_adim_aciklama"]).Length==0)k["kritik_adim_aciklama"]="Kritik adım tamamlanmadı: "
                        +string.Join(", ",kritikHatali.Select(m=>M(m["madde_no"])+" "+M(m["aciklama"])));
                }
            }
            // If there are no items or the sum is zero or less, the unit's checklist total is used
            // as the fallback. Example: 42 of 60 gives 70%, which passes a 70% threshold only if
            // no critical step failed.
            if(k.Ondalik("toplam_puan")<=0)k["toplam_puan"]=birim.Ondalik("kontrol_listesi_toplam_puan");
            if(k.OndalikVeyaNull("alinan_puan")is null)sayisal=false;
            else{
                if(k.Ondalik("toplam_puan")<=0)throw new DogrulamaHatasi("toplam_puan","Kontrol listesi toplam puanı sıfırdan büyük olmalı.");
                if(k.Ondalik("alinan_puan")>k.Ondalik("toplam_puan"))throw new DogrulamaHatasi("alinan_puan","Alınan puan toplam puanı aşamaz.");
                yuzde=Yuvarla(k.Ondalik("alinan_puan")/k.Ondalik("toplam_puan")*100);
            }
            if(k.Bool("kritik_adim_basarisiz")&&M(k["kritik_adim_aciklama"]).Length==0)
                throw new DogrulamaHatasi("kritik_adim_aciklama","Kritik adımda başarısızlık işaretlendiğinde açıklama zorunludur.");
            k["soru_sayisi"]=null;k["dogru_sayisi"]=null;
        }
        k["esik_yuzde"]=esik;string sonuc=k.Metin("sonuc");
        // The statuses `girmedi`, `gecersiz` and `kopya_ihlal` are kept as entered, and
        // `puan_yuzde` is left untouched. Any other status is recomputed, and a non-numeric entry
        // ends up with a null `sonuc`.
        if(sonuc is not ("girmedi"or"gecersiz"or"kopya_ihlal")){
            k["puan_yuzde"]=sayisal?yuzde:null;
            sonuc=!sayisal?string.Empty:(yuzde>=esik&&!k.Bool("kritik_adim_basarisiz")?"basarili":"basarisiz");
        }
        k["sonuc"]=sonuc.Length==0?null:sonuc;
        // The entry time is stamped only the first time an outcome exists.
        if(sonuc.Length>0&&M(k["giris_zamani"]).Length==0)k["giris_zamani"]=Tr.Simdi();
        // A locked result, or a locked session without the `sistem_sonuc` flag, takes this path.
        // Here a new record, or any change to SonucAlanlari, needs system mode plus an accepted
        // appeal from the same candidate. After that the record is always marked locked.
        if(eski?.Bool("kilitli")==true||(kilitliOturum&&!sistem)){
            if(eski==null||Array.Exists(SonucAlanlari,a=>!Cevir.AyniMi(eski[a],k[a]))){
                if(!Sistem(app))throw new Hata("Sonuç kilitli. Kilitli sonuç yalnızca yönetici tarafından, kabul edilen bir itiraz kaydı seçilerek değiştirilebilir.");
                var itiraz=k.Tam("itiraz_id")>0?app.Bul("itiraz",k.Tam("itiraz_id")):null;
                if(itiraz==null||itiraz.Metin("karar")is not("kabul"or"kismi_kabul"))throw new DogrulamaHatasi("itiraz_id","Kilitli sonucu değiştirmek için kararı 'kabul' ya da 'kısmi kabul' olan bir itiraz kaydı seçin.");
                if(itiraz.Tam("aday_id")!=basvuru.Tam("aday_id"))throw new DogrulamaHatasi("itiraz_id","Seçilen itiraz bu adaya ait değil.");
            }
            k["kilitli"]=1;
        }
        return k;
    }
    /// <summary>
    /// Post-save hook. Rule-violation handling runs only when the outcome first becomes
    /// `kopya_ihlal`, so re-saving does not repeat it.
    /// </summary>
    public static void SonucSonra(Kayit k, Kayit? eski, Uygulama app){
        if(k.Metin("sonuc")=="kopya_ihlal"){
            // Sınav kuralı ihlali: adayın bu oturumdaki tüm sonuçları geçersiz; şikâyet kaydı açılır.
            if(eski?.Metin("sonuc")!="kopya_ihlal"){
                // Direct SQL marks the candidate's other results in this session as invalid. That
                // skips the save hooks, which is why the cache is cleared right after.
                app.Db.Sorgu("UPDATE `sonuc` SET `sonuc` = 'gecersiz' WHERE `oturum_id` = ? AND `basvuru_id` = ? AND `id` <> ?",
                    k.Tam("oturum_id"),k.Tam("basvuru_id"),k.Id);
                app.Motor.OnbellekTemizle();
                // At most one automatic complaint is opened per session and candidate. It is saved
                // under the `sistem_itiraz` flag, with silent notification.
                if(app.Db.DegerTam("SELECT COUNT(*) FROM `itiraz` WHERE `otomatik` = 1 AND `oturum_id` = ? AND `aday_id` = ?",
                    k.Tam("oturum_id"),k.Tam("aday_id"))==0){
                    Bayrakla("sistem_itiraz",()=>app.Kaydet("itiraz",new Kayit{
                        ["tur"]="sikayet",["basvuran_tur"]="ucuncu_kisi",["konu"]="sinav_ortami",
                        ["aday_id"]=k.Tam("aday_id"),["basvuru_id"]=k.Tam("basvuru_id"),["oturum_id"]=k.Tam("oturum_id"),
                        ["alinma_tarihi"]=Tr.Bugun(),["otomatik"]=1,["durum"]="alindi",
                        ["aciklama"]="Sınav kuralı ihlali (kopya) kaydı: "+AdayAdi(app,k.Tam("aday_id"))
                            +" — "+app.GorunumAdi("oturum",k.Tam("oturum_id"))+
                            ". Adayın bu oturumdaki tüm sonuçları geçersiz sayıldı; kalite incelemesi gerekir."},
                        bildir:KaydetSecenek.SessizSecenek));
                }
                app.KayitEkle("kural_ihlali","sonuc",k.Id,AdayAdi(app,k.Tam("aday_id"))
                    +": kopya / kural ihlali; oturumdaki sonuçlar geçersiz, şikâyet kaydı açıldı.");
            }
        }
        // When a locked result's fields changed, the change is logged with the appeal's
        // `kayit_no`, or "—" if none is found. Every decision across the application chain then
        // loses its pre-check and must be redone.
        if(eski?.Bool("kilitli")==true&&Array.Exists(SonucAlanlari,a=>!Cevir.AyniMi(eski[a],k[a]))){
            // Kilitli sonuç itirazla değiştirildi: izli kayıt + ilgili belgelendirme kararı ön kontrole düşer.
            string itiraz=app.Db.DegerMetin("SELECT `kayit_no` FROM `itiraz` WHERE `id` = ?",k.Tam("itiraz_id"))??"—";
            app.KayitEkle("sonuc_duzeltme","sonuc",k.Id,itiraz+" itirazıyla kilitli sonuç değişti: "
                +SonucMetni(app,eski)+" → "+SonucMetni(app,k)+" ("+(app.Kimlik.KullaniciAdSoyad??"sistem")+")");
            foreach(long kid in app.Db.KolonTam("SELECT `id` FROM `karar` WHERE `basvuru_id` IN ("
                +string.Join(",",Zincir(app,k.Tam("basvuru_id")))+")"))
                app.Db.Guncelle("karar",new Kayit{["on_kontrol_tamam"]=0,["on_kontrol_eksikler"]="Sonuç "+itiraz+" itirazıyla değişti; ön kontrol ve karar yeniden yapılmalı."},kid);
            app.Bildir("uyari","Kilitli sonuç itirazla değişti; ilgili belgelendirme kararı yeniden ön kontrole düştü.");
        }
        // Runs on every save, so the application summary follows each result change.
        SonucOzetiYaz(app,k.Tam("basvuru_id"));
    }
    /// <summary>
    /// Shows the outcome label, followed by the percentage in parentheses when one is stored.
    /// </summary>
    public static string SonucMetni(Uygulama app,Kayit s)=>app.Goster("sonuc","sonuc",s["sonuc"])+(s.OndalikVeyaNull("puan_yuzde") is {} y?" ("+Yuzde(y)+")":"");
    public static void SonucSilOnce(Kayit k, Uygulama app){
        // Locked results cannot be deleted by anyone, including system mode.
        if(k.Bool("kilitli"))throw new Hata("Kilitli sonuç silinemez.");
    }
    // ----------------------------------------------------------- başarı hesabı
    /// <summary>Belge hakkı: tüm zorunlu birimler ve asgari sayıda seçmeli birim, geçerlilik süresi içinde
    /// alınmış başarılı sonuçlarla tamamlanmış olmalı.</summary>
    public static BasariOzeti BasariHesapla(Uygulama app, long basvuruId){
        var b=app.Bul("basvuru",basvuruId);
        var yet=b==null?null:app.Bul("yeterlilik",b.Tam("yeterlilik_id"));
        // A missing application or qualification gives an empty summary with no right to a
        // certificate and the decision `belge_verilmesin`.
        if(b==null||yet==null)return new BasariOzeti(new(),null,false,false,new(),"belge_verilmesin");
        var zincir=Zincir(app,basvuruId);
        // Results come from every application in the Zincir chain, so earlier attempts count.
        var sonuclar=app.Db.Satirlar("SELECT `birim_id`, `bilesen`, `sonuc`, `sinav_tarihi` FROM `sonuc` WHERE `basvuru_id` IN ("+string.Join(",",zincir)+")");
        // Validity starts at the earliest passing exam date, compared as text. Its length is
        // `birim_gecerlilik_ay` months, but never less than 1.
        var ilkBasari=sonuclar.Where(s=>s.Metin("sonuc")=="basarili").Select(s=>s.Metin("sinav_tarihi")).Where(x=>x.Length>0).Min(StringComparer.Ordinal)??string.Empty;
        string? gecerlilik=ilkBasari.Length>0?AyEkle(ilkBasari,(int)Math.Max(1,yet.Tam("birim_gecerlilik_ay"))):null;
        bool suresiDoldu=gecerlilik!=null&&string.CompareOrdinal(Tr.Bugun(),gecerlilik)>0;
        var durumlar=new List<BirimDurumu>();
        foreach(var birim in Birimler(app,yet.Id)){
            var gerekli=GerekliBilesenler(birim);
            var basarilar=new Dictionary<string,string?>(StringComparer.Ordinal);
            // For each required component, takes the earliest passing date that falls on or before
            // the validity end, or null if there is none.
            foreach(string bil in gerekli)basarilar[bil]=sonuclar.Where(s=>s.Tam("birim_id")==birim.Id&&s.Metin("bilesen")==bil
                &&s.Metin("sonuc")=="basarili"&&(gecerlilik==null||string.CompareOrdinal(s.Metin("sinav_tarihi"),gecerlilik)<=0))
                .Select(s=>s.Metin("sinav_tarihi")).OrderBy(x=>x,StringComparer.Ordinal).FirstOrDefault();
            // A unit with no required components is never counted as passed.
            bool basarili=gerekli.Count>0&&gerekli.All(x=>basarilar[x]!=null);
            var kayitlar=sonuclar.Where(s=>s.Tam("birim_id")==birim.Id).Select(s=>s.Metin("sonuc")).ToList();
            // Status order is passed, then any failed/invalid/violation result, then absent, then
            // some component passed (`kismi`), then `sinav_yok`.
            string durum=basarili?"basarili":kayitlar.Any(x=>x is "basarisiz"or"gecersiz"or"kopya_ihlal")?"basarisiz":kayitlar.Contains("girmedi")?"girmedi"
                :basarilar.Values.Any(v=>v!=null)?"kismi":"sinav_yok";
            durumlar.Add(new BirimDurumu(birim,gerekli,basarilar,basarili,durum));
        }
        var zorunlular=durumlar.Where(x=>x.Birim.Metin("tur")=="zorunlu").ToList();
        var secmeliler=durumlar.Where(x=>x.Birim.Metin("tur")=="secmeli").ToList();
        int minSecmeli=(int)yet.Tam("asgari_secmeli_birim");
        // An empty unit list never earns a certificate, even though All() over no required units
        // would be true.
        bool hak=zorunlular.All(x=>x.Basarili)&&secmeliler.Count(x=>x.Basarili)>=minSecmeli&&durumlar.Count>0;
        var eksik=zorunlular.Where(x=>!x.Basarili).Select(x=>x.Birim).ToList();
        int acik=minSecmeli-secmeliler.Count(x=>x.Basarili);
        // Only the number of electives still needed is added. Attempted electives come first, then
        // lower `sira`. Example: 2 required and 1 passed adds one elective.
        if(acik>0)eksik.AddRange(secmeliler.Where(x=>!x.Basarili)
            .OrderBy(x=>x.Durum is "kismi"or"basarisiz"or"girmedi"?0:1).ThenBy(x=>x.Birim.Tam("sira"))
            .Take(acik).Select(x=>x.Birim));
        // Expired validity, or no passed component anywhere, means `belge_verilmesin`. Otherwise
        // the case waits for missing units.
        string onay=hak?"belge_verilsin"
            :(suresiDoldu||!durumlar.Any(x=>x.Basarili||x.Basarilar.Values.Any(v=>v!=null))
                ?"belge_verilmesin"
                :"eksik_birim_bekleniyor");
        return new BasariOzeti(durumlar,gecerlilik,suresiDoldu,hak,eksik,onay);
    }
    public static void SonucOzetiYaz(Uygulama app,long basvuru){
        // An application id of 0 is skipped.
        if(basvuru==0)return;
        var o=BasariHesapla(app,basvuru);
        bool sonucVar=app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` = ? AND `sonuc` IS NOT NULL",basvuru)>0;
        // The missing-unit flag is set only when at least one result has an outcome, the
        // certificate is not earned, and units are missing.
        app.Db.Guncelle("basvuru",new Kayit{["birim_gecerlilik_bitis"]=o.GecerlilikBitis,
            ["eksik_birim_var"]=sonucVar&&!o.BelgeHakki&&o.Eksik.Count>0?1:0}, basvuru);
        app.Motor.OnbellekTemizle();
    }
    /// <summary>
    /// Joins the units' `kisa_kod` values with ", ".
    /// </summary>
    public static string BirimKodlari(IEnumerable<Kayit> birimler)=>string.Join(", ",birimler.Select(b=>b.Metin("kisa_kod")));
}
