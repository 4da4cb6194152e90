using System.Drawing;
using System.Globalization;
using System.Runtime.Versioning;
using Valnovan.Monitoring.Agent.IO;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// The icon an installation names in its DisplayIcon value: a file and the index of an icon in it.
/// </summary>
public sealed record InstallationLogo
{
    public required string Path { get; init; }
    public int Index { get; init; }

    /// <summary>
    /// Reads "path,index" (quotes and the index are optional); null when the installation, its value
    /// or the file is missing.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static InstallationLogo? FromRegistry(InstallationTarget target, string id)
    {
        using var root = InstallationRegister.OpenUninstallKey(target);
        using var key = root?.OpenSubKey(id);
        if (key?.GetValue("DisplayIcon") is not string value || value.Length == 0) return null;

        var separator = value.LastIndexOf(',');
        var index = 0;
        if (separator > 0 && int.TryParse(value[(separator + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            value = value[..separator];

        if (PathExtensions.TryResolve(value.Trim().Trim('"')) is not string path) return null;
        return new() { Path = path, Index = index };
    }

    [SupportedOSPlatform("windows")]
    public Icon? TryGetIcon(uint size)
    {
        ArgumentOutOfRangeException.ThrowIfZero(size);
        return Icon.ExtractIcon(Path, Index, (int)size);
    }
}
