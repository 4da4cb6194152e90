/*
 * Asks an ILogoResolver for the icon of an installed application, identified by an installation
 * target and an id, and when found sends it in a multipart form alongside those identifiers.
 * Target and Id are required on deserialization, and an omitted Size falls back to 32.
 */
using System;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Services
{
    /// <summary>Represents a request for an installation logo.</summary>
    public class InstallationLogoRequest : LogoRequest
    {
        /// <summary>Gets the default size of icons.</summary>
        public const UInt32 DefaultSize = 32u;

        /// <summary>Gets the target.</summary>
        [JsonRequired]
        public required InstallationTarget Target
        {
            get; init;
        }
        /// <summary>Gets the identifier.</summary>
        [JsonRequired]
        public required String Id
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
        public override async ValueTask<HttpContent?> TryResolve(ILogoResolver resolver, CancellationToken cancellationToken = default)
        {
            // Size null gives a request at 32 pixels. Target and Id go to the resolver exactly as
            // deserialized.
            var content = await resolver.TryGetInstallationLogo(this.Target, this.Id, this.Size ?? DefaultSize, cancellationToken);

            // A null result means the resolver found no logo, so no form is built.
            if (content is null)
                return null;

            // The target is written as its enum member name in lower case, so the form carries the
            // name rather than the numeric value. The type part is installed_app.
            return new MultipartFormDataContent()
            {
                { new StringContent("installed_app"                        ), $"{nameof(Type    ).ToLowerInvariant()}" },
                { new StringContent("windows"                              ), "os" },
                { new StringContent(Target.ToString().ToLowerInvariant()   ), $"{nameof(Target).ToLowerInvariant()}" },
                { new StringContent(this.Id                                ), $"{nameof(Id      ).ToLowerInvariant()}" },
                { content, "icon", "icon.png" },
            };
        }
    }
}
