/*
 * Starts a real HTTP app with one catch-all route that copies every request into Requests and then
 * answers with the next queued reply. Tests fill Replies before making calls and read Requests
 * afterwards. BaseAddress comes from the bound URL once the app has started and ends with "/", so
 * relative paths can be joined onto it.
 */
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace BackEnd.Tests;

/// <summary>
/// A Kestrel app on a free local port that records every request and answers from a queue
/// (200 with a JSON null once the queue is empty).
/// </summary>
public sealed class RecordingServer : IAsyncDisposable
{
    /// <summary>
    /// The headers are copied into a new HeaderDictionary, so the record does not depend on the
    /// request after it ends.
    /// </summary>
    public sealed record Request(string Method, string PathAndQuery, IHeaderDictionary Headers, byte[] Body);

    private readonly WebApplication _app;
    public ConcurrentQueue<Request> Requests { get; } = new();
    public ConcurrentQueue<(int Status, string Body)> Replies { get; } = new();
    public string BaseAddress { get; }

    private RecordingServer(WebApplication app, string baseAddress) => (_app, BaseAddress) = (app, baseAddress);

    public static async Task<RecordingServer> StartAsync()
    {
        // Port 0 lets the operating system choose a free port; the real port is known only after
        // the app has started.
        var builder = WebApplication.CreateBuilder(new[] { "--urls", "http://127.0.0.1:0" });
        // The output folder's appsettings.json is CoreService's, with its Kestrel endpoints.
        builder.Configuration.Sources.Remove(builder.Configuration.Sources.OfType<JsonConfigurationSource>().First());
        // Logging providers are cleared to keep test output free of server logs.
        builder.Logging.ClearProviders();
        var app = builder.Build();
        // The route handler captures this variable, which is set once the app has started and its
        // URL is known.
        RecordingServer server = null;
        app.Map("/{**path}", async (HttpContext context) =>
        {
            using var body = new MemoryStream();
            // The whole body is read before the reply is written, so the recorded request has its
            // complete body.
            await context.Request.Body.CopyToAsync(body);
            var request = context.Request;
            server.Requests.Enqueue(new Request(request.Method, request.Path + request.QueryString,
                new HeaderDictionary(request.Headers.ToDictionary(h => h.Key, h => h.Value)), body.ToArray()));
            // Replies are used first in, first out; when none are left, the answer is 200 with the
            // JSON text null.
            var (status, reply) = server.Replies.TryDequeue(out var next) ? next : (200, "null");
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(reply);
        });
        await app.StartAsync();
        // The app is bound to a single URL, and the trailing slash keeps relative URIs under it.
        server = new RecordingServer(app, app.Urls.Single() + "/");
        return server;
    }

    public async ValueTask DisposeAsync()
    {
        // The app is stopped before it is disposed, so its server shuts down first.
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
