namespace Valnovan.Monitoring.Agent.Model;

using Collections;

using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;

public sealed partial record PackagingReport
{
	public RecordDictionary<string, PackageFamily> Families { get; init; } = new();
	
	/// <summary>
	/// Lazily yields one request per package of each family, then one per package listed under each
	/// of that family's applications. The same package can therefore appear in both kinds of
	/// request.
	/// </summary>
	public IEnumerable<LogoRequest> GetLogos()
	{
		foreach (var (id, family) in Families)
		{
			foreach (var package in family.Packages.Keys)
			{
				yield return new PackageLogoRequest()
				{
					Family = id,
					Package = package
				};
			}

			foreach (var (application, app) in family.Applications)
			{
				foreach (var package in app.Packages.Keys)
				{
					yield return new ApplicationLogoRequest()
					{
						Family = id,
						Application = application,
						Package = package
					};
				}
			}
		}
	}

	public static PackagingReport FromInstances(IEnumerable<PackageInstance> instances)
	{
		// Instances are grouped by family name, and each group becomes one PackageFamily.
		var packageFamilies = instances
			.GroupBy((i) => i.Family)
			.Select((g) => new
			{
				g,
				family = PackageFamily.FromInstances(g, static (o) => o[0])
			})
			.Select((a) => new
			{
				a.g.Key,
				Family = a.family
			});

		// Keys cannot collide here because GroupBy has already made them unique.
		var families = packageFamilies
			.ToDictionary((e) => e.Key, (e) => e.Family);

		return new PackagingReport()
		{
			Families = families.AsRecord()
		};
	}
	
	/// <summary>
	/// Each family is diffed through PackageFamily.CreateCompactFrame. The factory lambda copies
	/// only Name and Publisher from a family. The frame carries updates and removals, both in
	/// References form.
	/// </summary>
	public CompactFrame<PackagingReport, References> CreateCompactFrame(PackagingReport reference)
	{
		var frame = CompactFrame.CreateCompactFrame(
			this.Families, reference.Families,
			static (c, r) => c.CreateCompactFrame(r),
			(i) => new PackageFamily() { Name = i.Name, Publisher = i.Publisher }
		);
		
		return new CompactFrame<PackagingReport, References>()
		{
			Updates = new() { Families = frame.Updates },
			Removals = new() { Families = frame.Removals },
		};
	}
	
	/// <summary>
	/// The additions, updates and removals are each wrapped in a report that holds only the
	/// Families map.
	/// </summary>
	public ExpandedFrame<PackagingReport> CreateExpandedFrame(PackagingReport reference)
	{
		var frame = ExpandedFrame.CreateExpandedFrame(
			this.Families, reference.Families
		);
		
		return new ExpandedFrame<PackagingReport>()
		{
			Additions = new() { Families = frame.Additions },
			Updates = new() { Families = frame.Updates },
			Removals = new() { Families = frame.Removals },
		};
	}
	
	/// <summary>
	/// Determines whether an application exists in the specified package family.
	/// </summary>
	/// <param name="family">
	/// The package family containing the application to check.
	/// </param>
	/// <param name="application">
	/// The application identifier to check for within the specified package family.
	/// </param>
	/// <returns>
	/// <c>true</c> if the specified package family contains the specified application; otherwise, <c>false</c>.
	/// </returns>
	public bool IsApplicationDefined(string family, string application)
		=> Families.TryGetValue(family, out var fam) && fam.Applications.ContainsKey(application);

	/// <summary>
	/// Determines whether a package exists within the specified package family.
	/// </summary>
	/// <param name="family">
	/// The package family to search within.
	/// </param>
	/// <param name="package">
	/// The package name or identifier to check for existence within the family.
	/// </param>
	/// <returns>
	/// <c>true</c> if the package family contains the specified package; otherwise, <c>false</c>.
	/// </returns>
	public bool IsPackageDefined(string family, string package)
		=> Families.TryGetValue(family, out var fam) && fam.Packages.ContainsKey(package);
}
