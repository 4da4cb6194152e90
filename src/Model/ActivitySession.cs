/*
 * Accumulates activity intervals per actor and pause intervals per pauser, and converts them to
 * and from an ActivityState snapshot. Both Record overloads and Save take the same lock, so
 * recording and saving never overlap; Load builds a fresh session from a snapshot.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Providers;

namespace Valnovan.Monitoring.Agent.Model;

public class ActivitySession
{
    public Dictionary<ActivityActor, ActivityAcquisition<ActivityTrack>> Acquisitions { get; set; } = [];
    public Dictionary<ActivityPauser, ActivityTrack> Pauses { get; set; } = [];

    private readonly Lock @lock = new();

    public void Record(SourceSubject subject, ActivityObservation observation, bool active)
    {
        using var _ = @lock.EnterScope();
        // Without a group, the execution's Executable stands in as the actor's Group.
        var actor = new ActivityActor { Id = subject.Actor, Group = subject.Group?.Id ?? subject.Execution.Executable };
        if (!Acquisitions.TryGetValue(actor, out var acquisition)) Acquisitions[actor] = acquisition = new();
        acquisition.Record(subject.Execution, subject.Command, subject.Group?.Packaging, observation, active);
    }

    public void Record(ActivityPauser pauser, bool paused)
    {
        using var _ = @lock.EnterScope();
        if (!Pauses.TryGetValue(pauser, out var track)) Pauses[pauser] = track = new();
        // Repeated flags are harmless: Begin keeps an already open start, and Complete ignores a
        // track with nothing open.
        if (paused) track.Begin();
        else track.Complete();
    }

    public ActivityState Save(bool anonymous)
    {
        using var _ = @lock.EnterScope();
        // When anonymous, each entry gets a fresh random id in place of the actor's, so the same
        // actor differs across saves and Load cannot merge them.
        var acquisitions = Acquisitions.Transfer(
            (actor, acquisition) => new ActivityEntry<ActivityActor, ActivityAcquisition<List<ActivityMeasure>>>
            {
                Actor = anonymous ? new() { Id = Guid.NewGuid(), Group = actor.Group } : actor,
                Acquisition = acquisition.Collect()
            },
            acquisition => acquisition.Tracks.Count == 0);
        // Track Collect closes an open pause at now and reopens it at the same instant, so a
        // running pause continues in this session.
        var pauses = Pauses.Transfer(t => t.Collect(), t => !t.Current.HasValue);
        return new ActivityState
        {
            Entries = acquisitions.AsRecord(),
            Pauses = pauses.AsRecord()
        };
    }

    /// <summary>
    /// Entries with equal actors and observations merge: their measures are appended and the
    /// command, execution and packaging sets are unioned.
    /// </summary>
    public static ActivitySession Load(ActivityState state)
    {
        var activity = new ActivitySession();
        foreach (var entry in state.Entries)
        {
            if (!activity.Acquisitions.TryGetValue(entry.Actor, out var acquisition))
                activity.Acquisitions[entry.Actor] = acquisition = new();
            foreach (var (observation, measures) in entry.Acquisition.Tracks)
            {
                if (!acquisition.Tracks.TryGetValue(observation, out var track))
                    acquisition.Tracks[observation] = track = new();
                track.Measures.AddRange(measures);
            }
            acquisition.Commands.UnionWith(entry.Acquisition.Commands);
            acquisition.Execution.UnionWith(entry.Acquisition.Execution);
            acquisition.Packaging.UnionWith(entry.Acquisition.Packaging);
        }
        foreach (var (pauser, measures) in state.Pauses)
            activity.Pauses[pauser] = new() { Measures = measures };
        return activity;
    }
}
