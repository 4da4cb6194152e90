/*
 * Builds two shared sets of System.Text.Json metadata for the agent's report types, one writing
 * indented JSON and one writing compact JSON, both with the same reading rules. Each set starts as
 * options bound to a source-generated serializer context. The constructor then looks up every
 * needed JsonTypeInfo once and keeps it in a read-only property. Callers pick a set through Format
 * or Parse and pass those properties to the serializer.
 */
namespace Valnovan.Monitoring.Agent.Model;

using Valnovan.Monitoring.Agent.Services;
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using static ReferentialReport;


/// <summary>
/// Thin façade over a source-generated <see cref="JsonSerializerContext"/>.
/// Call the typed getters to obtain the metadata needed by the underlying
/// System.Text.Json marshaller. Instances expose both compact and indented
/// formats so callers can choose either readability or payload size.
/// </summary>
public partial class JsonTypes
{
    #region Static construction

    /// <summary>
    /// Both instances are built once, on first use of the class, and are shared by all callers;
    /// Format(false) and Parse both return this indented one.
    /// </summary>
    private static readonly JsonTypes @default = new JsonTypes(CreateOptions(false));
    private static readonly JsonTypes compact = new JsonTypes(CreateOptions(true));

    /// <summary>
    /// The flag is inverted into WriteIndented, so true gives single-line output. NaN and Infinity
    /// are allowed as named literals, null properties are left out on write, and characters such as
    /// &lt; or non-ASCII text are not escaped. Reading rejects null for non-nullable members and
    /// rejects input missing a required constructor parameter.
    /// </summary>
    private static JsonSerializerOptions CreateOptions(bool compact)
    {
        var context = new JsonContext(new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = false,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = !compact,
            RespectNullableAnnotations = true,
            RespectRequiredConstructorParameters = true
        });
        // The options returned here are tied to the new context, so the later GetTypeInfo calls
        // use its source-generated metadata and not reflection.
        return context.Options;
    }
    #endregion Static construction

    #region Static singletons

    /// <summary>
    /// Returns one of the two shared instances and never creates a new one. Example: Format(true)
    /// returns the single-line instance, while Format() returns the indented one.
    /// </summary>
    public static JsonTypes Format(bool compact = false)
    {
        return compact ? JsonTypes.compact : @default;
    }

    /// <summary>
    /// Reading ignores indentation, so parsing always uses the default instance.
    /// </summary>
    public static JsonTypes Parse => @default;

    #endregion Static singletons

    /// <summary>
    /// Initializes a <see cref="JsonTypes"/> instance configured with the supplied serializer options.
    /// All metadata is resolved upfront so consumers can simply read the properties without
    /// re-querying the options.
    /// </summary>
    /// <param name="options">JSON serializer configuration used to serialize/deserialize the reports.</param>
    public JsonTypes(JsonSerializerOptions options)
    {
        // Each lookup asks the options for metadata. A type the context cannot describe fails
        // here, when the instance is built, and not later during a serialize call.
        this.Information = GetTypeInfo<ReportInformation>(options);
        this.CompactFrames = GetTypeInfo<ReportMessage<CompactFrames>>(options);
        this.ExpandedFrames = GetTypeInfo<ReportMessage<ExpandedFrames>>(options);
        this.ReferentialReport = GetTypeInfo<ReferentialReport>(options);
        this.ActivityState = GetTypeInfo<ActivityState>(options);
        this.Timestamp = GetTypeInfo<DateTimeOffset>(options);
        this.Node = GetTypeInfo<JsonNode>(options);
        this.Object = GetTypeInfo<JsonObject>(options);
        this.ProcessInformation = GetTypeInfo<ProcessInformation>(options);
    }

    #region Type metadata

    public JsonTypeInfo<ReportInformation> Information { get; }

    public JsonTypeInfo<ReportMessage<CompactFrames>> CompactFrames { get; }

    public JsonTypeInfo<ReportMessage<ExpandedFrames>> ExpandedFrames { get; }

    public JsonTypeInfo<ReferentialReport> ReferentialReport { get; }

    public JsonTypeInfo<ActivityState> ActivityState { get; }

    public JsonTypeInfo<DateTimeOffset> Timestamp { get; }

    public JsonTypeInfo<JsonNode> Node { get; }

    public JsonTypeInfo<JsonObject> Object { get; }

    public JsonTypeInfo<ProcessInformation> ProcessInformation { get; }

    private static JsonTypeInfo<T> GetTypeInfo<T>(JsonSerializerOptions options)
    {
        // The cast always matches because GetTypeInfo(typeof(T)) returns metadata for exactly T.
        return (JsonTypeInfo<T>)options.GetTypeInfo(typeof(T));
    }

    #endregion Type metadata

    #region JSON context configuration

    /// <summary>
    /// Several types here are nested classes that are all named References. Each gets its own
    /// TypeInfoPropertyName so the generated members do not clash. Example:
    /// nameof(RecordDictionary&lt;,&gt;) evaluates to RecordDictionary, so the PackageFamily
    /// dictionary entry is named RecordDictionaryStringPackageFamilyReferences.
    /// UseStringEnumConverter writes and reads enum values by their names, not as numbers.
    /// </summary>
    [JsonSerializable(typeof(ReportInformation))]
    [JsonSerializable(typeof(ReportMessage<CompactFrames>))]
    [JsonSerializable(typeof(ReportMessage<ExpandedFrames>))]
    [JsonSerializable(typeof(CommandingReport.References), TypeInfoPropertyName = $"{nameof(CommandingReport)}{nameof(Model.CommandingReport.References)}")]
    [JsonSerializable(typeof(InstallationReport.References), TypeInfoPropertyName = $"{nameof(InstallationReport)}{nameof(Model.InstallationReport.References)}")]
    [JsonSerializable(typeof(InstallationRegister.References), TypeInfoPropertyName = $"{nameof(InstallationRegister)}{nameof(Model.InstallationRegister.References)}")]
    [JsonSerializable(typeof(PackagingReport.References), TypeInfoPropertyName = $"{nameof(PackagingReport)}{nameof(Model.PackagingReport.References)}")]
    [JsonSerializable(typeof(PackageFamily.References), TypeInfoPropertyName = $"{nameof(PackageFamily)}{nameof(Model.PackageFamily.References)}")]
    [JsonSerializable(typeof(RecordDictionary<string, PackageFamily.References>), TypeInfoPropertyName = $"{nameof(RecordDictionary<,>)}{nameof(String)}{nameof(PackageFamily)}{nameof(Model.PackageFamily.References)}")]
    [JsonSerializable(typeof(Application.References), TypeInfoPropertyName = $"{nameof(Application)}{nameof(Model.Application.References)}")]
    [JsonSerializable(typeof(RecordDictionary<string, Application.References>), TypeInfoPropertyName = $"{nameof(RecordDictionary<,>)}{nameof(String)}{nameof(Application)}{nameof(Model.Application.References)}")]
    [JsonSerializable(typeof(ExecutionReport.References), TypeInfoPropertyName = $"{nameof(ExecutionReport)}{nameof(Model.ExecutionReport.References)}")]
    [JsonSerializable(typeof(Executable.References), TypeInfoPropertyName = $"{nameof(Executable)}{nameof(Model.Executable.References)}")]
    [JsonSerializable(typeof(RecordDictionary<string, Executable.References>), TypeInfoPropertyName = $"{nameof(RecordDictionary<,>)}{nameof(String)}{nameof(Executable)}{nameof(Model.Executable.References)}")]
    [JsonSerializable(typeof(ReferentialReport))]
    [JsonSerializable(typeof(DateTimeOffset))]
    [JsonSerializable(typeof(ActivityState))]
    [JsonSerializable(typeof(JsonObject))]
    [JsonSerializable(typeof(JsonNode))]
    [JsonSerializable(typeof(ProcessInformation))]
    [JsonSourceGenerationOptions(UseStringEnumConverter = true)]
    private partial class JsonContextBase : JsonSerializerContext
    {
    }
    #endregion JSON context configuration
}
