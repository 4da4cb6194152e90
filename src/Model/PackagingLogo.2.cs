/*
 * Fetches square logo streams for a package or for one of its applications. Each method returns
 * null when the package or app is not found, when identities don't match, or when a call throws. A
 * zero size is the only case that throws, because that check runs before the try.
 */
using System;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage.Streams;
using Windows.Management.Deployment;

namespace Valnovan.Monitoring.Agent.Model
{
	public sealed record PackagingLogo
	{
		public static IRandomAccessStreamReference? FromPackage(string family, string package, uint size)
		{
			if (size == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(size));
			}

			try
			{
				var manager = new PackageManager();

				var result = manager.FindPackageForUser(String.Empty, package);

				if (result is null)
				{
					return null;
				}

				// A match on full name is not enough; the package must also belong to the
				// requested family.
				if (result.Id.FamilyName != family)
				{
					return null;
				}

				return result.GetLogoAsRandomAccessStreamReference(new Size(size, size));
			}
			catch { return null; }
		}

		public static IRandomAccessStreamReference? FromApplication(string family, string application, string package, uint size)
		{
			if (size == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(size));
			}

			try
			{
				var id = PackageInstance.TryFormatApplicationUserModelId(family, application);

				if (id == null)
				{
					return null;
				}

				var result = AppInfo.GetFromAppUserModelId(id);

				if (result is null)
				{
					return null;
				}

				// The app is resolved by id alone, so a different owning package is rejected here.
				if (result.Package.Id.FullName != package)
				{
					return null;
				}

				return result.DisplayInfo.GetLogo(new Size(size, size));
			}
			catch { return null; }
		}
	}
}
