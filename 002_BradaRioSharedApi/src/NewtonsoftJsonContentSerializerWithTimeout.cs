/*
 * Refit content serializer on Newtonsoft.Json that writes request bodies as UTF-8 JSON and reads
 * responses straight from the stream, with an optional limit on how long reading may take. The
 * limit works by closing the response stream when it expires, which makes the pending read fail;
 * that failure is then reported as a cancellation.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Refit;

namespace BradaRio.Shared.Api;

public sealed class NewtonsoftJsonContentSerializerWithTimeout : IHttpContentSerializer
{
    private readonly Lazy<JsonSerializerSettings> _jsonSerializerSettings;
    private readonly TimeSpan _timeout;

    public NewtonsoftJsonContentSerializerWithTimeout(TimeSpan timeout)
        : this(jsonSerializerSettings: null, timeout: timeout)
    {
    }

    public NewtonsoftJsonContentSerializerWithTimeout(JsonSerializerSettings jsonSerializerSettings)
        : this(jsonSerializerSettings, System.Threading.Timeout.InfiniteTimeSpan)
    {
    }

    public NewtonsoftJsonContentSerializerWithTimeout(JsonSerializerSettings jsonSerializerSettings, TimeSpan timeout)
    {
        // Settings are resolved on first use, so a null argument takes JsonConvert.DefaultSettings
        // as it stands then, or plain defaults if none are set.
        _jsonSerializerSettings = new Lazy<JsonSerializerSettings>(() => jsonSerializerSettings ??
            (JsonConvert.DefaultSettings?.Invoke() ?? new JsonSerializerSettings()));
        _timeout = timeout;
    }

    public HttpContent ToHttpContent<T>(T item)
    {
        string json = JsonConvert.SerializeObject(item, _jsonSerializerSettings.Value);

        return new StringContent(json, Encoding.UTF8, "application/json");
    }

    /// <summary>
    /// Form fields take the [JsonProperty] name, as the JSON body does.
    /// </summary>
    public string? GetFieldNameForProperty(PropertyInfo propertyInfo)
    {
        // Gives null when the property has no such attribute or the attribute names no property.
        return propertyInfo.GetCustomAttributes<JsonPropertyAttribute>(true).Select(a => a.PropertyName).FirstOrDefault();
    }

    public async Task<T?> FromHttpContentAsync<T>(HttpContent content, CancellationToken cancellationToken = default)
    {
        var serializer = JsonSerializer.Create(_jsonSerializerSettings.Value);
        using Stream stream = await content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var timeoutCTS = new CancellationTokenSource();
        // InfiniteTimeSpan, which the settings-only constructor passes, means no timer and no
        // stream closing.
        if (_timeout != System.Threading.Timeout.InfiniteTimeSpan)
        {
            timeoutCTS.CancelAfter(_timeout);
            timeoutCTS.Token.Register(() => stream.Close());
        }
        try
        {
            using var sr = new StreamReader(stream);
            using var jsonTextReader = new JsonTextReader(sr);
            return serializer.Deserialize<T>(jsonTextReader);
        }
        catch
        {
            // If the timer fired, the read error came from the closed stream and is replaced by an
            // OperationCanceledException; any other error is rethrown unchanged.
            timeoutCTS.Token.ThrowIfCancellationRequested();
            throw;
        }
    }
}
