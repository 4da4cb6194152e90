#pragma warning disable IDE0130
namespace Valnovan.Monitoring.Agent.Model;
#pragma warning restore IDE0130

public partial class JsonTypes {
    /// <summary>
    /// UseStringEnumConverter writes enums such as ActivityState by member name rather than by
    /// number. The explicit TypeInfoPropertyName values are needed because several listed types
    /// share the simple name References, and the generator would otherwise derive clashing property
    /// names for them. They also give the RecordDictionary entries readable names instead of names
    /// derived from their generic arguments.
    /// </summary>
    [System.Text.Json.Serialization.JsonSourceGenerationOptions(UseStringEnumConverter = true)]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Services.ReportInformation))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Services.ReportMessage<ReferentialReport.CompactFrames>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Services.ReportMessage<ReferentialReport.ExpandedFrames>))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = "CommandingReportReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = "InstallationReportReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = "InstallationRegisterReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = "PackagingReportReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = "PackageFamilyReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Collections.RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Application.References), TypeInfoPropertyName = "ApplicationReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Collections.RecordDictionary<string, Application.References>), TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = "ExecutionReportReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = "ExecutableReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(Collections.RecordDictionary<string, Executable.References>), TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ReferentialReport))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DateTimeOffset))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(ActivityState))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
    partial class JsonContextBase : System.Text.Json.Serialization.JsonSerializerContext;
}
