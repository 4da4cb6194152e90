/*
 * Diffs an execution snapshot against a reference snapshot into two frames. The compact frame
 * holds updates and removals, and the expanded frame also holds additions. Each frame wraps the
 * dictionary-level result in new ExecutionReport records, so both frames keep the report's own
 * shape.
 */
namespace Valnovan.Monitoring.Agent.Model;

partial record ExecutionReport
{
    /// <summary>
    /// Each executable is diffed through Executable.CreateCompactFrame, so only its changed
    /// programs travel.
    /// </summary>
    public CompactFrame<ExecutionReport, References> CreateCompactFrame(ExecutionReport reference)
    {
        // The static lambda captures nothing; it only forwards each pair of executables to the
        // per-executable compact diff.
        var frame = Executables.CreateCompactFrame(reference.Executables, static (c, r) => c.CreateCompactFrame(r));

        return new()
        {
            Updates = new() { Executables = frame.Updates },
            Removals = new() { Executables = frame.Removals },
        };
    }

    public ExpandedFrame<ExecutionReport> CreateExpandedFrame(ExecutionReport reference)
    {
        var frame = Executables.CreateExpandedFrame(reference.Executables);

        return new()
        {
            Additions = new() { Executables = frame.Additions },
            Updates = new() { Executables = frame.Updates },
            Removals = new() { Executables = frame.Removals },
        };
    }
}
