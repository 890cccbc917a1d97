using System.ClientModel.Primitives;
using System.Threading;

namespace OpenAI;

internal static class CancellationTokenExtensions
{
    /// <summary> Request options that carry the token, or null when it can never be canceled. </summary>
    public static RequestOptions? ToRequestOptions(this CancellationToken cancellationToken)
    {
        return cancellationToken.CanBeCanceled ? new RequestOptions { CancellationToken = cancellationToken } : null;
    }
}
