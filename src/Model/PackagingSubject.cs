namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// What ran from a package: its family, the package's full name and the application's id.
/// </summary>
public sealed record PackagingSubject
{
    public required string Family { get; init; }
    public required string Package { get; init; }
    public required string Application { get; init; }
}
