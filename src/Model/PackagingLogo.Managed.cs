/*
 * Finds a logo stream for a package or one of its applications at a square size. A stream comes
 * back only when the lookup succeeds and the result matches the given family or full package name.
 * Any exception gives null.
 */
using System.Runtime.Versioning;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;
using Windows.Storage.Streams;

namespace Valnovan.Monitoring.Agent.Model;

partial record PackagingLogo
{
	[SupportedOSPlatform("windows10.0.19041.0")]
	public static IRandomAccessStreamReference? FromPackage(
		string family,
		string package,
		uint size)
	{
		// Zero size throws before the try, so it is not turned into null.
		ArgumentOutOfRangeException.ThrowIfZero(size);
		
		try
		{
			var manager = new PackageManager();
			var item = manager.FindPackageForUser(string.Empty, package);
			
			if (item is null)
				return null;
			
			// A package whose full name matches but whose family differs is treated as not found.
			if (item.Id.FamilyName != family)
				return null;
			
			return item.GetLogoAsRandomAccessStreamReference(new Size(size, size));
		}
		catch
		{
			return null;
		}
	}
	
	[SupportedOSPlatform("windows10.0.19041.0")]
	public static IRandomAccessStreamReference? FromApplication(
		string family,
		string application,
		string package,
		uint size)
	{
		ArgumentOutOfRangeException.ThrowIfZero(size);
		
		try
		{
			string? group = PackageInstance.TryGetGroup(family, application);
			
			if (group is null)
				return null;
			
			var item = AppInfo.GetFromAppUserModelId(group);
			
			if (item is null)
				return null;
			
			// The application must resolve to the exact package full name given.
			if (item.Package.Id.FullName != package)
				return null;
			
			return item.DisplayInfo.GetLogo(new Size(size, size));
		}
		catch
		{
			return null;
		}
	}
}
