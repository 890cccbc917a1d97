using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.TypeSpec.Generator.Customizations;

namespace OpenAI.Decisions;

/// <summary>
/// The Decisions service client.
/// </summary>
[Experimental("OPENAI001")]
[CodeGenType("Decisions")]
[CodeGenSuppress("DecisionsClient", typeof(ClientPipeline), typeof(Uri))]
public class DecisionsClient
{
    /// <summary>
    /// Fixed at construction from the options endpoint; every request URI is rebuilt from this
    /// value, so changing options afterwards does not move the client.
    /// </summary>
    private readonly Uri _endpoint;
    /// <summary>
    /// Shared by all instances and created lazily on first use; a race can build it twice, which is
    /// harmless because both copies accept only status 200.
    /// </summary>
    private static PipelineMessageClassifier? _pipelineMessageClassifier200;

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> using an API key. </summary>
    /// <param name="apiKey"> The API key to authenticate with the service. </param>
    public DecisionsClient(string apiKey) : this(new ApiKeyCredential(apiKey), new DecisionsClientOptions())
    {
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> using an API key credential. </summary>
    /// <param name="credential"> The API key credential to authenticate with the service. </param>
    public DecisionsClient(ApiKeyCredential credential) : this(credential, new DecisionsClientOptions())
    {
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> using an API key credential and options. </summary>
    /// <param name="credential"> The API key credential to authenticate with the service. </param>
    /// <param name="options"> The options to configure the client. </param>
    public DecisionsClient(ApiKeyCredential credential, DecisionsClientOptions options) : this(OpenAIClientUtilities.CreateApiKeyAuthenticationPolicy(credential), options)
    {
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> using an authentication policy. </summary>
    /// <param name="authenticationPolicy"> The authentication policy used to authenticate with the service. </param>
    public DecisionsClient(AuthenticationPolicy authenticationPolicy) : this(authenticationPolicy, new DecisionsClientOptions())
    {
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> using an authentication policy and options. </summary>
    /// <param name="authenticationPolicy"> The authentication policy used to authenticate with the service. </param>
    /// <param name="options"> The options to configure the client. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="authenticationPolicy"/> is null. </exception>
    public DecisionsClient(AuthenticationPolicy authenticationPolicy, DecisionsClientOptions options)
    {
        // Only the policy is checked; null options fall back to defaults, so the settings
        // constructor can pass a null Options through.
        Argument.AssertNotNull(authenticationPolicy, nameof(authenticationPolicy));
        options ??= new DecisionsClientOptions();

        // Organization, project and application id are read once here and baked into the pipeline,
        // so per-call options cannot change them.
        Pipeline = OpenAIClientUtilities.CreatePipeline(authenticationPolicy, options, options.UserAgentApplicationId, options.OrganizationId, options.ProjectId);
        _endpoint = OpenAIClientUtilities.GetEndpoint(options.Endpoint);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> using an existing pipeline. </summary>
    /// <param name="pipeline"> The pipeline used to send requests. </param>
    /// <param name="options"> The options to configure the client. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="pipeline"/> is null. </exception>
    protected internal DecisionsClient(ClientPipeline pipeline, DecisionsClientOptions options)
    {
        // This path reuses a caller-built pipeline, so the options only supply the endpoint; their
        // organization, project and user agent values are not applied.
        Argument.AssertNotNull(pipeline, nameof(pipeline));
        options ??= new DecisionsClientOptions();

        Pipeline = pipeline;
        _endpoint = OpenAIClientUtilities.GetEndpoint(options.Endpoint);
    }

    /// <summary> Initializes a new instance of <see cref="DecisionsClient"/> from client settings. </summary>
    /// <param name="settings"> The settings used to configure the client. </param>
    [Experimental("SCME0002")]
    public DecisionsClient(DecisionsClientSettings settings) : this(AuthenticationPolicy.Create(settings), settings?.Options)
    {
    }

    /// <summary> The endpoint the client sends requests to. </summary>
    public virtual Uri Endpoint => _endpoint;

    /// <summary>
    /// Initializes a new instance of <see cref="DecisionsClient"/> for mocking its virtual methods.
    /// </summary>
    /// <remarks> Initializes a new instance of <see cref="DecisionsClient"/> for mocking its virtual methods. </remarks>
    protected DecisionsClient()
    {
    }

    /// <summary> The HTTP pipeline for sending and receiving REST requests and responses. </summary>
    public ClientPipeline Pipeline { get; }

    /// <summary> Create a decision. </summary>
    /// <param name="content"> The content to send as the body of the request. </param>
    /// <param name="options"> The request options, which can override default behaviors of the client pipeline on a per-call basis. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="content"/> is null. </exception>
    /// <exception cref="ClientResultException"> Service returned a non-success status code. </exception>
    /// <returns> The response returned from the service. </returns>
    public virtual async Task<ClientResult> CreateDecisionAsync(BinaryContent content, RequestOptions? options = null)
    {
        // The content becomes the request body unchanged; the request is disposed when this method
        // returns, after the response has been read.
        Argument.AssertNotNull(content, nameof(content));

        using var message = CreateCreateDecisionRequest(content, options);
        // Passing options to ProcessMessageAsync lets per-call settings such as error handling
        // decide whether a non-200 status throws.
        return ClientResult.FromResponse(await Pipeline.ProcessMessageAsync(message, options).ConfigureAwait(false));
    }

    /// <summary> Create a decision. </summary>
    /// <param name="content"> The content to send as the body of the request. </param>
    /// <param name="options"> The request options, which can override default behaviors of the client pipeline on a per-call basis. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="content"/> is null. </exception>
    /// <exception cref="ClientResultException"> Service returned a non-success status code. </exception>
    /// <returns> The response returned from the service. </returns>
    public virtual ClientResult CreateDecision(BinaryContent content, RequestOptions? options = null)
    {
        Argument.AssertNotNull(content, nameof(content));

        using var message = CreateCreateDecisionRequest(content, options);
        // Same flow as the async overload, so both must stay in step when either changes.
        return ClientResult.FromResponse(Pipeline.ProcessMessage(message, options));
    }

    /// <summary> Create a decision. </summary>
    /// <param name="creationOptions"> Base parameters for a decision resource. </param>
    /// <param name="cancellationToken"> The cancellation token to use. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="creationOptions"/> is null. </exception>
    /// <exception cref="OperationCanceledException"> <paramref name="cancellationToken"/> was canceled before the operation completed. </exception>
    /// <exception cref="ClientResultException"> Service returned a non-success status code. </exception>
    /// <returns> The response returned from the service. </returns>
    public virtual async Task<ClientResult<DecisionResource>> CreateDecisionAsync(DecisionCreationOptions creationOptions, CancellationToken cancellationToken = default)
    {
        Argument.AssertNotNull(creationOptions, nameof(creationOptions));

        // Relies on an implicit conversion of the creation options to BinaryContent and of the
        // cancellation token to RequestOptions, so this goes through the protocol method above.
        ClientResult result = await CreateDecisionAsync(creationOptions, cancellationToken.ToRequestOptions()).ConfigureAwait(false);
        // The cast parses the response body into a DecisionResource; the raw response is kept so
        // headers and status stay reachable.
        return ClientResult.FromValue((DecisionResource)result, result.GetRawResponse());
    }

    /// <summary> Create a decision. </summary>
    /// <param name="creationOptions"> Base parameters for a decision resource. </param>
    /// <param name="cancellationToken"> The cancellation token to use. </param>
    /// <exception cref="ArgumentNullException"> <paramref name="creationOptions"/> is null. </exception>
    /// <exception cref="OperationCanceledException"> <paramref name="cancellationToken"/> was canceled before the operation completed. </exception>
    /// <exception cref="ClientResultException"> Service returned a non-success status code. </exception>
    /// <returns> The response returned from the service. </returns>
    public virtual ClientResult<DecisionResource> CreateDecision(DecisionCreationOptions creationOptions, CancellationToken cancellationToken = default)
    {
        Argument.AssertNotNull(creationOptions, nameof(creationOptions));

        ClientResult result = CreateDecision(creationOptions, cancellationToken.ToRequestOptions());
        return ClientResult.FromValue((DecisionResource)result, result.GetRawResponse());
    }

    /// <summary>
    /// Only 200 counts as success; any other status, including other 2xx codes, is treated as an
    /// error by the pipeline.
    /// </summary>
    private static PipelineMessageClassifier PipelineMessageClassifier200
        => _pipelineMessageClassifier200 ??= PipelineMessageClassifier.Create(stackalloc ushort[] { 200 });

    internal virtual PipelineMessage CreateCreateDecisionRequest(BinaryContent content, RequestOptions? options)
    {
        ClientUriBuilder uri = new ClientUriBuilder();
        uri.Reset(_endpoint);
        // The path is appended to whatever path the endpoint already has, so an endpoint with a
        // base path keeps it.
        uri.AppendPath("/decisions", false);
        PipelineMessage message = Pipeline.CreateMessage(uri.ToUri(), "POST", PipelineMessageClassifier200);
        PipelineRequest request = message.Request;
        request.Headers.Set("Content-Type", "application/json");
        request.Headers.Set("Accept", "application/json");
        request.Content = content;
        // Applied last so per-call options can override the headers and classifier set above.
        message.Apply(options);
        return message;
    }
}
