/*
 * An application token is obtained through mutual TLS. The machine certificate is read from the
 * store together with its private key, presented as the client certificate on an empty POST to
 * Url, and the "token" property is read from the reply. A missing certificate returns null, which
 * marks the source as not configured. A failure during the request throws instead.
 */
using System.Net.Http.Json;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

using Valnovan.Monitoring.Agent.Core.Security.Cryptography;
using Valnovan.Monitoring.Agent.Model;
using Valnovan.Monitoring.Agent.Net;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>Requests an application token by identifying the device with the machine's own certificate, reached through the identity store.</summary>
public class StoreTokenSource : ITokenSource
{
    protected IIdentityStore Store { get; }
    protected string Url { get; }

    public StoreTokenSource(IIdentityStore store, string url)
    {
        Store = store;
        Url = url;
    }

    protected virtual async ValueTask<X509Certificate2?> TryGetStoreCertificate(CancellationToken cancellationToken = default)
    {
        return Store.TryGetCertificate(includePrivateKey: true);
    }

    protected virtual async ValueTask<string> GetApplicationToken(X509Certificate2 certificate, CancellationToken cancellationToken = default)
    {
        using var handler = new SocketsHttpHandler();
        using var client = HttpClientExtensions.Create(handler);

        // The first local certificate is always chosen. That is the one certificate added below,
        // so it is sent even when the server's list of acceptable issuers would not match it.
        handler.SslOptions.LocalCertificateSelectionCallback = (sender, host, locals, remote, issuers) => locals[0];

        // Where the certificate's key cannot sign with RSA-PSS padding, the handshake is restricted to TLS 1.2 with PKCS#1 padding.
        if (OperatingSystem.IsWindows() && certificate.GetRSAPrivateKey() is { } clientKey && !TpmCapabilities.IsRsaPssPaddingSupported(clientKey))
        {
            // TLS 1.3 permits only RSA-PSS for RSA signatures, so this key can only authenticate
            // over TLS 1.2.
            handler.SslOptions.EnabledSslProtocols = SslProtocols.Tls12;
            handler.SslOptions.AllowRsaPssPadding = false;
            handler.SslOptions.AllowRsaPkcs1Padding = true;
        }

        // The collection is created if it does not exist, so the Add below cannot hit a null.
        handler.SslOptions.ClientCertificates ??= [];
        handler.SslOptions.ClientCertificates.Add(certificate);

        // All SslOptions are set before this first send, because a SocketsHttpHandler rejects
        // changes to its settings once it has started sending.
        var response = await client.PostAsync(Url, content: null, cancellationToken);
        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync(JsonTypes.Parse.Object, cancellationToken).ConfigureAwait(false) ?? [];
        result.TryGetPropertyValue("token", out var tokenNode);

        // Unlike the delegated source, a reply without a token throws here rather than returning
        // null.
        return (string?)tokenNode ?? throw new InvalidOperationException("The application token could not be acquired.");
    }

    public virtual async ValueTask<string?> TryGetToken(CancellationToken cancellationToken = default)
    {
        var certificate = await TryGetStoreCertificate(cancellationToken).ConfigureAwait(false);
        if (certificate is null)
        {
            Log.Info("No machine certificate in the store.");
            return null;
        }

        // The return awaits inside the using, so the certificate is disposed only after the
        // request has finished.
        using (certificate)
        {
            Log.Info($"Using the machine certificate {certificate.Subject} (thumbprint {certificate.Thumbprint}, expires {certificate.NotAfter:yyyy-MM-dd}).");
            return await GetApplicationToken(certificate, cancellationToken).ConfigureAwait(false);
        }
    }
}
