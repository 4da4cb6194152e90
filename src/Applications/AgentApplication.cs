namespace Valnovan.Monitoring.Agent.Applications;

/// <summary>
/// The base of the agent's applications: it opens the log under the application's name, runs the
/// instance and turns its end into an exit code.
/// </summary>
public abstract class AgentApplication
{
    protected AgentApplication(string application, bool enableAuditLog = true, bool elevation = true)
    {
        Application = application;
        EnableAuditLog = enableAuditLog;
        Elevation = elevation;
    }

    /// <summary>The name of the application, and of its log.</summary>
    public string Application { get; }

    /// <summary>Whether the application keeps an audit log.</summary>
    public bool EnableAuditLog { get; }

    /// <summary>Whether the application runs elevated.</summary>
    public bool Elevation { get; }

    protected abstract ValueTask ExecuteInstance(CancellationToken cancellationToken = default);

    /// <summary>
    /// Runs the application until it ends or is cancelled; a failure is logged and gives exit code 1.
    /// </summary>
    public async Task<int> Execute(CancellationToken cancellationToken = default)
    {
        Log.Open(Application);

        try
        {
            await ExecuteInstance(cancellationToken).ConfigureAwait(false);
            Log.Info($"{Application} stopped.");
            return 0;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            Log.Info($"{Application} stopped on request.");
            return 0;
        }
        catch (Exception exception)
        {
            Log.Error($"{Application} failed.", exception);
            return 1;
        }
    }
}
