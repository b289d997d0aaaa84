using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BradaRio.Shared.Api;

/// <summary>
/// Gzips the body of each request whose content declares "Content-Encoding: gzip", keeping its
/// other content headers.
/// </summary>
public class AddCompressionRequestHandler : DelegatingHandler
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Matches only the exact value "gzip" among the declared encodings.
        if (request.Content != null && request.Content.Headers.ContentEncoding.Contains("gzip"))
        {
            var body = await request.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            using var compressed = new MemoryStream();
            // The gzip stream is disposed before ToArray, so its final block is written into the
            // buffer.
            using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
            {
                gzip.Write(body);
            }

            var content = new ByteArrayContent(compressed.ToArray());
            // Content-Length is skipped because it would give the uncompressed size. The new
            // content computes its own. Content-Encoding is copied, so the server knows to
            // decompress.
            foreach (var header in request.Content.Headers.Where(h => h.Key != "Content-Length"))
            {
                content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            request.Content = content;
        }

        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }
}
