/*
 * Chooses, once at type initialization, the directory under which the agent keeps its state.
 */
namespace Valnovan.Monitoring.Agent;

public static class PersistenceManager
{
    /// <summary>
    /// Gets the root path used for all state storage
    /// </summary>
    public static string Root { get; } = Resolve();

    private static string Resolve()
    {
        // Privileged processes on macOS use a fixed system-wide location instead of a per-user
        // folder.
        if (OperatingSystem.IsMacOS() && Environment.IsPrivilegedProcess)
        {
            return "/Library/Application Support/Valnovan/Agent";
        }

        string dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // An unrooted per-user folder falls back to the machine-wide data folder.
        if (!Path.IsPathRooted(dataDirectory))
        {
            dataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        }

        return Path.Join(dataDirectory, "Valnovan", "Agent");
    }
}
