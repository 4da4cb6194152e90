namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// Where and how the agent reports.
/// </summary>
public sealed record ReportingSettings
{
    /// <summary>The address of the monitoring service.</summary>
    public required string Url { get; init; }

    /// <summary>The name of the format: Public or Internal.</summary>
    public string Format { get; init; } = "Public";

    /// <summary>The time between two reports.</summary>
    public TimeSpan Interval { get; init; } = TimeSpan.FromHours(1);

    /// <summary>If <c>true</c>, the activity of actors without a window is reported too.</summary>
    public bool Workers { get; init; }

    /// <summary>If <c>true</c>, every actor is reported under a new id.</summary>
    public bool Anonymous { get; init; }
}
