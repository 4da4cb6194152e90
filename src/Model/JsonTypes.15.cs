/*
 * Declares source-generated System.Text.Json metadata so that report messages, reference records
 * and a few framework types can be serialized in trimmed builds without relying on reflection. The
 * generator reads the attributes on the nested context and emits a typed metadata property for
 * each listed type. The context is private, so only members of JsonTypes can reach it.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;
using System.Text.Json.Serialization;

namespace Valnovan.Monitoring.Agent.Model;

//Note: This type is needed for trimmed environment support
// MUST follow serialization suggestions from
// https://learn.microsoft.com/en-us/dotnet/standard/serialization/system-text-json/required-metadata?pivots=dotnet-10-0#growing-number-of-required-json-serialization-features-and-concepts
public partial class JsonTypes
{
	/// <summary>
	/// Several nested types share the simple name References, and generated properties are named
	/// after the type, so TypeInfoPropertyName gives each one a distinct name, such as
	/// PackagingReportReferences, to keep the generated properties from clashing. The closed
	/// RecordDictionary generics get explicit names too. UseStringEnumConverter makes enum values
	/// serialize as their names rather than as numbers.
	/// </summary>
	[JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = "PackagingReportReferences")]
	[JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = "PackageFamilyReferences")]
	[JsonSerializable(typeof(RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
	[JsonSerializable(typeof(Application.References), TypeInfoPropertyName = "ApplicationReferences")]
	[JsonSerializable(typeof(RecordDictionary<string, Application.References>), TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
	[JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = "ExecutionReportReferences")]
	[JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = "ExecutableReferences")]
	[JsonSerializable(typeof(RecordDictionary<string, Executable.References>), TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
	[JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = "CommandingReportReferences")]
	[JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = "InstallationReportReferences")]
	[JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = "InstallationRegisterReferences")]
	[JsonSerializable(typeof(ReportInformation))]
	[JsonSerializable(typeof(ReferentialReport))]
	[JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
	[JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]
	[JsonSourceGenerationOptions(UseStringEnumConverter = true)]
	// Needed to prevent trim warnings/errors (e.g., in Sentry)
	[JsonSerializable(typeof(System.DateTimeOffset))]
	[JsonSerializable(typeof(ActivityState))]
	[JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
	[JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
	private partial class JsonContextBase : JsonSerializerContext
	{
	}
}
