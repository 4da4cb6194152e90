/*
 * Base of the logo requests. JSON deserialization picks the derived class from the Type property,
 * and each derived class resolves its icon into HTTP content.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.Versioning;
using System.Text.Json.Serialization;

namespace Valnovan.Monitoring.Agent.Model;

[JsonPolymorphic(TypeDiscriminatorPropertyName = "Type")]
[JsonDerivedType(typeof(PackageLogoRequest), "Package")]
[JsonDerivedType(typeof(ApplicationLogoRequest), "Application")]
[JsonDerivedType(typeof(ExecutionLogoRequest), "Execution")]
[JsonDerivedType(typeof(InstallationLogoRequest), "Installation")]
public abstract class LogoRequest
{
    public abstract ValueTask<HttpContent?> TryResolve(
        ILogoResolver resolver,
        CancellationToken cancellationToken = default
    );

    [SupportedOSPlatform("windows")]
    protected string OperatingSystem => "windows";

    /// <summary>
    /// Wraps a name in double quotes, the form used for the multipart field names in these
    /// requests.
    /// </summary>
    protected static string GetHttpName(string name) => $"\u0022{name}\u0022";
}
