using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Reflection;

namespace Valnovan.Monitoring.Agent.Services
{
    /// <summary>Represents the reporting format for compact frames.</summary>
    public class InternalFormat : ReportingFormat<ReferentialReport.CompactFrames>
    {
        /// <summary>Initializes a new instance of the <see cref="InternalFormat"/> class.</summary>
        public InternalFormat() : base("Internal")
        {
        }

        /// <inheritdoc/>
        public override ReferentialReport.CompactFrames CreateReport(ReferentialReport previous, ReferentialReport next)
            => next.CreateCompactFrames(previous);

        /// <inheritdoc/>
        public override (JsonNode, Func<JsonNode, ReportInformation>)? TryFormatNode(ReportMessage<ReferentialReport.CompactFrames> message)
            => null;

        /// <summary>Creates the message handler for the frame format.</summary>
        /// <param name="endpoint">The endpoint.</param>
        /// <param name="resolver">The logo resolver.</param>
        /// <param name="settings">The reporting settings.</param>
        /// <param name="reference">The agent that made the previous snapshot the service holds, if any.</param>
        /// <returns>The reporting handler.</returns>
        public static IReportingHandler Create(IEndpointClient endpoint, ILogoResolver resolver, ReportingSettings settings, ProcessInformation? reference = default)
            => new ReportingHandler<ReferentialReport.CompactFrames>(new InternalFormat(), endpoint, resolver, reference) { Settings = settings };
    }
}
