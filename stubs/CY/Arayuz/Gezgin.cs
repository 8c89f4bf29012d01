// VEKİL (stand-in): CY platformunun gezinme katmanı — sektörün kaydettiği sayfa, rapor, baskı ve kartları anahtarla açar.
namespace CY.Arayuz;

public static partial class Gezgin
{
}
