/*
 * Declares a System.Text.Json source-generated serializer context, nested in the partial JsonTypes
 * class, that lists the types whose serialization metadata is produced at compile time. These
 * include report messages, per-area reference records, string-keyed record dictionaries of
 * references, and the DateTimeOffset, ActivityState and JSON node types. Code serializing through
 * this context relies on these entries.
 */
using System.Text.Json.Serialization;

using Agent = Valnovan.Monitoring.Agent.Services;
using Model = Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Model;

public partial class JsonTypes
{
    /// <summary>
    /// UseStringEnumConverter writes enums as their names rather than numbers. Several nested types
    /// are all called References, so each gets an explicit TypeInfoPropertyName to keep the
    /// generated properties distinct. Each closed generic, such as ReportMessage over CompactFrames
    /// or ExpandedFrames, needs its own entry.
    /// </summary>
    [JsonSourceGenerationOptions(UseStringEnumConverter=true)]
    [JsonSerializable(typeof(Agent.ReportInformation))]
    [JsonSerializable(typeof(Agent.ReportMessage<ReferentialReport.CompactFrames>))]
    [JsonSerializable(typeof(Agent.ReportMessage<ReferentialReport.ExpandedFrames>))]
    [JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName="CommandingReportReferences")]
	[JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName="InstallationReportReferences")]
	[JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName="InstallationRegisterReferences")]
    [JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName="PackagingReportReferences")]
    [JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName="PackageFamilyReferences")]
    [JsonSerializable(typeof(Collections.RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName="RecordDictionaryStringPackageFamilyReferences")]
    [JsonSerializable(typeof(Application.References), TypeInfoPropertyName="ApplicationReferences")]
    [JsonSerializable(typeof(Collections.RecordDictionary<string, Application.References>), TypeInfoPropertyName="RecordDictionaryStringApplicationReferences")]
    [JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName="ExecutionReportReferences")]
    [JsonSerializable(typeof(Executable.References), TypeInfoPropertyName="ExecutableReferences")]
    [JsonSerializable(typeof(Collections.RecordDictionary<string, Executable.References>), TypeInfoPropertyName="RecordDictionaryStringExecutableReferences")]
    [JsonSerializable(typeof(ReferentialReport))]
	[JsonSerializable(typeof(DateTimeOffset))]
	[JsonSerializable(typeof(ActivityState))]
	[JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
    [JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
    partial class JsonContextBase: JsonSerializerContext {}
}
