using Valnovan.Monitoring.Agent.Collections;
using Windows.ApplicationModel;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// An application of a package family, with its description in each package that holds it.
/// </summary>
public sealed record Application
{
    public RecordDictionary<string, ApplicationDescription> Packages { get; init; } = new();

    public CompactFrame<Application, References> CreateCompactFrame(Application reference)
    {
        var packages = Packages.CreateCompactFrame(reference.Packages);
        return new() { Updates = new() { Packages = packages.Updates }, Removals = new() { Packages = packages.Removals } };
    }

    public sealed record References
    {
        public RecordSet<string> Packages { get; init; } = new();
    }
}

public sealed record ApplicationDescription
{
    public string? Name { get; init; }
    public string? Description { get; init; }

    /// <summary>
    /// Only zero-length strings become null, as in PackageDescription.
    /// </summary>
    public static ApplicationDescription FromApplication(AppDisplayInfo info)
    {
        return new ApplicationDescription
        {
            Name = info.DisplayName.Length > 0 ? info.DisplayName : null,
            Description = info.Description.Length > 0 ? info.Description : null,
        };
    }
}
