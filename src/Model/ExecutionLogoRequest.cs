/*
 * Asks a logo resolver for an executable's icon. When one is found, packs it with identifying text
 * fields into a multipart form for upload.
 */
using System.Net.Http;

namespace Valnovan.Monitoring.Agent.Model;

public class ExecutionLogoRequest 
    : LogoRequest
{
    public const uint DefaultSize = 32;

    public required string Executable { get; init; }
    public required string Program { get; init; }
    public uint? Size { get; init; }

    public override async ValueTask<HttpContent?> TryResolve(
        ILogoResolver resolver,
        CancellationToken cancellationToken = default)
    {
        var icon = await resolver
            .TryGetExecutionLogo(
                Executable,
                Program,
                Size ?? DefaultSize,
                cancellationToken);

        if (icon is null) return null;

        // GetHttpName quotes every field name, and the icon part is sent with the file name
        // icon.png.
        var form = new MultipartFormDataContent
        {
            { new StringContent("executable"), GetHttpName("type") },
            { new StringContent(OperatingSystem), GetHttpName("os") },
            { new StringContent(Executable), GetHttpName("executable") },
            { new StringContent(Program), GetHttpName("program") },

            {
                icon,
                GetHttpName("icon"),
                GetHttpName("icon.png")
            },
        };

        if (icon.Headers.ContentDisposition is { } contentDisposition)
        {
            // Add with a file name also sets the filename* parameter. Clearing it leaves only the
            // plain filename in the part header.
            contentDisposition.FileNameStar = null;
        }

        return form;
    }
}
