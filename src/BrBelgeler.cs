/*
 * Renders printable documents for exam and certification work: candidate result letters, decision
 * forms, certificate hand-over records, incentive claim reports, receipts, company statements,
 * appeal replies, video destruction records, audit indexes, pay sheets, application and consent
 * forms, attendance lists, entry passes and checklists. Each public method takes the main record
 * plus the Uygulama context, loads related rows by id through app.Bul, app.Kalemler and app.Db,
 * and writes blocks in page order, so the order of calls is the order printed. Shared private
 * bodies take a BelgeIcerigi so the same unit table, session header or entry pass appears
 * identically wherever it is used. Most lookups fall back to an empty Kayit, so a missing related
 * row leaves blank fields instead of stopping the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CY.Arayuz;
using CY.Belge;
using CY.Veri;

namespace JaltaLio;

// Sınav ve belgelendirme süreci belgeleri.
public static class BrBelgeler
{
    /// <summary>
    /// Turns null into an empty string before calling BelgeBicim.Kacis. Database and user text
    /// placed inside strings that carry ** emphasis goes through K. Fixed labels, formatted dates
    /// and amounts are concatenated without it.
    /// </summary>
    static string K(string? s) => BelgeBicim.Kacis(s ?? "");
    /// <summary>
    /// Formats every money cell and total through Tr.ParaBicim with the ₺ symbol, so all amounts in
    /// these documents share one format.
    /// </summary>
    static string P(decimal x) => Tr.ParaBicim(x, "₺");
    /// <summary>
    /// Prints "—" for null, empty or whitespace-only text. TeslimTutanagi compares the result
    /// against this exact dash to detect a blank receiver.
    /// </summary>
    static string Dolu(string? s) => string.IsNullOrWhiteSpace(s) ? "—" : s;
    /// <summary>
    /// Joins first name and surname, then trims. A record missing either part, or the empty Kayit
    /// used for a failed lookup, gives one name or "" with no stray spaces.
    /// </summary>
    static string Ad(Kayit a) => (a.Metin("ad") + " " + a.Metin("soyad")).Trim();

    // === Sonuç bildirimi — adaya ===
    static void BirimSonuclari(BelgeIcerigi b, Uygulama app, Br.BasariOzeti o)
    {
        // Writes one row per entry in o.Birimler, in the order the summary supplies them.
        // SonucBildirim and KararFormu both call this, so the candidate letter and the decision
        // form show the same unit table.
        b.Tablo(["Birim", "Ad", "Tür", "Başarılı bileşenler", "Durum"],
            o.Birimler.Select(x =>
            {
                string kod = x.Birim.Metin("kisa_kod"), ad = K(x.Birim.Metin("ad")),
                       tur = app.Goster("birim", "tur", x.Birim["tur"]);
                // Each required component is followed by its success date, or by " —" when
                // Basarilar holds null for it. For example, Gerekli [T1, P1] with only T1 dated
                // gives "T1 (date), P1 —".
                string bil = string.Join(", ", x.Gerekli.Select(g => g + (x.Basarilar[g] is { } ts ? $" ({Tr.TarihBicim(ts)})" : " —")));
                // Any status code not listed here, including null, prints as "Sınav yok". A new
                // status value must be added here to get its own label.
                string dur = x.Durum switch { "basarili" => "Başarılı", "basarisiz" => "Başarısız",
                    "girmedi" => "Girmedi", "kismi" => "Kısmen", _ => "Sınav yok" };
                // The five cells must stay in the same order as the header array above.
                return new[] { kod, ad, tur, bil, dur };
            }).ToList());
    }

    /// <summary>
    /// k is the decision record. The method loads the candidate and the qualification, computes the
    /// unit success summary for the application, then writes the address box, the decision
    /// sentence, the unit table, key facts, a box that depends on the decision code, the appeal
    /// terms and the signatures.
    /// </summary>
    public static void SonucBildirim(BelgeYazici b, Kayit k, Uygulama app)
    {
        // A missing candidate becomes an empty record, so the name and address lines print blank.
        var a = app.Bul("aday", k.Tam("aday_id")) ?? new Kayit();
        var y = app.Bul("yeterlilik", k.Tam("yeterlilik_id")) ?? new Kayit();
        var o = Br.BasariHesapla(app, k.Tam("basvuru_id"));

        // " / il" is appended only when il is non-empty, so a record with only a district prints
        // without a trailing slash.
        b.Kutu("Sayın", ["**" + K(Ad(a)) + "**", K(a.Metin("adres")), K(a.Metin("ilce") + (a.Metin("il").Length > 0 ? " / " + a.Metin("il") : ""))]);
        b.Paragraf(K(y.Metin("uy_kodu") + " " + y.Metin("ad")) + " ulusal yeterliliği kapsamında girdiğiniz sınavların değerlendirmesi tamamlanmış ve " +
                   $"{Tr.TarihBicim(k["karar_tarihi"])} tarihli belgelendirme kararıyla **{K(app.Goster("karar", "karar", k["karar"]))}** kararı verilmiştir.");

        b.Bolum("Birim bazında sonuçlar");
        BirimSonuclari(b, app, o);
        // The validity end comes from the computed summary. The passed and failed unit lists are
        // the text stored on the decision record. Both validity and missing lists print "—" when
        // empty.
        b.TanimTablosu([("Karar no", K(k.Metin("karar_no"))), ("Birim geçerlilik bitişi", Dolu(Tr.TarihBicim(o.GecerlilikBitis))),
                        ("Başarılı birimler", K(Dolu(k.Metin("basarili_birimler")))), ("Eksik / başarısız birimler", K(Dolu(k.Metin("basarisiz_birimler"))))], 2);

        // Only the decision codes eksik_birim_bekleniyor and belge_verilsin add an info box. Any
        // other decision gets none. The comparison uses the raw code, not its display name.
        if (k.Metin("karar") == "eksik_birim_bekleniyor")
            b.BilgiKutusu($"Başarılı birimleriniz **{Dolu(Tr.TarihBicim(o.GecerlilikBitis))}** tarihine kadar geçerlidir. Bu tarihe kadar eksik birimlerden " +
                          $"({K(k.Metin("basarisiz_birimler"))}) başarılı olursanız yalnızca eksik birim ücretiyle belge almaya hak kazanırsınız.");
        if (k.Metin("karar") == "belge_verilsin")
            b.BilgiKutusu("Belge talebiniz MYK'ya iletilecektir. Belgeniz basılıp kuruluşumuza ulaştığında teslim için sizinle iletişime geçilecektir. Belgenizi e-Devlet üzerinden doğrulayabilirsiniz.");

        // The two day counts are read from the settings itiraz_basvuru_gun and itiraz_cevap_gun
        // each time the letter is built, with 15 and 30 given as the third argument.
        b.Paragraf($"**İtiraz hakkı:** Bu sonuca bildirim tarihinden itibaren {Br.N(Br.AyarTam(app,"itiraz_basvuru_gun",15))} gün içinde yazılı olarak ya da aday portalından itiraz edebilirsiniz. İtirazınız sınavınızda görev almamış kişilerce incelenir ve en geç {Br.N(Br.AyarTam(app,"itiraz_cevap_gun",30))} gün içinde cevaplanır.");
        // The decision-maker signature is named from karar_verici_id. The manager slot has no
        // name.
        b.Imzalar(new Imza("Belgelendirme karar verici", Br.PersonelAdi(app, k.Tam("karar_verici_id"))), new Imza("Kuruluş müdürü"));
    }

    // === Belgelendirme karar formu ===
    public static void KararFormu(BelgeYazici b, Kayit k, Uygulama app)
    {
        // The summary below uses bv.Id, the loaded application's id. If the application row is
        // missing, the empty Kayit's id is used instead of k's basvuru_id.
        var bv = app.Bul("basvuru", k.Tam("basvuru_id")) ?? new Kayit();
        var a = app.Bul("aday", k.Tam("aday_id")) ?? new Kayit();
        var o = Br.BasariHesapla(app, bv.Id);

        // The identity number goes through Br.TcknMaske instead of K, so only the masked form
        // appears.
        b.TanimTablosu([("Karar no", K(k.Metin("karar_no"))), ("Karar tarihi", Tr.TarihBicim(k["karar_tarihi"])), ("Aday", K(Ad(a))),
                        ("Kimlik no", Br.TcknMaske(Br.KimlikNo(a))), ("Başvuru", K(bv.Metin("basvuru_no"))), ("Yeterlilik", K(app.GorunumAdi("yeterlilik", k.Tam("yeterlilik_id")))),
                        ("Karar verici", K(Br.PersonelAdi(app, k.Tam("karar_verici_id")))), ("Önerilen karar", app.Goster("karar", "onerilen_karar", k["onerilen_karar"]))], 2);

        b.Bolum("Ön kontrol listesi");
        // The session list feeds both the impartiality check and the video check below.
        var oturumlar = Br.BasvuruOturumlari(app, bv.Id);
        // Each of the six checks is reduced to Evet or Hayır. Impartiality needs every session
        // either flagged beyan_imzalandi or holding a declaration file. The video check looks only
        // at sessions where Br.PerformansVar is true and requires video_yuklenen ≥ video_beklenen.
        // The lock check counts result rows with kilitli null or 0 over every application id from
        // Br.Zincir and requires zero. Separation of duties passes when GorevAyriligiIhlali
        // returns an empty list. All() on an empty sequence is true, so an application with no
        // sessions shows Evet for both session checks.
        var kontrol = new List<string[]>
        {
            new[] { "Başvuru evrakı tamam", bv.Metin("evrak_durumu") == "tamam" ? "Evet" : "Hayır" },
            new[] { "Tüm oturumlarda tarafsızlık beyanı", oturumlar.All(x => x.Bool("beyan_imzalandi") || Br.M(x["tarafsizlik_beyan_dosya"]).Length > 0) ? "Evet" : "Hayır" },
            new[] { "Performans oturumlarında video tam", oturumlar.Where(x => Br.PerformansVar(x.Metin("bilesen"))).All(x => x.Tam("video_yuklenen") >= x.Tam("video_beklenen")) ? "Evet" : "Hayır" },
            new[] { "Tüm sonuçlar kilitli", app.Db.DegerTam("SELECT COUNT(*) FROM `sonuc` WHERE `basvuru_id` IN (" + string.Join(",", Br.Zincir(app, bv.Id)) + ") AND COALESCE(`kilitli`,0) = 0") == 0 ? "Evet" : "Hayır" },
            new[] { "Belge hakkı (zorunlu + asgari seçmeli birim)", o.BelgeHakki ? "Evet" : "Hayır" },
            new[] { "Görev ayrılığı (karar verici sınavda görev almadı)", Br.GorevAyriligiIhlali(app, bv.Id, k.Tam("karar_verici_id")).Count == 0 ? "Evet" : "Hayır" },
        };
        b.Tablo(["Kontrol", "Sonuç"], kontrol);
        // The stored list of pre-check deficiencies is printed as a note only when it has content.
        if (Br.M(k["on_kontrol_eksikler"]).Length > 0) b.Not(K(k.Metin("on_kontrol_eksikler")));

        b.Bolum("Birimler");
        BirimSonuclari(b, app, o);
        // The decision box shows the display name of the decision code in bold, then the escaped
        // justification, or "—" if none is stored.
        b.Kutu("Karar", [$"**{K(app.Goster("karar", "karar", k["karar"]))}**", K(Dolu(k.Metin("gerekce")))]);
        b.Imzalar(new Imza("Karar verici", Br.PersonelAdi(app, k.Tam("karar_verici_id"))));
    }

    // === Belge teslim ve kullanım tutanağı ===
    public static void TeslimTutanagi(BelgeYazici b, Kayit k, Uygulama app)
    {
        // k is the certificate record. Only the holder's name and identity come from the candidate
        // row.
        var a = app.Bul("aday", k.Tam("aday_id")) ?? new Kayit();
        // Every optional date and text goes through Dolu, so unset delivery, tracking or receiver
        // fields print as "—".
        b.TanimTablosu([("Belge sahibi", K(Ad(a))), ("Kimlik no", Br.TcknMaske(Br.KimlikNo(a))), ("MYK belge no", K(Dolu(k.Metin("myk_belge_no")))),
                        ("Yeterlilik", K(app.GorunumAdi("yeterlilik", k.Tam("yeterlilik_id")))), ("Düzenleme tarihi", Dolu(Tr.TarihBicim(k["duzenleme_tarihi"]))),
                        ("Geçerlilik bitişi", Dolu(Tr.TarihBicim(k["gecerlilik_bitis"]))), ("Teslim şekli", app.Goster("belge", "teslim_sekli", k["teslim_sekli"])),
                        ("Teslim tarihi", Dolu(Tr.TarihBicim(k["teslim_tarihi"]))), ("Kargo takip no", K(Dolu(k.Metin("kargo_takip_no")))),
                        ("Teslim alan", K(Dolu(k.Metin("teslim_alan"))))], 2);
        // The surveillance deadline clause is inserted only when gozetim_tarihi has content.
        // Otherwise the sentence reads without a date.
        b.Paragraf("Yukarıda bilgileri yazılı Mesleki Yeterlilik Belgesi eksiksiz ve hasarsız olarak teslim edilmiş / teslim alınmıştır. Belge sahibi; belgenin geçerlilik süresi boyunca gözetim için istenen kanıtları " +
                   (Br.M(k["gozetim_tarihi"]).Length > 0 ? $"{Tr.TarihBicim(k["gozetim_tarihi"])} tarihine kadar " : "") + "sunacağını, belgeyi ve MYK logosunu kurallara uygun kullanacağını kabul eder.");
        b.Not("Belge doğrulama: " + K(Br.BelgeDogrulama(app, k)));
        // When teslim_alan is blank, Dolu returns "—" and the receiver signature falls back to the
        // candidate's name. Otherwise the stored receiver name is used.
        b.Imzalar(new Imza("Teslim eden"), new Imza("Teslim alan", Dolu(k.Metin("teslim_alan")) == "—" ? Ad(a) : k.Metin("teslim_alan")));
    }

    // === Teşvik hak ediş raporu (MYK bildirimi) ===
    public static void HakedisRaporu(BelgeYazici b, Kayit h, Uygulama app)
    {
        // h is the incentive claim header. The organisation code comes from the kurulus_kodu
        // setting, with "—" when that is empty.
        b.TanimTablosu([("Hak ediş no", K(h.Metin("hakedis_no"))), ("Dönem", $"{Tr.TarihBicim(h["donem_baslangic"])} – {Tr.TarihBicim(h["donem_bitis"])}"),
                        ("Hazırlama", Tr.TarihBicim(h["hazirlama_tarihi"])), ("Durum", app.Goster("hakedis","durum",h["durum"])),
                        ("Kuruluş kodu", K(Dolu(Br.AyarMetin(app,"kurulus_kodu","")))), ("Bildirim tarihi", Dolu(Tr.TarihBicim(h["myk_bildirim_tarihi"])))], 2);
        // The line items of this claim. They are reused below both for the rows and for the
        // incentive column total.
        var kalemler = app.Kalemler("hakedis", h.Id);
        // The lambda captures sira and increments it as ToList enumerates, numbering rows 1, 2, 3
        // and so on. The rows are materialised once, so the count is not run twice.
        int sira = 0;
        // The qualification code is looked up by a separate query for each row. The status cell
        // gets ": reason" only when kalem_durumu is "ret". sagaDayali 7, 8 and 9 are the
        // zero-based indexes of the three money columns. In the total row, fee and document cost
        // come from header fields, while the incentive total is summed from all items, rejected
        // ones included. That sum can therefore differ from the accepted total shown next.
        BelgeServisi.TabloYaz(b, ["#", "Aday", "Kimlik no", "Yeterlilik", "Seviye", "Karar", "Belge no", "Sınav ücreti", "Belge masrafı", "Teşvik", "Durum"],
            kalemler.Select(x => (IReadOnlyList<string>)new[] { Br.N(++sira), K(Br.AdayAdi(app, x.Tam("aday_id"))), K(x.Metin("tckn")),
                K(app.Db.DegerMetin("SELECT `uy_kodu` FROM `yeterlilik` WHERE `id` = ?", x.Tam("yeterlilik_id"))), x.Metin("seviye"),
                Tr.TarihBicim(x["sonuc_tarihi"]), K(Dolu(x.Metin("myk_belge_no"))), P(x.Ondalik("sinav_ucreti")), P(x.Ondalik("belge_masrafi")), P(x.Ondalik("tesvik_tutari")),
                app.Goster("hakedis_kalem","kalem_durumu",x["kalem_durumu"]) + (x.Metin("kalem_durumu") == "ret" ? ": " + K(x.Metin("ret_gerekcesi")) : "") }).ToList(),
            sagaDayali: [7, 8, 9],
            toplam: ["", "Toplam", "", "", "", "", "", P(h.Ondalik("toplam_sinav_ucreti")), P(h.Ondalik("toplam_belge_masrafi")), P(kalemler.Sum(x => x.Ondalik("tesvik_tutari"))), ""]);
        // All four closing amounts are read directly from header fields. Nothing is recomputed
        // here.
        b.Toplamlar([("Kabul edilen teşvik", P(h.Ondalik("toplam_tesvik"))), ("Reddedilen", P(h.Ondalik("reddedilen_tutar"))),
                     ("Ödenen", P(h.Ondalik("odenen_tutar"))), ("Kalan alacak", P(h.Ondalik("fark")))]);
        // The note states the rule of taking the lesser of fee plus document cost and the
        // qualification cap. This method does not calculate it and prints the stored amounts.
        b.Not("Teşvik tutarı her aday için sınav ücreti + belge masrafı ile yeterliliğin teşvik azami tutarından küçük olanıdır. Koşul ve tutarlar her yıl MYK / İŞKUR duyurusuyla doğrulanmalıdır.");
        b.Imzalar("Hazırlayan (muhasebe)", "Kuruluş müdürü");
    }

    // === Tahsilat makbuzu ===
    public static void Makbuz(BelgeYazici b, Kayit t, Uygulama app)
    {
        // The payer is the candidate if aday_id is set, otherwise the company if firma_id is set,
        // otherwise "—". A candidate takes precedence over a company.
        string odeyen = t.Tam("aday_id") > 0 ? Br.AdayAdi(app, t.Tam("aday_id")) : t.Tam("firma_id") > 0 ? app.GorunumAdi("firma", t.Tam("firma_id")) : "—";
        // The "Kurum:" line is filled only when both a candidate and a company are set. Otherwise
        // it is an empty string.
        b.Kutular(new KutuIcerigi("Ödeyen", ["**" + K(odeyen) + "**", t.Tam("firma_id") > 0 && t.Tam("aday_id") > 0 ? "Kurum: " + K(app.GorunumAdi("firma", t.Tam("firma_id"))) : ""]),
                  new KutuIcerigi("Makbuz", ["**" + K(t.Metin("makbuz_no")) + "**", Tr.TarihBicim(t["tarih"]), app.Goster("tahsilat","odeme_turu",t["odeme_turu"])]));
        b.TanimTablosu([("Başvuru", K(t.Tam("basvuru_id") > 0 ? app.GorunumAdi("basvuru", t.Tam("basvuru_id")) : "—")),
                        ("Açıklama", K(Dolu(t.Metin("aciklama")))), ("Fatura", K(Dolu(t.Metin("fatura_no")))),
                        ("e-Fatura / e-Arşiv", app.Goster("tahsilat", "efatura_durumu", t["efatura_durumu"]))], 1);
        b.Toplamlar([("Tahsil edilen tutar", P(t.Ondalik("tutar")))]);
        // Repeats the same amount in words through Tr.Yaziyla, after "Yalnız".
        b.Not("Yalnız " + Tr.Yaziyla(t.Ondalik("tutar")) + ".");
        // The collector's name comes from the user id stored in kaydeden.
        b.Imzalar(new Imza("Ödeyen", odeyen), new Imza("Tahsil eden", app.KullaniciAdi(t.Tam("kaydeden"))));
    }

    // === Kurum ekstresi — muhasebeye: faturaların ve tahsilatların tarih sırasıyla, yürüyen bakiyeli dökümü
    public static void KurumEkstresi(BelgeYazici b, Kayit f, Uygulama app)
    {
        // f is the company record. The four summary totals come from Br.KurumBakiye, separately
        // from the movement list built below. The last running balance in the table and the
        // "Bakiye" total are therefore produced by different code.
        var (tahakkuk, tahsilat, bakiye, vadesiGecen) = Br.KurumBakiye(app, f.Id);
        b.Kutu("Sayın", ["**" + K(f.Metin("unvan")) + "**", "VKN: " + K(Dolu(f.Metin("vkn"))) + " · " + K(Dolu(f.Metin("vergi_dairesi"))), K(f.Metin("adres"))]);
        // Collects every debit and credit as a tuple of date text, document number, description,
        // debit and credit. It is filled before sorting.
        var hareket = new List<(string tarih, string bel, string aciklama, decimal borc, decimal alacak)>();
        // Each application billed to the company whose status is not iptal becomes a debit of
        // toplam minus silinen_alacak. For example, toplam 1,200 with 200 written off gives a
        // debit of 1,000, dated by the application date.
        foreach (var bb in app.Db.Satirlar("SELECT b.`basvuru_no`, b.`basvuru_tarihi`, b.`toplam`, b.`silinen_alacak`, a.`ad`, a.`soyad` FROM `basvuru` b JOIN `aday` a ON a.`id` = b.`aday_id` WHERE b.`firma_id` = ? AND b.`durum` <> 'iptal'", f.Id))
            hareket.Add((bb.Metin("basvuru_tarihi"), bb.Metin("basvuru_no"), "Sınav ücreti — " + bb.Metin("ad") + " " + bb.Metin("soyad"), bb.Ondalik("toplam") - bb.Ondalik("silinen_alacak"), 0));
        // Payments of type tesvik_fon are left out. A row with iade = 1 is a refund and counts as
        // a debit. Any other row is a credit of its amount.
        foreach (var t in app.Db.Satirlar("SELECT `makbuz_no`, `tarih`, `tutar`, `iade`, `odeme_turu` FROM `tahsilat` WHERE `firma_id` = ? AND `odeme_turu` <> 'tesvik_fon'", f.Id))
            hareket.Add((t.Metin("tarih"), t.Metin("makbuz_no"), (t.Tam("iade") == 1 ? "İade — " : "Tahsilat — ") + app.Goster("tahsilat", "odeme_turu", t["odeme_turu"]), t.Tam("iade") == 1 ? t.Ondalik("tutar") : 0, t.Tam("iade") == 1 ? 0 : t.Ondalik("tutar")));
        // yuruyen is changed inside the Select below. The balance is correct only because the
        // sorted rows are produced in a single ordered pass by ToList.
        decimal yuruyen = 0;
        // Sorting is ordinal on the raw date text, then on the document number. This is
        // chronological only when dates are stored in a form that sorts as text, such as
        // yyyy-MM-dd. For example, a debit of 1,000 followed by a credit of 400 gives balances of
        // 1,000 and then 600.
        var satirlar = hareket.OrderBy(h => h.tarih, StringComparer.Ordinal).ThenBy(h => h.bel, StringComparer.Ordinal).Select(h =>
        {
            yuruyen += h.borc - h.alacak;
            // A zero debit or credit leaves its cell blank. The balance is always printed and can
            // go negative after overpayment.
            return (IReadOnlyList<string>)new[] { Tr.TarihBicim(h.tarih), K(h.bel), K(h.aciklama), h.borc > 0 ? P(h.borc) : "", h.alacak > 0 ? P(h.alacak) : "", P(yuruyen) };
        }).ToList();
        // Indexes 3, 4 and 5 right-align the debit, credit and balance columns.
        b.Tablo(["Tarih", "Belge", "Açıklama", "Borç", "Alacak", "Bakiye"], satirlar, sagaDayali: [3, 4, 5]);
        b.Toplamlar([("Toplam tahakkuk", P(tahakkuk)), ("Toplam tahsilat", P(tahsilat)), ("Vadesi geçen", P(vadesiGecen)), ("Bakiye", P(bakiye))]);
        b.Not("Ödeme vadesi " + Br.N(f.Tam("odeme_vade_gun")) + " gündür. Teşvik fonundan karşılanan aday ücretleri ekstreye dahil değildir.");
    }

    // === İtiraz cevabı ===
    public static void ItirazFormu(BelgeYazici b, Kayit i, Uygulama app)
    {
        // i is the appeal record. The applicant line adds the candidate's name only when aday_id >
        // 0. The session and application parts print "—" independently when their id is missing.
        // "(süre dışı)" is added when the sure_disi flag is set.
        b.TanimTablosu([("Kayıt no", K(i.Metin("kayit_no"))), ("Tür / konu", app.Goster("itiraz","tur",i["tur"]) + " · " + app.Goster("itiraz","konu",i["konu"])),
                        ("Başvuran", app.Goster("itiraz","basvuran_tur",i["basvuran_tur"]) + (i.Tam("aday_id") > 0 ? " — " + K(Br.AdayAdi(app, i.Tam("aday_id"))) : "")),
                        ("İlgili oturum / başvuru", K(i.Tam("oturum_id") > 0 ? app.GorunumAdi("oturum", i.Tam("oturum_id")) : "—") + " · " + K(i.Tam("basvuru_id") > 0 ? app.GorunumAdi("basvuru", i.Tam("basvuru_id")) : "—")),
                        ("Alınma / son cevap", Tr.TarihBicim(i["alinma_tarihi"]) + " / " + Tr.TarihBicim(i["son_cevap_tarihi"]) + (i.Bool("sure_disi") ? " (süre dışı)" : "")),
                        ("İnceleyen", K(Br.PersonelAdi(app, i.Tam("inceleyen_id"))))], 2);
        b.UzunMetin("Başvuru içeriği", i.Metin("aciklama"));
        b.UzunMetin("İnceleme", i.Metin("inceleme_notu"));
        b.Kutu("Karar", ["**" + K(Dolu(app.Goster("itiraz", "karar", i["karar"]))) + "**", K(Dolu(i.Metin("sonuc_aciklama")))]);
        b.UzunMetin("Düzeltici faaliyet", i.Metin("duzeltici_faaliyet"));

        b.Bolum("Cevap yazısı");
        // The reply is addressed to the candidate's name when one is linked, otherwise to the
        // generic "İlgili".
        string hedef = i.Tam("aday_id") > 0 ? Br.AdayAdi(app, i.Tam("aday_id")) : "İlgili";
        // The appeal type's display name is lowered with Tr.TrKucuk to fit mid-sentence. The
        // stored outcome explanation follows the decision sentence.
        b.Paragraf($"Sayın {K(hedef)}, {Tr.TarihBicim(i["alinma_tarihi"])} tarihinde kuruluşumuza ulaşan {Tr.TrKucuk(app.Goster("itiraz", "tur", i["tur"]))} başvurunuz ({K(i.Metin("kayit_no"))}), " +
                   $"başvuruya konu sınavda görev almamış personelce incelenmiş ve **{K(Dolu(app.Goster("itiraz", "karar", i["karar"])))}** kararı verilmiştir. {K(i.Metin("sonuc_aciklama"))}");
        b.Imzalar(new Imza("İnceleyen", Br.PersonelAdi(app, i.Tam("inceleyen_id"))), new Imza("Kalite sorumlusu"));
    }

    // === Video imha tutanağı (6698 sayılı KVKK + imha yönetmeliği) ===
    public static void ImhaTutanagi(BelgeYazici b, Kayit t, Uygulama app)
    {
        // t is the destruction record. Its items each point to one video row.
        b.TanimTablosu([("Tutanak no", K(t.Metin("tutanak_no"))), ("İmha tarihi", Tr.TarihBicim(t["tarih"])), ("Yöntem", app.Goster("imha", "yontem", t["yontem"])),
                        ("Durum", app.Goster("imha", "durum", t["durum"]))], 2);
        var kalemler = app.Kalemler("imha", t.Id);
        // A missing video row becomes an empty record. The hash cell shows the first 16 characters
        // plus "…" only when at least 16 are stored, otherwise "—". That length check keeps the
        // [..16] slice from throwing on shorter text.
        var satirlar = kalemler.Select(x => { var v = app.Bul("video", x.Tam("video_id")) ?? new Kayit();
            return (IReadOnlyList<string>)new[] { K(v.Metin("kayit_no")), K(app.Db.DegerMetin("SELECT `oturum_no` FROM `oturum` WHERE `id` = ?", v.Tam("oturum_id"))),
                Br.N(v.Tam("istasyon_no")), Tr.TarihSaatBicim(v["baslangic_zamani"]), Tr.TarihBicim(v["saklama_bitis"]),
                Br.M(v["sha256"]).Length >= 16 ? v.Metin("sha256")[..16] + "…" : "—" }; }).ToList();
        b.Tablo(["Kayıt", "Oturum", "İst.", "Kayıt zamanı", "Saklama bitişi", "SHA-256 (ilk 16)"], satirlar);
        // The number of recordings stated in the paragraph is the row count, so it matches the
        // table.
        b.Paragraf($"6698 sayılı Kişisel Verilerin Korunması Kanunu ve Kişisel Verilerin Silinmesi, Yok Edilmesi veya Anonim Hâle Getirilmesi Hakkında Yönetmelik uyarınca, saklama süresi dolan yukarıdaki {Br.N(satirlar.Count)} performans sınavı video kaydı belirtilen yöntemle imha edilmiştir. Kayıtların meta verisi ve bu tutanak kuruluş prosedüründeki süre boyunca saklanır.");
        b.UzunMetin("Açıklama", t.Metin("aciklama"));
        // komisyon is comma-separated. Empty entries are dropped and each name is trimmed, so "A,
        // B," gives two named member signatures.
        var komisyon = Br.M(t["komisyon"]).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => new Imza("Komisyon üyesi", x.Trim())).ToArray();
        // With no stored members, three unnamed slots are printed: two members and the quality
        // officer.
        b.Imzalar(komisyon.Length > 0 ? komisyon : new[] { new Imza("Komisyon üyesi"), new Imza("Komisyon üyesi"), new Imza("Kalite sorumlusu") });
    }

    // === Denetim kayıt dizini (son 12 ay) ===
    public static void DenetimDizini(BelgeYazici b, Kayit y, Uygulama app)
        => DenetimDiziniYaz(b, app, y, Br.AyEkle(Tr.Bugun(), -12), Tr.Bugun());

    /// <summary>
    /// DenetimDizini calls this with a window from Br.AyEkle(Tr.Bugun(), -12) to today. This method
    /// is public, writes to any BelgeIcerigi and takes explicit bounds, so other ranges can be
    /// passed.
    /// </summary>
    public static void DenetimDiziniYaz(BelgeIcerigi b, Uygulama app, Kayit y, string bas, string bit)
    {
        // One row per application in the period, taken from DenetimPaketiSayfasi.Satirlar. Each
        // row carries evidence flags, counts, decision and certificate numbers, and an Eksik list
        // of missing items.
        var satirlar = DenetimPaketiSayfasi.Satirlar(app, y.Id, bas, bit);
        // The application count and the missing-evidence count come from the rows. The session and
        // certificate counts come from separate SQL queries with BETWEEN bas AND bit, inclusive at
        // both ends. Sessions with status iptal are not counted.
        b.TanimTablosu([("Ulusal yeterlilik", K(y.Metin("uy_kodu") + " " + y.Metin("ad"))), ("Dönem", $"{Tr.TarihBicim(bas)} – {Tr.TarihBicim(bit)}"),
                        ("Yetki", app.Goster("yeterlilik", "yetki_durumu", y["yetki_durumu"]) + " · bitiş " + Dolu(Tr.TarihBicim(y["yetki_bitis"]))),
                        ("Kuruluş kodu", K(Dolu(Br.AyarMetin(app, "kurulus_kodu", "")))), ("Başvuru", Br.N(satirlar.Count)),
                        ("Kanıtı eksik", Br.N(satirlar.Count(s => s.Eksik.Count > 0))),
                        ("Oturum", Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `oturum` WHERE `yeterlilik_id` = ? AND `tarih` BETWEEN ? AND ? AND `durum` <> 'iptal'", y.Id, bas, bit))),
                        ("Belge", Br.N(app.Db.DegerTam("SELECT COUNT(*) FROM `belge` WHERE `yeterlilik_id` = ? AND `duzenleme_tarihi` BETWEEN ? AND ?", y.Id, bas, bit)))], 2);
        b.Bolum("Kayıt dizini");
        // The lock cell shows "—" when the application has no results, instead of a missing lock.
        // The decision cell joins number and code only when a decision number exists.
        BelgeServisi.TabloYaz(b, new[] { "Başvuru", "Aday", "Durum", "Evrak", "Oturum", "Beyan", "Sonuç", "Kilit", "Video", "Karar", "Belge" },
            satirlar.Select(s => (IReadOnlyList<string>)new[] { s.Basvuru.Metin("basvuru_no"), K(s.Aday), app.Goster("basvuru", "durum", s.Basvuru["durum"]),
                DenetimPaketiSayfasi.VarEksik(s.Evrak), Br.N(s.Oturum), DenetimPaketiSayfasi.VarEksik(s.Beyan), Br.N(s.Sonuc), s.Sonuc == 0 ? "—" : DenetimPaketiSayfasi.VarEksik(s.Kilit), DenetimPaketiSayfasi.VarEksik(s.Video),
                K(s.KararNo.Length > 0 ? s.KararNo + " " + s.Karar : "—"), K(s.BelgeNo.Length > 0 ? s.BelgeNo : "—") }).ToList());
        // The follow-up section is written only when at least one application has a non-empty
        // Eksik list.
        var eksikli = satirlar.Where(s => s.Eksik.Count > 0).ToList();
        if (eksikli.Count > 0)
        {
            b.Bolum("Denetimden önce tamamlanacaklar");
            b.Tablo(["Başvuru", "Aday", "Eksik kanıt"], eksikli.Select(s => (IReadOnlyList<string>)new[] { s.Basvuru.Metin("basvuru_no"), K(s.Aday), string.Join(", ", s.Eksik) }).ToList());
        }
        b.Not("Kayıtların asılları programda (başvuru, evrak ekleri, oturum beyanları, sonuç ve kontrol listeleri, video meta verisi ve SHA-256 özetleri, kararlar, belgeler) ve işlem geçmişinde iz sürülebilir biçimde tutulur.");
    }

    // === Personel ücret çizelgesi — ödeme öncesi ===
    public static void UcretCizelgesi(BelgeYazici b, Kayit u, Uygulama app)
    {
        // u is the pay record for one assessor. Name and IBAN come from that assessor's row, with
        // the IBAN printed as "—" if empty.
        var d = app.Bul("degerlendirici", u.Tam("degerlendirici_id")) ?? new Kayit();
        b.TanimTablosu([("Personel", K(d.Metin("ad_soyad"))), ("Dönem", $"{Tr.TarihBicim(u["donem_baslangic"])} – {Tr.TarihBicim(u["donem_bitis"])}"),
                        ("Ücret modeli", K(u.Metin("ucret_modeli"))), ("IBAN", K(Dolu(d.Metin("iban"))))], 2);
        var kalemler = app.Kalemler("ucret_hakedis", u.Id);
        // The session number is looked up by one query per item. The total cell is the header's
        // stored toplam, not a sum of the item amounts shown.
        b.Tablo(["Tarih", "Oturum", "Görev", "Miktar", "Birim ücret", "Tutar"],
            kalemler.Select(x => new[] { Tr.TarihBicim(x["tarih"]), K(app.Db.DegerMetin("SELECT `oturum_no` FROM `oturum` WHERE `id` = ?", x.Tam("oturum_id"))),
                app.Goster("ucret_kalem", "gorev", x["gorev"]), Tr.SayiKisa(x["miktar"], 4), P(x.Ondalik("birim_ucret")), P(x.Ondalik("tutar")) }).ToList(),
            sagaDayali: [3, 4, 5], toplam: ["Toplam", "", "", "", "", P(u.Ondalik("toplam"))]);
        b.Not("Aday başı modelde yoklamada gelen aday sayısı, oturum başında oturum sayısı, günlük modelde farklı görev günü esas alınır. Yasal kesintiler bordroda hesaplanır.");
        b.Imzalar(new Imza("Hak sahibi", d.Metin("ad_soyad")), new Imza("Muhasebe"));
    }

    // === Başvuru formu ===
    public static void BasvuruFormu(BelgeYazici b, Kayit k, Uygulama app)
    {
        var a = app.Bul("aday", k.Tam("aday_id")) ?? new Kayit();
        var y = app.Bul("yeterlilik", k.Tam("yeterlilik_id")) ?? new Kayit();

        // The identity label switches to the foreign-ID wording when uyruk is "yabanci". The
        // preferred date is appended only when tercih_tarih has content. Incentive eligibility is
        // shown only when tesvik_talep is set, otherwise "talep edilmedi".
        b.Kutular(
            new KutuIcerigi("Aday", ["**" + K(Ad(a)) + "**", (a.Metin("uyruk") == "yabanci" ? "Yabancı kimlik no: " : "TCKN: ") + K(Dolu(Br.KimlikNo(a))),
                          "Doğum tarihi: " + Dolu(Tr.TarihBicim(a["dogum_tarihi"])), "Telefon: " + Dolu(Tr.TelefonBicim(a.Metin("telefon"))), "E-posta: " + K(Dolu(a.Metin("eposta"))), K(Dolu(a.Metin("adres")))]),
            new KutuIcerigi("Başvuru", ["**" + K(k.Metin("basvuru_no")) + "** · " + Tr.TarihBicim(k["basvuru_tarihi"]), app.Goster("basvuru", "basvuru_turu", k["basvuru_turu"]) + " · " + app.Goster("basvuru", "kanal", k["kanal"]),
                          "Kurum: " + K(k.Tam("firma_id") > 0 ? app.GorunumAdi("firma", k.Tam("firma_id")) : "Bireysel"),
                          "Tercih: " + K(k.Tam("tercih_sinav_yeri_id") > 0 ? app.GorunumAdi("sinav_yeri", k.Tam("tercih_sinav_yeri_id")) : "fark etmez") + (Br.M(k["tercih_tarih"]).Length > 0 ? " · " + Tr.TarihBicim(k["tercih_tarih"]) : ""),
                          "Teşvik: " + (k.Bool("tesvik_talep") ? app.Goster("basvuru", "tesvik_uygunluk", k["tesvik_uygunluk"]) : "talep edilmedi")]));
        // Only kapsam "birim" lists the selected units. Any other value prints as a full
        // qualification.
        b.TanimTablosu([("Ulusal yeterlilik", K(y.Metin("uy_kodu") + " " + y.Metin("ad"))),
                        ("Seviye / revizyon", app.Goster("yeterlilik", "seviye", y["seviye"]) + " · Rev. " + Br.N(y.Tam("revizyon_no"))),
                        ("Kapsam", k.Metin("kapsam") == "birim" ? "Seçilen birimler: " + K(k.Metin("secilen_birimler")) : "Tam yeterlilik"),
                        ("Belge geçerlilik", Br.N(y.Tam("belge_gecerlilik_yil")) + " yıl")], 2);

        b.Bolum("Sınava girilecek birimler");
        // The units come from Br.BasvuruBirimleri. Column 4, the unit fee, is right-aligned.
        var birimler = Br.BasvuruBirimleri(app, k);
        b.Tablo(["Kod", "Birim", "Tür", "Bileşen", "Birim ücreti"],
            birimler.Select(x => new[] { x.Metin("birim_kodu"), K(x.Metin("ad")), app.Goster("birim", "tur", x["tur"]),
                string.Join(", ", Br.GerekliBilesenler(x)), P(x.Ondalik("birim_ucreti")) }).ToList(),
            sagaDayali: [4]);
        // Every amount is a stored field, with no arithmetic here. The discount only has a minus
        // sign prepended, and the VAT rate is placed into its label.
        b.Toplamlar([("Brüt ücret", P(k.Ondalik("brut_ucret"))), ("Kurumsal indirim", "−" + P(k.Ondalik("indirim"))),
                     ("Net ücret", P(k.Ondalik("net_ucret"))), ("KDV (%" + Tr.SayiKisa(k["kdv_orani"], 4) + ")", P(k.Ondalik("kdv"))),
                     ("Tahsil edilen", P(k.Ondalik("tahsil_edilen"))), ("Toplam", P(k.Ondalik("toplam")))]);
        // The separate document fee note appears only when the qualification's belge_masrafi is
        // above zero.
        if (y.Ondalik("belge_masrafi") > 0)
            b.Not($"Belge masrafı ({P(y.Ondalik("belge_masrafi"))}) sınav ücretine dahil değildir; MYK düzenlemesine göre ayrıca ödenir.");

        b.Bolum("Evrak kontrol listesi");
        // Document names come from Br.EvrakAdlari. An unknown code falls back to the raw
        // evrak_turu text.
        b.Tablo(["Evrak", "Zorunlu", "Durum", "Geçerlilik"],
            app.Kalemler("basvuru", k.Id).Select(e => new[] { Br.EvrakAdlari.TryGetValue(e.Metin("evrak_turu"), out var ad) ? ad : e.Metin("evrak_turu"),
                e.Bool("zorunlu") ? "Evet" : "Hayır", app.Goster("basvuru_evrak","durum",e["durum"]), Tr.TarihBicim(e["gecerlilik_bitis"]) }).ToList());

        b.Bolum("Aday beyan ve taahhütleri");
        // Item 3 reads the same itiraz_basvuru_gun setting as the result letter, so both documents
        // state the same appeal period.
        b.Paragraf($"1. Başvuru formundaki bilgilerin doğru olduğunu, yeterliliğin ön koşullarını sağladığımı beyan ederim.\n" +
                   $"2. Sınav kurallarına uyacağımı; performans sınavının video kaydına alınacağını bildiğimi; kurallara aykırı davranışta sınavımın geçersiz sayılacağını kabul ederim.\n" +
                   $"3. Sınav sonucuna, sonuç bildiriminden itibaren {Br.N(Br.AyarTam(app,"itiraz_basvuru_gun",15))} gün içinde itiraz edebileceğimi biliyorum.\n" +
                   $"4. Belge almaya hak kazanırsam belgeyi ve MYK logosunu kurallara uygun kullanacağımı, gözetim için istenen kanıtları süresinde sunacağımı taahhüt ederim.");
        b.UzunMetin("Belgelendirme sözleşmesi ek koşulları", Br.AyarMetin(app, "sozlesme_metni", ""));
        b.Imzalar(new Imza("Aday", Ad(a)), new Imza("Kuruluş yetkilisi", app.KullaniciAdi(k.Tam("sorumlu"))));
    }

    // === Aday KVKK aydınlatma ve açık rıza ===

    public static void KvkkRiza(BelgeYazici b, Kayit a, Uygulama app)
    {
        // Here a is the candidate record itself. The data controller name is taken from
        // app.Firma.Ad.
        string firma = app.Firma.Ad;
        b.Kutu("Veri sahibi", ["**" + K(Ad(a)) + "**", "Aday no: " + K(a.Metin("aday_no")), "Kimlik no: " + K(Br.TcknMaske(Br.KimlikNo(a)))]);

        b.Bolum("Aydınlatma metni (6698 sayılı KVKK md. 10)");
        b.Paragraf($"**Veri sorumlusu:** {K(firma)}. **İşlenen veriler:** kimlik ve iletişim bilgileri, öğrenim ve deneyim belgeleri, fotoğraf, sağlık raporu (özel nitelikli kişisel veri), sınav sonuçları ve performans sınavı video kayıtları.");
        b.Paragraf($"**Amaç ve hukuki sebep:** 5544 sayılı Mesleki Yeterlilik Kurumu Kanunu ve Mesleki Yeterlilik, Sınav ve Belgelendirme Hakkında Yönetmelik kapsamında sınav ve belgelendirme süreçlerinin yürütülmesi, TS EN ISO/IEC 17024 gereği kayıtların saklanması (KVKK md. 5/2-a, ç). Sağlık verisi ve video kaydı açık rızanıza dayanır (md. 6).");
        // The video retention period is read from the video_saklama_yil setting each time the form
        // is built.
        b.Paragraf($"**Aktarım:** Sonuç ve belge talebi bilgileri MYK'ya; teşvik başvurusunda İŞKUR / MYK'ya; sonucunuz yalnızca açık rızanızla başvurunuzu yapan kuruma aktarılır. **Saklama:** başvuru ve sınav kayıtları kuruluş prosedüründeki süre, video kayıtları sınav tarihinden itibaren {Br.N(Br.AyarTam(app,"video_saklama_yil",10))} yıl saklanır; süre sonunda imha tutanağıyla silinir.");
        b.Paragraf("**Haklarınız (md. 11):** verilerinizin işlenip işlenmediğini öğrenme, düzeltilmesini, silinmesini isteme ve itiraz etme haklarınızı kuruluşa yazılı başvuruyla kullanabilirsiniz.");

        b.Bolum("Açık rıza");
        // The second column shows the consent flags stored on the candidate. The last two columns
        // are empty boxes to tick. The health row has no stored flag and shows "—".
        b.Tablo(["Konu", "Kayıtlı tercih", "Kabul", "Ret"],
            new List<string[]>   // boş onay kutuları — aday elle işaretler
            {
                new[] { "Performans sınavının video kaydına alınması", a.Bool("video_acik_riza") ? "Rıza verildi" : "Rıza yok", "□", "□" },
                new[] { "Sınav sonucumun başvuruyu yapan kurumla paylaşılması", a.Bool("firma_ile_sonuc_paylasim") ? "Rıza verildi" : "Rıza yok", "□", "□" },
                new[] { "Sağlık raporumun ön koşul değerlendirmesinde işlenmesi", "—", "□", "□" },
            }, yukseklik: 22);
        b.Not("Aydınlatma zamanı: " + Dolu(Tr.TarihSaatBicim(a["kvkk_aydinlatma_zamani"])) + ". Rızanızı dilediğiniz zaman geri alabilirsiniz.");
        b.Imzalar(new Imza("Veri sahibi (aday)", Ad(a)), new Imza("Teslim alan"));
    }

    /// <summary>
    /// Shared session header for the attendance list, the impartiality declaration and the theory
    /// report. The unit list is the short codes from Br.OturumBirimleri, or "—" when there are
    /// none.
    /// </summary>
    static void OturumBilgisi(BelgeIcerigi b, Uygulama app, Kayit o)
    {
        b.TanimTablosu([("Oturum", K(o.Metin("oturum_no"))), ("Yeterlilik", K(app.GorunumAdi("yeterlilik", o.Tam("yeterlilik_id")))),
                        ("Tarih / saat", Tr.TarihBicim(o["tarih"]) + " · " + o.Metin("baslangic") + "–" + o.Metin("bitis")),
                        ("Sınav yeri", K(app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id")))), ("Bileşen", app.Goster("oturum", "bilesen", o["bilesen"])),
                        ("Birimler", K(Dolu(string.Join(", ", Br.OturumBirimleri(app, o).Select(x => x.Metin("kisa_kod")))))),
                        ("Değerlendirici", K(Br.PersonelAdi(app, o.Tam("degerlendirici_id")))), ("Gözetmen", K(Br.PersonelAdi(app, o.Tam("gozetmen_id"))))], 2);
    }

    // === Yoklama ve imza listesi ===

    public static void YoklamaListesi(BelgeYazici b, Kayit o, Uygulama app)
    {
        OturumBilgisi(b, app, o);
        // One row per session item. The station is blank when 0, attendance is blank when empty or
        // "bekleniyor", the ID check shows "Evet" or blank, and the last cell is left empty for a
        // signature.
        var satirlar = app.Kalemler("oturum", o.Id).Select(x =>
        {
            var aday = app.Bul("aday", x.Tam("aday_id")) ?? new Kayit();
            return new[] { Br.N(x.Tam("sira_no")), K(Ad(aday)), Br.TcknMaske(Br.KimlikNo(aday)),
                x.Tam("istasyon_no") > 0 ? Br.N(x.Tam("istasyon_no")) : "", x.Metin("giris_saati"),
                x.Metin("yoklama") is "" or "bekleniyor" ? "" : app.Goster("oturum_aday", "yoklama", x["yoklama"]),
                x.Bool("kimlik_kontrol") ? "Evet" : "", "" };
        }).ToList();
        b.Bolum("Aday yoklama ve imza listesi");
        b.Tablo(["Sıra", "Aday", "Kimlik (son 4)", "İst.", "Giriş", "Yoklama", "Kimlik", "İmza"], satirlar, yukseklik: 24);
        // The stated total is the number of rows in the table.
        b.Not($"Toplam {Br.N(satirlar.Count)} aday. Kimlik kontrolü fotoğraflı kimlik belgesiyle yapılır.");
        b.Imzalar("Değerlendirici", "Gözetmen", "Sınav sorumlusu");
    }

    // === Görevlendirme tutanağı ===

    public static void Gorevlendirme(BelgeYazici b, Kayit o, Uygulama app)
    {
        // o is the session. The qualification is loaded only for its code and name in the opening
        // paragraph.
        var y = app.Bul("yeterlilik", o.Tam("yeterlilik_id")) ?? new Kayit();
        b.Paragraf($"Kuruluşumuzca {Tr.TarihUzun(o["tarih"], true)} günü {o.Metin("baslangic")}–{o.Metin("bitis")} saatleri arasında " +
                   $"**{K(app.GorunumAdi("sinav_yeri", o.Tam("sinav_yeri_id")))}** adresinde yapılacak **{K(y.Metin("uy_kodu") + " " + y.Metin("ad"))}** ulusal yeterliliği {Tr.TrKucuk(app.Goster("oturum", "bilesen", o["bilesen"]))} sınavında ({K(o.Metin("oturum_no"))}) aşağıdaki personel görevlendirilmiştir.");
        // Br.Gorevler supplies role field names on the session. Only roles whose id is above zero
        // produce a row, each loaded from degerlendirici, with a masked identity number.
        var satirlar = Br.Gorevler.Where(g => o.Tam(g) > 0).Select(g => { var d = app.Bul("degerlendirici", o.Tam(g)) ?? new Kayit();
            return new[] { Br.GorevAdi(g), K(d.Metin("ad_soyad")), Br.TcknMaske(d.Metin("tckn")), Tr.TelefonBicim(d.Metin("telefon")) }; }).ToList();
        b.Tablo(["Görev", "Ad soyad", "Kimlik (son 4)", "Telefon"], satirlar);
        b.Bolum("Görev koşulları");
        b.Paragraf($"Görevliler oturumdan en az 60 dakika önce sınav yerinde bulunur; sınav ve ekipman kontrolünü yapar, oturuma özel tarafsızlık ve gizlilik beyanını sınav başlamadan imzalar. Soru kitapçıkları ve sınav evrakı sınav sorumlusunca teslim alınır, sınav sonunda kayıt altına alınarak iade edilir. Performans sınavı tüm istasyonlarda video kaydına alınır. Aday sayısı: {Br.N(o.Tam("katilimci_sayisi"))}. Kitapçık no: {K(Dolu(o.Metin("kitapcik_no")))}.");
        // The rotation reason is printed only when tarafsizlik_kontrolu is "uyari".
        if (o.Metin("tarafsizlik_kontrolu") == "uyari")
            b.Not("Rotasyon gerekçesi: " + K(o.Metin("rotasyon_gerekcesi")));
        b.Imzalar(new Imza("Kuruluş müdürü"), new Imza("Sınav ve belgelendirme sorumlusu"));
    }

    /// <summary>
    /// bv is an application. The query picks its latest session whose status is not iptal, by date,
    /// descending, with LIMIT 1.
    /// </summary>
    public static void GirisBelgesi(BelgeYazici b, Kayit bv, Uygulama app)
    {
        // Giriş belgesi: aday sırası (karekod) + oturum bağlamı
        var kalem = app.Db.Satir("SELECT oa.`id` AS `kalem`, o.`id` AS `oturum` FROM `oturum_aday` oa JOIN `oturum` o ON o.`id` = oa.`oturum_id` WHERE oa.`basvuru_id` = ? AND o.`durum` <> 'iptal' ORDER BY o.`tarih` DESC LIMIT 1", bv.Id);
        // With no matching row, o stays null and the next line ends with a note instead of a pass.
        var o = kalem == null ? null : app.Bul("oturum", kalem.Tam("oturum"));
        if (o == null) { b.Not("Başvuru henüz bir sınav oturumuna atanmadı."); return; }
        // The session's item matching the selected id supplies the queue and station numbers. An
        // empty record is used if it is not found.
        var oa = app.Kalemler("oturum", o.Id).FirstOrDefault(x => x.Id == kalem.Tam("kalem")) ?? new Kayit();
        GirisGovde(b, app, o, oa, bv);
    }

    // Tüm oturumdaki adayların giriş belgeleri
    public static void GirisBelgeleri(BelgeYazici b, Kayit o, Uygulama app)
    {
        // ilk stays true until a pass is printed. A page break goes before every pass but the
        // first, so there is no leading blank page. Items whose application cannot be loaded are
        // skipped without a break.
        bool ilk = true;
        foreach (var oa in app.Kalemler("oturum", o.Id))
        {
            var bv = app.Bul("basvuru", oa.Tam("basvuru_id")); if (bv == null) continue;
            if (!ilk) b.SayfaSonu(); ilk = false;
            GirisGovde(b, app, o, oa, bv);
        }
        // The note appears only when no pass was printed at all.
        if (ilk) b.Not("Oturuma aday atanmamış.");
    }

    /// <summary>
    /// Lays out one entry pass. The QR text is "BR|" followed by the application number, candidate
    /// number and session number, joined with "|". The left column holds the candidate and exam
    /// boxes. The right column holds the photo and the QR code.
    /// </summary>
    static void GirisGovde(BelgeIcerigi b, Uygulama app, Kayit o, Kayit kalem, Kayit bv)
    {
        var a = app.Bul("aday", bv.Tam("aday_id")) ?? new Kayit();
        var yer = app.Bul("sinav_yeri", o.Tam("sinav_yeri_id")) ?? new Kayit();
        var y = app.Bul("yeterlilik", o.Tam("yeterlilik_id")) ?? new Kayit();
        string kod = "BR|" + bv.Metin("basvuru_no") + "|" + a.Metin("aday_no") + "|" + o.Metin("oturum_no");   // gözetmen okutur

        b.IkiSutun(sol =>
        {
            sol.Kutu("Aday", ["**" + K(Ad(a)) + "**", "Kimlik no: " + K(Br.TcknMaske(Br.KimlikNo(a))), "Aday no: " + K(a.Metin("aday_no")), "Başvuru no: " + K(bv.Metin("basvuru_no"))]);
            sol.Kutu("Sınav", ["**" + K(y.Metin("uy_kodu") + " " + y.Metin("ad")) + "**", Tr.TarihUzun(o["tarih"], true) + " · " + o.Metin("baslangic") + "–" + o.Metin("bitis"),
                         app.Goster("oturum","bilesen",o["bilesen"]) + " · oturum " + K(o.Metin("oturum_no")), "Sıra " + Br.N(kalem.Tam("sira_no")) + (kalem.Tam("istasyon_no") > 0 ? " · istasyon " + Br.N(kalem.Tam("istasyon_no")) : "")]);
        }, sag =>
        {
            // The photo is drawn only when the field has content and a file exists at the resolved
            // path. Otherwise the QR code appears alone.
            var foto = Br.M(a["fotograf"]).Length > 0 ? app.DosyaYolu(a.Metin("fotograf")) : null;
            if (foto != null && File.Exists(foto)) sag.Gorsel(foto, yukseklik: 110);
            sag.Karekod(kod, 96);
            sag.Paragraf("Sınav günü bu karekod okutulur.", Hiza.Orta, true);
        });
        b.Kutu("Sınav yeri", ["**" + K(yer.Metin("ad")) + "**", K(yer.Metin("adres")), K(yer.Metin("ilce") + " / " + yer.Metin("il")), "Telefon: " + Dolu(Tr.TelefonBicim(yer.Metin("telefon")))]);
        b.Bolum("Sınav kuralları");
        // The exam rules come from the sinav_kurallari setting and are escaped before printing.
        b.Paragraf(K(Br.AyarMetin(app, "sinav_kurallari", "")));
    }

    public static void TarafsizlikBeyani(BelgeYazici b, Kayit o, Uygulama app)
    {
        OturumBilgisi(b, app, o);
        b.Bolum("Oturumdaki adaylar");
        b.Tablo(["Sıra", "Aday", "Kurum / işveren"],
            app.Kalemler("oturum", o.Id).Select(x => { var a = app.Bul("aday", x.Tam("aday_id")) ?? new Kayit();
                // The employer cell uses the candidate's own firma_id, with "—" when none is
                // linked.
                return new[] { Br.N(x.Tam("sira_no")), K(Ad(a)), K(a.Tam("firma_id") > 0 ? app.GorunumAdi("firma", a.Tam("firma_id")) : "—") }; }).ToList());
        b.Bolum("Beyan");
        // The look-back period in months is read from the tarafsizlik_bakis_ay setting.
        b.Paragraf($"Aşağıda imzası bulunan sınav personeli olarak; yukarıdaki adaylardan herhangi biriyle son {Br.N(Br.AyarTam(app, "tarafsizlik_bakis_ay", 24))} ay içinde eğitim, işveren / yönetici, aynı işyeri, akrabalık, danışmanlık ya da ticari ilişkim bulunmadığını; böyle bir ilişki fark edersem görevi bırakıp kuruluşa derhâl bildireceğimi; sınav soruları, kontrol listeleri, aday bilgileri ve sonuçlar hakkında edindiğim bilgileri gizli tutacağımı; değerlendirmeyi yalnızca ulusal yeterlilikteki başarım ölçütlerine göre tarafsız yapacağımı TS EN ISO/IEC 17024 ve kuruluş prosedürleri kapsamında beyan ve taahhüt ederim.");
        // Uses the same role filter as Gorevlendirme. Each row repeats the session date and leaves
        // the signature cell empty.
        var gorevliler = Br.Gorevler.Where(g => o.Tam(g) > 0).Select(g => new[] { Br.GorevAdi(g), K(Br.PersonelAdi(app, o.Tam(g))), Tr.TarihBicim(o["tarih"]), "" }).ToList();
        b.Tablo(["Görev", "Ad soyad", "Tarih", "İmza"], gorevliler, yukseklik: 30);
        if (o.Metin("tarafsizlik_kontrolu") == "uyari")
            b.Not("Rotasyon uyarısı: " + K(o.Metin("rotasyon_gerekcesi")));
    }

    public static void TeorikTutanak(BelgeYazici b, Kayit o, Uygulama app)
    {
        OturumBilgisi(b, app, o);
        // Reads only T1 results for this session, joined to the candidate and unit. Rows are
        // ordered by name and then unit order, so one candidate's units appear together.
        var satirlar = app.Db.Satirlar("SELECT s.*, a.`ad`, a.`soyad`, bi.`kisa_kod` FROM `sonuc` s JOIN `aday` a ON a.`id` = s.`aday_id` JOIN `birim` bi ON bi.`id` = s.`birim_id` WHERE s.`oturum_id` = ? AND s.`bilesen` = 'T1' ORDER BY a.`ad`, a.`soyad`, bi.`sira`", o.Id);
        b.Bolum("Teorik sınav (T1) sonuçları");
        // The question count is blank when 0. Correct answers and score are blank when null,
        // rather than printed as 0.
        b.Tablo(["Aday", "Birim", "Soru", "Doğru", "Puan", "Eşik", "Sonuç"],
            satirlar.Select(s => new[] { K(s.Metin("ad") + " " + s.Metin("soyad")), s.Metin("kisa_kod"),
                s.Tam("soru_sayisi") > 0 ? Br.N(s.Tam("soru_sayisi")) : "", s["dogru_sayisi"] == null ? "" : Br.N(s.Tam("dogru_sayisi")),
                s["puan_yuzde"] == null ? "" : "%" + Tr.SayiKisa(s["puan_yuzde"], 2), "%" + Tr.SayiKisa(s["esik_yuzde"], 4), app.Goster("sonuc", "sonuc", s["sonuc"]) }).ToList());
        // Only basarili and basarisiz count as taken. Every other code counts as absent or
        // invalid. Counts are per result row, so a candidate with two units counts twice. For
        // example, 7 passed, 2 failed and 1 absent give 9 taken, 7 passed and 1 absent, with a
        // rate of 100×7/9 ≈ 77.78 before formatting.
        int girdi = satirlar.Count(s => { string r = s.Metin("sonuc"); return r == "basarili" || r == "basarisiz"; });
        int basari = satirlar.Count(s => s.Metin("sonuc") == "basarili");
        b.Toplamlar([("Sınava giren (bileşen)", Br.N(girdi)), ("Başarılı", Br.N(basari)), ("Girmedi / geçersiz", Br.N(satirlar.Count - girdi)),
                     ("Başarı oranı", girdi == 0 ? "—" : "%" + Tr.SayiKisa(100m * basari / girdi, 1))]);
        b.Not("Kitapçık no: " + K(Dolu(o.Metin("kitapcik_no"))) + ". Cevap kâğıtları / optik formlar sınav dosyasında saklanır.");
        b.Imzalar("Değerlendirici", "Gözetmen", "Sınav sorumlusu");
    }

    // === Kontrol listesi çıktısı ===

    public static void KontrolListesi(BelgeYazici b, Kayit s, Uygulama app)
    {
        // s is one result record. Candidate, unit and session are loaded from its ids.
        var a = app.Bul("aday", s.Tam("aday_id")) ?? new Kayit();
        var birim = app.Bul("birim", s.Tam("birim_id")) ?? new Kayit();
        var o = app.Bul("oturum", s.Tam("oturum_id")) ?? new Kayit();
        // The station is read from oturum_aday for the matching session and application, and
        // prints "—" when none is found.
        b.TanimTablosu([("Aday", K(Ad(a))), ("Kimlik no", Br.TcknMaske(Br.KimlikNo(a))), ("Birim", K(birim.Metin("birim_kodu") + " " + birim.Metin("ad"))),
                        ("Bileşen", s.Metin("bilesen")), ("Oturum", K(o.Metin("oturum_no")) + " · " + Tr.TarihBicim(s["sinav_tarihi"])),
                        ("Değerlendirici", K(Br.PersonelAdi(app, s.Tam("degerlendirici_id")))),
                        ("İstasyon", Dolu(app.Db.DegerMetin("SELECT `istasyon_no` FROM `oturum_aday` WHERE `oturum_id` = ? AND `basvuru_id` = ?", s.Tam("oturum_id"), s.Tam("basvuru_id")))),
                        ("Video kaydı", K(s.Tam("video_id") > 0 ? app.GorunumAdi("video", s.Tam("video_id")) : "—"))], 2);

        // If the result has its own item rows, their maximum and earned points are shown.
        // Otherwise the unit's template items for this component are listed with puan as the
        // maximum and an empty earned cell.
        var maddeler = app.Kalemler("sonuc", s.Id);
        var satirlar = maddeler.Count > 0
            ? maddeler.Select(m => new[] { m.Metin("madde_no"), K(m.Metin("aciklama")), m.Bool("kritik") ? "Kritik" : "", Tr.SayiKisa(m["azami_puan"], 1), Tr.SayiKisa(m["alinan_puan"], 1) }).ToList()
            : Br.BirimMaddeleri(app, birim.Id, s.Metin("bilesen")).Select(m => new[] { m.Metin("madde_no"), K(m.Metin("aciklama")), m.Bool("kritik") ? "Kritik" : "", Tr.SayiKisa(m["puan"], 1), "" }).ToList();
        b.Bolum("Kontrol listesi");
        // Template rows get a row height of 22. Scored rows pass null.
        b.Tablo(["No", "Başarım ölçütü", "Kritik", "Azami", "Alınan"], satirlar, sagaDayali: [3, 4],
                yukseklik: maddeler.Count > 0 ? (float?)null : 22);
        // Totals, score, threshold and outcome are read from the result record, not summed from
        // the items.
        b.Toplamlar([("Alınan / toplam puan", Tr.SayiKisa(s["alinan_puan"], 1) + " / " + Tr.SayiKisa(s["toplam_puan"], 1)),
                     ("Puan", s["puan_yuzde"] == null ? "—" : "%" + Tr.SayiKisa(s["puan_yuzde"], 2)),
                     ("Başarı eşiği", "%" + Tr.SayiKisa(s["esik_yuzde"], 4)), ("Sonuç", app.Goster("sonuc", "sonuc", s["sonuc"]))]);
        // The box states that a failed critical step counts as a fail regardless of points. It is
        // shown only when kritik_adim_basarisiz is set.
        if (s.Bool("kritik_adim_basarisiz"))
            b.BilgiKutusu("**Kritik adımda başarısız:** " + K(s.Metin("kritik_adim_aciklama")) + " — kritik adımda başarısızlık puandan bağımsız olarak başarısız sayılır.");
        b.Imzalar(new Imza("Değerlendirici", Br.PersonelAdi(app, s.Tam("degerlendirici_id"))), new Imza("Aday", Ad(a)));
    }
}
