// A stand-in for the monitoring service's device authority, which cannot be had here: it makes (or
// reloads) a CA, a server certificate and a device certificate, trusts the CA for this user, puts the
// device certificate into the user's personal store, and signs the tokens it issues.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Valnovan.Monitoring.Service;

public sealed class DeviceAuthority
{
    public const string DeviceSubject = "O=Valnovan Device";

    private readonly byte[] key;

    private DeviceAuthority(X509Certificate2 authority, X509Certificate2 server, X509Certificate2 device, byte[] key)
    {
        Authority = authority;
        Server = server;
        Device = device;
        this.key = key;
    }

    public X509Certificate2 Authority { get; }
    public X509Certificate2 Server { get; }
    public X509Certificate2 Device { get; }

    /// <summary>Loads the authority from the folder, or makes it there, and installs it for this user.</summary>
    public static DeviceAuthority Open(string folder, IPAddress address)
    {
        Directory.CreateDirectory(folder);
        var authority = LoadOrCreate(Path.Join(folder, "authority.pfx"), () =>
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=Valnovan Stub Authority", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
            request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));
        });
        var server = LoadOrCreate(Path.Join(folder, $"server-{address}.pfx"), () =>
        {
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(address);
            names.AddDnsName("localhost");
            return Issue(authority, $"CN={address}", names.Build(), "1.3.6.1.5.5.7.3.1");
        });
        var device = LoadOrCreate(Path.Join(folder, "device.pfx"), () => Issue(authority, DeviceSubject, null, "1.3.6.1.5.5.7.3.2"));

        var keyFile = Path.Join(folder, "token.key");
        if (!File.Exists(keyFile)) File.WriteAllBytes(keyFile, RandomNumberGenerator.GetBytes(32));

        Install(StoreName.Root, X509CertificateLoader.LoadCertificate(authority.RawData));
        Install(StoreName.My, device);
        return new DeviceAuthority(authority, server, device, File.ReadAllBytes(keyFile));
    }

    /// <summary>Whether the certificate was issued by this authority and is valid now.</summary>
    public bool Verify(X509Certificate2 certificate)
    {
        using var chain = new X509Chain();
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.Add(Authority);
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        return chain.Build(certificate);
    }

    /// <summary>A token for the certificate: its claims and their HMAC, each in base64url.</summary>
    public string IssueToken(X509Certificate2 certificate)
    {
        var claims = new JsonObject
        {
            ["sub"] = certificate.Subject,
            ["thumbprint"] = certificate.Thumbprint,
            ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
        };
        var payload = Encoding.UTF8.GetBytes(claims.ToJsonString());
        return $"{Base64Url(payload)}.{Base64Url(HMACSHA256.HashData(key, payload))}";
    }

    /// <summary>The subject of a token this authority issued and that has not expired; null otherwise.</summary>
    public string? TryReadToken(string? token)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 2 }) return null;
        try
        {
            var payload = Convert.FromBase64String(FromBase64Url(parts[0]));
            var signature = Convert.FromBase64String(FromBase64Url(parts[1]));
            if (!CryptographicOperations.FixedTimeEquals(signature, HMACSHA256.HashData(key, payload))) return null;

            var claims = JsonNode.Parse(payload)!;
            return (long)claims["exp"]! > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? (string?)claims["sub"] : null;
        }
        catch (Exception exception) when (exception is FormatException or JsonException)
        {
            return null;
        }
    }

    private static X509Certificate2 Issue(X509Certificate2 authority, string subject, X509Extension? names, string usage)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest(subject, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid(usage)], false));
        if (names is not null) request.CertificateExtensions.Add(names);
        using var issued = request.Create(authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2), RandomNumberGenerator.GetBytes(16));
        return issued.CopyWithPrivateKey(rsa);
    }

    private static X509Certificate2 LoadOrCreate(string file, Func<X509Certificate2> create)
    {
        if (!File.Exists(file))
        {
            using var created = create();
            File.WriteAllBytes(file, created.Export(X509ContentType.Pfx));
        }
        return X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable);
    }

    private static void Install(StoreName name, X509Certificate2 certificate)
    {
        using var store = new X509Store(name, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        if (store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0) store.Add(certificate);
    }

    private static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static string FromBase64Url(string text) => text.Replace('-', '+').Replace('_', '/').PadRight(text.Length + (4 - text.Length % 4) % 4, '=');
}
