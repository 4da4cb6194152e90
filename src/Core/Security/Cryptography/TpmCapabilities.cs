using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using Microsoft.Win32.SafeHandles;

namespace Valnovan.Monitoring.Agent.Core.Security.Cryptography;

// Tells whether RSA-PSS signatures from a key use a salt length that matches
// the digest size. Software keys always pass. Keys held by the TPM pass only
// when their "PSS Salt Size" property (NCRYPT_PCP_PSS_SALT_SIZE_PROPERTY)
// can be read and equals the hash-sized setting.
public static partial class TpmCapabilities
{
    [SupportedOSPlatform("windows")]
    public static bool IsRsaPssPaddingSupported(this RSA rsa)
    {
        if (rsa is not RSACng cng)
        {
            return true;
        }

        // Only platform-provider keys are inspected; keys from other CNG providers pass.
        if (cng.Key.Provider != CngProvider.MicrosoftPlatformCryptoProvider)
        {
            return true;
        }

        // An unreadable salt setting returns false, so the key counts as unsupported rather than
        // being assumed compatible.
        using var handle = cng.Key.Handle;
        return Interop.TryGetProperty(handle, "PSS Salt Size", out uint saltSize)
               && saltSize == 2u;
    }

    [SupportedOSPlatform("windows")]
    private static partial class Interop
    {
        [LibraryImport("ncrypt.dll", StringMarshalling = StringMarshalling.Utf16)]
        private static partial uint NCryptGetProperty(
            SafeNCryptKeyHandle @object,
            string property,
            out uint data,
            int size,
            out int estimate,
            int options);

        public static bool TryGetProperty(SafeNCryptKeyHandle @object, string property, out uint value)
        {
            // Four is the byte size of the single uint buffer.
            uint status = NCryptGetProperty(@object, property, out value, 4, out int estimated, 0);
            // A zero status alone is not enough; the property must also fill exactly four bytes.
            return status == 0 && estimated == 4;
        }
    }
}
