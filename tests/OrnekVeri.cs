/*
 * Builds one temporary SQLite database per test collection, installs the sector and loads the
 * sample data inside one Db.Islem call. Dispose releases pooled connections before deleting the
 * database, its -wal and -shm side files, and the app's file folder.
 */
using CY.Veri;
using JaltaLio;
using Xunit;

namespace JaltaLio.Testler;

/// <summary>Sektörü kurulmuş, örnek verisi yüklenmiş tek veritabanı; testler bunu paylaşır.</summary>
public sealed class OrnekVeri : IDisposable
{
    public Uygulama App { get; }
    readonly string _dosya = Path.Combine(Path.GetTempPath(), "jaltalio-test-" + Guid.NewGuid().ToString("N")[..8] + ".db");

    public OrnekVeri()
    {
        App = new Uygulama(_dosya);
        BrSektor.Kur(App);
        App.Db.Islem(() => App.OrnekVeri!(App));
    }

    public void Dispose()
    {
        App.Dispose();
        // Pooled connections can keep the database file open, so the pools are cleared before the
        // files are deleted.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        foreach (var f in new[] { _dosya, _dosya + "-wal", _dosya + "-shm" }) File.Delete(f);
        if (Directory.Exists(App.DosyaKlasoru)) Directory.Delete(App.DosyaKlasoru, true);
    }
}

/// <summary>
/// Classes marked [Collection("OrnekVeri")] share one fixture instance, and xUnit runs them one
/// after another rather than in parallel.
/// </summary>
[CollectionDefinition("OrnekVeri")]
public sealed class OrnekVeriKoleksiyonu : ICollectionFixture<OrnekVeri>;
