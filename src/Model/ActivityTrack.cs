/*
 * Records one kind of activity as a list of closed intervals plus at most one open start time,
 * with Collect draining the closed intervals while keeping an open one running.
 */
namespace Valnovan.Monitoring.Agent.Model;

public class ActivityTrack
{
    public DateTimeOffset? Current { get; set; }
    public List<ActivityMeasure> Measures { get; set; } = [];

    /// <summary>
    /// Rounds a timestamp to the nearest multiple of two seconds, keeping its offset.
    /// </summary>
    public static DateTimeOffset GetTime(DateTimeOffset time)
    {
        const int scale = 2; // low res
        var step = TimeSpan.TicksPerSecond * scale;
        var half = step / 2;
        // Example: a time 3.5 s past an even second becomes 4.5 s after adding the 1 s half-step,
        // then truncates to 4 s; exactly 1 s past rounds up to 2 s.
        return new DateTimeOffset((time.Ticks + half) / step * step, time.Offset);
    }

    public bool Begin(DateTimeOffset? time = null)
    {
        if (Current != null) return false;
        Current = time ?? DateTimeOffset.UtcNow;
        return true;
    }

    public bool Complete(DateTimeOffset? time = null)
    {
        if (Current is not { } begin) return false;
        var end = time ?? DateTimeOffset.UtcNow;
        // Endpoints are swapped if the end precedes the start, and short measures are dropped, but
        // the track closes either way.
        var measure = begin <= end ? new(begin, end) : new ActivityMeasure(end, begin);
        if (!measure.IsShort) Measures.Add(measure);
        Current = null;
        return true;
    }

    public void Record(bool active, DateTimeOffset? time = null)
    {
        if (active) Begin(time);
        else Complete(time);
    }

    public List<ActivityMeasure> Collect(DateTimeOffset? time = null)
    {
        var split = time ?? DateTimeOffset.UtcNow;
        if (Complete(split)) Begin(split); // preserve activity at the split
        var measures = Measures;
        Measures = [];
        return measures;
    }
}
