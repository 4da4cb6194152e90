/*
 * Holds one snapshot of the device in four parts and diffs it against an earlier snapshot part by
 * part. FromInstances builds a snapshot from observed executables and packages, and on Windows
 * also from the environment and the registry. The compact and expanded frame methods each call the
 * matching method of every part with the same part of the previous snapshot, then gather the four
 * frames into one record.
 */
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// A snapshot of what the device holds: packages, executables, commands and installations.
/// </summary>
public sealed record ReferentialReport
{
    public PackagingReport Packaging { get; init; } = new();
    public ExecutionReport Execution { get; init; } = new();
    public CommandingReport Commanding { get; init; } = new();
    public InstallationReport Installation { get; init; } = new();

    /// <summary>
    /// Executables are grouped by path, each group kept by Executable.FromInstances. Commands and
    /// installations are read from the system on Windows and left empty elsewhere.
    /// </summary>
    public static ReferentialReport FromInstances(IEnumerable<ExecutableInstance> executables, IEnumerable<PackageInstance> packages)
    {
        // Instances that share a path become one Executable, so two processes of the same file
        // give a single entry.
        var execution = executables
            .GroupBy(i => i.Path)
            .ToDictionary(g => g.Key, g => Executable.FromInstances(g));

        return new ReferentialReport
        {
            Packaging = PackagingReport.FromInstances(packages),
            Execution = new() { Executables = execution.AsRecord() },
            Commanding = OperatingSystem.IsWindows() ? CommandingReport.FromEnvironment() : new(),
            Installation = OperatingSystem.IsWindows() ? InstallationReport.FromRegistry() : new(),
        };
    }

    /// <summary>
    /// Each part is diffed only against the same part of previous, so the four frames are
    /// independent of each other.
    /// </summary>
    public CompactFrames CreateCompactFrames(ReferentialReport previous) => new()
    {
        Packaging = Packaging.CreateCompactFrame(previous.Packaging),
        Execution = Execution.CreateCompactFrame(previous.Execution),
        Commanding = Commanding.CreateCompactFrame(previous.Commanding),
        Installation = Installation.CreateCompactFrame(previous.Installation),
    };

    public ExpandedFrames CreateExpandedFrames(ReferentialReport previous) => new()
    {
        Packaging = Packaging.CreateExpandedFrame(previous.Packaging),
        Execution = Execution.CreateExpandedFrame(previous.Execution),
        Commanding = Commanding.CreateExpandedFrame(previous.Commanding),
        Installation = Installation.CreateExpandedFrame(previous.Installation),
    };

    /// <summary>
    /// The properties are required, so every frame set must carry all four parts.
    /// </summary>
    public sealed record CompactFrames
    {
        public required CompactFrame<PackagingReport, PackagingReport.References> Packaging { get; init; }
        public required CompactFrame<ExecutionReport, ExecutionReport.References> Execution { get; init; }
        public required CompactFrame<CommandingReport, CommandingReport.References> Commanding { get; init; }
        public required CompactFrame<InstallationReport, InstallationReport.References> Installation { get; init; }
    }

    public sealed record ExpandedFrames
    {
        public required ExpandedFrame<PackagingReport> Packaging { get; init; }
        public required ExpandedFrame<ExecutionReport> Execution { get; init; }
        public required ExpandedFrame<CommandingReport> Commanding { get; init; }
        public required ExpandedFrame<InstallationReport> Installation { get; init; }
    }
}
