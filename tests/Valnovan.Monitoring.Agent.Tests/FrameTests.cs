/*
 * Tests the change frames built between a current collection and a reference one. A compact frame
 * holds new and changed entries together plus the ids of removed ones. An expanded frame keeps
 * additions, updates and removals apart, with their values. Frames also nest into reports, so only
 * the changed parts of a changed item are carried. The file further checks that building an
 * executable or a package family from timestamped instances keeps the newest instance.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Tests;

public class FrameTests
{
    private static RecordDictionary<string, string> Commands(params (string Key, string Value)[] entries)
        => entries.ToDictionary(e => e.Key, e => e.Value).AsRecord();

    /// <summary>
    /// Each size becomes one program, keyed by ExecutionSubject.GetProgram of that size, so the
    /// tests can name the expected keys the same way.
    /// </summary>
    private static Executable Executable(params ulong[] sizes)
        => new() { Programs = sizes.ToDictionary(ExecutionSubject.GetProgram, s => new Program { Size = s }).AsRecord() };

    [Fact]
    public void CompactFrameHoldsNewAndChangedIdsAndRemovedIds()
    {
        // Against the reference, "a" is unchanged and left out, "b" changed from 2 to 3, "c" is
        // new, and "d" exists only in the reference.
        var frame = Commands(("a", "1"), ("b", "3"), ("c", "4")).CreateCompactFrame(Commands(("a", "1"), ("b", "2"), ("d", "5")));

        Assert.Equal(Commands(("b", "3"), ("c", "4")), frame.Updates);
        Assert.Equal(new HashSet<string> { "d" }.AsRecord(), frame.Removals);
    }

    [Fact]
    public void ExpandedFrameKeepsAdditionsUpdatesAndRemovalsApart()
    {
        // Removals hold the reference value of "d" here, not only its key.
        var frame = Commands(("a", "1"), ("b", "3"), ("c", "4")).CreateExpandedFrame(Commands(("a", "1"), ("b", "2"), ("d", "5")));

        Assert.Equal(Commands(("c", "4")), frame.Additions);
        Assert.Equal(Commands(("b", "3")), frame.Updates);
        Assert.Equal(Commands(("d", "5")), frame.Removals);
    }

    [Fact]
    public void NestedCompactFramesLeaveOutUnchangedItems()
    {
        var current = new ExecutionReport
        {
            Executables = new Dictionary<string, Executable> { ["/same"] = Executable(1), ["/grown"] = Executable(1, 2), ["/new"] = Executable(3) }.AsRecord(),
        };
        var reference = new ExecutionReport
        {
            Executables = new Dictionary<string, Executable> { ["/same"] = Executable(1), ["/grown"] = Executable(1), ["/gone"] = Executable(4) }.AsRecord(),
        };

        // /same is equal and left out. /grown carries only its added program 2, /new comes in
        // whole, and /gone is listed with the keys of its programs.
        var frame = current.CreateCompactFrame(reference);

        Assert.Equal(["/grown", "/new"], frame.Updates.Executables.Keys.Order());
        Assert.Equal([ExecutionSubject.GetProgram(2)], frame.Updates.Executables["/grown"].Programs.Keys);
        Assert.Equal(["/gone"], frame.Removals.Executables.Keys);
        Assert.Equal([ExecutionSubject.GetProgram(4)], frame.Removals.Executables["/gone"].Programs);
    }

    [Fact]
    public void ReferentialFramesAgainstAnEmptyReportHoldEverything()
    {
        var next = new ReferentialReport { Execution = new() { Executables = new Dictionary<string, Executable> { ["/x"] = Executable(7) }.AsRecord() } };

        // Against an empty report, everything in the next report is an addition and nothing is an
        // update.
        var expanded = next.CreateExpandedFrames(new ReferentialReport());
        Assert.Equal(next.Execution, expanded.Execution.Additions);
        Assert.Empty(expanded.Execution.Updates.Executables);

        // Against itself, the compact frames hold no updates in any section, including packaging.
        var compact = next.CreateCompactFrames(next);
        Assert.Empty(compact.Execution.Updates.Executables);
        Assert.Empty(compact.Packaging.Updates.Families);
    }

    [Fact]
    public void ExecutableKeepsTheNewestInstanceOfEachProgram()
    {
        var now = DateTimeOffset.UtcNow;
        var older = new ExecutableInstance { Path = "/x", Timestamp = now.AddHours(-1), Program = new Program { Size = 5, File = new() { Name = "old" } } };
        var newer = new ExecutableInstance { Path = "/x", Timestamp = now, Program = new Program { Size = 5, File = new() { Name = "new" } } };

        // Both instances describe the same program (same path and size), so they collide. The one
        // with the later Timestamp wins.
        var executable = Model.Executable.FromInstances([older, newer]);

        Assert.Equal("new", Assert.Single(executable.Programs).Value.File!.Name);
    }

    [Fact]
    public void PackageFamilyKeepsTheNewestInstanceOfEachPackage()
    {
        PackageInstance Instance(string name, DateTimeOffset timestamp, string version) => new()
        {
            Id = "pkg_x64",
            Family = "family",
            Name = name,
            Publisher = "publisher",
            Timestamp = timestamp,
            Package = new Package { Version = new Version(version), Architecture = "X64", Date = timestamp, Description = new() },
            Applications = new Dictionary<string, ApplicationDescription> { ["App"] = new() { Name = name } }.AsRecord(),
        };
        var now = DateTimeOffset.UtcNow;

        // The newest instance decides the family name, the package version and the application's
        // package name, even though it is listed first here.
        var family = PackageFamily.FromInstances([Instance("new", now, "2.0"), Instance("old", now.AddDays(-1), "1.0")], static o => o[0]);

        Assert.Equal("new", family.Name);
        Assert.Equal(new Version("2.0"), family.Packages["pkg_x64"].Version);
        Assert.Equal("new", family.Applications["App"].Packages["pkg_x64"].Name);
    }
}
