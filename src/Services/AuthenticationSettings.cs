namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// Provides authentication settings, primarily used with ADAL.
/// </summary>
public record AuthenticationSettings
{
    /// <summary>
    /// The application's client ID / registered account ID.
    /// </summary>
    public required string ClientId { get; init; }

    /// <summary>
    /// The provider URL which will be logged in at.
    /// </summary>
    public string? Provider { get; init; } = "https://login.windows.net";

    /// <summary>
    /// The authority (tenant ID) against which authentication is requested.
    /// </summary>
    public string? Authority { get; init; } = "organizations";

    /// <summary>
    /// The resource to which the request will be delgated.
    /// </summary>
    public string? Resource { get; init; } = "https://graph.microsoft.com";

    /// <summary>
    /// The scope of App Registration permissions to use.
    /// Set to <c>null</c> to use resource-wide permissions.
    /// </summary>
    public string? Scope { get; init; } = "User.Read";

    /// <summary>
    /// The URL which will be queried for request delegation.
    /// </summary>
    public required string DelegationUrl { get; init; }

    /// <summary>
    /// The URL which will be queried for getting an access token.
    /// </summary>
    public required string TokenUrl { get; init; }

    /// <summary>
    /// The URL which will be queries for getting a cached
    /// client certificate.
    /// </summary>
    public required string CertificateUrl { get; init; }

    /// <summary>
    /// The subject string which will be requested as part of client
    /// certificate generation.
    /// </summary>
    public string? CertificateSubject { get; init; } = "O=Valnovan Device";

    /// <summary>
    /// If <c>true</c>, disables user interaction for authentication.
    /// </summary>
    public bool Silent { get; init; } = true;
}
