using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Windows.Security.Authentication.Web.Core;
using Windows.Security.Credentials;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// Gets tokens through the Windows account broker for one provider, authority and client id. It
/// tries silently first and falls back to an interactive prompt.
/// </summary>
public partial class WebAccountManagerClient
{
    public string Provider { get; }
    public string Authority { get; }
    public string ClientId { get; }

    public WebAccountManagerClient(string provider, string authority, string clientId)
    {
        Provider = provider;
        Authority = authority;
        ClientId = clientId;
    }

    /// <summary>
    /// A null provider error still yields an exception, with a generic message.
    /// </summary>
    protected virtual Exception CreateException(WebProviderError? error)
    {
        if (error is null)
            return new Exception("Unknown provider error.");
        else
            return new Exception($"{error.ErrorMessage} ({error.ErrorCode})");
    }

    protected virtual async ValueTask<WebAccountProvider> GetProvider(CancellationToken cancellationToken = default)
    {
        return await WebAuthenticationCoreManager.FindAccountProviderAsync(Provider, Authority)
            .AsTask(cancellationToken)
            .ConfigureAwait(false);
    }

    protected virtual async ValueTask<IEnumerable<string>> GetAccounts(WebAccountProvider provider, CancellationToken cancellationToken = default)
    {
        var accounts = await WebAuthenticationCoreManager.FindAllAccountsAsync(provider, ClientId);
        switch (accounts.Status)
        {
            case FindAllWebAccountsStatus.Success:
                // The projection is deferred, so user names are read when the caller enumerates.
                return accounts.Accounts.Select(a => a.UserName);
            // Providers that refuse account listing give an empty list, not an error.
            case FindAllWebAccountsStatus.NotAllowedByProvider:
            case FindAllWebAccountsStatus.NotSupportedByProvider:
                return Array.Empty<string>();
            case FindAllWebAccountsStatus.ProviderError:
            default:
                throw CreateException(accounts.ProviderError);
        }
    }

    protected virtual async ValueTask<WebAccount?> TryFindAccount(WebAccountProvider provider, string account, CancellationToken cancellationToken = default)
    {
        var accounts = await WebAuthenticationCoreManager.FindAllAccountsAsync(provider, ClientId);
        switch (accounts.Status)
        {
            case FindAllWebAccountsStatus.Success:
                // The match is exact and case-sensitive on UserName. An unknown name gives null.
                return accounts.Accounts.FirstOrDefault(a => a.UserName == account);
            case FindAllWebAccountsStatus.NotAllowedByProvider:
            case FindAllWebAccountsStatus.NotSupportedByProvider:
                return null;
            case FindAllWebAccountsStatus.ProviderError:
            default:
                throw CreateException(accounts.ProviderError);
        }
    }

    protected virtual WebTokenRequest CreateRequest(WebAccountProvider provider, string resource, string scope)
    {
        return new WebTokenRequest(provider, scope, ClientId)
        {
            Properties = 
            {
                { "resource", resource }
            }
        };
    }

    protected async ValueTask<(WebTokenRequest request, WebAccount? account)> PrepareTokenAcquisition(string resource, string scope, string? account = null, CancellationToken cancellationToken = default)
    {
        var provider = await GetProvider(cancellationToken)
            .ConfigureAwait(false);
        var request = CreateRequest(provider, resource, scope);
        // With no account given, or no match found, the broker's default account is used.
        var webAccount = account is null
            ? null
            : await TryFindAccount(provider, account, cancellationToken)
                .ConfigureAwait(false);
        return (request, webAccount);
    }

    protected string? HandleTokenAcquisition(WebTokenRequestResult result)
    {
        switch (result.ResponseStatus)
        {
            case WebTokenRequestStatus.Success:
                // Success without response data still returns null, which AcquireToken treats as
                // needing a prompt.
                return result.ResponseData.Select(d => d.Token).FirstOrDefault();
            case WebTokenRequestStatus.UserCancel:
                // A user cancel surfaces as cancellation with no token attached.
                throw new OperationCanceledException();
            case WebTokenRequestStatus.UserInteractionRequired:
                // Null tells the caller an interactive prompt is needed.
                return null;
            case WebTokenRequestStatus.ProviderError:
            default:
                throw CreateException(result.ResponseError);
        }
    }

    public async ValueTask<IEnumerable<string>> GetAccounts(CancellationToken cancellationToken = default)
    {
        var provider = await GetProvider(cancellationToken)
            .ConfigureAwait(false);
        return await GetAccounts(provider, cancellationToken)
            .ConfigureAwait(false);
    }

