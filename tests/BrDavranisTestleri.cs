using CY.Veri;
using JaltaLio;
using Xunit;

namespace JaltaLio.Testler;

/// <summary>Sektörün kendi davranış testleri (BrTestler): her kayıtlı durum ayrı bir test olarak koşar ve geçmelidir.</summary>
[Collection("OrnekVeri")]
public sealed class BrDavranisTestleri(OrnekVeri veri)
{
    public static TheoryData<string> Adlar()
    {
        var d = new Davranis();
        BrTestler.Kaydet(d);
        return new TheoryData<string>(d.Testler.Select(t => t.Ad));
    }

    [Theory]
    [MemberData(nameof(Adlar))]
    public void Gecer(string ad)
    {
        var sonuc = Assert.Single(veri.App.Davranis.Calistir(veri.App, [ad]));
        Assert.True(sonuc.Basarili, sonuc.Mesaj);
    }
}
