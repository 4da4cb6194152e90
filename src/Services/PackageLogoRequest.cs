/*
 * Asks an ILogoResolver for the logo of a whole package, identified by family and package, and
 * when found sends it in a multipart form with those identifiers and the kind package. Family and
 * Package are required on deserialization. An omitted Size falls back to 150, larger than the 44
 * used for application logos and the 32 used for executables and installations.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Services
{
    /// <summary>Represents a request for a package logo.</summary>
    public class PackageLogoRequest : LogoRequest
    {
        /// <summary>Gets the default size of icons.</summary>
        public const UInt32 DefaultSize = 150u;

        /// <summary>Gets the package family.</summary>
        [JsonRequired]
        public required String Family
        {
            get; init;
        }
        /// <summary>Gets the package.</summary>
        [JsonRequired]
        public required String Package
        {
            get; init;
        }

        /// <summary>Gets the required size.</summary>
        public UInt32? Size
        {
            get; init;
        }

        /// <inheritdoc/>
        [UnsupportedOSPlatform("browser")]
        [UnsupportedOSPlatform("ios")]
        [UnsupportedOSPlatform("macos")]
        [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms. 'Windows.Management.Deployment.PackageManager.FindPackageForUser(string, string)' is unsupported on: 'macOS', 'tvOS', 'ios'", Justification = "Windows is targeted.")]
        public override async ValueTask<HttpContent?> TryResolve(ILogoResolver resolver, CancellationToken cancellationToken = default)
        {
            // Size null gives a request at 150 pixels. The resolver hands the size to the package
            // lookup rather than scaling an image afterwards.
            var content = await resolver.TryGetPackageLogo(this.Family, this.Package, this.Size ?? DefaultSize, cancellationToken);

            // Without a logo the request resolves to null, so nothing is sent for this package.
            if (content is null)
                return null;

            // The parts are type (value package), os, family and package, named through nameof
            // lowered, with the icon last as icon.png whatever image type the resolver returned.
            return new MultipartFormDataContent()
            {
                { new StringContent("package"  ), $"{nameof(Type   ).ToLowerInvariant()}" },
                { new StringContent("windows"  ), "os" },
                { new StringContent(this.Family), $"{nameof(Family ).ToLowerInvariant()}" },
                { new StringContent(this.Package), $"{nameof(Package).ToLowerInvariant()}" },
                { content, "icon", "icon.png" },
            };
        }
    }
}
