/*
 * Groups package instances into families keyed by family name and compares whole reports. GetLogos
 * flattens a report into logo requests. CreateCompactFrame and CreateExpandedFrame compare this
 * report's families with a reference report through the CompactFrame and ExpandedFrame helpers.
 * The Is…Defined methods look up a package or application key within one family.
 */
using System.Collections.Generic;
using System.Linq;
using Valnovan.Monitoring.Agent.Services;
using Valnovan.Monitoring.Agent.Collections;
namespace Valnovan.Monitoring.Agent.Model
{
	public sealed record PackagingReport
	{
		public RecordDictionary<string, PackageFamily> Families { get; init; }

		public PackagingReport()
		{
			Families = new RecordDictionary<string, PackageFamily>();
		}

		public IEnumerable<LogoRequest> GetLogos()
		{
			// Each family yields one request per package, then one request per package listed
			// under each application. An application listed in two packages therefore gives two
			// requests.
			foreach (var (family, data) in Families)
			{
				foreach (var package in data.Packages.Keys)
				{
					yield return new PackageLogoRequest
					{
						Family = family,
						Package = package
					};
				}

				foreach (var (application, info) in data.Applications)
				{
					foreach (var package in info.Packages.Keys)
					{
						yield return new ApplicationLogoRequest
						{
							Family = family,
							Application = application,
							Package = package
						};
					}
				}
			}
		}

		public static PackagingReport FromInstances(IEnumerable<PackageInstance> instances)
		{
			var families = instances
				.GroupBy(i => i.Family)
				.Select(g => (g, PackageFamily.FromInstances(g, o => o[0])));

			return new PackagingReport
			{
				Families = families.ToDictionary(e => e.Item1.Key, e => e.Item2).AsRecord(),
			};
		}

		public CompactFrame<PackagingReport, References> CreateCompactFrame(PackagingReport reference)
		{
			// Each family is compared through its own CreateCompactFrame. The last lambda builds a
			// family holding only Name and Publisher, which is passed to the helper.
			var inner = CompactFrame.CreateCompactFrame(Families, reference.Families, (current, reference) => current.CreateCompactFrame(reference), family => new PackageFamily { Name = family.Name, Publisher = family.Publisher });

			return new CompactFrame<PackagingReport, References>
			{
				Updates = new PackagingReport
				{
					Families = inner.Updates,
				},
				Removals = new References
				{
					Families = inner.Removals,
				},
			};
		}

		public ExpandedFrame<PackagingReport> CreateExpandedFrame(PackagingReport reference)
		{
			// Unlike the compact frame, this one carries additions, updates and removals as full
			// reports.
			var result = ExpandedFrame.CreateExpandedFrame(Families, reference.Families);

			return new ExpandedFrame<PackagingReport>
			{
				Additions = new PackagingReport
				{
					Families = result.Additions,
				},
				Updates = new PackagingReport
				{
					Families = result.Updates,
				},
				Removals = new PackagingReport
				{
					Families = result.Removals,
				},
			};
		}

		public bool IsApplicationDefined(string family, string application)
		{
			// An unknown family returns false rather than throwing.
			if (!Families.TryGetValue(family, out var info))
			{
				return false;
			}

			return info.Applications.ContainsKey(application);
		}

		public bool IsPackageDefined(string family, string package)
		{
			if (!Families.TryGetValue(family, out var info))
			{
				return false;
			}

			return info.Packages.ContainsKey(package);
		}

		public sealed record References
		{
			public RecordDictionary<string, PackageFamily.References> Families { get; init; }

			public References()
			{
				Families = new RecordDictionary<string, PackageFamily.References>();
			}
		}
	}
}
