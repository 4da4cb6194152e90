/*
 * Declares a System.Text.Json source-generation context, so serialization metadata for the agent's
 * report, reference, dictionary and state types is produced at compile time rather than by
 * reflection. Enums are written as their names, not numbers.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Model;

///<summary>The collection of applicable JSON types.</summary>
///<remarks><para>A source generator... For more information see: <seealso href="https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/source-generation"/>.</para></remarks>
public partial class JsonTypes
{
    /// <summary>
    /// Each closed generic, such as the two ReportMessage variants or the RecordDictionary
    /// instantiations, is listed separately because metadata is generated for each listed type and
    /// the types it reaches. Several listed types are nested classes all named References, so their
    /// generated property names would collide. TypeInfoPropertyName gives each a distinct name, for
    /// example CommandingReportReferences. JsonObject and JsonNode are included so untyped JSON
    /// trees can pass through the same context.
    /// </summary>
    [JsonSourceGenerationOptions(UseStringEnumConverter = true)]
    [JsonSerializable(typeof(ReportInformation))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]
    [JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = "CommandingReportReferences")]
    [JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = "InstallationReportReferences")]
    [JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = "InstallationRegisterReferences")]
    [JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = "PackagingReportReferences")]
    [JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = "PackageFamilyReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
    [JsonSerializable(typeof(Application.References), TypeInfoPropertyName = "ApplicationReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, Application.References>), TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
    [JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = "ExecutionReportReferences")]
    [JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = "ExecutableReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, Executable.References>), TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
    [JsonSerializable(typeof(ReferentialReport))]
    [JsonSerializable(typeof(DateTimeOffset))]
    [JsonSerializable(typeof(ActivityState))]
    [JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
    [JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
    private partial class JsonContextBase : JsonSerializerContext { }
}
