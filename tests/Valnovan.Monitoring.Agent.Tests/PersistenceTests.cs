/*
 * Tests PersistenceManager in a temporary folder that each test instance creates and deletes
 * afterwards. It checks that saved content is encrypted and round-trips, that a wrong password or
 * a damaged file yields the caller's default, and that saved activity state survives JSON
 * serialization through the JsonTypes contexts.
 */
using System.Text.Json;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Tests;

public class PersistenceTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(folder, recursive: true);

    /// <summary>
    /// With defaultPassword the Password property is never set, so the manager uses its own
    /// default. Otherwise the given password, possibly null, is set explicitly.
    /// </summary>
    private PersistenceManager<string> Create(string? password = "secret", bool defaultPassword = false)
    {
        // The key parser accepts any text unchanged, and the second delegate formats a key as
        // itself, so file names equal the keys.
        static bool Parse(string text, out string key) => (key = text) is not null;
        return defaultPassword
            ? new PersistenceManager<string>(Parse, key => key) { Location = folder }
            : new PersistenceManager<string>(Parse, key => key) { Location = folder, Password = password };
    }

    private static ReferentialReport Report() => new()
    {
        Execution = new()
        {
            Executables = new Dictionary<string, Executable>
            {
                ["/usr/bin/tool"] = new() { Programs = new Dictionary<string, Program> { ["1f"] = new() { Size = 31, File = new() { Name = "Tool", Version = new(1, 2, 3, 4) } } }.AsRecord() },
            }.AsRecord(),
        },
        Commanding = new() { Commands = new Dictionary<string, string> { ["tool"] = "/usr/bin/tool" }.AsRecord() },
        Installation = new() { User = new() { Installations = new Dictionary<string, Installation> { ["{id}"] = new() { Description = new() { Name = "App" } } }.AsRecord() } },
    };

    [Fact]
    public void EncryptedContentRoundTripsAndIsNotPlainText()
    {
        var manager = Create(defaultPassword: true);
        manager.TrySave("report", JsonTypes.Parse.ReferentialReport, Report());

        // The saved file does not hold the executable name in plain text, which shows the content
        // is not stored readable.
        Assert.DoesNotContain("tool", File.ReadAllText(Path.Join(folder, "report")));
        Assert.Equal(Report(), manager.TryLoad("report", JsonTypes.Parse.ReferentialReport));
        Assert.Equal(["report"], manager.Keys);
    }

    [Fact]
    public void WrongPasswordOrDamagedFileGivesTheDefault()
    {
        Create().TrySave("report", JsonTypes.Parse.ReferentialReport, Report());
        var fallback = new ReferentialReport();

        // Assert.Same shows the caller's own fallback instance comes back when the password does
        // not match, rather than a copy or a new default.
        Assert.Same(fallback, Create("other").TryLoad("report", JsonTypes.Parse.ReferentialReport, fallback));

        // Overwriting the file with arbitrary text makes decryption or parsing fail; the load then
        // falls back the same way.
        File.WriteAllText(Path.Join(folder, "report"), "not a saved value at all, only damage");
        Assert.Same(fallback, Create().TryLoad("report", JsonTypes.Parse.ReferentialReport, fallback));
        // With no file and no fallback given, TryLoad returns null.
        Assert.Null(Create().TryLoad("missing", JsonTypes.Parse.Timestamp));
    }

    [Fact]
    public void ActivityStateRoundTripsThroughJsonTypes()
    {
        var session = new ActivitySession();
        session.Record(new() { Actor = Guid.NewGuid(), Execution = new() { Executable = "/bin/a", Program = "2" }, Command = "a" }, ActivityObservation.Window, true);
        // Moves the track's start three minutes back, so the split span saved next is long enough
        // to be kept.
        session.Acquisitions.Single().Value.Tracks.Single().Value.Current = DateTimeOffset.UtcNow.AddMinutes(-3);
        var state = session.Save(anonymous: false);

        // Serializes with the Format(true) context and reads back with the Parse context, so both
        // generated JSON contracts are exercised together.
        var read = JsonSerializer.Deserialize(JsonSerializer.Serialize(state, JsonTypes.Format(true).ActivityState), JsonTypes.Parse.ActivityState)!;

        var entry = Assert.Single(read.Entries);
        Assert.Equal(state.Entries[0].Actor, entry.Actor);
        Assert.Equal(state.Entries[0].Acquisition.Execution, entry.Acquisition.Execution);
        Assert.Equal(state.Entries[0].Acquisition.Commands, entry.Acquisition.Commands);
        Assert.Equal(state.Entries[0].Acquisition.Tracks[ActivityObservation.Window], entry.Acquisition.Tracks[ActivityObservation.Window]);
    }
}
