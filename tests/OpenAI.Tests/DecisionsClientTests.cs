/*
 * Drives DecisionsClient against a DecisionsStub that runs in process as HttpClient's handler
 * through HttpClientPipelineTransport. Each path is checked both sync and async, for the typed
 * overload and for the BinaryContent protocol overload. A request with a choice, a score and a
 * predicate question is expected to return matching typed answers. Other tests cover 401 handling
 * with and without ClientErrorBehaviors.NoThrow. They also cover how endpoint, organization,
 * project and user-agent options reach the HTTP request, and building the client from
 * configuration-bound settings.
 */
using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using OpenAI.Decisions;
using Stubs;
using Xunit;

namespace OpenAI.Tests;

public class DecisionsClientTests
{
    /// <summary>
    /// The stub is built with this key. Requests carrying any other key are expected to get 401.
    /// </summary>
    private const string Key = "test-key";

    /// <summary>
    /// xUnit makes a new class instance per test, so LastRequest and LastBody always belong to the
    /// running test.
    /// </summary>
    private readonly DecisionsStub _stub = new(Key);

    /// <summary>
    /// Transport sends every pipeline request into _stub rather than over the network.
    /// </summary>
    private DecisionsClientOptions Options(string endpoint = "https://decisions.test/v1") => new()
    {
        Endpoint = new Uri(endpoint),
        Transport = new HttpClientPipelineTransport(new HttpClient(_stub)),
    };

