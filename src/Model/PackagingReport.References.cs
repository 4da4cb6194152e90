/*
 * Holds the per-family references that a compact frame lists as updates and removals.
 */
using Valnovan.Monitoring.Agent.Collections;

namespace Valnovan.Monitoring.Agent.Model;

partial record PackagingReport
{
	public sealed record References
	{
		public RecordDictionary<string, PackageFamily.References> Families { get; init; } = new();
	}
}
