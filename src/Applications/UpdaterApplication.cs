using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Text.Json;
using System.Text.Json.Serialization;
using Valnovan.Monitoring.Agent.Core.Security.Cryptography;
using Valnovan.Monitoring.Agent.Reflection;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Applications;

/// <summary>
/// The updater keeps the agent on the newest published version.  Every check
/// interval it reads the release manifest at <see cref="Feed"/>; when that names an
/// installer newer than the running agent, it starts the installer silently.
///
/// <see cref="Feed"/> is the address of the manifest, either a URL or a local
/// file; the installer it names lies beside it.  A feed that cannot be read or a
/// signature that does not validate changes nothing, the hash of the file is
/// compared in addition to the signature, and the file must lie in the folder of
/// the feed itself.
/// </summary>
[SupportedOSPlatform("windows")]
public partial class UpdaterApplication() : AgentApplication(application: "Updater", elevation: false)
{
    /// <summary>The Windows service key of the updater.</summary>
    public const string ServiceName = "ValnovanMonitoringUpdater";

    /// <summary>The minutes the first check waits after the service starts.</summary>
    private const int SettleMinutes = 1;

    /// <summary>The shared client for the feed and its installers.</summary>
    private static readonly HttpClient client = new() { Timeout = TimeSpan.FromMinutes(10) };

    /// <summary>The address of the release manifest: a URL or a local file.</summary>
    public required string Feed { get; init; }

    /// <summary>The subject the signer certificate must carry; <see langword="null"/> accepts any valid signature.</summary>
    public required string? Signer { get; init; }

    /// <summary>The minutes between two checks.</summary>
    public required uint CheckMinutes { get; init; }

    /// <summary>Reads a version down to its build number, so the revision plays no part in the comparison.</summary>
    /// <param name="value">The text of the version.</param>
    /// <returns>The version, or <see langword="null"/> when it cannot be read.</returns>
    protected static Version? Read(string value) =>
        Version.TryParse(input: value, result: out Version? version)
            ? new Version(major: version.Major, minor: version.Minor, build: Math.Max(val1: version.Build, val2: 0))
            : null;

    /// <summary>
    /// The application runs as the Windows service for its whole lifetime.
    /// </summary>
    protected override ValueTask ExecuteInstance(CancellationToken cancellationToken = default) =>
        this.Host(cancellationToken: cancellationToken);

    /// <summary>Hosts the service in the current thread.</summary>
    /// <param name="cancellationToken">The cancellation token; the service manager decides the lifetime.</param>
    [SupportedOSPlatform("windows")]
    // Run hands the current thread over to the service manager until the service stops.
    protected ValueTask Host(CancellationToken cancellationToken = default)
    {
        using Updater updater = new(application: this);
        ServiceBase.Run(service: updater);
        return ValueTask.CompletedTask;
    }

    /// <summary>Writes the exception to the event log.</summary>
    /// <param name="exception">The exception.</param>
    [SupportedOSPlatform("windows")]
    protected static void TryLogError(Exception exception)
    {
        try
        {
            // WriteEntry can throw, for example when the source cannot be used, so the catch below
            // keeps logging from raising a failure of its own.
            EventLog.WriteEntry(source: "Valnovan Monitoring Agent", message: exception.ToString(), type: EventLogEntryType.Error);
        }
        catch
        {
            // Nothing is left to report to.
        }
    }

    /// <summary>Checks the Authenticode signature of the file against the expected subject.</summary>
    /// <param name="path">The path to the file.</param>
    /// <param name="subject">The subject name the signer certificate must carry; <see langword="null"/> accepts any valid signature.</param>
    /// <returns><see langword="null"/> when the signature is accepted; otherwise the reason.</returns>
    [SupportedOSPlatform("windows")]
    protected static string? ValidateSignature(string path, string? subject) =>
        AuthenticodeSignature.Validate(path: path, subject: subject);

    /// <summary>Starts the installer silently; it stops this service by itself.</summary>
    /// <param name="path">The path to the installer.</param>
    [SupportedOSPlatform("windows")]
    protected static void StartInstaller(string path) =>
        Process.Start(new ProcessStartInfo(fileName: "msiexec.exe", arguments: $"/i \"{path}\" /qn /norestart") { UseShellExecute = false });

    /// <summary>Checks the update feed on schedule until an installer takes over or the service stops.</summary>
    /// <param name="cancellationToken">The stop signal of the service.</param>
    protected virtual async Task Poll(CancellationToken cancellationToken)
    {
        try
        {
            Log.Info(message: $"Update checks start in {SettleMinutes} min, then every {this.CheckMinutes} min, against {this.Feed}.");
            // The first check waits a settling minute after the service starts.
            await Task.Delay(delay: TimeSpan.FromMinutes(value: SettleMinutes), cancellationToken: cancellationToken);
            // The loop ends when the service stops or once an installer has been started.
            while (!cancellationToken.IsCancellationRequested)
            {
                if (await this.TryInstall(cancellationToken: cancellationToken))
                {
                    return;
                }

                // A CheckMinutes of 0 makes the checks run back to back.
                await Task.Delay(delay: TimeSpan.FromMinutes(value: this.CheckMinutes), cancellationToken: cancellationToken);
            }
        }
        catch (OperationCanceledException)
        {
            // The service is stopping.
            Log.Info(message: "Update checks stopped.");
        }
        catch (Exception exception)
        {
            // A loop that died would hide every later failure behind a service that
            // still looks healthy, so this end is unmissable.
            Log.Error(message: "Update checks stopped because the loop itself failed, so this agent will not update until it is restarted.", exception: exception);
            // Besides the agent log, the failure goes to the event log so it is seen outside the
            // agent.
            TryLogError(exception: exception);
        }
    }

