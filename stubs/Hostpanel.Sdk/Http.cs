// Stand-in for the hosting panel's SDK (Hostpanel.Sdk): only what the plug-in uses.
using Hostpanel.Sdk.Plugins.Enums;

namespace Hostpanel.Sdk.Plugins.Http;

/// <summary>A call <see cref="PluginHttp"/> gave up on, and why.</summary>
public sealed class PluginHttpException(PluginHttpFault fault, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public PluginHttpFault Fault { get; } = fault;
}

/// <summary>Sends a plug-in's requests with a timeout measured on the given clock, and reads answers within a size limit.</summary>
public sealed class PluginHttp(TimeProvider time)
{
    public Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request, TimeSpan timeout, CancellationToken ct) =>
        GuardAsync(token => client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token), timeout, ct);

    public Task<byte[]> ReadBoundedAsync(HttpResponseMessage response, int maxBytes, TimeSpan timeout, CancellationToken ct) =>
        GuardAsync(async token =>
        {
            if (response.Content.Headers.ContentLength > maxBytes)
            {
                throw TooLarge(maxBytes);
            }

            await using Stream stream = await response.Content.ReadAsStreamAsync(token);
            using MemoryStream body = new();
            byte[] chunk = new byte[81920];
            int read;
            while ((read = await stream.ReadAsync(chunk, token)) > 0)
            {
                if (body.Length + read > maxBytes)
                {
                    throw TooLarge(maxBytes);
                }

                body.Write(chunk, 0, read);
            }

            return body.ToArray();
        }, timeout, ct);

    /// <summary>Throws <see cref="PluginHttpFault.WrongHost"/> unless the answer's final request went to the base URI's scheme and host.</summary>
    public static void EnsureFinalHost(HttpResponseMessage response, Uri baseUri)
    {
        Uri? final = response.RequestMessage?.RequestUri;
        if (final is null || final.Scheme != baseUri.Scheme || !string.Equals(final.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase))
        {
            throw new PluginHttpException(PluginHttpFault.WrongHost, $"The answer did not come from {baseUri.Host}.");
        }
    }

    // The caller's own cancellation passes through as it is; any other cancellation is the timeout.
    private async Task<T> GuardAsync<T>(Func<CancellationToken, Task<T>> work, TimeSpan timeout, CancellationToken ct)
    {
        using CancellationTokenSource deadline = new(timeout, time);
        using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(ct, deadline.Token);
        try
        {
            return await work(linked.Token);
        }
        catch (OperationCanceledException exception) when (!ct.IsCancellationRequested)
        {
            throw new PluginHttpException(PluginHttpFault.TimedOut, $"No answer within {timeout}.", exception);
        }
        catch (Exception exception) when (exception is HttpRequestException or IOException)
        {
            throw new PluginHttpException(PluginHttpFault.Unreachable, "The host could not be reached.", exception);
        }
    }

    private static PluginHttpException TooLarge(int maxBytes) =>
        new(PluginHttpFault.ResponseTooLarge, $"The answer is longer than {maxBytes} bytes.");
}
