namespace Valnovan.Monitoring.Agent.IO;

public static class PathExtensions
{
    /// <summary>
    /// One canonical form of a path, used as a key: full, without a trailing separator, and in
    /// lower case on Windows, whose file names ignore case.
    /// </summary>
    public static string Normalize(string path)
    {
        var full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
        return OperatingSystem.IsWindows() ? full.ToLowerInvariant() : full;
    }

    /// <summary>
    /// Expands environment variables, makes the path full and follows a link to its final target;
    /// null when no such file exists.
    /// </summary>
    public static string? TryResolve(string file)
    {
        var path = Path.GetFullPath(Environment.ExpandEnvironmentVariables(file));
        if (!File.Exists(path)) return null;

        return File.ResolveLinkTarget(path, returnFinalTarget: true)?.FullName ?? path;
    }
}
