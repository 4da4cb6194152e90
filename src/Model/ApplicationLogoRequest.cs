using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Valnovan.Monitoring.Agent.Model;

/// <summary>
/// Represents a request to retrieve the logo for a specific application, including package, family, and application
/// identifiers.
/// </summary>
/// <remarks>Use this type to specify the parameters required to fetch an application logo. The family identifies
/// the package family, the application identifies the specific app, and the package and size
/// parameters are used to request the appropriate logo version.</remarks>
public class ApplicationLogoRequest : LogoRequest
{
    /// <summary>
    /// Gets the name of the family to which the application belongs.
    /// </summary>
    public required string Family { get; init; }

    /// <summary>
    /// Gets the name of the application.
    /// </summary>
    public required string Application { get; init; }

    /// <summary>
    /// Gets the name of the package associated with this item.
    /// </summary>
    public required string Package { get; init; }

    /// <summary>
    /// Gets the requested logo size, in pixels, or <see langword="null"/> to use <see cref="DefaultSize"/>.
    /// </summary>
    public uint? Size { get; init; }

    /// <summary>
    /// The default logo size in pixels used when no size is specified.
    /// </summary>
    public const uint DefaultSize = 44;

    /// <summary>
    /// Asynchronously attempts to resolve the application logo represented by this request using the specified logo
    /// resolver.
    /// </summary>
    /// <param name="resolver">The logo resolver used to attempt to resolve the application’s logo.</param>
    /// <param name="cancellationToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a MultipartFormDataContent instance
    /// with the resolved logo and related application metadata, or <see langword="null"/> if the logo cannot be resolved.</returns>
    public override async ValueTask<HttpContent?> TryResolve(ILogoResolver resolver, CancellationToken cancellationToken = default)
    {
        // A null Size falls back to 44 pixels. An explicit 0 is passed through and makes the
        // resolver throw ArgumentOutOfRangeException. When no logo is found, no form content is
        // built.
        if (await resolver.TryGetApplicationLogo(Family, Application, Package, Size ?? DefaultSize, cancellationToken).ConfigureAwait(false) is not HttpContent icon) return null;

        MultipartFormDataContent content = [];
        // This fixed type value marks the upload as a packaged application logo.
        content.Add(new StringContent("packaged_app"), GetHttpName("type"));
        content.Add(new StringContent(OperatingSystem), GetHttpName("os"));
        content.Add(new StringContent(Family), GetHttpName("family"));
        content.Add(new StringContent(Package), GetHttpName("package"));
        content.Add(new StringContent(Application), GetHttpName("application"));
        // The logo becomes a file part. Disposing the multipart content also disposes this part.
        content.Add(icon, GetHttpName("icon"), GetHttpName("icon.png"));

        // Adding a part with a file name sets both filename and the encoded filename* parameter.
        // Clearing filename* leaves only the plain filename, and the pattern skips a part with no
        // disposition header.
        if (icon.Headers.ContentDisposition is ContentDispositionHeaderValue value) value.FileNameStar = null;
        return content;
    }
}
