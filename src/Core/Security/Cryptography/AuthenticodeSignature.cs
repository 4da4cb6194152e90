using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Valnovan.Monitoring.Agent.Core.Security.Cryptography;

/// <summary>
/// Verifies Windows Authenticode signatures by calling WinVerifyTrust.
/// </summary>
/// <remarks>
/// A signature is checked the same way the operating system checks it when it runs an
/// installer: the chain of trust is walked, the file's hashes are compared against the
/// signed values, and revoked or untrusted certificates are rejected. Comparing the
/// certificate's serial number or thumbprint instead would not do this.
/// </remarks>
public static partial class AuthenticodeSignature
{
    /// <summary>
    /// Confirms that the file at <paramref name="path"/> carries a valid Authenticode
    /// signature whose certificate is the one identified by <paramref name="subject"/>.
    /// </summary>
    /// <returns>
    /// <see langword="null"/> when the signature is valid and the certificate matches the
    /// expected subject, otherwise a short description of why it was not accepted.
    /// </returns>
    public static string? Validate(string path, string subject)
    {
        // A blank subject is refused before any verification, so an empty setting can never match
        // a signer.
        if (string.IsNullOrWhiteSpace(subject))
        {
            return "no expected subject is configured";
        }

        var (status, signer) = Interop.Verify(path);

        using (signer)
        {
            if (status != 0)
            {
                return $"the signature is not trusted (0x{status:X8})";
            }

            if (signer is null)
            {
                return "the signing certificate could not be read";
            }

            // The comparison is case-insensitive over the whole subject string, not a single
            // component.
            return signer.Subject.Equals(subject, StringComparison.OrdinalIgnoreCase) ? null : $"it is signed by {signer.Subject}";
        }
    }

    private static partial class Interop
    {
        // INVALID_HANDLE_VALUE is (HANDLE)-1 in winbase.h.
        private const nint InvalidHandle = -1;

        private static readonly Guid GenericVerify = new("00AAC56B-CD44-11D0-8CC2-00C04FC295EE");

        // wintrust.WINTRUST_DATA.
        private struct TrustData
        {
            public int Size;
            public nint PolicyCallbackData;
            public nint SipClientData;
            public uint UiChoice;
            public uint RevocationChecks;
            public uint UnionChoice;
            public nint File;
            public uint StateAction;
            public nint State;
            public nint Url;
            public uint ProviderFlags;
            public uint UiContext;
        }

        // wintrust.WINTRUST_FILE_INFO.
        private struct TrustFile
        {
            public int Size;
            public nint Path;
            public nint Handle;
            public nint Subject;
        }

        // WINTRUST_DATA.dwUIChoice.
        private const uint UiNone = 2;
        // WINTRUST_DATA.dwUnionChoice.
        private const uint ChoiceFile = 1;
        // WINTRUST_DATA.dwStateAction.
        private const uint StateVerify = 1;
        private const uint StateClose = 2;
        // WINTRUST_DATA.fdwRevocationChecks.
        private const uint RevokeWholeChain = 1;
        // WINTRUST_DATA.dwProvFlags.
        private const uint RevocationCheckChainExcludeRoot = 0x80;

        [LibraryImport("wintrust.dll")]
        private static partial nint WTHelperGetProvCertFromChain(nint signer, int index);

        [LibraryImport("wintrust.dll")]
        private static partial nint WTHelperProvDataFromStateData(nint state);

        public static (int Status, X509Certificate2? Signer) Verify(string path)
        {
            var filePath = Marshal.StringToCoTaskMemUni(path);
            var fileInfo = Marshal.AllocCoTaskMem(Marshal.SizeOf<TrustFile>());

            try
            {
                // The buffer is freshly allocated, so there is no old structure to free, hence
                // false.
                Marshal.StructureToPtr(new TrustFile
                {
                    Size = Marshal.SizeOf<TrustFile>(),
                    Path = filePath
                }, fileInfo, false);

                // No UI is shown, and revocation is checked for every certificate in the chain
                // except the root.
                var data = new TrustData
                {
                    Size = Marshal.SizeOf<TrustData>(),
                    UiChoice = UiNone,
                    RevocationChecks = RevokeWholeChain,
                    UnionChoice = ChoiceFile,
                    File = fileInfo,
                    StateAction = StateVerify,
                    ProviderFlags = RevocationCheckChainExcludeRoot
                };

                // A static readonly field cannot be passed by ref, so the GUID is copied to a
                // local that both calls share.
                var action = GenericVerify;

                var status = WinVerifyTrust(InvalidHandle, ref action, ref data);

                try
                {
                    // The signer is read only when the signature verified, and it is read here,
                    // while the state is still open.
                    return (status, status == 0 ? TryGetSigner(data.State) : null);
                }
                finally
                {
                    // The close call releases the state that the verify call allocated, so it runs
                    // even if reading the signer throws. It has to come after TryGetSigner,
                    // because the provider data and certificate pointers live in that state.
                    data.StateAction = StateClose;
                    WinVerifyTrust(InvalidHandle, ref action, ref data);
                }
            }
            finally
            {
                // These buffers are freed only after the close call, because the TrustData passed
                // to it still points at them.
                Marshal.FreeCoTaskMem(fileInfo);
                Marshal.FreeCoTaskMem(filePath);
            }
        }

        private static X509Certificate2? TryGetSigner(nint state)
        {
            // A zero pointer at any step yields no signer rather than an exception.
            if (state == 0)
            {
                return null;
            }

            var provider = WTHelperProvDataFromStateData(state);

            if (provider == 0)
            {
                return null;
            }

            // Index 0 of signer 0 with counter set to false selects the primary signer, not a
            // countersigner.
            var signer = WTHelperGetProvSignerFromChain(provider, 0, false, 0);

            if (signer == 0)
            {
                return null;
            }

            // Index 0 is the signing certificate itself.
            var certificate = WTHelperGetProvCertFromChain(signer, 0);

            if (certificate == 0)
            {
                return null;
            }

            // CRYPT_PROVIDER_CERT holds the certificate context right after its size field.
            var context = Marshal.ReadIntPtr(certificate, IntPtr.Size);

            return context == 0 ? null : new X509Certificate2(context);
        }

        [LibraryImport("wintrust.dll")]
        private static partial int WinVerifyTrust(nint window, ref Guid action, ref TrustData data);

        [LibraryImport("wintrust.dll")]
        private static partial nint WTHelperGetProvSignerFromChain(
            nint provider,
            int signer,
            [MarshalAs(UnmanagedType.Bool)]
            bool counter,
            int index);
    }
}
