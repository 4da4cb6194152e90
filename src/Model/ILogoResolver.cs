using System;
using System.Drawing;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Drawing.Imaging;
using System.IO;
using Windows.Storage.Streams;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// Provides methods to resolve and retrieve logo images for packages, applications, executions, and installations.
/// </summary>
/// <remarks>Implementations of this interface are responsible for mapping application, package, or installation
/// identifiers to their corresponding logo images, often using platform-specific APIs. All methods are
/// asynchronous and support cancellation via a <see cref="CancellationToken"/>.</remarks>
public interface ILogoResolver
{
    /// <summary>
    /// Asynchronously attempts to retrieve the logo image for a specified package family and package name.
    /// </summary>
    /// <param name="family">The name of the package family to which the package belongs.</param>
    /// <param name="package">The name of the package whose logo is to be retrieved.</param>
    /// <param name="size">The width and height, in pixels, of the requested logo image. Must be a positive integer.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation. The default value is <see
    /// cref="CancellationToken.None"/>.</param>
    /// <returns>A task that represents the asynchronous operation. The result is the logo image as an <see
    /// cref="HttpContent"/> instance if the logo is available; otherwise, <see langword="null"/> if no logo is found for
    /// the specified package.</returns>
    ValueTask<HttpContent?> TryGetPackageLogo(string family, string package, uint size, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously attempts to retrieve the logo image for a specified application and package within a package
    /// family.
    /// </summary>
    /// <param name="family">The name of the package family to which the application belongs.</param>
    /// <param name="application">The name of the application for which to retrieve the logo.</param>
    /// <param name="package">The name of the package containing the application.</param>
    /// <param name="size">The desired width and height, in pixels, of the requested logo image. Must be a positive integer.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation. The default value is <see
    /// cref="CancellationToken.None"/>.</param>
    /// <returns>A task that represents the asynchronous operation. The result is the application logo image if available;
    /// otherwise, <see langword="null"/>.</returns>
    ValueTask<HttpContent?> TryGetApplicationLogo(string family, string application, string package, uint size, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously attempts to retrieve the logo image for a specified executable and program name.
    /// </summary>
    /// <param name="executable">The file name or path of the executable whose logo is to be retrieved.</param>
    /// <param name="program">The name of the program associated with the executable.</param>
    /// <param name="size">The desired width and height, in pixels, of the logo to retrieve. Must be a positive integer.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation. The default value is <see
    /// cref="CancellationToken.None"/>.</param>
    /// <returns>A task that represents the asynchronous operation. The result is the logo as an <see cref="HttpContent"/>
    /// instance if available; otherwise, <see langword="null"/> if no logo is found for the specified executable and
    /// program.</returns>
    ValueTask<HttpContent?> TryGetExecutionLogo(string executable, string program, uint size, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously attempts to retrieve the installation logo for the specified installation target and identifier.
    /// </summary>
    /// <param name="target">The installation target for which to retrieve the logo.</param>
    /// <param name="id">The identifier of the installation whose logo is to be retrieved.</param>
    /// <param name="size">The desired size, in pixels, for the logo image. Must be a positive integer.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation. Optional.</param>
    /// <returns>A task that represents the asynchronous operation. The result is the installation logo as HTTP content if
    /// available; otherwise, <see langword="null"/> if no logo is found for the specified installation and identifier.
    /// </returns>
    ValueTask<HttpContent?> TryGetInstallationLogo(InstallationTarget target, string id, uint size, CancellationToken cancellationToken = default);

    /// <summary>
    /// Creates a new instance of an object that implements the ILogoResolver interface.
    /// </summary>
    /// <returns>An instance of ILogoResolver that can be used to resolve application logos.</returns>
    public static ILogoResolver Create() => new LogoResolver();
}

/// <summary>
/// Provides methods to resolve and convert logo resources for packages, applications, executables, and installations
/// into HTTP-compatible content streams.
/// </summary>
/// <remarks>The LogoResolver class supports retrieval of logos from various sources and formats, including
/// Windows package and application logos, executable icons, and installation logos. All methods are asynchronous and
/// return HttpContent objects. Platform-specific methods are annotated with supported OS versions.</remarks>
public class LogoResolver : ILogoResolver
{
    /// <inheritdoc cref="ILogoResolver.TryGetPackageLogo"/>
    [SupportedOSPlatform("windows10.0.19041.0")]
    public virtual async ValueTask<HttpContent?> TryGetPackageLogo(string family, string package, uint size, CancellationToken cancellationToken = default)
    {
        // Zero is the only rejected size, since uint cannot be negative. It is checked before any
        // package lookup, so an invalid size fails even when the package does not exist.
        if (size == 0) throw new ArgumentOutOfRangeException(nameof(size));

        // A null reference from the lookup yields a null result instead of an exception. Package
        // logos are passed through in their stored format, without PNG conversion.
        if (PackagingLogo.FromPackage(family, package, size) is not IRandomAccessStreamReference reference) return null;
        return await TryGetLogo(reference, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="ILogoResolver.TryGetApplicationLogo"/>
    [SupportedOSPlatform("windows10.0.19041.0")]
    public virtual async ValueTask<HttpContent?> TryGetApplicationLogo(string family, string application, string package, uint size, CancellationToken cancellationToken = default)
    {
        // Same size rule as for package logos, checked before the application lookup.
        if (size == 0) throw new ArgumentOutOfRangeException(nameof(size));
       
        if (PackagingLogo.FromApplication(family, application, package, size) is not IRandomAccessStreamReference reference) return null;
        return await TryGetLogo(reference, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="ILogoResolver.TryGetExecutionLogo"/>
    [SupportedOSPlatform("windows")]
    public virtual async ValueTask<HttpContent?> TryGetExecutionLogo(string executable, string program, uint size, CancellationToken cancellationToken = default)
    {
        if (size == 0) throw new ArgumentOutOfRangeException(nameof(size));

        // A missing executable logo gives a null result. The icon returned below is owned by this
        // method and disposed when it returns.
        if (ExecutionLogo.FromFile(executable, program) is not ExecutionLogo logo) return null;
        // The conversion below is awaited inside the using scope. The pixels are copied into the
        // PNG stream before the icon is disposed, so the returned content does not depend on the
        // icon.
        using var icon = logo.TryGetIcon(size);
        if (icon is null) return null;
        return await TryGetLogo(icon, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc cref="ILogoResolver.TryGetInstallationLogo"/>
    [SupportedOSPlatform("windows")]
    public virtual async ValueTask<HttpContent?> TryGetInstallationLogo(InstallationTarget target, string id, uint size, CancellationToken cancellationToken = default)
    {
        // Same size rule as the other lookups, checked before the registry is read.
        if (size == 0) throw new ArgumentOutOfRangeException(nameof(size));
        
        // A missing registry entry, or an entry with no icon, ends with null rather than an
        // exception.
        if (InstallationLogo.FromRegistry(target, id) is not InstallationLogo logo) return null;
        using var icon = logo.TryGetIcon(size);
        if (icon is null) return null;
        return await TryGetLogo(icon, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Asynchronously retrieves logo content from the specified random access stream reference and returns an HTTP
    /// content object containing the logo.
    /// </summary>
    /// <param name="reference">A reference to the random access stream from which the logo will be retrieved. Cannot be null.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The result is an HttpContent object containing the logo
    /// content.</returns>
    [SupportedOSPlatform("windows")]
    protected virtual async ValueTask<HttpContent> TryGetLogo(IRandomAccessStreamReference reference, CancellationToken cancellationToken = default)
    {
        // The returned content reads from this stream, so the stream stays open for as long as the
        // content is alive.
        var stream = await reference.OpenReadAsync();
        // The media type is taken from the stream itself, so the part header matches the logo's
        // actual format rather than assuming PNG.
        return new StreamContent(stream.AsStreamForRead()) { Headers = { ContentType = new MediaTypeHeaderValue(stream.ContentType) } };
    }

    /// <summary>
    /// Asynchronously retrieves the logo associated with the specified resource as HTTP content.
    /// </summary>
    /// <param name="icon">An <see cref="Icon"/> used to represent the display representation of the package</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The result is an <see cref="HttpContent"/> containing the
    /// logo image in PNG format.</returns>
    [SupportedOSPlatform("windows")]
    protected virtual async ValueTask<HttpContent> TryGetLogo(Icon icon, CancellationToken cancellationToken = default)
    {        
        // The stream is not disposed here because the returned StreamContent owns it and disposes
        // it together with the content.
        MemoryStream stream = new();
        using var bitmap = icon.ToBitmap();
        bitmap.Save(stream, ImageFormat.Png);
        // Save leaves the position at the end of the written PNG. Without the rewind, the content
        // would send zero bytes; for example, a 1,200-byte PNG would upload as empty.
        stream.Position = 0;
        return new StreamContent(stream) { Headers = { ContentType = new MediaTypeHeaderValue("image/png") } };
    }
}
