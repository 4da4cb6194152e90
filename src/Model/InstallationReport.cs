/*
 * Reads the three Uninstall keys of the Windows registry into one InstallationRegister each, and
 * diffs a report against an earlier one key by key. FromRegistry opens each key through
 * OpenUninstallKey and keeps only subkeys with a nonempty DisplayName, recording their install
 * date, version and publisher. The frame methods run the dictionary diff on each register and
 * place the three results into the matching properties of new records. As a result, Machine64 is
 * only ever compared with Machine64, and likewise for the other two.
 */
using System.Globalization;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// Which Uninstall key of the registry an installation is listed under.
/// </summary>
public enum InstallationTarget
{
    Machine64,
    Machine32,
    /// <summary>
    /// Any value other than the two machine values opens the current user's key in
    /// OpenUninstallKey.
    /// </summary>
    User,
}

/// <summary>
/// The programs installed outside any package manager, as the three Uninstall keys list them.
/// </summary>
public sealed record InstallationReport
{
    /// <summary>
    /// The defaults are empty registers, so a report built off Windows diffs as having no
    /// installations.
    /// </summary>
    public InstallationRegister Machine64 { get; init; } = new();
    public InstallationRegister Machine32 { get; init; } = new();
    public InstallationRegister User { get; init; } = new();

    /// <summary>
    /// Both machine views are read because on 64-bit Windows, 32-bit installers register under the
    /// separate 32-bit view.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static InstallationReport FromRegistry() => new()
    {
        Machine64 = InstallationRegister.FromRegistry(InstallationTarget.Machine64),
        Machine32 = InstallationRegister.FromRegistry(InstallationTarget.Machine32),
        User = InstallationRegister.FromRegistry(InstallationTarget.User),
    };

    /// <summary>
    /// Updates come back as InstallationReport records, while removals are References that carry
    /// only subkey names.
    /// </summary>
    public CompactFrame<InstallationReport, References> CreateCompactFrame(InstallationReport reference)
    {
        var machine64 = Machine64.CreateCompactFrame(reference.Machine64);
        var machine32 = Machine32.CreateCompactFrame(reference.Machine32);
        var user = User.CreateCompactFrame(reference.User);

        return new()
        {
            Updates = new() { Machine64 = machine64.Updates, Machine32 = machine32.Updates, User = user.Updates },
            Removals = new() { Machine64 = machine64.Removals, Machine32 = machine32.Removals, User = user.Removals },
        };
    }

    /// <summary>
    /// Unlike the compact frame, the expanded frame keeps additions apart from updates.
    /// </summary>
    public ExpandedFrame<InstallationReport> CreateExpandedFrame(InstallationReport reference)
    {
        var machine64 = Machine64.CreateExpandedFrame(reference.Machine64);
        var machine32 = Machine32.CreateExpandedFrame(reference.Machine32);
        var user = User.CreateExpandedFrame(reference.User);

        return new()
        {
            Additions = new() { Machine64 = machine64.Additions, Machine32 = machine32.Additions, User = user.Additions },
            Updates = new() { Machine64 = machine64.Updates, Machine32 = machine32.Updates, User = user.Updates },
            Removals = new() { Machine64 = machine64.Removals, Machine32 = machine32.Removals, User = user.Removals },
        };
    }

    /// <summary>
    /// These hold names only, which is enough to say which installations disappeared.
    /// </summary>
    public sealed record References
    {
        public InstallationRegister.References Machine64 { get; init; } = new();
        public InstallationRegister.References Machine32 { get; init; } = new();
        public InstallationRegister.References User { get; init; } = new();
    }
}

/// <summary>
/// The installations of one Uninstall key, by the name of their subkey.
/// </summary>
public sealed record InstallationRegister
{
    /// <summary>
    /// This is a relative path, opened under both HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER.
    /// </summary>
    private const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

    public RecordDictionary<string, Installation> Installations { get; init; } = new();

    /// <summary>
    /// Subkeys without a display name are not listed as installations.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public static InstallationRegister FromRegistry(InstallationTarget target)
    {
        // Registry key names are case-insensitive, so the dictionary compares its keys the same
        // way.
        var installations = new Dictionary<string, Installation>(StringComparer.OrdinalIgnoreCase);
        // This is null when the key does not exist, and the ?? below then yields no ids and an
        // empty register.
        using var root = OpenUninstallKey(target);

        foreach (var id in root?.GetSubKeyNames() ?? [])
        {
            // A subkey can vanish between listing and opening, in which case OpenSubKey gives null
            // and the check below skips it.
            using var key = root!.OpenSubKey(id);
            // This skips null keys, DisplayName values that are not strings, and empty names
            // alike.
            if (key?.GetValue("DisplayName") is not string name || name.Length == 0) continue;

            // Version and Publisher stay null when the value is missing or is not a string, such
            // as a DWORD.
            installations[id] = new Installation
            {
                // InstallDate is written as yyyyMMdd; anything else leaves the date unknown.
                Date = DateTimeOffset.TryParseExact(key.GetValue("InstallDate") as string, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date) ? date : null,
                Description = new InstallationDescription
                {
                    Name = name,
                    Version = key.GetValue("DisplayVersion") as string,
                    Publisher = key.GetValue("Publisher") as string,
                },
            };
        }

        return new() { Installations = installations.AsRecord() };
    }

    /// <summary>
    /// Opens the Uninstall key of the target: the 64- or 32-bit view of the machine, or the user's.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal static RegistryKey? OpenUninstallKey(InstallationTarget target)
    {
        // The base key is disposed on return, but the opened subkey keeps its own handle, and the
        // caller must dispose it as FromRegistry does.
        using var @base = target switch
        {
            InstallationTarget.Machine64 => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64),
            InstallationTarget.Machine32 => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32),
            _ => RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default),
        };
        // This returns null when the key is missing. On a 32-bit system the Registry64 view falls
        // back to the 32-bit view.
        return @base.OpenSubKey(Uninstall);
    }

    /// <summary>
    /// The compact frame has no additions slot, unlike the expanded frame below.
    /// </summary>
    public CompactFrame<InstallationRegister, References> CreateCompactFrame(InstallationRegister reference)
    {
        var frame = Installations.CreateCompactFrame(reference.Installations);
        return new() { Updates = new() { Installations = frame.Updates }, Removals = new() { Installations = frame.Removals } };
    }

    public ExpandedFrame<InstallationRegister> CreateExpandedFrame(InstallationRegister reference)
    {
        var frame = Installations.CreateExpandedFrame(reference.Installations);
        return new() { Additions = new() { Installations = frame.Additions }, Updates = new() { Installations = frame.Updates }, Removals = new() { Installations = frame.Removals } };
    }

    public sealed record References
    {
        public RecordSet<string> Installations { get; init; } = new();
    }
}

public sealed record Installation
{
    public DateTimeOffset? Date { get; init; }
    public required InstallationDescription Description { get; init; }
}

public sealed record InstallationDescription
{
    public string? Name { get; init; }
    public string? Version { get; init; }
    public string? Publisher { get; init; }
}
