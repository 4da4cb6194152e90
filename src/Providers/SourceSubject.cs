using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Providers;

/// <summary>
/// What a provider saw: the actor, the executable it runs, the command it was started as and the
/// group it belongs to.
/// </summary>
public sealed record SourceSubject
{
    public required Guid Actor { get; init; }
    public required ExecutionSubject Execution { get; init; }
    public string? Command { get; init; }
    public SourceGroup? Group { get; init; }
}

/// <summary>
/// The group an actor's activity is summarized under, and the packaged application behind it.
/// </summary>
public sealed record SourceGroup
{
    public required string Id { get; init; }
    public PackagingSubject? Packaging { get; init; }
}
