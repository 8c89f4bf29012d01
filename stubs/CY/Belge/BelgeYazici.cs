// VEKİL (stand-in): CY platformunun baskı belgesi çizicisi — belgeyi tek başına açılan bir HTML dosyasına yazar.
namespace CY.Belge;

public sealed partial class BelgeYazici
{
}
