using System;
using System.Linq;
using Valnovan.Monitoring.Agent.Collections;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace Valnovan.Monitoring.Agent.Model
{
    /// <summary> Handle an execution report. </summary>
    /// <remarks> Note that this is the result of applying the filter. </remarks>
    public partial record ExecutionReport
    {
        /// <summary> All the executables of interest. </summary>
        public RecordDictionary<string, Executable> Executables { get; init; } = new();

        /// <summary> The fully resolved referential. </summary>
        public record References
        {
            /// <summary> The executables identified. </summary>
            public RecordDictionary<string, Executable.References> Executables { get; init; } = new();

            /// <summary> The default (empty) collection of references. </summary>
            public static readonly References Empty = new() { Executables = new() };
        }
    }
}
