/*
 * Builds the agent's command line with System.CommandLine and runs the parsed command. Each
 * subcommand (service, updater and report) gathers its options into the properties of one
 * application object. It then passes the invocation's cancellation token to that object's Execute
 * method. Main only parses and invokes, so the library reports an unknown command, a missing
 * required option or a --format value outside the accepted list before any application is created.
 * Every option read with GetRequiredValue is either Required or has a DefaultValueFactory, so it
 * never comes back empty.
 */
using System.CommandLine;
using Valnovan.Monitoring.Agent.Services;

namespace Valnovan.Monitoring.Agent.Applications;

/// <summary>
/// The agent's start: one command per application. Ctrl+C cancels the running one.
/// </summary>
public static class Program
{
    /// <summary>
    /// The exit code of the invoked action becomes the process exit code, and a parse error gives a
    /// nonzero code without running any action.
    /// </summary>
    public static Task<int> Main(string[] args) => CreateCommand().Parse(args).InvokeAsync();

    /// <summary>
    /// Each call builds a new command tree, so the tree can also be created and parsed without
    /// starting a process.
    /// </summary>
    public static RootCommand CreateCommand()
    {
        var listenUrl = new Option<string>("--listen-url") { Description = "The address the delegation service answers on.", Required = true };
        var certificateUrl = new Option<string>("--certificate-url") { Description = "The token endpoint that identifies the device by its certificate.", Required = true };
        // This default matches the one the report command uses, so a service and a reporter
        // started without the option look for the same certificate.
        var certificateSubject = new Option<string>("--certificate-subject") { Description = "The text the device certificate's subject holds.", DefaultValueFactory = _ => "O=Valnovan Device" };
        // Options are matched by instance, so the values read in SetAction come from these exact
        // option objects.
        var service = new Command("service", "Answers the delegation requests of the agent's other processes with the machine's token.") { listenUrl, certificateUrl, certificateSubject };
        // The action runs only after parsing succeeds, so all three values are present here.
        service.SetAction((result, cancellationToken) => new ServiceApplication
        {
            ListenUrl = result.GetRequiredValue(listenUrl),
            CertificateUrl = result.GetRequiredValue(certificateUrl),
            CertificateSubject = result.GetRequiredValue(certificateSubject),
        }.Execute(cancellationToken));

        var feed = new Option<string>("--feed") { Description = "The release manifest: a URL or a local file.", Required = true };
        // This option has no default, so a missing --signer reads as null through GetValue and is
        // passed on as the Signer.
        var signer = new Option<string?>("--signer") { Description = "The subject the installer's signer certificate must carry." };
        // The uint type makes the parser reject negative numbers, while 0 is accepted as given.
        var checkMinutes = new Option<uint>("--check-minutes") { Description = "The minutes between two checks.", DefaultValueFactory = _ => 60 };
        var updater = new Command("updater", "Keeps the agent on the newest published version, as a Windows service.") { feed, signer, checkMinutes };
        // Off Windows the service host refuses to start, and the application logs that.
#pragma warning disable CA1416
        updater.SetAction((result, cancellationToken) => new UpdaterApplication { Feed = result.GetRequiredValue(feed), Signer = result.GetValue(signer), CheckMinutes = result.GetValue(checkMinutes) }.Execute(cancellationToken));
#pragma warning restore CA1416

        var url = new Option<string>("--url") { Description = "The address of the monitoring service.", Required = true };
        var format = new Option<string>("--format") { Description = "The report format: Public or Internal.", DefaultValueFactory = _ => "Public" };
        // Parsing fails for any other value, so ReportingApplication only has to tell Internal
        // apart from everything else.
        format.AcceptOnlyFromAmong("Public", "Internal");
        // This is a double, so fractions work: 0.5 becomes TimeSpan.FromMinutes(0.5), a 30-second
        // interval.
        var intervalMinutes = new Option<double>("--interval-minutes") { Description = "The minutes between two reports.", DefaultValueFactory = _ => 60 };
        var workers = new Option<bool>("--workers") { Description = "Also report the activity of processes without a window." };
        var anonymous = new Option<bool>("--anonymous") { Description = "Report every process under a new id." };
        var clientId = new Option<string>("--client-id") { Description = "The client id registered with the sign-in provider.", Required = true };
        var provider = new Option<string?>("--provider") { Description = "The sign-in provider.", DefaultValueFactory = _ => "https://login.windows.net" };
        var authority = new Option<string?>("--authority") { Description = "The authority (tenant) to sign in at.", DefaultValueFactory = _ => "organizations" };
        var resource = new Option<string?>("--resource") { Description = "The resource the sign-in is for.", DefaultValueFactory = _ => "https://graph.microsoft.com" };
        var scope = new Option<string?>("--scope") { Description = "The scope of the sign-in.", DefaultValueFactory = _ => "User.Read" };
        var delegationUrl = new Option<string>("--delegation-url") { Description = "The agent's delegation service.", Required = true };
        var tokenUrl = new Option<string>("--token-url") { Description = "The endpoint that exchanges a sign-in token for an application token.", Required = true };
        // This option has the same name as the service command's --certificate-url, but each
        // command owns its own option instance, so the two definitions do not clash.
        var reportCertificateUrl = new Option<string>("--certificate-url") { Description = "The token endpoint that identifies the device by its certificate.", Required = true };
        var reportCertificateSubject = new Option<string?>("--certificate-subject") { Description = "The text the device certificate's subject holds.", DefaultValueFactory = _ => "O=Valnovan Device" };
        // Its value is inverted below into Silent, so without --interactive the sign-in must not
        // prompt.
        var interactive = new Option<bool>("--interactive") { Description = "Let the sign-in prompt the user." };
        var report = new Command("report", "Reports the applications installed and used on the device.")
        {
            url, format, intervalMinutes, workers, anonymous, clientId, provider, authority, resource, scope, delegationUrl, tokenUrl, reportCertificateUrl, reportCertificateSubject, interactive,
        };
        // Settings say what to report and how often, and Authentication says how tokens are
        // obtained. Both are built once per run from the parsed values.
        report.SetAction((result, cancellationToken) => new ReportingApplication
        {
            Settings = new ReportingSettings
            {
                Url = result.GetRequiredValue(url),
                Format = result.GetRequiredValue(format),
                Interval = TimeSpan.FromMinutes(result.GetValue(intervalMinutes)),
                Workers = result.GetValue(workers),
                Anonymous = result.GetValue(anonymous),
            },
            Authentication = new AuthenticationSettings
            {
                ClientId = result.GetRequiredValue(clientId),
                Provider = result.GetValue(provider),
                Authority = result.GetValue(authority),
                Resource = result.GetValue(resource),
                Scope = result.GetValue(scope),
                DelegationUrl = result.GetRequiredValue(delegationUrl),
                TokenUrl = result.GetRequiredValue(tokenUrl),
                CertificateUrl = result.GetRequiredValue(reportCertificateUrl),
                CertificateSubject = result.GetValue(reportCertificateSubject),
                Silent = !result.GetValue(interactive),
            },
        }.Execute(cancellationToken));

        return new RootCommand("The Valnovan monitoring agent.") { service, updater, report };
    }
}
