/*
 * Declares a compile-time System.Text.Json serializer context for the agent's report messages,
 * reference records, dictionaries of those records, and a few primitive and JSON node types. The
 * source generator reads the attributes on the nested class and emits serialization metadata into
 * the partial class, so these types can be serialized without runtime reflection. The context is
 * private to JsonTypes, so only code inside that class can name it.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Configuration;
using Valnovan.Monitoring.Agent.Logging;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Services;
using Valnovan.Monitoring.Agent.Services.Endpoints;
using Valnovan.Monitoring.Agent.Utilities;
using Valnovan.Monitoring.Agent.Utilities.Win32;
using Microsoft.Extensions.Hosting.WindowsServices;
using System.CommandLine;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valnovan.Monitoring.Agent.Model;

public partial class JsonTypes
{
	/// <summary>
	/// Enums such as ActivityState are written and read as their names rather than numbers. Several
	/// listed types share the nested name References, so each gets its own TypeInfoPropertyName;
	/// without it the generated properties would collide. Generic types only get metadata for the
	/// closed forms listed here. ReportMessage has one entry for CompactFrames and one for
	/// ExpandedFrames, and RecordDictionary has one entry for each reference type. A new payload
	/// type or instantiation needs its own attribute.
	/// </summary>
	[System.Text.Json.Serialization.JsonSourceGenerationOptions(UseStringEnumConverter = true)]
	[System.Text.Json.Serialization.JsonSerializable(typeof(ReportInformation))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(ReportMessage<ReferentialReport.CompactFrames>))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(ReportMessage<ReferentialReport.ExpandedFrames>))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = "CommandingReportReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = "InstallationReportReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = "InstallationRegisterReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = "PackagingReportReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = "PackageFamilyReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = "RecordDictionaryStringPackageFamilyReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(Application.References), TypeInfoPropertyName = "ApplicationReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(RecordDictionary<string, Application.References>), TypeInfoPropertyName = "RecordDictionaryStringApplicationReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = "ExecutionReportReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = "ExecutableReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(RecordDictionary<string, Executable.References>), TypeInfoPropertyName = "RecordDictionaryStringExecutableReferences")]
	[System.Text.Json.Serialization.JsonSerializable(typeof(ReferentialReport))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(DateTimeOffset))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(ActivityState))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
	[System.Text.Json.Serialization.JsonSerializable(typeof(System.Text.Json.Nodes.JsonNode))]
	private partial class JsonContextBase : JsonSerializerContext
	{
	}
}
