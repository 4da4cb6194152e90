/*
 * Declares a System.Text.Json source-generated serializer context covering the agent's report
 * messages, report models, the nested References types and record dictionaries keyed by string,
 * plus DateTimeOffset, ActivityState and the JSON node types. The class is partial and empty here,
 * so the source generator supplies its metadata at build time.
 */
using System;
using System.Text.Json.Serialization;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Model
{
    public partial class JsonTypes
    {
        /// <summary>
        /// With UseStringEnumConverter, enums such as ActivityState are written by name rather than
        /// by number. Metadata is generated only for the listed types and the types reachable from
        /// them. Several listed classes share the nested name References, so each is given an
        /// explicit TypeInfoPropertyName; the RecordDictionary entries get one too, keeping each
        /// generated property name distinct.
        /// </summary>
        [JsonSourceGenerationOptions(UseStringEnumConverter = true)]
        // Services
        [JsonSerializable(typeof(ReportInformation))]
        [JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
        [JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]

        // Substitution of Json references
        [JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = "CommandingReportReferences")]
        [JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = "InstallationReportReferences")]
        [JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = "InstallationRegisterReferences")]
        [JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = "PackagingReportReferences")]
        [JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = "PackageFamilyReferences")]
        [JsonSerializable(typeof(Collections.RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
        [JsonSerializable(typeof(Application.References), TypeInfoPropertyName = "ApplicationReferences")]
        [JsonSerializable(typeof(Collections.RecordDictionary<string, Application.References>), TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
        [JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = "ExecutionReportReferences")]
        [JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = "ExecutableReferences")]
        [JsonSerializable(typeof(Collections.RecordDictionary<string, Executable.References>), TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]

        // Other models
        [JsonSerializable(typeof(ReferentialReport))]

        // Types used by the model
        [JsonSerializable(typeof(DateTimeOffset))]
        [JsonSerializable(typeof(ActivityState))]

        // System types
        [JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
        [JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
        private partial class JsonContextBase : JsonSerializerContext { }
    }
}
