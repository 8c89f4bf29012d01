// GEÇİCİ: MykAktarimSayfasi.Arayuz.cs derlemeye girene kadar hak ediş kalemi teşvik tutarı buradan hesaplanır (aynı formül).
namespace JaltaLio;
static class MykAktarimSayfasi { internal static decimal TesvikTutari(CY.Veri.Kayit k) => k.Ondalik("azami_tutar") > 0 ? Math.Min(k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"), k.Ondalik("azami_tutar")) : k.Ondalik("sinav_ucreti") + k.Ondalik("belge_masrafi"); }
