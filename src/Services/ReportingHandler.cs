using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Reflection;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// Sends one report at a time in a format, and uploads the logos the service asks for.
/// </summary>
public interface IReportingHandler
{
    /// <summary>The agent that made the previous snapshot the service holds; null when none.</summary>
    ProcessInformation? Reference { get; }

    /// <summary>
    /// Reports what changed from previous to next and the activity of the state. It throws when the
    /// service does not accept the report.
    /// </summary>
    ValueTask Report(ReferentialReport previous, ReferentialReport next, ActivityState state, CancellationToken cancellationToken = default);
}

public class ReportingHandler<T> : IReportingHandler
{
    private readonly ReportingFormat<T> format;
    private readonly IEndpointClient endpoint;
    private readonly ILogoResolver resolver;

    public ReportingHandler(ReportingFormat<T> format, IEndpointClient endpoint, ILogoResolver resolver, ProcessInformation? reference)
    {
        this.format = format;
        this.endpoint = endpoint;
        this.resolver = resolver;
        Reference = reference;
    }

    public required ReportingSettings Settings { get; init; }

    public ProcessInformation? Reference { get; private set; }

    public async ValueTask Report(ReferentialReport previous, ReferentialReport next, ActivityState state, CancellationToken cancellationToken = default)
    {
        // A snapshot made by another agent, or by none, is no baseline the service shares with this
        // one, so the report is full.
        if (Reference != ProcessInformation.Current) previous = new();

        // Activity is kept only for what the referential of the report defines.
        var message = new ReportMessage<T>
        {
            Referential = format.CreateReport(previous, next),
            Activities = state.CreateReport(
                Settings.Workers,
                e => next.Execution.Executables.TryGetValue(e.Executable, out var executable) && executable.Programs.ContainsKey(e.Program),
                p => next.Packaging.IsApplicationDefined(p.Family, p.Application) && next.Packaging.IsPackageDefined(p.Family, p.Package)),
        };

        ReportInformation information;
        if (format.TryFormatNode(message) is { } formatted)
        {
            information = formatted.informationFactory(await endpoint.SendReport(format.Name, formatted.node, cancellationToken).ConfigureAwait(false));
        }
        else
        {
            var types = JsonTypes.Format(true);
            var info = (JsonTypeInfo<ReportMessage<T>>)types.Node.Options.GetTypeInfo(typeof(ReportMessage<T>));
            var reply = await endpoint.SendReport(format.Name, JsonSerializer.SerializeToNode(message, info)!, cancellationToken).ConfigureAwait(false);
            information = reply.Deserialize(JsonTypes.Parse.Information) ?? new();
        }

        Reference = ProcessInformation.Current;
        Log.Info($"Report accepted in the {format.Name} format; {information.Logos.Count} logos requested.");

        foreach (var logo in information.Logos)
        {
            try
            {
                using var content = await logo.TryResolve(resolver, cancellationToken).ConfigureAwait(false);
                if (content is null)
                {
                    Log.Warn($"No logo found for {JsonSerializer.Serialize(logo, JsonTypes.Format(true).Node.Options)}; skipped.");
                    continue;
                }
                await endpoint.UploadLogo(content, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                Log.Warn($"The logo {logo.GetType().Name} could not be resolved or uploaded: {exception.Message}");
            }
        }
    }
}
