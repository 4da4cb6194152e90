using System.Text.Json.Nodes;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// The monitoring service as the reporting handler talks to it.
/// </summary>
public interface IEndpointClient
{
    /// <summary>Sends a report in the named format and reads the service's reply.</summary>
    ValueTask<JsonNode> SendReport(string format, JsonNode report, CancellationToken cancellationToken = default);

    /// <summary>Uploads one logo the service asked for.</summary>
    ValueTask UploadLogo(HttpContent logo, CancellationToken cancellationToken = default);
}
