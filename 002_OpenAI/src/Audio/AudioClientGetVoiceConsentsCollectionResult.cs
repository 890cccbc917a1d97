/*
 * Synchronous counterpart of the async voice-consents collection: GetRawPages builds one request
 * from the stored cursor, limit and options, sends it through the client's pipeline and yields
 * exactly one page. A null continuation token means no resume point is offered.
 */
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;

namespace OpenAI.Audio
{
    internal class AudioClientGetVoiceConsentsCollectionResult : CollectionResult
    {
        private readonly AudioClient _client;
        private readonly string _after;
        private readonly int? _limit;
        private readonly RequestOptions _options;

        public AudioClientGetVoiceConsentsCollectionResult(AudioClient client, string after, int? limit, RequestOptions options)
        {
            _client = client;
            _after = after;
            _limit = limit;
            _options = options;
        }

        /// <summary>
        /// Nothing is sent until the caller enumerates, and each new enumeration repeats the
        /// request.
        /// </summary>
        public override IEnumerable<ClientResult> GetRawPages()
        {
            PipelineMessage message = _client.CreateGetVoiceConsentsRequest(_after, _limit, _options);
            yield return GetNextResponse(message);
        }

        public override ContinuationToken GetContinuationToken(ClientResult page)
        {
            return null;
        }

        private ClientResult GetNextResponse(PipelineMessage message)
        {
            return ClientResult.FromResponse(_client.Pipeline.ProcessMessage(message, _options));
        }
    }
}
