using System.Reflection;

namespace Valnovan.Monitoring.Agent.Reflection;

/// <summary>
/// The agent's own version, taken from the generated assembly metadata.
/// </summary>
public static class ApplicationVersion
{
    /// <summary>
    /// The major.minor.patch of the running agent, or an empty string if the assembly
    /// carries no version.
    /// </summary>
    public static string Current { get; } = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? string.Empty;
}
