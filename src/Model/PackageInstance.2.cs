/*
 * Turns the current user's installed Windows app packages into immutable records, each holding
 * identity strings, a converted package model and its applications keyed by id. FromPackage gets
 * application user model ids from the package manifest, or from the package's app list entries if
 * that read gives null, and keeps only ids that resolve to an AppInfo. Interop composes the ids
 * through a Kernel32 call and grows its native buffer until the call succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Management.Deployment;

using System.IO;
using Windows.ApplicationModel.Resources;
using Valnovan.Monitoring.Agent.Collections;
namespace Valnovan.Monitoring.Agent.Model
{
	public sealed partial record PackageInstance
	{
		/// <summary>
		/// Manifest elements are matched in this namespace, while the Id attribute is read without
		/// one.
		/// </summary>
		static readonly XNamespace ns = (XNamespace)"http://schemas.microsoft.com/appx/manifest/foundation/windows10";

		public DateTimeOffset Timestamp { get; init; }

		public required string Id { get; init; }
		public required string Family { get; init; }
		public required string Name { get; init; }
		public required string Publisher { get; init; }

		public required Package Package { get; init; }

		public RecordDictionary<string, ApplicationDescription> Applications { get; init; }

		public PackageInstance()
		{
			// Set in UTC when the record is created; an object initializer can still replace it
			// because the property is init-only.
			Timestamp = DateTimeOffset.UtcNow;

			Applications = new RecordDictionary<string, ApplicationDescription>();
		}

		public static IEnumerable<PackageInstance> FromPackages()
		{
			var manager = new PackageManager();

			// An empty user security id selects the current user, and each package is converted
			// only as the caller enumerates.
			foreach (var package in manager.FindPackagesForUser(String.Empty))
			{
				yield return FromPackage(package);
			}
		}

		public static PackageInstance TryFromPackage(string package)
		{
			try
			{
				var manager = new PackageManager();

				// The package is looked up by its full name; a missing package or any thrown
				// exception yields null.
				var result = manager.FindPackageForUser(String.Empty, package);

				if (result is null)
				{
					return null;
				}

				return FromPackage(result);
			}
			catch { return null; }
		}

		public static PackageInstance FromPackage(Windows.ApplicationModel.Package package)
		{
			var id = package.Id;

			// Manifest ids are used unless that read returns null (no Applications element or a
			// load failure), and ids that AppInfo cannot resolve are dropped. Two entries with the
			// same AppInfo Id would make ToDictionary throw.
			var apps = (TryGetApplicationIds(id.FamilyName, package) ?? TryGetAppListEntryIds(package))
				.Select(id => (id, info: TryGetAppInfo(id)))
				.Where(a => a.info != null)
				.Select(a => a.info!);

			return new PackageInstance
			{
				Id = id.FullName,
				Family = id.FamilyName,
				Name = id.Name,
				Publisher = id.Publisher,

				Package = Package.FromPackage(package),

				Applications = apps.ToDictionary(e => e.Id, e => ApplicationDescription.FromApplication(e.DisplayInfo)).AsRecord(),
			};
		}

		public static string? TryFormatApplicationUserModelId(string family, string application)
			=> Interop.TryFormatApplicationUserModelId(family, application);

		internal static AppInfo? TryGetAppInfo(string id)
		{
			try
			{
				return AppInfo.GetFromAppUserModelId(id);
			}
			catch { return null; }
		}

		static IEnumerable<string>? TryGetApplicationIds(string family, Windows.ApplicationModel.Package package)
		{
			try
			{
				var apps = XDocument.Load(Path.Join(package.InstalledPath, "AppxManifest.xml")).Root?.Element(ns + "Applications");

				if (apps is null)
				{
					return null;
				}

				return apps
					.Elements(ns + "Application")
					.Select(e => (element: e, id: (string?)e.Attribute("Id")))
					.Where(e => e.id != null)
					.Select(e => (e.element, e.id, amuid: Interop.TryFormatApplicationUserModelId(family, e.id!)))
					.Where(e => e.amuid != null)
					.Select(e => e.amuid!);
			}
			catch { return null; }
		}

		static IEnumerable<string> TryGetAppListEntryIds(Windows.ApplicationModel.Package package)
			=> package.GetAppListEntries().Select(e => e.AppUserModelId);

		static partial class Interop
		{
			[LibraryImport("Kernel32.dll", StringMarshalling = StringMarshalling.Utf16)]
			private static unsafe partial int FormatApplicationUserModelId(string family, string application, ref int length, nint buffer);

			public static string? TryFormatApplicationUserModelId(string family, string application)
			{
				// The maximum length is the sum of the two values passed in plus 2 for the additional characters, and the value includes the terminating null character.
				int length = family.Length + application.Length + 2;
				nint buffer = Marshal.AllocHGlobal(length * sizeof(char));

				try
				{
					while (true)
					{
						int value = FormatApplicationUserModelId(family, application, ref length, buffer);

						if (value == 0) { break; }
						// On 0x7A the buffer is grown to the length the call wrote back and the
						// call is retried; any other nonzero result gives null.
						if (value == 0x7A) { buffer = Marshal.ReAllocHGlobal(buffer, (nint)(length * sizeof(char))); continue; }

						return null;
					}

					// The length now counts the terminating null, so one char fewer is read.
					return Marshal.PtrToStringUni(buffer, length - 1);
				}
				finally
				{
					// Runs on every path, including the null return, so the possibly reallocated
					// buffer is freed exactly once.
					Marshal.FreeHGlobal(buffer);
				}
			}
		}
	}
}
