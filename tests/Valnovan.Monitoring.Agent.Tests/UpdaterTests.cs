/*
 * Tests UpdaterApplication against a manifest file in a temporary folder, next to a four-byte
 * setup.msi. A subclass exposes the protected install and hash-check methods. Each offer writes
 * the manifest, runs one install attempt with console output captured, and returns the log for the
 * assertions.
 */
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using Valnovan.Monitoring.Agent.Applications;
using Valnovan.Monitoring.Agent.Reflection;

namespace Valnovan.Monitoring.Agent.Tests;

/// <summary>
/// The "Console" collection keeps these tests from running alongside others while Console.Out is
/// redirected.
/// </summary>
[Collection("Console")]
public class UpdaterTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly byte[] installer = [1, 2, 3, 4];

    public UpdaterTests() => File.WriteAllBytes(Path.Join(folder, "setup.msi"), installer);

    public void Dispose() => Directory.Delete(folder, recursive: true);

    private sealed class Updater : UpdaterApplication
    {
        public ValueTask<bool> Install() => TryInstall();

        public ValueTask<bool> Check(string path, string expected) => Verify(path, expected);
    }

    /// <summary>
    /// CheckMinutes is 0 and the feed is the local manifest path, so the install attempt reads the
    /// manifest written just before.
    /// </summary>
    private Updater Create() => new() { Feed = Path.Join(folder, "feed.json"), Signer = "CN=Valnovan", CheckMinutes = 0 };

    /// <summary>Offers a release on the local feed, runs one check and returns what it logged.</summary>
    private async Task<string> Offer(string version, string file)
    {
        // The manifest names a version, a file relative to the manifest, and the uppercase hex
        // SHA-256 of the installer bytes.
        File.WriteAllText(Path.Join(folder, "feed.json"), new JsonObject
        {
            ["version"] = version,
            ["file"] = file,
            ["sha256"] = Convert.ToHexString(SHA256.HashData(installer)),
        }.ToJsonString());

        var output = new StringWriter();
        var console = Console.Out;
        // Synchronized wraps the writer, so output from other threads is captured without
        // corrupting it. The original writer is restored in finally.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            // Every offer in these tests is expected to end without installing anything.
            Assert.False(await Create().Install());
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public async Task NothingIsInstalledFromElsewhereOrForAnEqualOlderOrUnreadableVersion()
    {
        // A file in a subfolder is refused whatever the version. A version equal to or older than
        // the running one, or one that does not parse as a version, installs nothing.
        Assert.Contains("which is not a file beside its manifest", await Offer("99.0.0", "sub/setup.msi"));
        Assert.Contains("Up to date", await Offer(ApplicationVersion.Current, "setup.msi"));
        Assert.Contains("Up to date", await Offer("0.1", "setup.msi"));
        Assert.Contains("could not be read", await Offer("latest", "setup.msi"));
    }

    [Fact]
    public async Task ANewerReleaseReachesTheInstallerChecks()
    {
        var log = await Offer("99.0.0", "setup.msi");

        // A newer version gets past the manifest and hash checks, and the log reports the
        // installer path and its 4-byte size.
        Assert.Contains($"Installer ready at {Path.Join(folder, "setup.msi")} (4 bytes)", log);
        // Windows' trust provider is not on this machine, so Authenticode refuses the installer.
        Assert.Contains("Nothing installed:", log);
        Assert.DoesNotContain("Handed", log);
    }

    [Fact]
    public async Task VerifyAcceptsTheRightHashAndRefusesAWrongOne()
    {
        var path = Path.Join(folder, "setup.msi");

        // The lowercase hex of the right hash is accepted against the file, and the hash of other
        // bytes is refused.
        Assert.True(await Create().Check(path, Convert.ToHexString(SHA256.HashData(installer)).ToLowerInvariant()));
        Assert.False(await Create().Check(path, Convert.ToHexString(SHA256.HashData([9]))));
    }
}
