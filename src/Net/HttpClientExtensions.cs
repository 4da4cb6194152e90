using System.Net.Http.Headers;
using Valnovan.Monitoring.Agent.Reflection;

namespace Valnovan.Monitoring.Agent.Net;

public static class HttpClientExtensions
{
    /// <summary>
    /// The agent's client, naming the agent and its version in the User-Agent. A handler that is
    /// handed in stays the caller's to dispose.
    /// </summary>
    public static HttpClient Create(HttpMessageHandler? handler = null)
    {
        var client = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("Valnovan.Monitoring.Agent", ApplicationVersion.Current));
        return client;
    }
}
