using System.Collections.Generic;
using CY.Veri;

namespace JaltaLio;

public static partial class Br
  {
  /// <summary>Başarı analizinde bir birim için görev verilmesi önerilen personel.</summary>
  public sealed record PersonelOnerisi(
    Kayit Personel,
    bool Uygun,
    List<string> Nedenler,
    long GunlukYuk,
    bool Rotasyon );

  /// <summary>Bir birim için gerekli şartlar, başarılar ve durum.</summary>
  public sealed record BirimDurumu(
    Kayit Birim,
    List<string> Gerekli,
    Dictionary<string, string> Basarilar,
    bool Basarili,
    string Durum );

  /// <summary>Başarı analizi özeti: birim durumları ile geçerlilik, belge hakkı, eksikler ve önerilen karar.</summary>
  public sealed record BasariOzeti(
    List<BirimDurumu> Birimler,
    string GecerlilikBitis,
    bool SuresiDoldu,
    bool BelgeHakki,
    List<Kayit> Eksik,
    string OnerilenKarar );
  }
