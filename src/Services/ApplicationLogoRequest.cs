/*
 * Asks an ILogoResolver for a packaged application's icon and, when one is found, wraps it in a
 * multipart form that also carries the package family, package and application strings that
 * identify it. Instances come from JSON through the polymorphic LogoRequest base, where Family,
 * Application and Package must be present and Size may be left out.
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
    /// <summary>Represents a request for an application logo.</summary>
    public class ApplicationLogoRequest : LogoRequest
    {
        /// <summary>Gets the default size of icons.</summary>
        public const UInt32 DefaultSize = 44u;

        /// <summary>Gets the package family.</summary>
        [JsonRequired]
        public required String Family
        {
            get; init;
        }
        /// <summary>Gets the application.</summary>
        [JsonRequired]
        public required String Application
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
            // When left out, DefaultSize of 44 is used; an explicit value, including 0, is passed
            // on unchanged.
            get; init;
        }

        /// <inheritdoc/>
        [UnsupportedOSPlatform("browser")]
        [UnsupportedOSPlatform("ios")]
        [UnsupportedOSPlatform("macos")]
        [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms. 'Windows.Management.Deployment.PackageManager.FindPackageForUser(string, string)' is unsupported on: 'macOS', 'tvOS', 'ios'", Justification = "Windows is targeted.")]
        public override async ValueTask<HttpContent?> TryResolve(ILogoResolver resolver, CancellationToken cancellationToken = default)
        {
            // With no Size the resolver is asked for 44 pixels; with Size 96 it is asked for 96.
            // The LogoResolver implementation throws for 0.
            var content = await resolver.TryGetApplicationLogo(this.Family, this.Application, this.Package, this.Size ?? DefaultSize, cancellationToken);

            // A null from the resolver means no logo was found, so the whole request yields null
            // rather than a form without an icon.
            if (content is null)
                return null;

            // Part names come from nameof lowered, giving type, os, family, package and
            // application. The icon is always added last under the file name icon.png.
            return new MultipartFormDataContent()
            {
                { new StringContent("packaged_app"  ), $"{nameof(Type    ).ToLowerInvariant()}" },
                { new StringContent("windows"       ), "os" },
                { new StringContent(this.Family     ), $"{nameof(Family  ).ToLowerInvariant()}" },
                { new StringContent(this.Package    ), $"{nameof(Package ).ToLowerInvariant()}" },
                { new StringContent(this.Application), $"{nameof(Application).ToLowerInvariant()}" },
                { content, "icon", "icon.png" },
            };
        }
    }
}
