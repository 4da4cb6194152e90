using System;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Valnovan.Monitoring.Agent.Model;

namespace Valnovan.Monitoring.Agent.Services
{
    /// <summary>Represents a request for a logo.</summary>
    [JsonPolymorphic(TypeDiscriminatorPropertyName = nameof(Type))]
    [JsonDerivedType(typeof(PackageLogoRequest     ), nameof(PackageLogoRequest     .Package      ))]
    [JsonDerivedType(typeof(ApplicationLogoRequest ), nameof(ApplicationLogoRequest .Application  ))]
    [JsonDerivedType(typeof(ExecutionLogoRequest   ), "Execution")]
    [JsonDerivedType(typeof(InstallationLogoRequest), "Installation")]
    public abstract class LogoRequest
    {
        /// <summary>Attempts to resolve the logo.</summary>
        /// <param name="resolver">The resolver.</param>
        /// <param name="cancellationToken">The token to monitor for cancellation requests. The default is <see cref="CancellationToken.None" />.</param>
        /// <returns>A task representing the operation.</returns>
        public abstract ValueTask<HttpContent?> TryResolve(ILogoResolver resolver, CancellationToken cancellationToken = default);
    }
}
