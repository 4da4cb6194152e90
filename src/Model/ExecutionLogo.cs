using System;
using System.Linq;
using Valnovan.Monitoring.Agent.Collections;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace Valnovan.Monitoring.Agent.Model
{
    /// <summary> Handle a logo request. </summary>
    public class ExecutionLogoRequest
    {
        /// <summary> The executable for which the logo is requested. </summary>
        public required string Executable { get; init; }

        /// <summary> The specific location within the executable for which the logo is requested. </summary>
        public required string Program { get; init; }

        /// <summary> The specific logo size (if applicable). </summary>
        public uint? Size { get; init; }
    }

    /// <summary> Handle an execution report. </summary>
    /// <remarks> Note that this is the rusult of applying the filter. </remarks>
    public record ExecutionReport
    {
        /// <summary> All the executables of interest. </summary>
        public RecordDictionary<string, Executable> Executables { get; init; }

        /// <summary> The execution subject. </summary>
        public readonly ExecutionSubject Subject = ExecutionSubject.Processes;

        /// <summary> The referential information. </summary>
        [JsonIgnore]
        public References Referentials = References.Empty;

        /// <summary> Resolve references. </summary>
        /// <param name="ReceiptedAt"> Identify the instant at which the report was receipted. </param>
        public bool Resolve(in DateTimeOffset ReceiptedAt)
        {
            // Update the referential information (if necessary)...
            var receiptedAt = ReceiptedAt;
            // ToArray forces every entry to be visited, so the side effects run for the whole
            // dictionary rather than lazily. The leading false only lines up the chain. Because ||
            // short-circuits, an executable's own Resolve runs only when
            // Referentials.Executables.Add returns false for it. An empty Executables gives an
            // empty array here.
            var result = this.Executables.Select((kvp) => false
                    || Referentials.Executables.Add(kvp.Value, receiptedAt)
                    || kvp.Value.Resolve(in Referentials, receiptedAt)
                ).ToArray();

            // Return the indication...
            return result.Any();
        }

        /// <summary> The fully resolved referential. </summary>
        public record References
        {
            /// <summary> The executables identified. </summary>
            public RecordDictionary<string, Executable.References> Executables { get; init; }

            /// <summary> The default (empty) collection of references. </summary>
            public static readonly References Empty = new() { Executables = new() };
        }
    }
}
