/*
 * Asks an ILogoResolver for the icon of an executable and, when one is found, packs it into a
 * multipart form together with the executable and program strings that identify it. Both strings
 * are required when deserializing, and an omitted Size falls back to 32.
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
    /// <summary>Represents a request for an execution logo.</summary>
    public class ExecutionLogoRequest : LogoRequest
    {
        /// <summary>Gets the default size of icons.</summary>
        public const UInt32 DefaultSize = 32u;

        /// <summary>Gets the executable.</summary>
        [JsonRequired]
        public required String Executable
        {
            get; init;
        }
        /// <summary>Gets the program.</summary>
        [JsonRequired]
        public required String Program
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
            // A missing Size becomes 32. An explicit 0 is not replaced by the default, and the
            // LogoResolver implementation rejects it with ArgumentOutOfRangeException.
            var content = await resolver.TryGetExecutionLogo(this.Executable, this.Program, this.Size ?? DefaultSize, cancellationToken);

            // No icon means no form, and the caller receives null.
            if (content is null)
                return null;

            // The parts are type (value executable), os, executable and program, each named
            // through nameof lowered, followed by the icon as icon.png.
            return new MultipartFormDataContent()
            {
                { new StringContent("executable" ), $"{nameof(Type      ).ToLowerInvariant()}" },
                { new StringContent("windows"    ), "os" },
                { new StringContent(this.Executable), $"{nameof(Executable).ToLowerInvariant()}" },
                { new StringContent(this.Program), $"{nameof(Program).ToLowerInvariant()}" },
                { content, "icon", "icon.png" },
            };
        }
    }
}
