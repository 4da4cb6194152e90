namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// One actor, such as a process, and the group its activity is summarized under.
/// </summary>
public sealed record ActivityActor
{
    public required Guid Id { get; init; }
    public required string Group { get; init; }
}

/// <summary>
/// How an actor was observed: with a main window, or working without one.
/// </summary>
public enum ActivityObservation
{
    Window,
    Worker,
}

/// <summary>
/// What pauses the activity of every actor; nothing in the agent records a pause yet.
/// </summary>
public enum ActivityPauser
{
}
