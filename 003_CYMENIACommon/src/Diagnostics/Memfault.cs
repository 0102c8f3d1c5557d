/*
 * Uploads diagnostic chunks, carried as base64 text in MemfaultPacket, to a chunks HTTP endpoint
 * addressed by device serial number. Chunks go either one at a time from a blocking queue or as a
 * single multipart batch. EnqueuePacket feeds the queue and StartProcessingAsync drains it,
 * posting each packet through PostChunkAsync. PostChunkAsync records success or failure in shared
 * fields, and these decide whether the next loop takes a new packet or resends the current one.
 */
namespace CYMENIA.Common.Diagnostics
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Net.Http;
  using System.Text.RegularExpressions;
  using System.Threading.Tasks;

  public class Memfault
  {
    public const String DEV_PROJECT_KEY = "<memfault-dev-project-key>";
    public const String PRODUCTION_PROJECT_KEY = "<memfault-production-project-key>";
    private readonly String _memfaultProjectKey;

    private readonly HttpClient _client = new HttpClient();
    // CYMENIA_MEMFAULT_URL, when set, is the chunks server in place of Memfault's (its root, or its root with "/api").
    private readonly String _URL = (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("CYMENIA_MEMFAULT_URL"))
        ? "https://chunks.memfault.com/api"
        : Environment.GetEnvironmentVariable("CYMENIA_MEMFAULT_URL").TrimEnd('/')) + "/v0/chunks/{0}";
    /// <summary>
    /// Counts consecutive failed posts. A success resets it, and three failures in a row end the
    /// processing loop.
    /// </summary>
    private int _retries = 0;
    private BlockingCollection<MemfaultPacket> _queue = new BlockingCollection<MemfaultPacket>();
    private bool _chunkAccepted = true;
    private MemfaultPacket _packet;

    public Memfault(String projectKey = DEV_PROJECT_KEY)
    {
      _memfaultProjectKey = projectKey;
    }

    public void EnqueuePacket(MemfaultPacket packet)
    {
      _queue.Add(packet);
    }

    public async Task StartProcessingAsync()
    {
      while (_retries < 3)
      {
        // Take blocks while the queue is empty; after a failed post, the same packet is sent again
        // instead.
        _packet = _chunkAccepted ? _queue.Take() : _packet;
        await PostChunkAsync(_packet);
      }

      // Once the loop stops it is not restarted here, so packets still queued stay unsent.
      Log.Warning("Unable to send to Memfault: too many retries.");
    }

    public async Task PostChunkAsync(MemfaultPacket packet)
    {
      try
      {
        String base64 = CleanChunk(packet.RawChunk);

        using (var request = new HttpRequestMessage(HttpMethod.Post, string.Format(_URL, packet.SerialNumber)))
        {
          var content = new ByteArrayContent(Convert.FromBase64String(base64));
          content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");

          request.Content = content;
          request.Headers.Add("Memfault-Project-Key", _memfaultProjectKey);

          using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                                             .ConfigureAwait(false))
          {
            response.EnsureSuccessStatusCode();
            _chunkAccepted = true;
            _retries = 0;
          }
        }
      }
      catch (Exception e)
      {
        // Any exception, including a non-success status from EnsureSuccessStatusCode, marks the
        // chunk for resending.
        _chunkAccepted = false;
        _retries++;
        Log.Error($"Memfault Error: {e.ToString()}");
      }
    }

    public async Task<Boolean> BatchPostChunks(List<MemfaultPacket> chunks)
    {
      // The first packet's serial number addresses the whole batch. It is read outside the try, so
      // an empty list throws to the caller.
      String serialNumber = chunks[0].SerialNumber;

      try
      {
        var packets = new MixedContentList();

        foreach (var c in chunks)
        {
          String base64 = CleanChunk(c.RawChunk);
          HttpContent content = new ByteArrayContent(Convert.FromBase64String(base64));
          packets.Add(content);
        }

        using (var multipartMixedContent = new MultipartContent("mixed", "77AC153B-FCD2-4224-A8F8-1788947663A0"))
        {
          foreach (HttpContent part in packets)
          {
            // Each part's computed length is written back as an explicit Content-Length header,
            // and its Content-Type header is removed.
            var contentLength = part.Headers.ContentLength.ToString();
            part.Headers.Remove("Content-Length");
            part.Headers.Add("Content-Length", contentLength);

            part.Headers.Remove("Content-Type");
            multipartMixedContent.Add(part);
          }

          using (var request = new HttpRequestMessage(HttpMethod.Post, string.Format(_URL, serialNumber)))
          {
            request.Content = multipartMixedContent;
            request.Headers.Add("Memfault-Project-Key", _memfaultProjectKey);

            using (var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead)
                                               .ConfigureAwait(false))
            {
              response.EnsureSuccessStatusCode();
              return true;
            }
          }
        }
      }
      catch (Exception e)
      {
        Log.Error($"Failed to post memfault batch: {e.Message}");
        return false;
      }
    }

    private String CleanChunk(String chunk)
    {
      var validateBase64Chars = @"([a-zA-Z0-9+/=]+){3,}";

      // Keeps only the first run of at least three base64 characters, dropping any surrounding
      // text before decoding.
      String value = Regex.Match(chunk, validateBase64Chars).Value;

      return value;
    }
  }

}
