/*
 * TryGetToken returns null when a source has nothing to offer. CreateMachine reads the machine
 * certificate directly. CreateUser chains a local source ahead of the identity broker.
 */
namespace Valnovan.Monitoring.Agent.Services;

public interface ITokenSource
{
    ValueTask<string?> TryGetToken(CancellationToken cancellationToken = default);

    public static ITokenSource CreateMachine(string url, string subject) => new StoreTokenSource(IIdentityStore.Create(subject), url);

    public static ITokenSource CreateUser(AuthenticationSettings settings)
    {
        var broker = new BrokerTokenSource(IIdentityBroker.Create(settings.Provider, settings.Authority, settings.ClientId, settings.Resource, settings.Scope), settings.TokenUrl, settings.Silent);
        var store = new StoreTokenSource(IIdentityStore.Create(settings.CertificateSubject), settings.CertificateUrl);
        var delegation = new DelegatedTokenSource(settings.DelegationUrl);

        // On Windows the local source is delegation to another process; elsewhere it is the
        // certificate store read directly. The store is created on every platform even though
        // Windows never uses it.
        return OperatingSystem.IsWindows()
            ? new MultiTokenSource(delegation, broker)
            : new MultiTokenSource(store, broker);
    }
}
