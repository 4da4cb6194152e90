using System.Text.Json.Serialization;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// A span of activity, its bounds rounded by ActivityTrack.GetTime.
/// </summary>
public sealed record ActivityMeasure
{
    public DateTimeOffset Start { get; }
    public DateTimeOffset End { get; }

    public ActivityMeasure(DateTimeOffset start, DateTimeOffset end)
    {
        Start = ActivityTrack.GetTime(start);
        End = ActivityTrack.GetTime(end);
    }

    /// <summary>
    /// Short when rounding leaves no span, as for a measure of less than a second.
    /// </summary>
    [JsonIgnore]
    public bool IsShort => End <= Start;

    /// <summary>
    /// Sorts the measures and merges the ones that overlap or touch into one span.
    /// </summary>
    public static List<ActivityMeasure> Union(IEnumerable<ActivityMeasure> measures)
    {
        var result = new List<ActivityMeasure>();

        foreach (var measure in measures.OrderBy(m => m.Start))
        {
            if (result.Count > 0 && measure.Start <= result[^1].End)
            {
                if (measure.End > result[^1].End) result[^1] = new(result[^1].Start, measure.End);
            }
            else
            {
                result.Add(measure);
            }
        }

        return result;
    }

    /// <summary>
    /// The union of the measures with the union of the excluded spans cut out; a span that an
    /// exclusion falls inside is split in two.
    /// </summary>
    public static List<ActivityMeasure> Union(IEnumerable<ActivityMeasure> measures, IEnumerable<ActivityMeasure> excluded)
    {
        var cuts = Union(excluded);
        var result = new List<ActivityMeasure>();

        foreach (var measure in Union(measures))
        {
            var start = measure.Start;

            foreach (var cut in cuts)
            {
                if (cut.End <= start || cut.Start >= measure.End) continue;
                if (cut.Start > start) result.Add(new(start, cut.Start));
                start = cut.End;
            }

            if (start < measure.End) result.Add(new(start, measure.End));
        }

        return result;
    }
}
