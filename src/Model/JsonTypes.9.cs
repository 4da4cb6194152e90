/*
 * Provides System.Text.Json metadata and direct writers for three CompactFrame pairings
 * (ExecutionReport, InstallationReport and PackagingReport, each with its References type) and for
 * Executable. Each public type-info property resolves its metadata once through Options and caches
 * it in a field. A Create_ method builds that metadata unless a runtime converter takes over,
 * wiring a property initializer, a constructor-parameter initializer, an object creator and a
 * serialize handler. Reading collects member values into an args array and assigns the init-only
 * properties in an object initializer. Writing goes through the handlers, which hand each nested
 * value to the handler of its own type on the same context.
 */
using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Valnovan.Monitoring.Agent.Model
{
	public partial class JsonTypes
	{
		private partial class JsonContextBase : JsonSerializerContext
		{
			/// <summary>
			/// Describes the two ExecutionReport frame members, Updates at index 0 and Removals at
			/// index 1, in the same order as the Position values in the matching
			/// constructor-parameter list. The getters cast the boxed frame and read the property.
			/// The setters throw because both properties are init-only, so reading has to supply
			/// the values through a creator that gets them all at once.
			/// </summary>
			private static JsonPropertyInfo[] CompactFrameExecutionReportReferencesPropInit(JsonSerializerOptions options)
			{
				JsonPropertyInfo[] propertyInfos = new JsonPropertyInfo[2];
				JsonPropertyInfoValues<ExecutionReport> values = new JsonPropertyInfoValues<ExecutionReport>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(CompactFrame<ExecutionReport, ExecutionReport.References>), Converter = null, Getter = (object obj) => ((CompactFrame<ExecutionReport, ExecutionReport.References>)obj).Updates, Setter = (object obj, ExecutionReport? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = nameof(CompactFrame<ExecutionReport, ExecutionReport.References>.Updates), JsonPropertyName = null, AttributeProviderFactory = () => typeof(CompactFrame<ExecutionReport, ExecutionReport.References>).GetProperty(nameof(CompactFrame<ExecutionReport, ExecutionReport.References>.Updates), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(ExecutionReport), types: [], modifiers: null)
				};
				propertyInfos[0] = JsonMetadataServices.CreatePropertyInfo<ExecutionReport>(options, values);
				// Required means deserializing a JSON object with no "Updates" key fails with a
				// JsonException. The constructor parameter is nullable, so an explicit "Updates":
				// null is still accepted. For example, {"Removals":{}} is rejected, while
				// {"Updates":null,"Removals":{}} passes this check.
				propertyInfos[0].IsRequired = true;
				JsonPropertyInfoValues<ExecutionReport.References> values2 = new JsonPropertyInfoValues<ExecutionReport.References>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(CompactFrame<ExecutionReport, ExecutionReport.References>), Converter = null, Getter = (object obj) => ((CompactFrame<ExecutionReport, ExecutionReport.References>)obj).Removals, Setter = (object obj, ExecutionReport.References? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = nameof(CompactFrame<ExecutionReport, ExecutionReport.References>.Removals), JsonPropertyName = null, AttributeProviderFactory = () => typeof(CompactFrame<ExecutionReport, ExecutionReport.References>).GetProperty(nameof(CompactFrame<ExecutionReport, ExecutionReport.References>.Removals), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(ExecutionReport.References), types: [], modifiers: null)
				};
				propertyInfos[1] = JsonMetadataServices.CreatePropertyInfo<ExecutionReport.References>(options, values2);
				// Removals follows the same rule as Updates, so a frame is read only when both
				// keys are present.
				propertyInfos[1].IsRequired = true;
				return propertyInfos;
			}

			/// <summary>
			/// Writes a null frame as JSON null. Otherwise it always writes Updates first and then
			/// Removals, each under the name held in a shared PropName_ field. Both keys appear
			/// even when a member is null, because nothing here skips a member; the nested handlers
			/// decide how each member value is written.
			/// </summary>
			private void CompactFrameExecutionReportReferencesSerializeHandler(Utf8JsonWriter writer, CompactFrame<ExecutionReport, ExecutionReport.References> value)
			{
				if (value is null)
				{
					writer.WriteNullValue();
					return;
				}
				writer.WriteStartObject();
				writer.WritePropertyName(PropName_Updates);
				ExecutionReportSerializeHandler(writer, value.Updates);
				writer.WritePropertyName(PropName_Removals);
				ExecutionReportReferencesSerializeHandler(writer, value.Removals);
				writer.WriteEndObject();
			}

			/// <summary>
			/// Position gives the slot in the args array that the creator reads, so Updates is
			/// args[0] and Removals is args[1]. IsMemberInitializer marks these as init properties
			/// set in an object initializer, not arguments to a declared constructor. IsNullable
			/// permits null values for both.
			/// </summary>
			private static JsonParameterInfoValues[] CompactFrameExecutionReportReferencesCtorParamInit() => new JsonParameterInfoValues[2]
			{
				new JsonParameterInfoValues
				{
					Name = "Updates", ParameterType = typeof(ExecutionReport), Position = 0, IsNullable = true, IsMemberInitializer = true
				},
				new JsonParameterInfoValues
				{
					Name = "Removals", ParameterType = typeof(ExecutionReport.References), Position = 1, IsNullable = true, IsMemberInitializer = true
				}
			};
			/// <summary>
			/// Lazily resolves the metadata through Options and stores it. The ?? assignment takes
			/// no lock, so concurrent first calls may each resolve it, and the field keeps
			/// whichever result is written last.
			/// </summary>
			public JsonTypeInfo<CompactFrame<InstallationReport, InstallationReport.References>> CompactFrameInstallationReportReferences => _CompactFrameInstallationReportReferences ?? (_CompactFrameInstallationReportReferences = (JsonTypeInfo<CompactFrame<InstallationReport, InstallationReport.References>>)Options.GetTypeInfo(typeof(CompactFrame<InstallationReport, InstallationReport.References>)));

			/// <summary>
			/// Builds the InstallationReport frame metadata along the same path as the other frame
			/// pairings. It differs only in the report type and in the handlers it links to.
			/// </summary>
			private JsonTypeInfo<CompactFrame<InstallationReport, InstallationReport.References>> Create_CompactFrameInstallationReportReferences(JsonSerializerOptions options)
			{
				// If the options carry a converter that handles this frame type, the metadata from
				// that converter is used and the object description below is skipped.
				// OriginatingResolver is still set on the result in both branches.
				if (!TryGetTypeInfoForRuntimeCustomConverter<CompactFrame<InstallationReport, InstallationReport.References>>(options, out JsonTypeInfo<CompactFrame<InstallationReport, InstallationReport.References>> jsonTypeInfo))
				{
					// ObjectCreator is null, so no path creates an empty instance and fills it
					// afterwards. The only creator reads args[0] into Updates and args[1] into
					// Removals, with the casts relying on the Position order. The constructor
					// attribute lookup asks for a parameterless constructor, because types is
					// empty.
					JsonObjectInfoValues<CompactFrame<InstallationReport, InstallationReport.References>> createObjectInfo = new JsonObjectInfoValues<CompactFrame<InstallationReport, InstallationReport.References>>()
					{
						ObjectCreator = null, ObjectWithParameterizedConstructorCreator = (object[] args) => new CompactFrame<InstallationReport, InstallationReport.References>
						{
							Updates = (InstallationReport)args[0], Removals = (InstallationReport.References)args[1]
						}
						, PropertyMetadataInitializer = (JsonSerializerContext _) => CompactFrameInstallationReportReferencesPropInit(options), ConstructorParameterMetadataInitializer = CompactFrameInstallationReportReferencesCtorParamInit, ConstructorAttributeProviderFactory = () => typeof(CompactFrame<InstallationReport, InstallationReport.References>).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, types: [], modifiers: null), SerializeHandler = CompactFrameInstallationReportReferencesSerializeHandler
					};
					jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, createObjectInfo);
					// Setting the default here adds no number handling specific to this type, so
					// any number handling comes from elsewhere.
					jsonTypeInfo.NumberHandling = default;
				}
				// Records this context as the resolver that produced the metadata, in both the
				// converter branch and the built branch.
				jsonTypeInfo.OriginatingResolver = this;
				return jsonTypeInfo;
			}
			/// <summary>
			/// Creates the same two required descriptors for the InstallationReport frame, Updates
			/// at index 0 and Removals at index 1. Their setters throw for the same init-only
			/// reason.
			/// </summary>
			private static JsonPropertyInfo[] CompactFrameInstallationReportReferencesPropInit(JsonSerializerOptions options)
			{
				JsonPropertyInfo[] propertyInfos = new JsonPropertyInfo[2];
				JsonPropertyInfoValues<InstallationReport> values = new JsonPropertyInfoValues<InstallationReport>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(CompactFrame<InstallationReport, InstallationReport.References>), Converter = null, Getter = (object obj) => ((CompactFrame<InstallationReport, InstallationReport.References>)obj).Updates, Setter = (object obj, InstallationReport? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = nameof(CompactFrame<InstallationReport, InstallationReport.References>.Updates), JsonPropertyName = null, AttributeProviderFactory = () => typeof(CompactFrame<InstallationReport, InstallationReport.References>).GetProperty(nameof(CompactFrame<InstallationReport, InstallationReport.References>.Updates), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(InstallationReport), types: [], modifiers: null)
				};
				propertyInfos[0] = JsonMetadataServices.CreatePropertyInfo<InstallationReport>(options, values);
				// A JSON object missing "Updates" fails to deserialize, while an explicit null
				// value for it is allowed.
				propertyInfos[0].IsRequired = true;
				JsonPropertyInfoValues<InstallationReport.References> values2 = new JsonPropertyInfoValues<InstallationReport.References>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(CompactFrame<InstallationReport, InstallationReport.References>), Converter = null, Getter = (object obj) => ((CompactFrame<InstallationReport, InstallationReport.References>)obj).Removals, Setter = (object obj, InstallationReport.References? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = nameof(CompactFrame<InstallationReport, InstallationReport.References>.Removals), JsonPropertyName = null, AttributeProviderFactory = () => typeof(CompactFrame<InstallationReport, InstallationReport.References>).GetProperty(nameof(CompactFrame<InstallationReport, InstallationReport.References>.Removals), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(InstallationReport.References), types: [], modifiers: null)
				};
				propertyInfos[1] = JsonMetadataServices.CreatePropertyInfo<InstallationReport.References>(options, values2);
				propertyInfos[1].IsRequired = true;
				return propertyInfos;
			}

			/// <summary>
			/// Same shape as the other frame writers: null becomes JSON null, and otherwise Updates
			/// and then Removals are written, each by the InstallationReport handler for that
			/// member's type.
			/// </summary>
			private void CompactFrameInstallationReportReferencesSerializeHandler(Utf8JsonWriter writer, CompactFrame<InstallationReport, InstallationReport.References> value)
			{
				if (value is null)
				{
					writer.WriteNullValue();
					return;
				}
				writer.WriteStartObject();
				writer.WritePropertyName(PropName_Updates);
				InstallationReportSerializeHandler(writer, value.Updates);
				writer.WritePropertyName(PropName_Removals);
				InstallationReportReferencesSerializeHandler(writer, value.Removals);
				writer.WriteEndObject();
			}

			/// <summary>
			/// The Position values must line up with the indexes the InstallationReport creator
			/// reads, 0 for Updates and 1 for Removals.
			/// </summary>
			private static JsonParameterInfoValues[] CompactFrameInstallationReportReferencesCtorParamInit() => new JsonParameterInfoValues[2]
			{
				new JsonParameterInfoValues
				{
					Name = "Updates", ParameterType = typeof(InstallationReport), Position = 0, IsNullable = true, IsMemberInitializer = true
				},
				new JsonParameterInfoValues
				{
					Name = "Removals", ParameterType = typeof(InstallationReport.References), Position = 1, IsNullable = true, IsMemberInitializer = true
				}
			};
			/// <summary>
			/// Caches the PackagingReport frame metadata with the same unlocked lazy pattern.
			/// </summary>
			public JsonTypeInfo<CompactFrame<PackagingReport, PackagingReport.References>> CompactFramePackagingReportReferences => _CompactFramePackagingReportReferences ?? (_CompactFramePackagingReportReferences = (JsonTypeInfo<CompactFrame<PackagingReport, PackagingReport.References>>)Options.GetTypeInfo(typeof(CompactFrame<PackagingReport, PackagingReport.References>)));

			private JsonTypeInfo<CompactFrame<PackagingReport, PackagingReport.References>> Create_CompactFramePackagingReportReferences(JsonSerializerOptions options)
			{
				// A converter in the options for this frame type replaces the object description
				// built below.
				if (!TryGetTypeInfoForRuntimeCustomConverter<CompactFrame<PackagingReport, PackagingReport.References>>(options, out JsonTypeInfo<CompactFrame<PackagingReport, PackagingReport.References>> jsonTypeInfo))
				{
					// The creator fills Updates from args[0] and Removals from args[1]. Moving
					// either property's Position would hand it the other member's value and make
					// the cast fail.
					JsonObjectInfoValues<CompactFrame<PackagingReport, PackagingReport.References>> createObjectInfo = new JsonObjectInfoValues<CompactFrame<PackagingReport, PackagingReport.References>>()
					{
						ObjectCreator = null, ObjectWithParameterizedConstructorCreator = (object[] args) => new CompactFrame<PackagingReport, PackagingReport.References>
						{
							Updates = (PackagingReport)args[0], Removals = (PackagingReport.References)args[1]
						}
						, PropertyMetadataInitializer = (JsonSerializerContext _) => CompactFramePackagingReportReferencesPropInit(options), ConstructorParameterMetadataInitializer = CompactFramePackagingReportReferencesCtorParamInit, ConstructorAttributeProviderFactory = () => typeof(CompactFrame<PackagingReport, PackagingReport.References>).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, types: [], modifiers: null), SerializeHandler = CompactFramePackagingReportReferencesSerializeHandler
					};
					jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, createObjectInfo);
					jsonTypeInfo.NumberHandling = default;
				}
				jsonTypeInfo.OriginatingResolver = this;
				return jsonTypeInfo;
			}
			/// <summary>
			/// Creates the PackagingReport frame descriptors: two required members whose setters
			/// throw, so values arrive only through the creator.
			/// </summary>
			private static JsonPropertyInfo[] CompactFramePackagingReportReferencesPropInit(JsonSerializerOptions options)
			{
				JsonPropertyInfo[] propertyInfos = new JsonPropertyInfo[2];
				JsonPropertyInfoValues<PackagingReport> values = new JsonPropertyInfoValues<PackagingReport>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(CompactFrame<PackagingReport, PackagingReport.References>), Converter = null, Getter = (object obj) => ((CompactFrame<PackagingReport, PackagingReport.References>)obj).Updates, Setter = (object obj, PackagingReport? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = nameof(CompactFrame<PackagingReport, PackagingReport.References>.Updates), JsonPropertyName = null, AttributeProviderFactory = () => typeof(CompactFrame<PackagingReport, PackagingReport.References>).GetProperty(nameof(CompactFrame<PackagingReport, PackagingReport.References>.Updates), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(PackagingReport), types: [], modifiers: null)
				};
				propertyInfos[0] = JsonMetadataServices.CreatePropertyInfo<PackagingReport>(options, values);
				propertyInfos[0].IsRequired = true;
				JsonPropertyInfoValues<PackagingReport.References> values2 = new JsonPropertyInfoValues<PackagingReport.References>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(CompactFrame<PackagingReport, PackagingReport.References>), Converter = null, Getter = (object obj) => ((CompactFrame<PackagingReport, PackagingReport.References>)obj).Removals, Setter = (object obj, PackagingReport.References? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = nameof(CompactFrame<PackagingReport, PackagingReport.References>.Removals), JsonPropertyName = null, AttributeProviderFactory = () => typeof(CompactFrame<PackagingReport, PackagingReport.References>).GetProperty(nameof(CompactFrame<PackagingReport, PackagingReport.References>.Removals), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(PackagingReport.References), types: [], modifiers: null)
				};
				propertyInfos[1] = JsonMetadataServices.CreatePropertyInfo<PackagingReport.References>(options, values2);
				propertyInfos[1].IsRequired = true;
				return propertyInfos;
			}

			/// <summary>
			/// Writes null for a null frame. Otherwise it writes an object holding Updates and
			/// Removals in that fixed order.
			/// </summary>
			private void CompactFramePackagingReportReferencesSerializeHandler(Utf8JsonWriter writer, CompactFrame<PackagingReport, PackagingReport.References> value)
			{
				if (value is null)
				{
					writer.WriteNullValue();
					return;
				}
				writer.WriteStartObject();
				writer.WritePropertyName(PropName_Updates);
				PackagingReportSerializeHandler(writer, value.Updates);
				writer.WritePropertyName(PropName_Removals);
				PackagingReportReferencesSerializeHandler(writer, value.Removals);
				writer.WriteEndObject();
			}

			/// <summary>
			/// Both parameters are nullable, so only a missing key, not a null value, stops a
			/// PackagingReport frame from being read.
			/// </summary>
			private static JsonParameterInfoValues[] CompactFramePackagingReportReferencesCtorParamInit() => new JsonParameterInfoValues[2]
			{
				new JsonParameterInfoValues
				{
					Name = "Updates", ParameterType = typeof(PackagingReport), Position = 0, IsNullable = true, IsMemberInitializer = true
				},
				new JsonParameterInfoValues
				{
					Name = "Removals", ParameterType = typeof(PackagingReport.References), Position = 1, IsNullable = true, IsMemberInitializer = true
				}
			};
			/// <summary>
			/// Caches the Executable metadata the first time it is requested.
			/// </summary>
			public JsonTypeInfo<Executable> Executable => _Executable ?? (_Executable = (JsonTypeInfo<Executable>)Options.GetTypeInfo(typeof(Executable)));

			/// <summary>
			/// Builds the Executable metadata, which has a single member, Programs, a
			/// RecordDictionary keyed by string.
			/// </summary>
			private JsonTypeInfo<Executable> Create_Executable(JsonSerializerOptions options)
			{
				if (!TryGetTypeInfoForRuntimeCustomConverter<Executable>(options, out JsonTypeInfo<Executable> jsonTypeInfo))
				{
					// Deserialization passes the Programs value in args[0]. As with the frames,
					// there is no parameterless creator.
					JsonObjectInfoValues<Executable> createObjectInfo = new JsonObjectInfoValues<Executable>()
					{
						ObjectCreator = null, ObjectWithParameterizedConstructorCreator = (object[] args) => new Executable
						{
							Programs = (RecordDictionary<string, Program>)args[0]
						}
						, PropertyMetadataInitializer = (JsonSerializerContext _) => ExecutablePropInit(options), ConstructorParameterMetadataInitializer = ExecutableCtorParamInit, ConstructorAttributeProviderFactory = () => typeof(Executable).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, types: [], modifiers: null), SerializeHandler = ExecutableSerializeHandler
					};
					jsonTypeInfo = JsonMetadataServices.CreateObjectInfo(options, createObjectInfo);
					jsonTypeInfo.NumberHandling = default;
				}
				jsonTypeInfo.OriginatingResolver = this;
				return jsonTypeInfo;
			}
			/// <summary>
			/// Unlike the frame members, Programs is not marked required. A document without
			/// "Programs" can therefore still be read, with the property left at whatever value
			/// Executable gives it by default.
			/// </summary>
			private static JsonPropertyInfo[] ExecutablePropInit(JsonSerializerOptions options)
			{
				JsonPropertyInfo[] propertyInfos = new JsonPropertyInfo[1];
				JsonPropertyInfoValues<RecordDictionary<string, Program>> values = new JsonPropertyInfoValues<RecordDictionary<string, Program>>()
				{
					IsProperty = true, IsPublic = true, IsVirtual = false, DeclaringType = typeof(Executable), Converter = null, Getter = (object obj) => ((Executable)obj).Programs, Setter = (object obj, RecordDictionary<string, Program>? value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."), IgnoreCondition = default, HasJsonInclude = false, IsExtensionData = false, NumberHandling = default, PropertyName = "Programs", JsonPropertyName = null, AttributeProviderFactory = () => typeof(Executable).GetProperty("Programs", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(RecordDictionary<string, Program>), types: [], modifiers: null)
				};
				propertyInfos[0] = JsonMetadataServices.CreatePropertyInfo<RecordDictionary<string, Program>>(options, values);
				// Marks Programs as non-nullable for both reading and writing. When the options
				// enforce nullable annotations, writing a null Programs or reading "Programs":
				// null fails; when they do not, these flags have no effect.
				propertyInfos[0].IsGetNullable = false;
				propertyInfos[0].IsSetNullable = false;
				return propertyInfos;
			}

			/// <summary>
			/// A null Executable is written as JSON null. Otherwise the handler writes a one-key
			/// object and leaves the whole dictionary to the RecordDictionary handler.
			/// </summary>
			private void ExecutableSerializeHandler(Utf8JsonWriter writer, Executable? value)
			{
				if (value is null)
				{
					writer.WriteNullValue();
					return;
				}
				writer.WriteStartObject();
				writer.WritePropertyName(PropName_Programs);
				RecordDictionaryStringProgramSerializeHandler(writer, value.Programs);
				writer.WriteEndObject();
			}

			/// <summary>
			/// IsNullable is false here, in contrast to the frame parameters, which matches the
			/// non-nullable flags set on the Programs property.
			/// </summary>
			private static JsonParameterInfoValues[] ExecutableCtorParamInit() => new JsonParameterInfoValues[1]
			{
				new JsonParameterInfoValues
				{
					Name = "Programs", ParameterType = typeof(RecordDictionary<string, Program>), Position = 0, IsNullable = false, IsMemberInitializer = true
				}
			};
			/// <summary>
			/// Resolves and caches the metadata for Executable.References with the same unlocked
			/// lazy pattern as the other accessors.
			/// </summary>
			public JsonTypeInfo<Executable.References> ExecutableReferences => _ExecutableReferences ?? (_ExecutableReferences = (JsonTypeInfo<Executable.References>)Options.GetTypeInfo(typeof(Executable.References)));
		}
	}
}
