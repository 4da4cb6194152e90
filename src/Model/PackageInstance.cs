/*
 * Immutable snapshot of one installed package: its identity strings, package details and
 * applications keyed by id, stamped with the UTC time it was created.
 */
namespace Valnovan.Monitoring.Agent.Model;

using Collections;
using System.Collections.Concurrent;
using Windows.ApplicationModel;
using Windows.Management.Deployment;

public sealed partial record PackageInstance
{
	public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.UtcNow;

	public required string Id { get; init; }
	public required string Family { get; init; }

	public required string Name { get; init; }
	public string? Publisher { get; init; }

	public required Package Package { get; init; }
	
	public RecordDictionary<string, ApplicationDescription> Applications { get; init; } = new ();
}
