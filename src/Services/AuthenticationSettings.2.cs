namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// Sign-in defaults. A with-expression can override single values and keep the rest.
/// </summary>
public record AuthenticationSettings
{
    public string ClientId { get; init; } = "00000000-0000-0000-0000-000000000000";
    public string Provider { get; init; } = "https://login.windows.net";
    public string Authority { get; init; } = "organizations";
    public string Resource { get; init; } = "https://graph.microsoft.com";
    public string Scope { get; init; } = "User.Read";
    public bool Interactive { get; init; } = false;
}
