/*
 * Declares a System.Text.Json source-generated serializer context nested in JsonTypes, so
 * serialization metadata for the listed types is produced at compile time instead of by runtime
 * reflection. The listed types include report messages with compact or expanded frames, the
 * References records of several report, register and package types, string-keyed record
 * dictionaries of those records, and raw JSON nodes. Being private, the context is reachable
 * directly only from code inside JsonTypes.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valnovan.Monitoring.Agent.Model;

public partial class JsonTypes
{
	/// <summary>
	/// UseStringEnumConverter makes enums such as ActivityState read and write as names, not
	/// numbers. Explicit TypeInfoPropertyName values are required because many nested types share
	/// the simple name References, whose generated properties would otherwise collide.
	/// </summary>
	[JsonSourceGenerationOptions(UseStringEnumConverter = true)]

	[JsonSerializable(typeof(Services.ReportInformation))]
	[JsonSerializable(typeof(Services.ReportMessage<ReferentialReport.CompactFrames>))]
	[JsonSerializable(typeof(Services.ReportMessage<ReferentialReport.ExpandedFrames>))]
	[JsonSerializable(typeof(CommandingReport.References),      TypeInfoPropertyName = "CommandingReportReferences")]
	[JsonSerializable(typeof(InstallationReport.References),    TypeInfoPropertyName = "InstallationReportReferences")]
	[JsonSerializable(typeof(InstallationRegister.References),  TypeInfoPropertyName = "InstallationRegisterReferences")]
	[JsonSerializable(typeof(PackagingReport.References),       TypeInfoPropertyName = "PackagingReportReferences")]
	[JsonSerializable(typeof(PackageFamily.References),                             TypeInfoPropertyName = "PackageFamilyReferences")]
	[JsonSerializable(typeof(Collections.RecordDictionary<string, PackageFamily.References>),  TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
	[JsonSerializable(typeof(Application.References),                               TypeInfoPropertyName = "ApplicationReferences")]
	[JsonSerializable(typeof(Collections.RecordDictionary<string, Application.References>),    TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
	[JsonSerializable(typeof(ExecutionReport.References),       TypeInfoPropertyName = "ExecutionReportReferences")]
	[JsonSerializable(typeof(Executable.References),                                TypeInfoPropertyName = "ExecutableReferences")]
	[JsonSerializable(typeof(Collections.RecordDictionary<string, Executable.References>),     TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
	[JsonSerializable(typeof(ReferentialReport))]

	[JsonSerializable(typeof(DateTimeOffset))]
	[JsonSerializable(typeof(ActivityState))]

	[JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
	[JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
	private partial class JsonContextBase : JsonSerializerContext
	{
	}
}
