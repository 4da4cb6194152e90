/*
 * Tests the activity model end to end: a single track opening, closing and being split at a
 * collection time; a session saving, dropping ended actors and reloading; the union of spans with
 * exclusions; and building a report from saved state. Every span is built as whole minutes after
 * the fixed instant T0, so the expected values can be checked by hand.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Providers;

namespace Valnovan.Monitoring.Agent.Tests;

public class ActivityTests
{
    private static readonly DateTimeOffset T0 = new(2026, 1, 1, 10, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Builds a span from minute offsets after T0; for example Span(20, 30) runs from T0 + 20 min
    /// to T0 + 30 min.
    /// </summary>
    private static ActivityMeasure Span(int startMinutes, int endMinutes) => new(T0.AddMinutes(startMinutes), T0.AddMinutes(endMinutes));

    /// <summary>
    /// Each call gives a fresh actor Guid, so two subjects with the same executable still count as
    /// separate actors.
    /// </summary>
    private static SourceSubject Subject(string executable) => new()
    {
        Actor = Guid.NewGuid(),
        Execution = new ExecutionSubject { Executable = executable, Program = "1" },
    };

    [Fact]
    public void TrackOpensClosesAndSplitsAtCollect()
    {
        var track = new ActivityTrack();
        // Begin returns true only when it opens the track; a second Begin while the track is open
        // is refused with false. Complete works the same way for closing.
        Assert.True(track.Begin(T0));
        Assert.False(track.Begin(T0.AddMinutes(1)));
        Assert.True(track.Complete(T0.AddMinutes(5)));
        Assert.False(track.Complete(T0.AddMinutes(6)));

        // Less than a second rounds to no span and is dropped.
        track.Record(true, T0.AddMinutes(10));
        // The 400 ms between this open and close rounds to an empty span, so only two spans remain
        // below.
        track.Record(false, T0.AddMinutes(10).AddMilliseconds(400));

        track.Begin(T0.AddMinutes(20));
        // Collect closes the span opened at minute 20 at the cut time and hands back every
        // finished span. It then leaves the track open from that same instant, with Current at
        // minute 30, and its Measures list emptied.
        var measures = track.Collect(T0.AddMinutes(30));

        Assert.Equal([Span(0, 5), Span(20, 30)], measures);
        Assert.Equal(T0.AddMinutes(30), track.Current);
        Assert.Empty(track.Measures);
    }

    [Fact]
    public void SessionSavesSplitsAndDropsClosedActorsAndLoadsTheState()
    {
        var session = new ActivitySession();
        var running = Subject("/bin/running");
        var ended = Subject("/bin/ended");
        session.Record(running, ActivityObservation.Window, true);
        session.Record(ended, ActivityObservation.Worker, true);
        // Moves every open track's start ten minutes back, so the spans closed and split below
        // last long enough to survive rounding.
        session.Acquisitions.Values.SelectMany(a => a.Tracks.Values).ToList().ForEach(t => t.Current = DateTimeOffset.UtcNow.AddMinutes(-10));
        session.Record(ended, ActivityObservation.Worker, false);

        // Save cuts each open track at the current time. The running actor gives one split span
        // and the ended actor gives its closed span, so each entry has exactly one track with one
        // measure.
        var state = session.Save(anonymous: false);

        Assert.Equal(2, state.Entries.Count);
        Assert.All(state.Entries, e => Assert.Single(Assert.Single(e.Acquisition.Tracks).Value));
        // The running actor stays open after the split; the ended one is gone.
        var remaining = Assert.Single(session.Acquisitions);
        Assert.Equal(running.Actor, remaining.Key.Id);
        Assert.NotNull(remaining.Value.Tracks[ActivityObservation.Window].Current);

        // After the first save only the running actor is left. The anonymous save swaps its Guid
        // for another id but keeps the executable path as the group.
        var anonymous = session.Save(anonymous: true);
        Assert.NotEqual(running.Actor, Assert.Single(anonymous.Entries).Actor.Id);
        Assert.Equal("/bin/running", Assert.Single(anonymous.Entries).Actor.Group);

        // The loaded session reports the same closed spans and actors when saved again, but holds
        // no open acquisitions.
        var loaded = ActivitySession.Load(state);
        var reloaded = loaded.Save(anonymous: false);
        Assert.Equal(state.Entries.Select(e => e.Actor), reloaded.Entries.Select(e => e.Actor));
        Assert.Equal(state.Entries.SelectMany(e => e.Acquisition.Tracks.Values.SelectMany(m => m)), reloaded.Entries.SelectMany(e => e.Acquisition.Tracks.Values.SelectMany(m => m)));
        Assert.Empty(loaded.Acquisitions);
    }

    [Fact]
    public void UnionMergesOverlapsAndCutsOutExclusions()
    {
        // The spans are merged after sorting: 0–15 and 10–20 overlap and become 0–20, and 30–40
        // stays apart.
        Assert.Equal([Span(0, 20), Span(30, 40)], ActivityMeasure.Union([Span(10, 20), Span(30, 40), Span(0, 15)]));
        // The exclusions cut spans apart: 5–8 splits 0–10 into 0–5 and 8–10, and 35–50 trims 30–40
        // to 30–35.
        Assert.Equal([Span(0, 5), Span(8, 10), Span(30, 35)], ActivityMeasure.Union([Span(0, 10), Span(30, 40)], [Span(5, 8), Span(35, 50)]));
    }

    [Fact]
    public void ReportMergesSectionsCutsPausesAndLeavesOutWorkersUnlessAsked()
    {
        // Builds one saved entry with a new actor in the given group and a single track holding
        // the given spans. Its execution set names the group as the executable.
        ActivityEntry<ActivityActor, ActivityAcquisition<List<ActivityMeasure>>> Entry(string group, ActivityObservation observation, params ActivityMeasure[] measures) => new()
        {
            Actor = new() { Id = Guid.NewGuid(), Group = group },
            Acquisition = new()
            {
                Tracks = new Dictionary<ActivityObservation, List<ActivityMeasure>> { [observation] = [.. measures] }.AsRecord(),
                Execution = new HashSet<ExecutionSubject> { new() { Executable = group, Program = "1" } }.AsRecord(),
            },
        };
        // Two /app window actors have the spans 0–10, 5–20 and 40–50. One /daemon worker actor
        // covers 0–60, and a single pause covers 15–45.
        var state = new ActivityState
        {
            Entries = new List<ActivityEntry<ActivityActor, ActivityAcquisition<List<ActivityMeasure>>>>
            {
                Entry("/app", ActivityObservation.Window, Span(0, 10)),
                Entry("/app", ActivityObservation.Window, Span(5, 20), Span(40, 50)),
                Entry("/daemon", ActivityObservation.Worker, Span(0, 60)),
            }.AsRecord(),
            Pauses = new Dictionary<ActivityPauser, List<ActivityMeasure>> { [default] = [Span(15, 45)] }.AsRecord(),
        };

        // Worked numbers: the /app union is 0–20 and 40–50, and cutting out the 15–45 pause leaves
        // 0–15 and 45–50. That gives 15 + 5 = 20 minutes in two sections, from two actors. Without
        // workers: true, the /daemon group does not appear, so there is a single summary.
        var report = state.CreateReport();
        var aggregate = Assert.Single(report.Summaries).Value.Aggregates[ActivityObservation.Window];
        Assert.Equal(2u, aggregate.Sections);
        Assert.Equal(2u, aggregate.Actors);
        Assert.Equal(TimeSpan.FromMinutes(20), aggregate.Extent);
        Assert.Equal(T0, aggregate.Earliest);
        Assert.Equal(T0.AddMinutes(50), aggregate.Latest);

        // With workers included, the /daemon span 0–60 minus the 15–45 pause leaves 15 + 15 = 30
        // minutes. The execution filter rejects /app, so its summary lists no execution.
        var workers = state.CreateReport(workers: true, execution: e => e.Executable != "/app");
        Assert.Equal(TimeSpan.FromMinutes(30), workers.Summaries["/daemon"].Aggregates[ActivityObservation.Worker].Extent);
        Assert.Empty(workers.Summaries["/app"].Execution);
    }
}
