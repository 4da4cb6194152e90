/*
 * Declares, in the JsonTypes partial class, a System.Text.Json source-generated serializer context
 * that lists the report models, reference sets, dictionaries of references, timestamps and raw
 * JSON nodes the agent serializes. The generator fills in the rest of the private partial class
 * with serialization metadata for each listed type, so a type missing from this list has no
 * metadata in this context.
 */
namespace Valnovan.Monitoring.Agent.Model;

using System;
using System.Text.Json.Serialization;
using Collections;
using Services;

using RD = ReferentialReport;
using CR = CommandingReport;
using IR = InstallationReport;
using IRegr = InstallationRegister;
using PR = PackagingReport;
using PF = PackageFamily;
using AR = Application;
using ER = ExecutionReport;
using Ex = Executable;

public partial class JsonTypes
{
    /// <summary>
    /// Enums in these types are written as their names, not numbers. The nested References types
    /// share one simple name, so each one, and each generic RecordDictionary, gets a distinct
    /// TypeInfoPropertyName to keep the generated properties from colliding.
    /// </summary>
    [JsonSourceGenerationOptions(UseStringEnumConverter = true)]
    [JsonSerializable(typeof(ReportInformation))]
    [JsonSerializable(typeof(ReportMessage<RD.CompactFrames>))]
    [JsonSerializable(typeof(ReportMessage<RD.ExpandedFrames>))]
    [JsonSerializable(typeof(CR.References), TypeInfoPropertyName = "CommandingReportReferences")]
    [JsonSerializable(typeof(IR.References), TypeInfoPropertyName = "InstallationReportReferences")]
    [JsonSerializable(typeof(IRegr.References), TypeInfoPropertyName = "InstallationRegisterReferences")]
    [JsonSerializable(typeof(PR.References), TypeInfoPropertyName = "PackagingReportReferences")]
    [JsonSerializable(typeof(PF.References), TypeInfoPropertyName = "PackageFamilyReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, PF.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
    [JsonSerializable(typeof(AR.References), TypeInfoPropertyName = "ApplicationReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, AR.References>),  TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
    [JsonSerializable(typeof(ER.References), TypeInfoPropertyName = "ExecutionReportReferences")]
    [JsonSerializable(typeof(Ex.References), TypeInfoPropertyName = "ExecutableReferences")]
    [JsonSerializable(typeof(RecordDictionary<string, Ex.References>),  TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
    [JsonSerializable(typeof(RD))]
    [JsonSerializable(typeof(DateTimeOffset))]
    [JsonSerializable(typeof(ActivityState))]
    [JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
    [JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
    private partial class JsonContextBase : JsonSerializerContext {}
}
