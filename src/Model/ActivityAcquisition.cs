using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// What one actor was seen doing: a track (or its measures) per observation, and the commands,
/// executions and packaged applications it ran as.
/// </summary>
public sealed record ActivityAcquisition<T>
{
    public RecordDictionary<ActivityObservation, T> Tracks { get; init; } = new();
    public RecordSet<string> Commands { get; init; } = new();
    public RecordSet<ExecutionSubject> Execution { get; init; } = new();
    public RecordSet<PackagingSubject> Packaging { get; init; } = new();
}

public static class ActivityAcquisition
{
    /// <summary>
    /// Notes the subjects and opens or closes the observation's track.
    /// </summary>
    public static void Record(this ActivityAcquisition<ActivityTrack> acquisition, ExecutionSubject execution, string? command, PackagingSubject? packaging, ActivityObservation observation, bool active)
    {
        acquisition.Execution.Add(execution);
        if (command is not null) acquisition.Commands.Add(command);
        if (packaging is not null) acquisition.Packaging.Add(packaging);

        if (!acquisition.Tracks.TryGetValue(observation, out var track)) acquisition.Tracks[observation] = track = new();
        track.Record(active);
    }

    /// <summary>
    /// Hands over the measures of every track, splitting open ones at this instant, and drops the
    /// tracks that are closed.
    /// </summary>
    public static ActivityAcquisition<List<ActivityMeasure>> Collect(this ActivityAcquisition<ActivityTrack> acquisition)
    {
        var tracks = acquisition.Tracks.Transfer(t => t.Collect(), t => !t.Current.HasValue);

        return new()
        {
            Tracks = tracks.AsRecord(),
            Commands = acquisition.Commands.AsRecord(),
            Execution = acquisition.Execution.AsRecord(),
            Packaging = acquisition.Packaging.AsRecord(),
        };
    }
}
