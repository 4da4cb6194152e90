/*
 * Asks a logo resolver for a package logo by family and package, with a default size of 150.
 * Returns a multipart form with type, os, family, package and the icon, or null when no icon is
 * found.
 */
using System.Net.Http;

namespace Valnovan.Monitoring.Agent.Model;

public class PackageLogoRequest 
    : LogoRequest
{
    public const uint DefaultSize = 150;

    public required string Family { get; init; }
    public required string Package { get; init; }
    public uint? Size { get; init; }

    public override async ValueTask<HttpContent?> TryResolve(
        ILogoResolver resolver,
        CancellationToken cancellationToken = default)
    {
        var icon = await resolver
            .TryGetPackageLogo(
                Family,
                Package,
                Size ?? DefaultSize,
                cancellationToken);

        if (icon is null) return null;

        var form = new MultipartFormDataContent
        {
            { new StringContent("package"), GetHttpName("type") },
            { new StringContent(OperatingSystem), GetHttpName("os") },
            { new StringContent(Family), GetHttpName("family") },
            { new StringContent(Package), GetHttpName("package") },

            {
                icon,
                GetHttpName("icon"),
                GetHttpName("icon.png")
            },
        };

        if (icon.Headers.ContentDisposition is { } contentDisposition)
        {
            // Clearing filename* keeps only the plain filename parameter that Add wrote for the
            // icon part.
            contentDisposition.FileNameStar = null;
        }

        return form;
    }
}
