/*
 * Declares a System.Text.Json source-generated serializer context for report data, nested in the
 * partial JsonTypes class. The generator reads the JsonSerializable attributes on JsonContextBase
 * and emits serialization metadata for each listed type, so those types can be written and read
 * without runtime reflection. Because the context is private, only code within JsonTypes can reach
 * it.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;


namespace Valnovan.Monitoring.Agent.Model
{
    /// <summary>
    /// Provides a class for declaring the json type context required for serializing report data.
    /// </summary>
    public partial class JsonTypes
    {
        /// <summary>
        /// UseStringEnumConverter makes enums such as ActivityState serialize as their names rather
        /// than numbers. Many nested types here share the simple name References, so each gets an
        /// explicit TypeInfoPropertyName to keep the generated property names from colliding. Every
        /// closed generic, such as each ReportMessage and RecordDictionary instantiation, needs its
        /// own entry.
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
        [JsonSerializable(typeof(JsonNode))]
        [JsonSerializable(typeof(JsonObject))]
        private partial class JsonContextBase : JsonSerializerContext
        {
        }
    }
}
