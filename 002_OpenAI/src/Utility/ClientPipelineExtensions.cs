using System.ClientModel;
using System.ClientModel.Primitives;
using System.Threading.Tasks;

namespace OpenAI;

internal static class ClientPipelineExtensions
{
    /// <summary>
    /// Sends the message; an error response throws <see cref="ClientResultException"/> unless the
    /// options ask not to throw. The response is taken from the message, so it outlives it.
    /// </summary>
    public static PipelineResponse ProcessMessage(this ClientPipeline pipeline, PipelineMessage message, RequestOptions? options)
    {
        pipeline.Send(message);
        if (message.Response!.IsError && ShouldThrow(options))
        {
            throw new ClientResultException(message.Response);
        }
        return message.ExtractResponse();
    }

    public static async ValueTask<PipelineResponse> ProcessMessageAsync(this ClientPipeline pipeline, PipelineMessage message, RequestOptions? options)
    {
        await pipeline.SendAsync(message).ConfigureAwait(false);
        if (message.Response!.IsError && ShouldThrow(options))
        {
            throw await ClientResultException.CreateAsync(message.Response).ConfigureAwait(false);
        }
        return message.ExtractResponse();
    }

    private static bool ShouldThrow(RequestOptions? options)
    {
        return options == null || (options.ErrorOptions & ClientErrorBehaviors.NoThrow) != ClientErrorBehaviors.NoThrow;
    }
}
