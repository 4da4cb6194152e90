/*
 * Runs the agent as a small web host that answers delegation requests. It builds one machine token
 * source from the certificate location and subject, maps a plain health check and a POST endpoint
 * that passes each request with that source to DelegatedTokenSource, then serves on ListenUrl
 * until cancelled.
 */
using Valnovan.Monitoring.Agent.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace Valnovan.Monitoring.Agent.Applications;

public class ServiceApplication () : AgentApplication("Service", enableAuditLog: false)
{
    public required string ListenUrl { get; init; }
    public required string CertificateUrl { get; init; }
    public required string CertificateSubject { get; init; }

    protected override async ValueTask ExecuteInstance(CancellationToken cancellationToken = default)
    {
        // Created once before the host starts, so every request shares this source.
        var source = ITokenSource.CreateMachine(CertificateUrl, CertificateSubject);
        var builder = WebApplication.CreateSlimBuilder();
        if (OperatingSystem.IsWindows())
        {
            // Only on Windows is the process also registered to run as a Windows service.
            builder.Services.AddWindowsService(o =>
            {
                o.ServiceName = "Valnovan Monitoring Agent Service";
            });
        }
        builder.WebHost.UseUrls(ListenUrl);

        var app = builder.Build();
        app.MapGet("/", static () => "OK");
        // AsTask turns the handler's ValueTask into the Task the endpoint delegate returns.
        app.MapPost("/authenticate", (c) => DelegatedTokenSource.HandleDelegationRequest(c, source).AsTask());

        Log.Info($"Answering delegation requests on {ListenUrl}, with the certificate of {CertificateSubject}.");
        // Blocks until the token is cancelled or the host shuts down.
        await app.RunAsync(cancellationToken);
    }
}
