namespace Valnovan.Monitoring.Agent.Reflection;

/// <summary>
/// Who made a report: the agent's version, the machine and the user it ran as.
/// </summary>
public sealed record ProcessInformation
{
    public required string Version { get; init; }
    public required string Machine { get; init; }
    public required string User { get; init; }

    public static ProcessInformation Current { get; } = new()
    {
        Version = ApplicationVersion.Current,
        Machine = Environment.MachineName,
        User = Environment.UserName,
    };
}
