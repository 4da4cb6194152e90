/*
 * Each Info, Warn or Error message is echoed unchanged to the console and then appended as one
 * line to a file per journal name and local day under Directory. That line carries a timestamp,
 * the level, the journal name and the process id, and has its colour escape sequences stripped.
 * Trace reaches the console only. A lock serialises the file writes and changes of name. The first
 * write of each local day creates the directory and prunes old files. Until Open is called, lines
 * are filed under "Agent".
 */
using System.IO;
using System.Text.RegularExpressions;

namespace Valnovan.Monitoring.Agent;

/// <summary>Mirrors what each process writes to the console into a daily file in <c>Logs</c>.</summary>
public static partial class Log
{
    /// <summary>
    /// Prune deletes any log file whose last write is more than 30 days before the current UTC
    /// time.
    /// </summary>
    private const int RetentionDays = 30;

    private static readonly Lock @lock = new();

    private static string name = "Agent";
    /// <summary>
    /// This is null until the first write, so that write always creates the directory and prunes.
    /// After that, both happen once per change of local date.
    /// </summary>
    private static DateOnly? day;

    /// <summary>The directory the log files are kept in.</summary>
    public static string Directory => Path.Join(PersistenceManager.Root, "Logs");

    /// <summary>Opens the journal under the given name.</summary>
    /// <param name="application">The journal's name.</param>
    public static void Open(string application)
    {
        using (@lock.EnterScope())
        {
            name = application;
        }

        // The banner is written after the name is set, so it opens the new name's file rather than
        // the previous one.
        Info($"--- {application} {Reflection.ApplicationVersion.Current} starting: pid {Environment.ProcessId}, {Environment.UserName}@{Environment.MachineName}, {System.Runtime.InteropServices.RuntimeInformation.OSDescription} {System.Runtime.InteropServices.RuntimeInformation.OSArchitecture} ---");
    }

    public static void Info(string message) => Write("INFO ", message);

    public static void Trace(string message) => Console.WriteLine(message);

    public static void Warn(string message) => Write("WARN ", message);

    /// <summary>
    /// The exception's ToString, which includes its type, message and stack trace, goes on the line
    /// after the message.
    /// </summary>
    public static void Error(string message, Exception? exception = null) => Write("ERROR", exception is null ? message : $"{message}{Environment.NewLine}{exception}");

    private static void Write(string level, string message)
    {
        var now = DateTimeOffset.Now;

        // This happens outside the lock, so the console output of concurrent threads may be
        // ordered differently from the file.
        Console.WriteLine(message);

        // Colours removes sequences such as ESC "[31m" and ESC "[0m", so a red "failed" is stored
        // as plain "failed".
        var line = $"{now:yyyy-MM-dd HH:mm:ss.fff zzz}  {level}  {name}[{Environment.ProcessId}]  {Colours().Replace(message, string.Empty)}";

        using (@lock.EnterScope())
        {
            try
            {
                // The file date comes from the same timestamp as the line, so a line stamped just
                // after local midnight opens the new day's file.
                var today = DateOnly.FromDateTime(now.LocalDateTime);
                if (day != today)
                {
                    System.IO.Directory.CreateDirectory(Directory);
                    Prune();
                    // The day is recorded only after CreateDirectory and Prune succeed. If either
                    // throws, the catch skips this line and the next write tries both again.
                    day = today;
                }

                // Shared for reading: a viewer may be following today's file while this process is still writing it.
                using var stream = new FileStream(Path.Join(Directory, $"{name}-{today:yyyy-MM-dd}.log"), FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                // The stream and writer are disposed on every call, which flushes the line; no
                // file handle is held between messages.
                using var writer = new StreamWriter(stream);
                writer.WriteLine(line);
            }
            catch
            {
                // A log that cannot be written may not bring anything down.
            }
        }
    }

    /// <summary>
    /// Age is judged by last write time, not by the date in the file name. Every .log file in the
    /// directory is considered, whatever journal it belongs to.
    /// </summary>
    private static void Prune()
    {
        var oldest = DateTime.UtcNow.AddDays(-1 * RetentionDays);

        foreach (var file in System.IO.Directory.EnumerateFiles(Directory, "*.log"))
        {
            try
            {
                if (File.GetLastWriteTimeUtc(file) < oldest)
                {
                    File.Delete(file);
                }
            }
            catch
            {
                // A file that cannot be deleted is left for a later pass.
            }
        }
    }

    [GeneratedRegex(@"\x1b\[[0-9;]*m")]
    private static partial Regex Colours();
}
