// Creates one decision against the decisions stand-in in stubs/ and prints each answer and the usage.
using OpenAI.Decisions;
using Stubs;
using System;
using System.ClientModel;
using System.ClientModel.Primitives;
using System.Net.Http;

const string apiKey = "example-key";
var options = new DecisionsClientOptions
{
    Endpoint = new Uri("https://decisions.example/v1"),
    Transport = new HttpClientPipelineTransport(new HttpClient(new DecisionsStub(apiKey))),
};
var client = new DecisionsClient(new ApiKeyCredential(apiKey), options);

var request = new DecisionCreationOptions(
    [
        new DecisionsSystemMessageItem([new DecisionsInputTextContentPart("You triage support tickets.")]),
        new DecisionsUserMessageItem([new DecisionsInputTextContentPart("My invoice shows a double charge and I need a refund urgently.")]),
    ],
    "decider-1",
    [
        new DecisionsChoiceQuestion(
            [new DecisionsChoice("billing") { Description = "invoice, charge or refund" }, new DecisionsChoice("technical") { Description = "errors and crashes" }],
            [new DecisionsInputTextInstructionsPart("Which team should handle the ticket?")]) { Name = "team" },
        new DecisionsScoreQuestion(
            [new DecisionsInputTextInstructionsPart("How urgent is the ticket?")],
            [new DecisionsScoreLevel("low") { Description = "whenever" }, new DecisionsScoreLevel("high") { Description = "urgently needed" }]) { Name = "urgency" },
        new DecisionsPredicateQuestion([new DecisionsInputTextInstructionsPart("Does the customer need a refund?")]) { Name = "refund" },
    ]);

DecisionResource decision = client.CreateDecision(request).Value;
foreach (DecisionsAnswer answer in decision.Answers)
{
    Console.WriteLine(answer switch
    {
        DecisionsChoiceAnswer choice => $"{choice.Name}: {choice.Choice.StringValue} (confidence {choice.Confidence})",
        DecisionsScoreAnswer score => $"{score.Name}: score {score.Score:0.##} (confidence {score.Confidence})",
        DecisionsPredicateAnswer predicate => $"{predicate.Name}: probability {predicate.Probability}",
        _ => $"{answer.Kind} answer",
    });
}
Console.WriteLine($"model {decision.Model}; usage: {decision.Usage.InputTokenCount} input, {decision.Usage.OutputTokenCount} output, {decision.Usage.TotalTokenCount} total tokens");
