/*
 * Asks a logo resolver for the icon of an installed application, identified by target and id.
 * Wraps it in a multipart form with the same field layout as the other logo requests.
 */
using System.Net.Http;

namespace Valnovan.Monitoring.Agent.Model;

public class InstallationLogoRequest 
    : LogoRequest
{
    public const uint DefaultSize = 32;

    public required InstallationTarget Target { get; init; }
    public required string Id { get; init; }
    public uint? Size { get; init; }

    public override async ValueTask<HttpContent?> TryResolve(
        ILogoResolver resolver,
        CancellationToken cancellationToken = default)
    {
        var icon = await resolver
            .TryGetInstallationLogo(
                Target,
                Id,
                Size ?? DefaultSize,
                cancellationToken);

        // A null icon from the resolver makes the whole request resolve to null.
        if (icon is null) return null;

        // The target enum is sent as its member name in lower case.
        var form = new MultipartFormDataContent
        {
            { new StringContent("installed_app"), GetHttpName("type") },
            { new StringContent(OperatingSystem), GetHttpName("os") },
            { new StringContent(Target.ToString().ToLowerInvariant()), GetHttpName("target") },
            { new StringContent(Id), GetHttpName("id") },

            {
                icon,
                GetHttpName("icon"),
                GetHttpName("icon.png")
            },
        };

        if (icon.Headers.ContentDisposition is { } contentDisposition)
        {
            // Removes the filename* parameter that Add sets alongside filename.
            contentDisposition.FileNameStar = null;
        }

        return form;
    }
}
