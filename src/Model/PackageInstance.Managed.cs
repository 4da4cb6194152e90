/*
 * Builds PackageInstance records from the Windows package manager for the current user, either for
 * every installed package or for one found by full name. FromPackage takes identity fields from
 * the package and collects application user model ids, formatted from the family and the
 * manifest's application ids, or taken from the package's app list entries when the manifest can't
 * be read. It then resolves each id to an AppInfo to fill Applications. The Interop class wraps
 * the Kernel32 calls that format and parse those ids, growing an unmanaged buffer when a call
 * reports it too small.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Xml.Linq;

namespace Valnovan.Monitoring.Agent.Model;

using Collections;

using Windows.ApplicationModel;
using Windows.Management.Deployment;

partial record PackageInstance
{
	/// <summary>
	/// The Applications and Application elements are matched only under this namespace, while the
	/// Id attribute is read unqualified.
	/// </summary>
	private static readonly XNamespace ns = "http://schemas.microsoft.com/appx/manifest/foundation/windows10";
	
	[SupportedOSPlatform("windows10.0.19041.0")]
	public static IEnumerable<PackageInstance> FromSystem()
	{
		return FromManager(new PackageManager());
	}

	[SupportedOSPlatform("windows10.0.19041.0")]
	public static PackageInstance? TryFromPackage(string package)
	{
		try
		{
			var manager = new PackageManager();
			// package is a full name; an empty user string means the current user, and a missing
			// package or any thrown error ends as null.
			var item = manager.FindPackageForUser(string.Empty, package);

			if (item is null)
				return null;

			return FromPackage(item);
		}
		catch
		{
			return null;
		}
	}

	internal static AppInfo? TryGetAppInfo(string id)
	{
		try
		{
			return AppInfo.GetFromAppUserModelId(id);
		}
		catch
		{
			return null;
		}
	}	

	[SupportedOSPlatform("windows10.0.19041.0")]
	public static IEnumerable<PackageInstance> FromManager(PackageManager manager)
	{
		var items = manager.FindPackagesForUser(string.Empty);

		foreach (var item in items)
		{
			// Deferred: each package is converted only as the caller enumerates, so no work
			// happens at the call itself.
			yield return FromPackage(item);
		}
	}

	[SupportedOSPlatform("Windows10.0.19041.0")]
	public static PackageInstance FromPackage(Windows.ApplicationModel.Package package)
	{	
		var id = package.Id;

		// Returns null only when the manifest can't be loaded or has no Applications element; an
		// Applications element without usable entries gives an empty sequence, which does not
		// trigger the app-list fallback.
		IEnumerable<string>? TryReadManifestGroups(string family)
		{
			try
			{
				var manifest = Path.Join(package.InstalledPath, "AppxManifest.xml");
				var doc = XDocument.Load(manifest);

				var root = doc.Root?.Element(ns + "Applications");
				if (root is null)
					return null;
				
				// The chain is deferred, so TryGetGroup runs when apps is enumerated below;
				// Application elements without an Id, or whose id can't be formatted, are dropped.
				var groups = root.Elements(ns + "Application")
					.Select(static (element) => new
					{
						element,
						id = (string?)element.Attribute("Id")
					})
					.Where(static (application) => application.id is not null)
					.Select((application) => new
					{
						application,
						group = TryGetGroup(family, application.id!)
					})
					.Where(static (application) => application.group is not null);
				
				return groups
					.Select(static (application) => application.group!);
			}
			catch
			{
				return null;
			}
		}

		IEnumerable<string> ReadAppListGroups()
		{				
			return package.GetAppListEntries()
				.Select(static (e) => e.AppUserModelId);
		}

		var apps = TryReadManifestGroups(id.FamilyName) ?? ReadAppListGroups();

		var info = apps.Select(
			(a) => new
			{
				group = a,
				item = TryGetAppInfo(a)
			}
		);
		// Ids that AppInfo can't resolve are skipped, so Applications can hold fewer entries than
		// the manifest lists.
		var infos = info.Where(
			(a) => a.item is not null
		).Select(
			(a) => a.item!
		);

		// Applications is keyed by AppInfo.Id, so two infos with the same Id would make
		// ToDictionary throw.
		return new PackageInstance()
		{
			Id = id.FullName,
			Family = id.FamilyName,
			Name = id.Name,
			Publisher = id.Publisher,
			Package = Package.FromPackage(package),
			
			Applications = infos
				.ToDictionary((e) => e.Id, (e) => ApplicationDescription.FromApplication(e.DisplayInfo))
				.AsRecord()
		};
	}

	[SupportedOSPlatform("windows")]
	private static partial class Interop
	{
		public static string? TryFormatApplicationUserModelId(string family, string application)
		{
			const int success = 0;
			const int error_insufficient_buffer = 122;

			// Leaves room for a separator and the terminating null: a 5-char family and a 3-char
			// application give 10 chars, or 20 bytes of UTF-16.
			int length = family.Length + application.Length + 2;
			nint buffer = Marshal.AllocHGlobal(length * 2);

			try
			{
				while (true)
				{
					// On an insufficient-buffer result the loop reallocates to the length the call
					// left in length and retries; any other nonzero result returns null.
					int result = FormatApplicationUserModelId(family, application, ref length, buffer);

					if (result is success)
						break;

					if (result is error_insufficient_buffer)
					{
						buffer = Marshal.ReAllocHGlobal(buffer, length * 2);
						continue;
					}

					return null;
				}

				// length counts the terminator here, so one fewer char is read.
				return Marshal.PtrToStringUni(buffer, length - 1);
			}
			finally
			{
				// Runs on every path, including the null return, after the string has been copied
				// into managed memory.
				Marshal.FreeHGlobal(buffer);
			}
		}

		[LibraryImport("Kernel32.dll", StringMarshalling = StringMarshalling.Utf16)]
		private static partial int FormatApplicationUserModelId(string family, string application, ref int length, nint buffer);

		public static bool TryParseApplicationUserModelId(
			string id,
			[NotNullWhen(true)] out string? family,
			[NotNullWhen(true)] out string? application)
		{
			const int success = 0;
			const int error_insufficient_buffer = 122;
	
			// Neither part can be longer than the whole id, so id.Length plus a terminator sizes
			// each half, and both halves share one allocation back to back.
			int familyLength = id.Length + 1;
			int applicationLength = id.Length + 1;
			// Nullable so that if AllocHGlobal throws, the finally block has nothing to free.
			nint? buffer = null;

			try
			{
				buffer = Marshal.AllocHGlobal((familyLength + applicationLength) * 2);
				var memory = (familyBuffer: buffer.Value, applicationBuffer: buffer.Value + (familyLength * 2));

				while (true)
				{
					int result = ParseApplicationUserModelId(id, ref familyLength, memory.familyBuffer, ref applicationLength, memory.applicationBuffer);

					if (result is success)
						break;

					if (result is error_insufficient_buffer)
					{
						buffer = Marshal.ReAllocHGlobal(buffer.Value, (familyLength + applicationLength) * 2);
						continue;
					}

					family = null;
					application = null;
					return false;
				}
				
				family = Marshal.PtrToStringUni(memory.familyBuffer, familyLength - 1)!;
				application = Marshal.PtrToStringUni(memory.applicationBuffer, applicationLength - 1)!;
				// An empty family or application counts as failure even when the call succeeded.
				return family.Length > 0 && application.Length > 0;
			}
			finally
			{
				if (buffer is not null)
					Marshal.FreeHGlobal(buffer.Value);
			}
		}

		[LibraryImport("Kernel32.dll", StringMarshalling = StringMarshalling.Utf16)]
		private static partial int ParseApplicationUserModelId(string id, ref int familyLength, nint familyBuffer, ref int applicationLength, nint applicationBuffer);
	}

	[SupportedOSPlatform("windows")]
	public static string? TryGetGroup(string family, string application)
	{
		return Interop.TryFormatApplicationUserModelId(family, application);
	}

	/// <summary>
	/// Splits a group back into family and application id, returning false with both outs null on
	/// failure.
	/// </summary>
	[SupportedOSPlatform("windows")]
	public static bool TryResolveGroup(string group, [NotNullWhen(true)] out string? family, [NotNullWhen(true)] out string? application)
	{
		return Interop.TryParseApplicationUserModelId(group, out family, out application);
	}
}
