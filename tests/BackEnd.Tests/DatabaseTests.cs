/*
 * Checks the shared database library's settings and events repositories against a real file, wired
 * up through configuration the same way the program does it. Each test gets its own temp file name
 * from a new Guid. Open builds a fresh service provider on that file, and Dispose deletes the
 * file. The settings test opens the file twice, disposing the first provider in between, so it
 * shows that values outlive the provider that wrote them.
 */
using BradaRio.Shared.Database;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace BackEnd.Tests;

public sealed class DatabaseTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so no two tests share a file.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"backend-tests-{Guid.NewGuid():N}.db");

    // Joins the library as the program does: Database:ConnectionString names a ConnectionStrings entry.
    private ServiceProvider Open()
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["Database:ConnectionString"] = "Local",
            ["ConnectionStrings:Local"] = $"Filename={_file}",
        }).Build();
        var services = new ServiceCollection();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddBradaRioSharedDatabase(configuration);
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// File.Delete doesn't throw when the file is missing, for example when a test never opened it.
    /// </summary>
    public void Dispose() => File.Delete(_file);

    /// <summary>
    /// As a record, Point has value equality, so the value read back matches a new Point(3, "p") by
    /// X and Name.
    /// </summary>
    public record Point(int X, string Name);

    [Fact]
    public void Settings_are_set_overwritten_deleted_listed_and_kept_in_the_file()
    {
        using (var provider = Open())
        {
            var settings = provider.GetRequiredService<ISettingsRepository>();
            // An unknown key returns the given default, 7.
            Assert.Equal(7, settings.GetSetting("missing", 7));

            settings.SetSetting("count", 1);
            settings.SetSetting("count", 2);
            settings.SetSetting("point", new Point(3, "p"));
            settings.SetSetting("gone", "x");
            settings.DeleteSetting("gone");

            Assert.Equal(2, settings.GetSetting("count", 0));
            // The deleted "gone" isn't listed. Order makes the check independent of the order in
            // which keys are stored.
            Assert.Equal(new[] { "count", "point" }, settings.GetKeys().Order());
        }

        Assert.True(File.Exists(_file));
        // A second provider on the same file proves the values were written to disk.
        using (var provider = Open())
        {
            var settings = provider.GetRequiredService<ISettingsRepository>();
            Assert.Equal(2, settings.GetSetting("count", 0));
            Assert.Equal(new Point(3, "p"), settings.GetSetting<Point>("point"));
            // A deleted key behaves like a missing one: it gives the default, or null without one.
            Assert.Equal("def", settings.GetSetting("gone", "def"));
            Assert.Null(settings.GetSetting("gone"));
        }
    }

    [Fact]
    public void Device_events_are_added_listed_and_removed_by_id()
    {
        using var provider = Open();
        var events = provider.GetRequiredService<IEventsRepository>();
        var received = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.Zero);
        var first = new DeviceEvent { IeeeAddress = "00:11", DataType = "a", JsonData = "{}", ReceiveDateUTC = received };
        var second = new DeviceEvent { IeeeAddress = "00:22", DataType = "b" };

        events.AddEvent(first);
        events.AddEvent(second);

        var stored = events.GetEventCollection();
        // Ordering the Ids makes the check independent of the order the repository returns them
        // in.
        Assert.Equal(new[] { first.Id, second.Id }, stored.Select(e => e.Id).Order());
        var read = stored.Single(e => e.Id == first.Id);
        // The tuple checks that every field round-trips, the UTC offset of the receive time
        // included.
        Assert.Equal(("00:11", "a", "{}", received), (read.IeeeAddress, read.DataType, read.JsonData, read.ReceiveDateUTC));

        // Only the Id matters for removal; an unknown Id is skipped.
        events.RemoveEvents(new List<DeviceEvent> { new() { Id = first.Id }, new() { Id = 42 } });

        // Only the second event is left; the unknown Id 42 changed nothing.
        Assert.Equal(second.Id, Assert.Single(events.GetEventCollection()).Id);
    }
}
