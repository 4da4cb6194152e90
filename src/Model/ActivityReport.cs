/*
 * Records one period's activity per actor group. Each summary collects the commands, the execution
 * and packaging subjects seen, and an aggregate per observation. All collections start empty
 * rather than null.
 */
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// The activity of a period, summarized by actor group.
/// </summary>
public sealed record ActivityReport
{
    public RecordDictionary<string, ActivitySummary> Summaries { get; init; } = new();
}

public sealed record ActivitySummary
{
    public RecordSet<string> Commands { get; init; } = new();
    public RecordSet<ExecutionSubject> Execution { get; init; } = new();
    public RecordSet<PackagingSubject> Packaging { get; init; } = new();
    public RecordDictionary<ActivityObservation, ActivityAggregate> Aggregates { get; init; } = new();
}
