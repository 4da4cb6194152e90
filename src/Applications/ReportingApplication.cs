/*
 * Runs the report loop. It first restores the last snapshot, the format's reference and any unsent
 * activity from per-key JSON files, then starts process polling that fills an ActivitySession. On
 * each pass it builds a new ReferentialReport and hands the previous snapshot, the new snapshot
 * and the activity to the chosen format handler. A success advances previous and clears the saved
 * activity. A failure keeps the activity in unsent, so the next pass joins it with newer activity,
 * and waits before retrying. The finally block saves whatever is still unsent and waits for
 * polling to end.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Providers;
using Valnovan.Monitoring.Agent.Services;
using Valnovan.Monitoring.Agent.Services.Endpoints;

namespace Valnovan.Monitoring.Agent.Applications;

/// <summary>
/// Reports the device's inventory and activity to the monitoring service at start and then every
/// interval, until it is stopped. What was not accepted is kept for the next report, across restarts
/// too.
/// </summary>
public class ReportingApplication() : AgentApplication("Reporting")
{
    public required AuthenticationSettings Authentication { get; init; }
    public required ReportingSettings Settings { get; init; }

    protected override async ValueTask ExecuteInstance(CancellationToken cancellationToken = default)
    {
        var types = JsonTypes.Parse;
        // The state of reporting is kept under the agent's root, a file per key.
        var persistence = new PersistenceManager<string>(TryParseKey, key => $"{key}.json") { Location = Path.Join(PersistenceManager.Root, "Reporting") };

        // The client is disposed only after the finally block below has run, because the using
        // scope encloses the whole try statement.
        using var endpoint = new HttpEndpointClient(Settings.Url, ITokenSource.CreateUser(Authentication));
        var resolver = ILogoResolver.Create();
        // This is null on a first run. It is handed to the format, whose Reference is saved back
        // after each success.
        var reference = persistence.TryLoad("reference", types.ProcessInformation);
        var handler = Settings.Format.Equals("Internal", StringComparison.OrdinalIgnoreCase)
            ? InternalFormat.Create(endpoint, resolver, Settings, reference)
            : PublicFormat.Create(endpoint, resolver, Settings, reference);

        // With no saved snapshot the base is an empty one, so the first report carries all current
        // content against it.
        var previous = persistence.TryLoad("referential", types.ReferentialReport) ?? new();
        var seed = persistence.TryLoad("activity", types.ActivityState);
        // Activity saved by an interrupted run seeds the session, so that activity is reported
        // rather than lost.
        var session = seed is null ? new ActivitySession() : ActivitySession.Load(seed);
        // This is null off Windows, and its only use below is behind the same OperatingSystem
        // check.
        var referential = OperatingSystem.IsWindows() ? new ReferentialProvider() : null;
        // Polling is started but not awaited, so it runs alongside the loop until the token is
        // cancelled, and the finally block waits for it.
        var polling = new ProcessProvider(session, referential).Run(cancellationToken);

        Log.Info($"Reporting to {Settings.Url} in the {Settings.Format} format every {Settings.Interval}; last report {persistence.TryLoad("timestamp", types.Timestamp)?.ToString() ?? "never"}.");

        ActivityState? unsent = null;
        try
        {
            // The loop is left only by an exception, such as the cancellation thrown from a delay
            // or from the report.
            while (true)
            {
                var state = Join(unsent, session.Save(Settings.Anonymous));
                // Off Windows the snapshot is built only from the distinct executables that the
                // activity entries ran, with no packages.
                var next = OperatingSystem.IsWindows()
                    ? referential!.CreateReport(state.CreateReport(workers: true))
                    : ReferentialReport.FromInstances(ExecutableInstance.FromFiles(state.Entries.SelectMany(e => e.Acquisition.Execution).Select(e => e.Executable).Distinct()), []);

                try
                {
                    await handler.Report(previous, next, state, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    Log.Error("The report was not accepted; its activity and the previous snapshot are kept for the next one.", exception);
                    // The failed state is kept whole and previous stays unchanged, so the next
                    // diff still starts from the last accepted snapshot.
                    unsent = state;
                    persistence.TrySave("activity", types.ActivityState, state);
                    // On Windows the wait is handed to NetworkMonitor together with the interval,
                    // while elsewhere it is a plain delay of one interval.
                    if (OperatingSystem.IsWindows()) await NetworkMonitor.WaitForNextInternetAvailability(Settings.Interval, cancellationToken).ConfigureAwait(false);
                    else await Task.Delay(Settings.Interval, cancellationToken).ConfigureAwait(false);
                    continue;
                }

                // After a success the new snapshot becomes the base of the next diff. The saved
                // activity is then overwritten and the format's updated reference is stored.
                unsent = null;
                previous = next;
                persistence.TrySave("referential", types.ReferentialReport, next);
                persistence.TrySave("activity", types.ActivityState, null!);
                persistence.TrySave("timestamp", types.Timestamp, DateTimeOffset.Now);
                persistence.TrySave("reference", types.ProcessInformation, handler.Reference!);

                await Task.Delay(Settings.Interval, cancellationToken).ConfigureAwait(false);
            }
        }
        finally
        {
            // A stop keeps what was not reported for the next start.
            persistence.TrySave("activity", types.ActivityState, Join(unsent, session.Save(Settings.Anonymous)));
            // The empty continuation waits for polling to end but absorbs its fault or
            // cancellation, so the finally block does not throw a second exception.
            await polling.ContinueWith(static _ => { }, TaskScheduler.Default).ConfigureAwait(false);
        }
    }

    /// <summary>The state not yet reported joined with the newer one.</summary>
    private static ActivityState Join(ActivityState? unsent, ActivityState state) => unsent is null ? state : new()
    {
        Entries = unsent.Entries.Concat(state.Entries).ToList().AsRecord(),
        Pauses = unsent.Pauses.Concat(state.Pauses)
            .GroupBy(e => e.Key, e => e.Value)
            .ToDictionary(g => g.Key, g => g.SelectMany(m => m).ToList())
            .AsRecord(),
    };

    /// <summary>
    /// This maps file names to keys for the persistence manager. For example, reference.json gives
    /// the key reference and true, while reference.txt still sets the key reference but returns
    /// false.
    /// </summary>
    private static bool TryParseKey(string text, out string key)
    {
        key = Path.GetFileNameWithoutExtension(text);
        return text.EndsWith(".json", StringComparison.Ordinal);
    }
}