    /// <summary>The newest failure already written to the log, kept so the event log gains an entry per distinct failure rather than one per check.</summary>
    private string? failure;

    /// <summary>Logs why nothing will be installed, and writes each new failure to the event log.</summary>
    /// <param name="reason">The reason of the refusal; it also closes the pass.</param>
    /// <param name="exception">The exception behind it, when there is one; without one, it becomes an exception of its own.</param>
    /// <returns>Always <see langword="false"/>.</returns>
    private bool Refuse(string reason, Exception? exception = null)
    {
        Log.Warn(message: $"Nothing installed: {reason}");
        // Only the reason text is compared, so a failure that repeats on every check adds a
        // warning each time but only one event log entry.
        if (this.failure != reason)
        {
            this.failure = reason;
            // A refusal without an exception still gets one, so the event log entry carries the
            // reason text.
            TryLogError(exception: exception ?? new InvalidOperationException(message: reason));
        }
        return false;
    }

    /// <summary>Checks the feed once and, when there is a newer publish on it, starts the installer silently.</summary>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><see langword="true"/> when an installer was started, so the service has to stop.</returns>
    [SuppressMessage(category: "Design", checkId: "CA1031", Justification = "A failed check changes nothing and is retried on the next pass.")]
    protected virtual async ValueTask<bool> TryInstall(CancellationToken cancellationToken = default)
    {
        try
        {
            // Any feed that starts with http in any case, https included, is fetched over HTTP and
            // its installer downloaded; anything else is read as a path, and its installer is used
            // where it lies.
            bool remote = this.Feed.StartsWith(value: "http", comparisonType: StringComparison.OrdinalIgnoreCase);
            string json = remote
                ? await client.GetStringAsync(requestUri: this.Feed, cancellationToken: cancellationToken)
                : await File.ReadAllTextAsync(path: this.Feed, cancellationToken: cancellationToken);
            Log.Info(message: $"Read the feed at {this.Feed} ({json.Length} bytes).");

            Release? release = JsonSerializer.Deserialize<Release>(json: json, jsonTypeInfo: ManifestContext.Default.Release);
            if (release is null)
            {
                return this.Refuse(reason: $"the feed at {this.Feed} holds no release.");
            }

            // The file must lie beside the manifest under its own name, so a manifest
            // cannot point the update at a file elsewhere.
            if (release.File != Path.GetFileName(path: release.File))
            {
                // A name with a folder part, such as sub/setup.msi, reduces to setup.msi under
                // GetFileName, so it differs from itself and ends here; only a bare name like
                // setup.msi passes.
                return this.Refuse(reason: $"the release of {release.Version} names {release.File}, which is not a file beside its manifest.");
            }

            Version? offered = Read(value: release.Version);
            Version? running = Read(value: ApplicationVersion.Current);
            if (offered is null || running is null)
            {
                return Refuse(reason: $"the version of the release ({release.Version}) or of this agent ({ApplicationVersion.Current}) could not be read.");
            }
            // Equal or older versions are never installed, so the feed cannot roll the agent back.
            if (offered <= running)
            {
                Log.Info(message: $"Up to date: running {running}, the feed offers {offered}.");
                // A healthy pass forgets the last failure, so if the same failure comes back later
                // it reaches the event log again.
                this.failure = null;
                return false;
            }

            Log.Info(message: $"Updating: running {running}, the feed offers {offered} as {release.File}.");
            string installer = remote
                ? await this.Download(release: release, cancellationToken: cancellationToken)
                : Path.Combine(path1: Path.GetDirectoryName(path: Path.GetFullPath(path: this.Feed))!, path2: release.File);
            Log.Info(message: $"Installer ready at {installer} ({new FileInfo(fileName: installer).Length} bytes).");

            // The signature is checked first, then the hash the feed offers.
            string? signature = ValidateSignature(path: installer, subject: this.Signer);
            // Null means the signature was accepted; any other value is the reason it was not.
            if (signature is not null)
            {
                return Refuse(reason: $"the installer of {release.Version} was refused, because {signature}.");
            }
            Log.Info(message: $"Signature accepted{(this.Signer is null ? string.Empty : $" for {this.Signer}")}.");
            if (!await this.Verify(path: installer, expected: release.Sha256, cancellationToken: cancellationToken))
            {
                return Refuse(reason: $"the installer of {release.Version} does not match the hash of the feed.");
            }
            Log.Info(message: $"Hash matches the feed ({release.Sha256}).");

            // The downloaded installer is not deleted here: it is started below, and
            // the next download clears the temporary directory.
            StartInstaller(path: installer);
            Log.Info(message: $"Handed {release.Version} to the installer; this service stops here.");
            this.failure = null;
            // True makes Poll return, so no further checks run while the installer replaces this
            // service.
            return true;
        }
        catch (Exception exception)
        {
            // This also catches a cancellation during the pass, which is then logged as a refusal;
            // the loop in Poll ends at its next check of the token.
            return this.Refuse(reason: exception.ToString(), exception: exception);
        }
    }

