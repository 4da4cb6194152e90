using System.Diagnostics;
using Valnovan.Monitoring.Agent.IO;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Providers;

/// <summary>
/// Polls the running processes: each is an actor, its executable the subject. Its activity is
/// recorded as open while it runs and closed when it ends, observed as a window when it has a main
/// window and as a worker otherwise.
/// </summary>
public class ProcessProvider
{
    private readonly ActivitySession session;
    private readonly ReferentialProvider? referential;

    /// <summary>The processes seen, by id and start; null for one whose executable cannot be read.</summary>
    private readonly Dictionary<(int Id, DateTime Start), (SourceSubject Subject, ActivityObservation Observation)?> running = [];

    public ProcessProvider(ActivitySession session, ReferentialProvider? referential = null)
    {
        this.session = session;
        this.referential = referential;
    }

    /// <summary>The time between two polls.</summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(5);

    /// <summary>Polls at once, then every interval until cancelled.</summary>
    public async Task Run(CancellationToken cancellationToken = default)
    {
        using var timer = new PeriodicTimer(Interval);
        do Poll();
        while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false));
    }

    private void Poll()
    {
        var seen = new HashSet<(int, DateTime)>();

        foreach (var process in Process.GetProcesses())
        {
            using (process)
            {
                try
                {
                    var key = (process.Id, process.StartTime);
                    seen.Add(key);
                    if (!running.ContainsKey(key)) running[key] = TryRecord(process);
                }
                catch
                {
                    // A process that ended meanwhile, or whose start cannot be read, is passed over.
                }
            }
        }

        foreach (var (key, entry) in running.Where(e => !seen.Contains(e.Key)).ToList())
        {
            running.Remove(key);
            if (entry is var (subject, observation)) session.Record(subject, observation, false);
        }
    }

    private (SourceSubject, ActivityObservation)? TryRecord(Process process)
    {
        try
        {
            if (process.MainModule?.FileName is not string file || PathExtensions.TryResolve(file) is not string path) return null;

            var subject = new SourceSubject
            {
                Actor = Guid.NewGuid(),
                Execution = new ExecutionSubject
                {
                    Executable = PathExtensions.Normalize(path),
                    Program = ExecutionSubject.GetProgram((ulong)new FileInfo(path).Length),
                },
            };
            var observation = process.MainWindowHandle != 0 ? ActivityObservation.Window : ActivityObservation.Worker;

            session.Record(subject, observation, true);
            if (OperatingSystem.IsWindows()) referential?.LoadInstances(subject);
            return (subject, observation);
        }
        catch
        {
            // A process whose executable cannot be read, such as one of another user, is not an actor.
            return null;
        }
    }
}
