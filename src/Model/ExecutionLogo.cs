/*
 * Holds the full path of an executable used as an icon source. FromFile builds one only when the
 * executable resolves and the program derived from the file's byte length equals the expected
 * program; otherwise it returns null. TryGetIcon then extracts an icon from that path on request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using Valnovan.Monitoring.Agent.IO;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record ExecutionLogo
{
    private string _path;

    public required string Path
    {
        get => _path;
        init => _path = value;
    }

    /// <summary>
    /// The record's copy constructor, used by with expressions; SetsRequiredMembers lets it compile
    /// without the caller setting Path again.
    /// </summary>
    [SetsRequiredMembers]
    private ExecutionLogo(ExecutionLogo original)
    {
        _path = original._path;
    }

    public ExecutionLogo()
    {
    }

#pragma warning disable CA1416
    public Icon TryGetIcon(uint size)
    {
        // Zero is rejected before extraction; sizes are passed as the first icon in the file.
        if (size is 0)
            throw new ArgumentOutOfRangeException(nameof(size));
        else
            return Icon.ExtractIcon(Path, 0, (int)size);
    }
#pragma warning restore CA1416

    public static ExecutionLogo? FromFile(string executable, string program)
    {
        var path = PathExtensions.TryResolve(executable);
        if (path is null)
            return null;

        var file = new FileInfo(path);
        // A file whose length maps to another program is treated as no match.
        if (ExecutionSubject.GetProgram((ulong)file.Length) != program)
            return null;

        return new()
        {
            Path = file.FullName,
        };
    }
}
