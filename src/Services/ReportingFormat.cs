using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// One way of reporting: how the frames between two snapshots are made, and how a message is
/// written for the service and its reply read.
/// </summary>
public abstract class ReportingFormat<T>
{
    protected ReportingFormat(string name)
    {
        Name = name;
    }

    /// <summary>The name the settings choose the format by, such as "Public".</summary>
    public string Name { get; }

    public abstract T CreateReport(ReferentialReport previous, ReferentialReport next);

    /// <summary>
    /// The message as the service reads it, with the reader of its reply; null leaves the message to
    /// the JSON types of the agent.
    /// </summary>
    public abstract (JsonNode node, Func<JsonNode, ReportInformation> informationFactory)? TryFormatNode(ReportMessage<T> message);
}
