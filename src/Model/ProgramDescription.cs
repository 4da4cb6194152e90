using System.Diagnostics;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// One program an executable held: its length and the version information of the file.
/// </summary>
public sealed record Program
{
    public required ulong Size { get; init; }
    public ProgramDescription? File { get; init; }
    public ProgramDescription? Product { get; init; }

    /// <summary>
    /// Reads the file's version information; a part that carries nothing is left null.
    /// </summary>
    public static Program FromFile(FileInfo file)
    {
        var info = FileVersionInfo.GetVersionInfo(file.FullName);

        return new Program
        {
            Size = (ulong)file.Length,
            File = ProgramDescription.TryCreate(info.FileDescription, info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart, info.FileVersion, info.CompanyName),
            Product = ProgramDescription.TryCreate(info.ProductName, info.ProductMajorPart, info.ProductMinorPart, info.ProductBuildPart, info.ProductPrivatePart, info.ProductVersion, info.CompanyName),
        };
    }
}

public sealed record ProgramDescription
{
    public string? Name { get; init; }
    public Version? Version { get; init; }
    public string? Release { get; init; }
    public string? Company { get; init; }

    /// <summary>
    /// Empty texts become null and a version of all zeros is none; null when nothing remains.
    /// </summary>
    internal static ProgramDescription? TryCreate(string? name, int major, int minor, int build, int revision, string? release, string? company)
    {
        var description = new ProgramDescription
        {
            Name = string.IsNullOrEmpty(name) ? null : name,
            Version = major + minor + build + revision == 0 ? null : new Version(major, minor, build, revision),
            Release = string.IsNullOrEmpty(release) ? null : release,
            Company = string.IsNullOrEmpty(company) ? null : company,
        };

        return description == new ProgramDescription() ? null : description;
    }
}
