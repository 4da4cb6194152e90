using System.Security.Cryptography.X509Certificates;

namespace Valnovan.Monitoring.Agent.Services;

/// <summary>
/// Where the device keeps the certificate it identifies itself with.
/// </summary>
public interface IIdentityStore
{
    /// <summary>The newest valid certificate of the device, or null when there is none.</summary>
    X509Certificate2? TryGetCertificate(bool includePrivateKey);

    public static IIdentityStore Create(string? subject) => new CertificateIdentityStore(subject);
}

/// <summary>
/// The personal certificate store: the machine's on Windows (LocalMachine\My), the user's elsewhere
/// (CurrentUser\My), where LocalMachine\My does not exist.
/// </summary>
public class CertificateIdentityStore : IIdentityStore
{
    public CertificateIdentityStore(string? subject)
    {
        Subject = subject;
    }

    /// <summary>The text the certificate's subject must hold; null finds none.</summary>
    public string? Subject { get; }

    public X509Certificate2? TryGetCertificate(bool includePrivateKey)
    {
        if (string.IsNullOrEmpty(Subject)) return null;

        using var store = new X509Store(StoreName.My, OperatingSystem.IsWindows() ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadOnly);

        var now = DateTime.Now;
        var certificates = store.Certificates;
        var certificate = certificates
            .Where(c => c.Subject.Contains(Subject, StringComparison.OrdinalIgnoreCase) && c.NotBefore <= now && now <= c.NotAfter && (!includePrivateKey || c.HasPrivateKey))
            .MaxBy(c => c.NotBefore);

        foreach (var other in certificates.Where(c => c != certificate)) other.Dispose();
        if (certificate is null || includePrivateKey) return certificate;

        // Without its key, only the public part is handed out.
        using (certificate) return X509CertificateLoader.LoadCertificate(certificate.RawData);
    }
}