    public async ValueTask<string?> TryAcquireSilentToken(string resource, string scope, string? account = null, CancellationToken cancellationToken = default)
    {
        var (request, webAccount) = await PrepareTokenAcquisition(resource, scope, account, cancellationToken)
            .ConfigureAwait(false);
        var result = await (webAccount is null
            ? WebAuthenticationCoreManager.GetTokenSilentlyAsync(request)
            : WebAuthenticationCoreManager.GetTokenSilentlyAsync(request, webAccount))
            .AsTask(cancellationToken)
            .ConfigureAwait(false);
        return HandleTokenAcquisition(result);
    }

    public async ValueTask<string?> AcquireInteractiveToken(string resource, string scope, string? account = null, CancellationToken cancellationToken = default)
    {
        var result = new TaskCompletionSource<string?>();
        // The broker prompt needs an owner window on an STA thread with a message loop. This
        // thread supplies both, and ShowDialog runs the loop until Close.
        var thread = new Thread(() =>
        {
            // Zero size, no border and zero opacity keep the owner window invisible, so only the
            // broker prompt shows.
            using var icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            using var window = new Form
            {
                Text = "Garmefen Web Authentication",
                Icon = icon,

                Size = new System.Drawing.Size(0, 0),
                FormBorderStyle = FormBorderStyle.None,
                Opacity = 0,
            };
            window.Load += async (s, a) =>
            {
                window.Hide();
                try
                {
                    // There is no ConfigureAwait(false) here, so execution resumes on the form's
                    // thread. window.Handle and Close must run there.
                    var (request, webAccount) = await PrepareTokenAcquisition(resource, scope, account, cancellationToken);
                    var response = await (webAccount is null
                        ? WebAuthenticationCoreManagerInterop.RequestTokenForWindowAsync(window.Handle, request)
                        : WebAuthenticationCoreManagerInterop.RequestTokenWithWebAccountForWindowAsync(window.Handle, request, webAccount))
                        .AsTask(cancellationToken);
                    var token = HandleTokenAcquisition(response);
                    // Interactive acquisition has no further fallback, so an interaction-required
                    // result counts as failure.
                    if (token is null)
                        throw CreateException(response.ResponseError);
                    result.SetResult(token);
                }
                catch (OperationCanceledException ex)
                {
                    // On user cancel, ex.CancellationToken is the default token.
                    result.SetCanceled(ex.CancellationToken);
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
                finally
                {
                    // Closing ends ShowDialog, which lets the thread exit so the Join below
                    // returns.
                    window.Close();
                }
            };
            window.ShowDialog();
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // The result is set before Close, so Join only waits for the form to shut down.
        var token = await result.Task.ConfigureAwait(false);
        thread.Join();
        return token;
    }

    public async ValueTask<string?> AcquireToken(string resource, string scope, string? account = null, CancellationToken cancellationToken = default)
    {
        // Only a null token leads to the prompt. Cancellation and provider errors from the silent
        // attempt propagate with no prompt.
        var token = await TryAcquireSilentToken(resource, scope, account, cancellationToken)
            .ConfigureAwait(false);
        if (token is not null)
            return token;
        return await AcquireInteractiveToken(resource, scope, account, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Indents valid JSON and returns null on any parse failure. The default writer encoder may
    /// escape characters that were literal in the source.
    /// </summary>
    static string? TryPrettifyJson(string source)
    {
        try
        {
            using var stream = new MemoryStream();
            var document = JsonDocument.Parse(source);
            var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
            {
                Indented = true,
            });
            document.WriteTo(writer);
            writer.Flush();
            return Encoding.UTF8.GetString(stream.ToArray());
        }
        catch
        {
            return null;
        }
    }

    static string? TryPrettifyXml(string source)
    {
        try
        {
            // The XML declaration is not included in the XDocument.ToString output.
            var document = XDocument.Parse(source);
            return document.ToString(SaveOptions.None);
        }
        catch
        {
            return null;
        }
    }

    public static async ValueTask<string> TestToken(string url, string token, CancellationToken cancellationToken = default)
    {
        using var client = new HttpClient
        {
            DefaultRequestHeaders =
            {
                Authorization = new AuthenticationHeaderValue("Bearer", token)
            }
        };
        // Non-success status codes are not thrown. Their reply body is returned like any other.
        var response = await client.GetAsync(url, cancellationToken)
            .ConfigureAwait(false);
        var content = await response.Content.ReadAsStringAsync(cancellationToken)
            .ConfigureAwait(false);
        // The reply is tried as JSON, then as XML, and otherwise returned unchanged.
        return TryPrettifyJson(content) ?? TryPrettifyXml(content) ?? content;
    }
}
