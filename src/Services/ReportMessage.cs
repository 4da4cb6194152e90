using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// One report: the frames of the referential and the activity of the period.
/// </summary>
public sealed record ReportMessage<T>
{
    public required T Referential { get; init; }
    public required ActivityReport Activities { get; init; }
}

/// <summary>
/// The service's reply to a report: the logos it asks for.
/// </summary>
public sealed record ReportInformation
{
    public RecordList<Model.LogoRequest> Logos { get; init; } = new();
}
