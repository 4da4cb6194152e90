/*
 * Builds a Windows snapshot that maps each command name found on PATH to the file that supplies
 * it, and compares such snapshots. FromEnvironment scans the PATH directories with
 * ListFilesOrEmpty and keeps files whose extension is listed in PATHEXT. The frame methods pass
 * Commands to the dictionary diff helpers and wrap the results back into this record shape.
 */
using System.Runtime.Versioning;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.IO;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record CommandingReport
{
    // A map of command -> executable

    public RecordDictionary<string, string> Commands { get; init; } = [];

    [SupportedOSPlatform("windows")]
    public static CommandingReport FromEnvironment(bool binary = false)
    {
        // Machine entries come before user entries. This fixes the directory search order, and so
        // which file wins when two files give the same command name.
        IEnumerable<string> GetFullList(string name)
        {
            return GetTargetList(EnvironmentVariableTarget.Machine, name)
                .Concat(GetTargetList(EnvironmentVariableTarget.User, name));
        }

        string[] GetTargetList(EnvironmentVariableTarget target, string name)
        {
            // An unset variable yields no entries. Split keeps empty entries, so a trailing
            // semicolon yields an empty string.
            return Environment.GetEnvironmentVariable(name, target)
                ?.Split(";") ?? [];
        }


        // Extensions compare without regard to case, so .EXE in PATHEXT matches tool.exe. Entries
        // repeated across the two scopes collapse into one.
        var patterns = new HashSet<string>(
            GetFullList("PATHEXT"),
            StringComparer.OrdinalIgnoreCase);

        if (binary) patterns.Remove(".exe");

        var commands = new Dictionary<string, string>(
            StringComparer.OrdinalIgnoreCase);

        foreach (var directory in GetFullList("PATH"))
        {
            foreach (var file in ListFilesOrEmpty(directory))
            {
                if (!patterns.Contains(Path.GetExtension(file))) continue;

                var command = Path.GetFileNameWithoutExtension(file);
                // Earlier directories win. With dirA\git.exe and a later dirB\Git.cmd, git keeps
                // the dirA path, because command names also compare without regard to case.
                if (commands.ContainsKey(command)) continue;
                
                commands[command] = PathExtensions.Normalize(file);
            }
        }

        return new CommandingReport
        {
            Commands = commands.AsRecord(),
        };
    }

    /// <summary>
    /// Any exception while listing yields an empty array, so one unreadable PATH entry does not
    /// stop the scan. Only files directly in the directory are returned.
    /// </summary>
    internal static string[] ListFilesOrEmpty(string path)
    {
        try
        {
            return !System.IO.Directory.Exists(path)
                ? []
                : System.IO.Directory.GetFiles(path);
        }
        catch
        {
            return [];
        }
    }
    
    public CompactFrame<CommandingReport, References> CreateCompactFrame(
        CommandingReport reference)
    {
        var frame = Commands.CreateCompactFrame(
            reference.Commands);

        return new CompactFrame<CommandingReport, References>
        {
            Updates = new CommandingReport
            {
                Commands = frame.Updates,
            },

            Removals = new References
            {
                Commands = frame.Removals,
            },
        };
    }

    public ExpandedFrame<CommandingReport> CreateExpandedFrame(
        CommandingReport reference)
    {
        var frame = Commands.CreateExpandedFrame(
            reference.Commands);

        return new ExpandedFrame<CommandingReport>
        {
            Additions = new CommandingReport
            {
                Commands = frame.Additions
            },
            Updates = new CommandingReport
            {
                Commands = frame.Updates
            },
            Removals = new CommandingReport
            {
                Commands = frame.Removals
            },
        };
    }

    public sealed record References
    {
        public RecordSet<string> Commands { get; init; } = [];
    }
}
