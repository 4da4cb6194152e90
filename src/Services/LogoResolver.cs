/*
 * Turns the identifiers from logo requests into HTTP content holding an icon image. Package and
 * application logos are located by PackagingLogo as stream references and streamed with the
 * content type the stream reports. Executable and installation logos come as Icon objects from
 * ExecutionLogo or InstallationLogo and are rendered to PNG in memory. Each public method first
 * rejects a size of zero, then returns null when the source or icon cannot be found, so callers
 * treat null as no logo. The two protected TryGetLogo overloads are virtual, so a subclass can
 * change how images become content.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Valnovan.Monitoring.Agent.Model;
using Windows.Storage.Streams;

namespace Valnovan.Monitoring.Agent.Services
{
    public class LogoResolver : ILogoResolver
    {
        /// <inheritdoc/>
        [UnsupportedOSPlatform("browser")]
        [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms. 'Windows.Management.Deployment.PackageManager.FindPackageForUser(string, string)' is unsupported on: 'macOS', 'tvOS', 'ios'", Justification = "Windows is targeted.")]
        public async ValueTask<HttpContent> TryGetPackageLogo(String family, String package, UInt32 size, CancellationToken cancellationToken = default)
        {
            // The size check runs before any lookup, so a zero size throws
            // ArgumentOutOfRangeException even for a package that does not exist.
            if (size == 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            // The size is handed to the lookup here, not to TryGetLogo, so picking an image for
            // that size is left to PackagingLogo.
            var reference = PackagingLogo.FromPackage(family, package, size);

            // A package or logo that cannot be located yields null instead of an exception.
            if (reference is null)
                return null;

            return await TryGetLogo(reference, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        [UnsupportedOSPlatform("browser")]
        [SuppressMessage("Interoperability", "CA1416:This call site is reachable on all platforms. 'Windows.Management.Deployment.PackageManager.FindPackageForUser(string, string)' is unsupported on: 'macOS', 'tvOS', 'ios'", Justification = "Windows is targeted.")]
        public async ValueTask<HttpContent> TryGetApplicationLogo(String family, String application, String package, UInt32 size, CancellationToken cancellationToken = default)
        {
            if (size == 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            // This differs from TryGetPackageLogo only in passing the application string on to the
            // lookup.
            var reference = PackagingLogo.FromApplication(family, application, package, size);

            if (reference is null)
                return null;

            return await TryGetLogo(reference, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <inheritdoc/>
        [UnsupportedOSPlatform("browser")]
        public async ValueTask<HttpContent> TryGetExecutionLogo(String executable, String program, UInt32 size, CancellationToken cancellationToken = default)
        {
            if (size == 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            // The size plays no part in locating the file. It is applied only when the icon is
            // extracted below.
            var logo = ExecutionLogo.FromFile(executable, program);

            if (logo is null)
                return null;

            // Because the await sits inside the using block, the icon is disposed only after
            // TryGetLogo has rendered it to PNG.
            using (var icon = logo.TryGetIcon(size))
            {
                if (icon is null)
                    return null;

                return await TryGetLogo(icon, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <inheritdoc/>
        [UnsupportedOSPlatform("browser")]
        public async ValueTask<HttpContent> TryGetInstallationLogo(InstallationTarget target, String id, UInt32 size, CancellationToken cancellationToken = default)
        {
            if (size == 0)
                throw new ArgumentOutOfRangeException(nameof(size));

            // The lookup uses only target and id. As with executables, the size is applied at
            // extraction.
            var logo = InstallationLogo.FromRegistry(target, id);

            if (logo is null)
                return null;

            using (var icon = logo.TryGetIcon(size))
            {
                if (icon is null)
                    return null;

                return await TryGetLogo(icon, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>Tries to get an icon content from the specified reference.</summary>
        /// <param name="reference">The reference to the logo.</param>
        /// <param name="cancellationToken">The cancellation token for this operation.</param>
        /// <returns>The task holding the content or <see langword="null"/>.</returns>
        [UnsupportedOSPlatform("browser")]
        protected virtual async ValueTask<HttpContent> TryGetLogo(IRandomAccessStreamReference reference, CancellationToken cancellationToken = default)
        {
            // The opened stream is not disposed here, because the returned StreamContent owns it
            // and closes it when the content is disposed.
            var stream = await reference.OpenReadAsync();

            // The content type is taken from the stream, so package logos are sent in whatever
            // image format they are stored in.
            return new StreamContent(stream.AsStreamForRead())
            {
                Headers =
                {
                    ContentType = new MediaTypeHeaderValue(stream.ContentType),
                },
            };
        }

        /// <summary>Tries to get an icon content from the specified reference.</summary>
        /// <param name="icon">The icon.</param>
        /// <param name="cancellationToken">The cancellation token for this operation.</param>
        /// <returns>The task holding the content or <see langword="null"/>.</returns>
        [UnsupportedOSPlatform("browser")]
        protected virtual async ValueTask<HttpContent> TryGetLogo(Icon icon, CancellationToken cancellationToken = default)
        {
            // The buffer is not wrapped in a using block, because the returned StreamContent takes
            // it over and disposes it along with the content.
            var stream = new MemoryStream();

            // The bitmap is a temporary copy used only for encoding and is disposed at once. The
            // Icon itself stays owned by the caller.
            using (var bitmap = icon.ToBitmap())
            {
                bitmap.Save(stream, ImageFormat.Png);
            }

            // Rewinding is required because after Save the position sits at the end, and
            // StreamContent reads from the current position, so it would otherwise send zero
            // bytes.
            stream.Position = 0;

            // The content type is fixed to image/png to match the encoding just done.
            return new StreamContent(stream)
            {
                Headers =
                {
                    ContentType = new MediaTypeHeaderValue("image/png"),
                },
            };
        }
    }
}
