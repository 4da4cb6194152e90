using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// Aot support for <see cref="JsonSerializer"/>.
/// </summary>
public partial class JsonTypes
{
    // composite json values used in request and response
    [JsonSerializable(typeof(ReportInformation))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]
    [JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = nameof(CommandingReportReferences))]
    [JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = nameof(InstallationReportReferences))]
    [JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = nameof(InstallationRegisterReferences))]
    [JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = nameof(PackagingReportReferences))]
    [JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = nameof(PackageFamilyReferences))]
    [JsonSerializable(typeof(RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = nameof(RecordDictionaryStringPackageFamilyReferences))]
    [JsonSerializable(typeof(Application.References), TypeInfoPropertyName = nameof(ApplicationReferences))]
    [JsonSerializable(typeof(RecordDictionary<string, Application.References>), TypeInfoPropertyName = nameof(RecordDictionaryStringApplicationReferences))]
    [JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = nameof(ExecutionReportReferences))]
    [JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = nameof(ExecutableReferences))]
    [JsonSerializable(typeof(RecordDictionary<string, Executable.References>), TypeInfoPropertyName = nameof(RecordDictionaryStringExecutableReferences))]
    // referential report types
    [JsonSerializable(typeof(ReferentialReport))]
    [JsonSerializable(typeof(DateTimeOffset))]
    [JsonSerializable(typeof(ActivityState))]
    [JsonSerializable(typeof(JsonObject))]
    [JsonSerializable(typeof(JsonNode))]
    [JsonSourceGenerationOptions(UseStringEnumConverter = true)]
    private partial class JsonContextBase : JsonSerializerContext;
}
