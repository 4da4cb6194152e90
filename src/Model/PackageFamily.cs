/*
 * Builds a package family from timestamped package instances, keeping the newest entry per
 * instance id, and compares a family with a reference family to produce a compact frame. The
 * caller's main function picks, from the deduplicated list, the instance that supplies the name
 * and publisher.
 */
using Valnovan.Monitoring.Agent.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valnovan.Monitoring.Agent.Model;

public sealed record PackageFamily
{
    /// <summary>
    /// Carries the removal side of a frame: the removed package keys and the application
    /// references.
    /// </summary>
    public sealed record References
    {
        public RecordSet<string> Packages { get; init; } = new ();
        public RecordDictionary<string, Application.References> Applications { get; init; } = new ();
    }
    public required string Name { get; init; }
    public required string Publisher { get; init; }
    public RecordDictionary<string, Package> Packages { get; init; } = new();
    public RecordDictionary<string, Application> Applications { get; init; } = new();

    public static PackageFamily FromInstances(IEnumerable<PackageInstance> instances, Func<IReadOnlyList<PackageInstance>, PackageInstance> main)
    {
        // Newest-first ordering makes DistinctBy keep the latest entry per Id: instances with Id
        // "a" at times 1 and 5 leave only the one at 5.
        var available = instances.OrderByDescending(e => e.Timestamp).DistinctBy(e => e.Id).ToList();
        var instance = main(available);
        // Groups applications by key across all instances, and in each group keeps the newest
        // value for each instance Id.
        var applications = instances
            .SelectMany(i => i.Applications, (i, d) => (Instance: i, Application: d))
            .GroupBy(a => a.Application.Key, a => (a.Instance.Id, a.Application.Value, a.Instance.Timestamp))
            .Select(g => (Group: g, Entries: g.OrderByDescending(e => e.Timestamp).DistinctBy(e => e.Id)))
            .Select(a => (a.Group, Application: new Application{Packages = a.Entries.ToDictionary(e => e.Id, e => e.Value).AsRecord()}))
            .Select(a => (Id: a.Group.Key, Application: a.Application));

        return new(){Name = instance.Name, Publisher = instance.Publisher, Packages = available.ToDictionary(e => e.Id, e => e.Package).AsRecord(), Applications = applications.ToDictionary(e => e.Id, e => e.Application).AsRecord()};
    }

    public CompactFrame<PackageFamily, References> CreateCompactFrame(PackageFamily reference)
    {
        var packages = Packages.CreateCompactFrame(reference.Packages);
        // Each application's own CreateCompactFrame builds its frame against the matching
        // reference application.
        var applications = Applications.CreateCompactFrame(reference.Applications, (c, r) => c.CreateCompactFrame(r));
        return new() { Updates = new() { Name = Name, Publisher = Publisher, Packages = packages.Updates, Applications = applications.Updates }, Removals = new() { Packages = packages.Removals, Applications = applications.Removals } };
    }
}
