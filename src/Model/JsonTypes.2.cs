/*
 * Declares a System.Text.Json source-generation context nested inside JsonTypes. It lists the
 * report, reference, dictionary, date and JSON-node types that receive compile-time serialization
 * metadata, so they can be serialized without runtime reflection.
 */
namespace Valnovan.Monitoring.Agent.Model {
    using Valnovan.Monitoring.Agent.Services;
    using System;
    using System.Text.Json.Nodes;
    using System.Text.Json.Serialization;

    public partial class JsonTypes {
        /// <summary>
        /// UseStringEnumConverter writes enums such as ActivityState as their names rather than
        /// numbers. Several nested types share the simple name References, and each would otherwise
        /// get a generated property with the same name, so TypeInfoPropertyName gives each one a
        /// distinct name. Each closed generic, such as the two ReportMessage variants and the three
        /// RecordDictionary variants, needs its own entry. JsonObject and JsonNode are listed so
        /// that untyped JSON can also go through this context.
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
        [JsonSerializable(typeof(Collections.RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
        [JsonSerializable(typeof(Application.References), TypeInfoPropertyName = "ApplicationReferences")]
        [JsonSerializable(typeof(Collections.RecordDictionary<string, Application.References>), TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
        [JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = "ExecutionReportReferences")]
        [JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = "ExecutableReferences")]
        [JsonSerializable(typeof(Collections.RecordDictionary<string, Executable.References>), TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
        [JsonSerializable(typeof(ReferentialReport))]
        [JsonSerializable(typeof(DateTimeOffset))]
        [JsonSerializable(typeof(ActivityState))]
        [JsonSerializable(typeof(JsonObject))]
        [JsonSerializable(typeof(JsonNode))]
        private partial class JsonContextBase : JsonSerializerContext;
    }
}
