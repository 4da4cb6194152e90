using Valnovan.Monitoring.Agent.Collections;
using Valnovan.Monitoring.Agent.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// Holds the JSON serialization contexts for the report messages and their references.
/// </summary>
/// <remarks>The source-generated context writes enums as strings. The wrapping context runs the creation of record
/// lists, sets and dictionaries inside a record collection serialization operation.</remarks>
public partial class JsonTypes
{
    /// <summary>
    /// Resolves type information from the source-generated context and wraps the creation of record collections.
    /// </summary>
    private class JsonContext : JsonContextBase, IJsonTypeInfoResolver
    {
        /// <summary>
        /// Casting this instance to IJsonTypeInfoResolver would re-enter the explicit
        /// implementation below. A separate generated instance reaches the source-generated lookup
        /// instead.
        /// </summary>
        private readonly JsonContextBase @base = new();

        /// <summary>
        /// Initializes a new context with the specified serializer options.
        /// </summary>
        /// <param name="options">JSON serializer options applied during serialization.</param>
        public JsonContext(JsonSerializerOptions options) : base(options)
        {
        }

        /// <summary>
        /// Resolves the type information for the specified type.
        /// </summary>
        /// <param name="type">The type to resolve.</param>
        /// <param name="options">JSON serializer options applied during serialization.</param>
        /// <returns>The type information, or <see langword="null"/> if the type is not known.</returns>
        [System.Diagnostics.CodeAnalysis.DynamicDependency(DynamicallyAccessedMemberTypes.PublicMethods, typeof(RecordDictionary<,>))]
        JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
        {
            // Types unknown to the generated context resolve to null, which the serializer treats
            // as not supported by this resolver.
            if (((IJsonTypeInfoResolver)@base).GetTypeInfo(type, options) is not JsonTypeInfo jsonTypeInfo)
            {
                return null;
            }

            // Only the generic definition is compared, so every RecordList<T> gets wrapped
            // whatever its element type.
            if (jsonTypeInfo.Type.IsGenericType && jsonTypeInfo.Type.GetGenericTypeDefinition() == typeof(RecordList<>))
            {
                // The original factory is captured before replacement. Otherwise the new delegate
                // would call itself endlessly.
                var createObject = jsonTypeInfo.CreateObject;
                // Without a generated factory there is nothing to wrap, so the type info is left
                // unchanged.
                if (createObject is not null)
                {
                    jsonTypeInfo.CreateObject = () => RecordCollection.ExecuteSerializationOperation(createObject);
                }
            }

            if (jsonTypeInfo.Type.IsGenericType && jsonTypeInfo.Type.GetGenericTypeDefinition() == typeof(RecordSet<>))
            {
                // Captured for the same reason as the list factory above.
                var createObject = jsonTypeInfo.CreateObject;
                if (createObject is not null)
                {
                    jsonTypeInfo.CreateObject = () => RecordCollection.ExecuteSerializationOperation(createObject);
                }
            }

            if (jsonTypeInfo.Type.IsGenericType && jsonTypeInfo.Type.GetGenericTypeDefinition() == typeof(RecordDictionary<,>))
            {
                // Captured for the same reason as the list factory above.
                var createObject = jsonTypeInfo.CreateObject;
                if (createObject is not null)
                {
                    jsonTypeInfo.CreateObject = () => RecordCollection.ExecuteSerializationOperation(createObject);
                }
            }

            return jsonTypeInfo;
        }
    }
}
