namespace Valnovan.Monitoring.Agent.Model;
using System;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;

using JsonObject              = System.Text.Json.Nodes.JsonObject;
using JsonNode                = System.Text.Json.Nodes.JsonNode;

/// <summary>
/// This class gathers all C# types that can be serialized with the
/// default JSON serializer, also preparing a serialization context for
/// their handling.
/// </summary>

public partial class JsonTypes
{
    // Purpose of this class is merely to gather these SerializerContext
    // capabilities.
    
    [JsonSourceGenerationOptions(UseStringEnumConverter=true)]
    [JsonSerializable(typeof(ReportInformation))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]
    [JsonSerializable(typeof(CommandingReport.References),       TypeInfoPropertyName="CommandingReportReferences")]
    [JsonSerializable(typeof(InstallationReport.References),     TypeInfoPropertyName="InstallationReportReferences")]
    [JsonSerializable(typeof(InstallationRegister.References),   TypeInfoPropertyName="InstallationRegisterReferences")]
    [JsonSerializable(typeof(PackagingReport.References),        TypeInfoPropertyName="PackagingReportReferences")]
    [JsonSerializable(typeof(PackageFamily.References),          TypeInfoPropertyName="PackageFamilyReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName="RecordDictionaryStringPackageFamilyReferences")]
    [JsonSerializable(typeof(Application.References),           TypeInfoPropertyName="ApplicationReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, Application.References>), TypeInfoPropertyName="RecordDictionaryStringApplicationReferences")]
    [JsonSerializable(typeof(ExecutionReport.References),        TypeInfoPropertyName="ExecutionReportReferences")]
    [JsonSerializable(typeof(Executable.References),             TypeInfoPropertyName="ExecutableReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, Executable.References>),     TypeInfoPropertyName="RecordDictionaryStringExecutableReferences")]
    [JsonSerializable(typeof(ReferentialReport))]

    //Common types:
    [JsonSerializable(typeof(DateTimeOffset))]
    [JsonSerializable(typeof(ActivityState))]
    
    //.NET types actually handled from JSON (directly or from derived types):
    [JsonSerializable(typeof(JsonObject))]
    [JsonSerializable(typeof(JsonNode))]

    partial class JsonContextBase: JsonSerializerContext, IJsonTypeInfoResolver
    {
    }
}
