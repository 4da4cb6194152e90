/*
 * Captures one observation of an executable file: when it was seen, its normalized path and the
 * Program built from it. FromFiles lazily turns paths into instances and silently skips any path
 * that fails to resolve or load.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Valnovan.Monitoring.Agent.IO;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record ExecutableInstance
{
    private DateTimeOffset _timestamp;
    private string _path;
    private Program _program;

    public DateTimeOffset Timestamp
    {
        get => _timestamp;
        init => _timestamp = value;
    }

    public required string Path
    {
        get => _path;
        init => _path = value;
    }

    public required Program Program
    {
        get => _program;
        init => _program = value;
    }

    public ExecutableInstance()
    {
        // Timestamp defaults to construction time in UTC. The copy constructor keeps the
        // original's value rather than taking a new one.
        _timestamp = DateTimeOffset.UtcNow;
    }

    [SetsRequiredMembers]
    private ExecutableInstance(ExecutableInstance original)
    {
        _timestamp = original._timestamp;
        _path = original._path;
        _program = original._program;
    }

    public static IEnumerable<ExecutableInstance> FromFiles(
        IEnumerable<string> files)
    {
        foreach (var file in files)
        {
            var instance = TryFromFile(file);
            if (instance is not null)
                yield return instance;
        }
    }

    public static ExecutableInstance? TryFromFile(string file)
    {
        // Both an unresolvable path and any exception while resolving or reading yield null, which
        // FromFiles filters out.
        try
        {
            var path = PathExtensions.TryResolve(file);
            if (path is null)
                return null;
            return FromFile(new(path));
        }
        catch
        {
            return null;
        }
    }

    public static ExecutableInstance FromFile(FileInfo file)
    {
        return new()
        {
            Path = PathExtensions.Normalize(file.FullName),
            Program = Program.FromFile(file),
        };
    }
}
