using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace OpenAI;

internal static class OpenAIClientUtilities
{
    private const string OrganizationHeader = "OpenAI-Organization";
    private const string ProjectHeader = "OpenAI-Project";
    private static readonly Uri DefaultEndpoint = new Uri("https://api.openai.com/v1");

    /// <summary> Sends the key as "Authorization: Bearer {key}". </summary>
    public static AuthenticationPolicy CreateApiKeyAuthenticationPolicy(ApiKeyCredential credential)
    {
        Argument.AssertNotNull(credential, nameof(credential));
        return ApiKeyAuthenticationPolicy.CreateBearerAuthorizationPolicy(credential);
    }

    /// <summary>
    /// Every request carries the user agent with the application id, and the organization and
    /// project headers when they are set; authentication runs on each try.
    /// </summary>
    public static ClientPipeline CreatePipeline(AuthenticationPolicy authenticationPolicy, ClientPipelineOptions options, string? userAgentApplicationId, string? organizationId, string? projectId)
    {
        return ClientPipeline.Create(
            options,
            perCallPolicies: [
                new UserAgentPolicy(typeof(OpenAIClientUtilities).Assembly, userAgentApplicationId),
                new HeadersPolicy(organizationId, projectId),
            ],
            perTryPolicies: [authenticationPolicy],
            beforeTransportPolicies: ReadOnlySpan<PipelinePolicy>.Empty);
    }

    public static Uri GetEndpoint(Uri? endpoint) => endpoint ?? DefaultEndpoint;

    private sealed class HeadersPolicy : PipelinePolicy
    {
        private readonly string? _organizationId;
        private readonly string? _projectId;

        public HeadersPolicy(string? organizationId, string? projectId)
        {
            _organizationId = organizationId;
            _projectId = projectId;
        }

        public override void Process(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
        {
            SetHeaders(message);
            ProcessNext(message, pipeline, currentIndex);
        }

        public override async ValueTask ProcessAsync(PipelineMessage message, IReadOnlyList<PipelinePolicy> pipeline, int currentIndex)
        {
            SetHeaders(message);
            await ProcessNextAsync(message, pipeline, currentIndex).ConfigureAwait(false);
        }

        private void SetHeaders(PipelineMessage message)
        {
            if (_organizationId != null)
            {
                message.Request.Headers.Set(OrganizationHeader, _organizationId);
            }
            if (_projectId != null)
            {
                message.Request.Headers.Set(ProjectHeader, _projectId);
            }
        }
    }
}
