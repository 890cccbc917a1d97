/*
 * Exposes the voice-consents list call as an asynchronous collection of raw pages.
 * GetRawPagesAsync builds one request from the stored after cursor, limit and options, sends it
 * through the client's pipeline and yields that single response. GetContinuationToken returns
 * null, so the collection never offers a token to resume from.
 */
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OpenAI.Audio
{
    internal class AudioClientGetVoiceConsentsAsyncCollectionResult : AsyncCollectionResult
    {
        private readonly AudioClient _client;
        private readonly string _after;
        private readonly int? _limit;
        private readonly RequestOptions _options;

        public AudioClientGetVoiceConsentsAsyncCollectionResult(AudioClient client, string after, int? limit, RequestOptions options)
        {
            _client = client;
            _after = after;
            _limit = limit;
            _options = options;
        }

        /// <summary>
        /// The iterator body runs only when enumeration begins, so each enumeration creates and
        /// sends a fresh request.
        /// </summary>
        public override async IAsyncEnumerable<ClientResult> GetRawPagesAsync()
        {
            PipelineMessage message = _client.CreateGetVoiceConsentsRequest(_after, _limit, _options);
            yield return await GetNextResponseAsync(message).ConfigureAwait(false);
        }

        public override ContinuationToken GetContinuationToken(ClientResult page)
        {
            return null;
        }

        private async ValueTask<ClientResult> GetNextResponseAsync(PipelineMessage message)
        {
            return ClientResult.FromResponse(await _client.Pipeline.ProcessMessageAsync(message, _options).ConfigureAwait(false));
        }
    }
}
