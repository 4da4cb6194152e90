/*
 * Scans the machine PATH directories and then the user PATH directories for files whose extension
 * appears in PATHEXT. The result is a report that maps each command name to the first matching
 * file found. Two reports can then be diffed: CreateCompactFrame yields changed or new entries
 * plus the removed names, while CreateExpandedFrame wraps the three collections produced for the
 * command map. References holds only the names side of a compact diff.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.IO;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record CommandingReport
{
    private RecordDictionary<string, string> _commands;

    public RecordDictionary<string, string> Commands
    {
        get => _commands;
        init => _commands = value;
    }

    public CommandingReport()
    {
        _commands = [];
    }

    /// <summary>
    /// Builds a name-to-path map of every file in the PATH directories whose extension is in the
    /// PATHEXT set. Names are compared ignoring case, so "Git" and "git" count as one command.
    /// With binary set, .exe files are skipped.
    /// </summary>
    public static CommandingReport FromEnvironment(bool binary = false)
    {
        var all = GetFullList("PATHEXT");

        var exe = all.ToHashSet(StringComparer.OrdinalIgnoreCase);
        // The set ignores case, so this also drops a PATHEXT entry written as ".EXE".
        if (binary) exe.Remove(".exe");

        var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Directories are visited machine-first, then user, each in listed order. With the
        // ContainsKey check below, the earliest directory wins when two hold the same name, e.g.
        // git.exe found in both keeps the machine entry.
        foreach (var path in GetFullList("PATH"))
        foreach (var file in GetFilePaths(path))
        {
            if (!exe.Contains(Path.GetExtension(file)))
                continue;

            var name = Path.GetFileNameWithoutExtension(file);

            if (!dict.ContainsKey(name))
                dict[name] = PathExtensions.Normalize(file);
        }

        return new()
        {
            Commands = dict.AsRecord()
        };
    }

    public CompactFrame<CommandingReport, References> CreateCompactFrame(
        CommandingReport reference)
    {
        var frame = Commands.CreateCompactFrame(reference.Commands);

        return new()
        {
            Updates = new() { Commands = frame.Updates },
            Removals = new() { Commands = frame.Removals },
        };
    }

    public ExpandedFrame<CommandingReport> CreateExpandedFrame(
        CommandingReport reference)
    {
        var frame = Commands.CreateExpandedFrame(reference.Commands);

        return new()
        {
            Additions = new() { Commands = frame.Additions },
            Updates = new() { Commands = frame.Updates },
            Removals = new() { Commands = frame.Removals },
        };
    }

    private static IEnumerable<string> GetFullList(string name)
    {
        // A variable missing at either scope contributes nothing. Empty segments from doubled or
        // trailing semicolons stay in the list and yield no files through the Directory.Exists
        // check.
        return [.. GetTargetList(
            EnvironmentVariableTarget.Machine, name),
            .. GetTargetList(EnvironmentVariableTarget.User, name)];
    }

    private static string[] GetTargetList(EnvironmentVariableTarget target, string name)
    {
        return Environment.GetEnvironmentVariable(name, target)
            ?.Split(';')
            ?? [];
    }

    internal static string[] GetFilePaths(string path)
    {
        // Any failure reading a directory, such as a denied or malformed path, yields no files, so
        // one unreadable PATH entry does not stop the scan.
        try
        {
            return Directory.Exists(path)
                ? Directory.GetFiles(path)
                : [];
        }
        catch
        {
            return [];
        }
    }

    public sealed record References
    {
        private RecordSet<string> _commands;

        public RecordSet<string> Commands
        {
            get => _commands;
            init => _commands = value;
        }

        public References()
        {
            _commands = [];
        }

        private References(References original)
        {
            _commands = original._commands;
        }
    }
}
