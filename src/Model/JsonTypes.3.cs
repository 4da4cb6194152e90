/*
 * Declares the types that System.Text.Json source generation must emit metadata for, all as
 * attributes on one private nested context class. The types cover report messages in two frame
 * shapes, a set of nested References types together with dictionaries keyed by string, and general
 * values such as timestamps and raw JSON nodes. Several of those nested types share the simple
 * name References, so each one gets an explicit TypeInfoPropertyName; otherwise their generated
 * property names would collide.
 */
namespace Valnovan.Monitoring.Agent.Model;

using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;

/// <summary>
/// JSON source generation context for the agent module.
/// </summary>
public partial class JsonTypes
{
    /// <summary>
    /// The region directives between here and the class are preprocessor lines only, so this option
    /// and every JsonSerializable attribute below attach to JsonContextBase. The option makes enums
    /// such as ActivityState serialize as their names rather than as numbers.
    /// </summary>
    [JsonSourceGenerationOptions(UseStringEnumConverter = true)]

    #region Reporting

    [JsonSerializable(typeof(ReportInformation))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
    [JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]

    #endregion

    #region References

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

    #endregion

    #region General

    [JsonSerializable(typeof(DateTimeOffset))]
    [JsonSerializable(typeof(ActivityState))]
    [JsonSerializable(typeof(JsonObject))]
    [JsonSerializable(typeof(JsonNode))]

    #endregion
    private partial class JsonContextBase : JsonSerializerContext
    {
    }
}