    /// <summary>
    /// Options are built fresh on each call. The apple message should make 'apple', choice index 1,
    /// the chosen answer.
    /// </summary>
    private static DecisionCreationOptions Request() => new(
        [
            new DecisionsSystemMessageItem([new DecisionsInputTextContentPart("Sort the fruit.")]),
            new DecisionsUserMessageItem([new DecisionsInputTextContentPart("The apple is red and ripe.")]),
        ],
        "decider-1",
        [
            new DecisionsChoiceQuestion([new DecisionsChoice("banana"), new DecisionsChoice("apple")], [new DecisionsInputTextInstructionsPart("Which fruit?")]) { Name = "fruit" },
            new DecisionsScoreQuestion([new DecisionsInputTextInstructionsPart("How ripe?")], [new DecisionsScoreLevel("green"), new DecisionsScoreLevel("ripe")]) { Name = "ripeness" },
            new DecisionsPredicateQuestion([new DecisionsInputTextInstructionsPart("Is the apple red?")]) { Name = "red" },
        ]);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task CreateDecisionReturnsTheParsedAnswers(bool async)
    {
        var client = new DecisionsClient(new ApiKeyCredential(Key), Options());

        // The async flag picks CreateDecisionAsync or CreateDecision, so both paths meet the same
        // asserts.
        ClientResult<DecisionResource> result = async ? await client.CreateDecisionAsync(Request()) : client.CreateDecision(Request());

        DecisionResource decision = result.Value;
        Assert.Equal(200, result.GetRawResponse().Status);
        Assert.Equal("apple", Assert.IsType<DecisionsChoiceAnswer>(decision.Answers[0]).Choice.StringValue);
        var score = Assert.IsType<DecisionsScoreAnswer>(decision.Answers[1]);
        Assert.Equal("ripeness", score.Name);
        // The stub is expected to score the 'ripe' level above 0.5.
        Assert.True(score.Score > 0.5);
        Assert.Equal(1f, Assert.IsType<DecisionsPredicateAnswer>(decision.Answers[2]).Probability);
        Assert.Equal("decider-1", decision.Model);
        // Three output tokens are expected, so the total equals input plus 3.
        Assert.Equal(decision.Usage.InputTokenCount + 3, decision.Usage.TotalTokenCount);
        // 'decisions' is appended to the endpoint's '/v1' path.
        Assert.Equal("https://decisions.test/v1/decisions", _stub.LastRequest!.RequestUri!.ToString());
        // Choices are sent as objects with a 'value' field. Index 1 is the second choice, 'apple'.
        Assert.Equal("apple", (string?)JsonNode.Parse(_stub.LastBody!)!["questions"]![0]!["choices"]![1]!["value"]);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ProtocolMethodSendsTheContentAsIs(bool async)
    {
        // This constructor takes a pipeline policy instead of a credential.
        // CreateBearerAuthorizationPolicy sends the key in a bearer Authorization header.
        var client = new DecisionsClient(ApiKeyAuthenticationPolicy.CreateBearerAuthorizationPolicy(new ApiKeyCredential(Key)), Options());
        // Here the instructions are a bare string. The protocol overload must pass the body along
        // without parsing it.
        const string body = """{"input":"yes it is","model":"m","questions":[{"type":"predicate","instructions":"is it"}]}""";

        ClientResult result = async
            ? await client.CreateDecisionAsync(BinaryContent.Create(BinaryData.FromString(body)))
            : client.CreateDecision(BinaryContent.Create(BinaryData.FromString(body)));

        // The body must match exactly, so the content is not re-serialized on the way out.
        Assert.Equal(body, _stub.LastBody);
        Assert.Equal("application/json", _stub.LastRequest!.Content!.Headers.ContentType!.MediaType);
        // The protocol overload returns no typed value, so the raw response content is parsed
        // directly.
        var answer = JsonNode.Parse(result.GetRawResponse().Content.ToString())!["answers"]![0]!;
        Assert.Equal(1.0, (double)answer["probability"]!);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task WrongKeyThrowsUnlessTheOptionsSayNotTo(bool async)
    {
        var client = new DecisionsClient(new ApiKeyCredential("wrong-key"), Options());
        // NoThrow makes a non-success status come back as a result instead of raising
        // ClientResultException.
        var noThrow = new RequestOptions { ErrorOptions = ClientErrorBehaviors.NoThrow };

        var error = async
            ? await Assert.ThrowsAsync<ClientResultException>(() => client.CreateDecisionAsync(Request()))
            : Assert.Throws<ClientResultException>(() => client.CreateDecision(Request()));
        ClientResult result = async ? await client.CreateDecisionAsync(Request(), noThrow) : client.CreateDecision(Request(), noThrow);

        // Both the thrown error and the NoThrow result carry 401, and the body names the error
        // code.
        Assert.Equal(401, error.Status);
        Assert.Equal(401, result.GetRawResponse().Status);
        Assert.Contains("invalid_api_key", result.GetRawResponse().Content.ToString());
    }

    [Fact]
    public void OptionsReachTheRequest()
    {
        // The endpoint ends in a slash, and the asserted URL has a single slash before
        // 'decisions'.
        var options = Options("https://gateway.test/openai/v1/");
        options.OrganizationId = "org-7";
        options.ProjectId = "proj-9";
        options.UserAgentApplicationId = "triage-app";
        var client = new DecisionsClient(new ApiKeyCredential(Key), options);

        client.CreateDecision(Request());

        var request = _stub.LastRequest!;
        Assert.Equal("https://gateway.test/openai/v1/decisions", request.RequestUri!.ToString());
        Assert.Equal("org-7", request.Headers.GetValues("OpenAI-Organization").Single());
        Assert.Equal("proj-9", request.Headers.GetValues("OpenAI-Project").Single());
        // The application id leads the User-Agent value, followed by a space.
        Assert.StartsWith("triage-app ", string.Join(" ", request.Headers.GetValues("User-Agent")));
        // A client built from only a key string defaults to the public API endpoint.
        Assert.Equal(new Uri("https://api.openai.com/v1"), new DecisionsClient(Key).Endpoint);
    }

    [Fact]
    public void SettingsBoundFromConfigurationGiveAWorkingClient()
    {
        // The keys sit under the 'Decisions' section, split into Credential and Options.
        // CredentialSource 'ApiKey' selects key authentication using Key.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["Decisions:Credential:CredentialSource"] = "ApiKey",
            ["Decisions:Credential:Key"] = Key,
            ["Decisions:Options:Endpoint"] = "https://decisions.test/v2",
            ["Decisions:Options:OrganizationId"] = "org-cfg",
            ["Decisions:Options:ProjectId"] = "proj-cfg",
            ["Decisions:Options:UserAgentApplicationId"] = "cfg-app",
        }).Build();
        var settings = configuration.GetClientSettings<DecisionsClientSettings>("Decisions");
        // Transport is an object, not a configuration value, so it is set on the bound Options
        // before the client is built. Options! assumes binding created it.
        settings.Options!.Transport = new HttpClientPipelineTransport(new HttpClient(_stub));

        var decision = new DecisionsClient(settings).CreateDecision(Request()).Value;

        // Three questions in Request give three answers.
        Assert.Equal(3, decision.Answers.Count);
        var request = _stub.LastRequest!;
        Assert.Equal("https://decisions.test/v2/decisions", request.RequestUri!.ToString());
        Assert.Equal("org-cfg", request.Headers.GetValues("OpenAI-Organization").Single());
        Assert.Equal("proj-cfg", request.Headers.GetValues("OpenAI-Project").Single());
        Assert.StartsWith("cfg-app ", string.Join(" ", request.Headers.GetValues("User-Agent")));
    }
}
