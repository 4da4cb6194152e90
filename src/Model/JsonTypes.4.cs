/*
 * Declares a System.Text.Json source-generation context that builds serialization metadata at
 * compile time for the agent's report messages, reference records, record dictionaries and a few
 * standalone values. The generator adds one JsonTypeInfo property per listed type to the private
 * partial JsonContextBase, nested in JsonTypes, so serialization of these types can go through
 * that generated metadata rather than runtime reflection.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Valnovan.Monitoring.Agent.Model {
	public partial class JsonTypes {

		/// <summary>
		/// Any enum reached through these types is written as its name instead of its number.
		/// Several listed types share the simple name References, so each gets an explicit
		/// TypeInfoPropertyName; without one, their generated metadata properties would clash. The
		/// generic RecordDictionary registrations are named the same way to give them readable
		/// property names. DateTimeOffset, ActivityState, JsonObject and JsonNode are listed so
		/// they can also be serialized on their own.
		/// </summary>
		[JsonSourceGenerationOptions(UseStringEnumConverter = true)]
		[JsonSerializable(typeof(Services.ReportInformation))]
		[JsonSerializable(typeof(Services.ReportMessage<ReferentialReport.CompactFrames>))]
		[JsonSerializable(typeof(Services.ReportMessage<ReferentialReport.ExpandedFrames>))]
		[JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = nameof(CommandingReportReferences))]
		[JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = nameof(InstallationReportReferences))]
		[JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = nameof(InstallationRegisterReferences))]
		[JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = nameof(PackagingReportReferences))]
		[JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = nameof(PackageFamilyReferences))]
		[JsonSerializable(typeof(Collections.RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = nameof(RecordDictionaryStringPackageFamilyReferences))]
		[JsonSerializable(typeof(Application.References), TypeInfoPropertyName = nameof(ApplicationReferences))]
		[JsonSerializable(typeof(Collections.RecordDictionary<string, Application.References>), TypeInfoPropertyName = nameof(RecordDictionaryStringApplicationReferences))]
		[JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = nameof(ExecutionReportReferences))]
		[JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = nameof(ExecutableReferences))]
		[JsonSerializable(typeof(Collections.RecordDictionary<string, Executable.References>), TypeInfoPropertyName = nameof(RecordDictionaryStringExecutableReferences))]

		[JsonSerializable(typeof(ReferentialReport))]
		[JsonSerializable(typeof(DateTimeOffset))]
		[JsonSerializable(typeof(ActivityState))]
		[JsonSerializable(typeof(JsonObject))]
		[JsonSerializable(typeof(JsonNode))]

		private partial class JsonContextBase : JsonSerializerContext { }

	}

}