    /// <summary>The prefix of the temporary directories that hold downloaded installers.</summary>
    private const string Prefix = "Valnovan.Monitoring.Agent.";

    /// <summary>Downloads the installer of a release next to the feed.</summary>
    /// <param name="release">The release to download the installer of.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The full path to the downloaded installer.</returns>
    protected virtual async ValueTask<string> Download(Release release, CancellationToken cancellationToken = default)
    {
        // Installers left by earlier passes are swept first, so the temporary
        // directory does not fill up.
        string root = Path.GetTempPath();
        // Only directories that carry the prefix are deleted; one that cannot be deleted is left
        // for a later pass.
        foreach (string sibling in Directory.EnumerateDirectories(path: root, searchPattern: Prefix + "*"))
        {
            try
            {
                Directory.Delete(path: sibling, recursive: true);
            }
            catch
            {
                // In use; a later pass sweeps it.
            }
        }
        // Each download gets its own random directory, so it never writes over a file from an
        // earlier pass.
        DirectoryInfo directory = Directory.CreateDirectory(path: Path.Combine(path1: root, path2: Prefix + Path.GetRandomFileName()));
        string path = Path.Combine(path1: directory.FullName, path2: release.File);
        // The installer is resolved relative to the address of the feed.
        Uri installer = new(baseUri: new Uri(uriString: this.Feed), relativeUri: release.File);
        await using (Stream response = await client.GetStreamAsync(requestUri: installer, cancellationToken: cancellationToken))
        {
            await using FileStream file = File.Create(path: path);
            await response.CopyToAsync(destination: file, cancellationToken: cancellationToken);
        }
        // Both streams are closed by the block above, so the file is complete and no longer held
        // open when the hash and the installer read it.
        return path;
    }

    /// <summary>Checks the hash of the file against the hash offered by the feed.</summary>
    /// <param name="path">The path to the file.</param>
    /// <param name="expected">The expected hash in hexadecimal; case does not matter.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><see langword="true"/> when the hashes agree.</returns>
    protected virtual async ValueTask<bool> Verify(string path, string expected, CancellationToken cancellationToken = default)
    {
        await using FileStream file = File.OpenRead(path: path);
        byte[] hash = await SHA256.HashDataAsync(source: file, cancellationToken: cancellationToken);
        // ToHexString returns upper case, which is why the expected hash is compared without
        // regard to case.
        return Convert.ToHexString(bytes: hash).Equals(value: expected, comparisonType: StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>One published version, as the manifest next to the installer writes it.</summary>
    /// <param name="Version">The version of the release, for example <c>1.14.1.0</c>.</param>
    /// <param name="File">The file name of the installer, directly beside the manifest.</param>
    /// <param name="Sha256">The hash of the installer, in hexadecimal; compared without regard to case.</param>
    protected record Release(string Version, string File, string Sha256);

    /// <summary>The serialization context of the manifest.</summary>
    [JsonSourceGenerationOptions(PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, PropertyNameCaseInsensitive = true)]
    [JsonSerializable(typeof(Release))]
    private partial class ManifestContext : JsonSerializerContext;

    /// <summary>The Windows service of the updater.</summary>
    [SupportedOSPlatform("windows")]
    private sealed class Updater : ServiceBase
    {
        /// <summary>The updater application it hosts.</summary>
        private readonly UpdaterApplication application;

        /// <summary>The source of the stop signal handed to the loop.</summary>
        private readonly CancellationTokenSource source = new();

        /// <summary>Creates the service.</summary>
        /// <param name="application">The updater application it hosts.</param>
        public Updater(UpdaterApplication application)
        {
            this.application = application;
            this.ServiceName = UpdaterApplication.ServiceName;
        }

        /// <summary>
        /// OnStart must return promptly to the service manager, so the loop runs on the thread
        /// pool; Poll catches its own failures, so the task is not awaited.
        /// </summary>
        protected override void OnStart(string[] args) => Task.Run(function: () => this.application.Poll(cancellationToken: this.source.Token), cancellationToken: this.source.Token);

        /// <summary>
        /// Cancelling ends the current delay or request, and Poll then returns.
        /// </summary>
        protected override void OnStop() => this.source.Cancel();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The token source is disposed only on an explicit dispose, not from the
                // finalizer.
                this.source.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
