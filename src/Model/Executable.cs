/*
 * Reduces a sequence of observed executable instances to one Program per key, keeping the most
 * recently timestamped instance. Two such snapshots are diffed with the flat compact-frame helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record Executable
{
    private RecordDictionary<string, Program> _programs;

    public RecordDictionary<string, Program> Programs
    {
        get => _programs;
        init => _programs = value;
    }

    public Executable()
    {
        _programs = [];
    }

    private Executable(Executable original)
    {
        _programs = original._programs;
    }

    public static Executable FromInstances(
        IEnumerable<ExecutableInstance> instances)
    {
        // Sorting newest first before DistinctBy, which keeps the first element per key, makes the
        // latest instance win. Ties keep their input order because OrderByDescending is stable.
        // Distinct keys also stop ToDictionary from throwing on duplicates.
        var latest = instances
            .Select(i => new { i, id = ExecutionSubject.GetProgram(i.Program.Size) })
            .OrderByDescending(a => a.i.Timestamp)
            .Select(a => (id: a.id, a.i.Program, a.i.Timestamp))
            .DistinctBy(e => e.id)
            .ToList();

        var programs = latest.ToDictionary(e => e.id, e => e.Program);

        return new()
        {
            Programs = programs.AsRecord()
        };
    }

    public CompactFrame<Executable, References> CreateCompactFrame(
        Executable reference)
    {
        // Updates carries new or changed programs, and Removals carries the keys absent from this
        // snapshot.
        var frame = Programs.CreateCompactFrame(reference.Programs);

        return new()
        {
            Updates = new() { Programs = frame.Updates },
            Removals = new() { Programs = frame.Removals },
        };
    }

    public sealed record References
    {
        private RecordSet<string> _programs;

        public RecordSet<string> Programs
        {
            get => _programs;
            init => _programs = value;
        }

        public References()
        {
            _programs = [];
        }

        private References(References original)
        {
            _programs = original._programs;
        }
    }
}
