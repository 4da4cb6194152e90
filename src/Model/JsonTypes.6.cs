/*
 * Declares a System.Text.Json source-generation context that builds serialization metadata at
 * compile time for the agent's report messages, reference records, record dictionaries, dates,
 * ActivityState and raw JSON nodes. Several nested types share the short name References, so each
 * gets its own TypeInfoPropertyName to keep the generated properties from colliding. The context
 * is private and nested in the partial JsonTypes class, so only JsonTypes code can use it.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Model
{
    public partial class JsonTypes
    {
        /// <summary>
        /// UseStringEnumConverter writes enums such as ActivityState by name, not number. Each
        /// closed generic, such as the two ReportMessage variants, needs its own entry, and a new
        /// serialized root type must be listed here to get metadata.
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
        [JsonSerializable(typeof(JsonObject))]
        [JsonSerializable(typeof(JsonNode))]
        private partial class JsonContextBase : JsonSerializerContext
        {
        }
    }
}
