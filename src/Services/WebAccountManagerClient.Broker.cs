/*
 * Adapts the client to IIdentityBroker. The constructor fixes the resource and scope that every
 * silent and interactive token request passes on. On Windows the account is the signed-in user's
 * principal name, read through GetUserNameExW of Secur32.dll. Off Windows no account is looked up
 * and null is returned.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Valnovan.Monitoring.Agent.Services;

partial class WebAccountManagerClient : IIdentityBroker
{
    /// <summary>
    /// Binds the resource and scope that the broker's token requests ask for.
    /// </summary>
    public WebAccountManagerClient(string provider, string authority, string clientId, string resource, string scope)
        : this(provider, authority, clientId)
    {
        Resource = resource;
        Scope = scope;
    }

    /// <summary>
    /// These stay empty unless the five-argument constructor set them.
    /// </summary>
    public string Resource { get; } = string.Empty;
    public string Scope { get; } = string.Empty;

    ValueTask<string?> IIdentityBroker.TryGetAccount(CancellationToken cancellationToken)
        => ValueTask.FromResult(OperatingSystem.IsWindows() ? Interop.TryGetUserPrincipalName() : null);

    ValueTask<string?> IIdentityBroker.TryAcquireSilentToken(string? account, CancellationToken cancellationToken)
        => TryAcquireSilentToken(Resource, Scope, account, cancellationToken);

    ValueTask<string?> IIdentityBroker.AcquireInteractiveToken(string? account, CancellationToken cancellationToken)
        => AcquireInteractiveToken(Resource, Scope, account, cancellationToken);

    [SupportedOSPlatform("windows")]
    private static partial class Interop
    {
        private const int NameUserPrincipal = 8;

        /// <summary>
        /// The principal name of the signed-in user, such as user@example.com; null for a local
        /// account, which has none.
        /// </summary>
        public static string? TryGetUserPrincipalName()
        {
            var length = 256u;
            var buffer = new char[length];
            // On success the call writes the name's length, without the terminating null, back
            // into length, so only those characters are kept. A name longer than the 256-character
            // buffer makes the call fail and gives null.
            return GetUserNameEx(NameUserPrincipal, buffer, ref length) ? new string(buffer, 0, (int)length) : null;
        }

        /// <summary>
        /// The W entry point pairs with UTF-16 char buffers, and the Bool return attribute maps the
        /// Win32 BOOL to a .NET bool.
        /// </summary>
        [LibraryImport("Secur32.dll", EntryPoint = "GetUserNameExW", StringMarshalling = StringMarshalling.Utf16)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static partial bool GetUserNameEx(int format, [Out] char[] buffer, ref uint length);
    }
}
