using System;
using System.Text.Json.Serialization;
using Windows.ApplicationModel;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record Package
{
    public required Version Version { get; init; }
    public required string Architecture { get; init; }
    public required DateTimeOffset Date { get; init; }
    public required PackageDescription Description { get; init; }
    public string? Resource { get; init; }

    public static Package FromPackage(global::Windows.ApplicationModel.Package package)
    {
        var id = package.Id;

        // Each PackageVersion part is a ushort, so it always fits Version's non-negative int range.
        // The install date is converted to UTC and stored with a zero offset, and an empty
        // resource id becomes null.
        return new Package
        {
            Version = new Version(id.Version.Major, id.Version.Minor, id.Version.Build, id.Version.Revision),
            Architecture = $"{id.Architecture}",
            Date = package.InstalledDate.UtcDateTime,
            Description = PackageDescription.FromPackage(package),
            Resource = id.ResourceId.Length > 0 ? id.ResourceId : null,
        };
    }
}

public sealed record PackageDescription
{
    public string? Name { get; init; }
    public string? Publisher { get; init; }
    public string? Description { get; init; }

    public static PackageDescription FromPackage(global::Windows.ApplicationModel.Package package)
    {
        // Only zero-length strings become null; text made only of whitespace is kept as it is.
        return new PackageDescription
        {
            Name = package.DisplayName.Length > 0 ? package.DisplayName : null,
            Publisher = package.PublisherDisplayName.Length > 0 ? package.PublisherDisplayName : null,
            Description = package.Description.Length > 0 ? package.Description : null,
        };
    }
}
