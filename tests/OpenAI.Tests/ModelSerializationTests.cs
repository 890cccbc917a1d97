/*
 * Reads and writes the Decisions JSON through ModelReaderWriter only. Request and Response hold
 * one of each input item, content part, question and answer kind. The tests check which type each
 * is read into and that writing gives back equal JSON, compared as parsed trees by AssertJson.
 * Other tests cover string shorthands expanding to one input_text part, unknown discriminators
 * landing in 'Unknown' types and writing back unchanged, and unknown properties surviving. They
 * also check that Patch edits on a parent's JSON path reach nested child models.
 */
using System;
using System.ClientModel.Primitives;
using System.Text.Json;
using System.Text.Json.Nodes;
using OpenAI.Decisions;
using Xunit;

namespace OpenAI.Tests;

/// <summary> Reads and writes the Decisions models through <see cref="ModelReaderWriter"/>, as a caller does. </summary>
public class ModelSerializationTests
{
    /// <summary>
    /// Seven input items in order: system, developer, a user message with text, image and JSON
    /// parts, an assistant message with output text and a refusal, a function call, its output, and
    /// a custom tool call output. Three questions follow: choice, score and predicate. A choice
    /// value may be a string or a boolean.
    /// </summary>
    private const string Request = """
        {"input":[
          {"type":"message","role":"system","content":[{"type":"input_text","text":"Be brief."}]},
          {"type":"message","role":"developer","content":[{"type":"input_text","text":"Answer in English."}]},
          {"type":"message","role":"user","content":[
            {"type":"input_text","text":"Which fruit?"},
            {"type":"input_image","image_url":"https://images.example/a.png","detail":"low"},
            {"type":"input_json","data":[{"kind":"apple"}]}]},
          {"type":"message","role":"assistant","content":[{"type":"output_text","text":"Checking."},{"type":"refusal","refusal":"No images."}],"phase":"commentary"},
          {"type":"function_call","arguments":"{\"q\":1}","call_id":"call-1","name":"lookup"},
          {"type":"function_call_output","call_id":"call-1","output":[{"type":"input_text","text":"found"}]},
          {"type":"custom_tool_call_output","call_id":"call-2","output":[{"type":"input_text","text":"done"}],"status":"completed"}],
         "model":"decider-1",
         "questions":[
          {"type":"choice","choices":[{"value":"apple"},{"value":true,"description":"yes"}],"instructions":[{"type":"input_text","text":"Pick one."}],"name":"fruit"},
          {"type":"score","instructions":[{"type":"input_image","image_url":"https://images.example/b.png"},{"type":"input_json","data":[{"scale":2}]}],"levels":[{"label":"low"},{"label":"high","description":"very"}],"name":"rating"},
          {"type":"predicate","instructions":[{"type":"input_text","text":"Is it ripe?"}],"name":"ripe"}]}
        """;

    /// <summary>
    /// Four answers, the last a refusal. Usage has 12 input and 3 output tokens, giving the total
    /// of 15.
    /// </summary>
    private const string Response = """
        {"answers":[
          {"type":"choice","choice":"apple","confidence":0.8,"name":"fruit","probabilities":[{"value":"apple","probability":0.8},{"value":true,"probability":0.2}]},
          {"type":"score","confidence":0.6,"name":"rating","probabilities":[{"label":"low","probability":0.4,"value":0},{"label":"high","probability":0.6,"value":1}],"score":1},
          {"type":"predicate","name":"ripe","probability":0.9},
          {"type":"refusal","name":"secret","refusal":"I can't answer that."}],
         "model":"decider-1",
         "usage":{"input_tokens":12,"input_tokens_details":{"cached_tokens":2},"output_tokens":3,"output_tokens_details":{"reasoning_tokens":1},"total_tokens":15}}
        """;

    [Fact]
    public void RequestWithEveryItemAndQuestionKindRoundTrips()
    {
        // The concrete item type is chosen by 'type', and for messages also by 'role', as the
        // asserts below show.
        var request = ModelReaderWriter.Read<DecisionCreationOptions>(BinaryData.FromString(Request))!;

        // Assert.Collection also fixes the count at seven, so an item dropped or added while
        // reading fails here.
        Assert.Collection(request.InputItems,
            item => Assert.IsType<DecisionsSystemMessageItem>(item),
            item => Assert.IsType<DecisionsDeveloperMessageItem>(item),
            item => Assert.IsType<DecisionsInputJsonContentPart>(Assert.IsType<DecisionsUserMessageItem>(item).Content[2]),
            item => Assert.IsType<DecisionsRefusalContentPart>(Assert.IsType<DecisionsAssistantMessageItem>(item).Content[1]),
            item => Assert.Equal("lookup", Assert.IsType<DecisionsFunctionToolCallItem>(item).FunctionName),
            item => Assert.Equal("call-1", Assert.IsType<DecisionsFunctionToolCallOutputItem>(item).CallId),
            item => Assert.Equal(DecisionsCustomToolCallOutputStatus.Completed, Assert.IsType<DecisionsCustomToolCallOutputItem>(item).Status));
        // The score question's second instruction is the input_json part, and the predicate's
        // first is plain text.
        Assert.Collection(request.Questions,
            q => Assert.Equal(DecisionsQuestionKind.Choice, q.Kind),
            q => Assert.IsType<DecisionsInputJsonInstructionsPart>(Assert.IsType<DecisionsScoreQuestion>(q).Instructions[1]),
            q => Assert.Equal("Is it ripe?", Assert.IsType<DecisionsInputTextInstructionsPart>(Assert.IsType<DecisionsPredicateQuestion>(q).Instructions[0]).Text));
        // Writing the read model must give back the same JSON tree as the Request text.
        AssertJson(Request, ModelReaderWriter.Write(request));
    }

    [Fact]
    public void StringShorthandsReadAsOneTextPart()
    {
        // Here input and each question's instructions are bare strings instead of part arrays.
        var request = ModelReaderWriter.Read<DecisionCreationOptions>(BinaryData.FromString("""
            {"input":"Which fruit?","model":"m","questions":[
              {"type":"choice","choices":[{"value":"apple"}],"instructions":"Pick one."},
              {"type":"score","instructions":"Rate it.","levels":[{"label":"low"}]},
              {"type":"predicate","instructions":"Is it ripe?"}]}
            """))!;
        // A function_call_output with a string output reads as one input_text part.
        var output = ModelReaderWriter.Read<DecisionsItem>(BinaryData.FromString("""{"type":"function_call_output","call_id":"c","output":"found"}"""));

        var user = Assert.IsType<DecisionsUserMessageItem>(Assert.Single(request.InputItems));
        Assert.Equal("Which fruit?", Assert.IsType<DecisionsInputTextContentPart>(Assert.Single(user.Content)).Text);
        Assert.Equal(DecisionsInputContentPartKind.InputText, Assert.Single(Assert.IsType<DecisionsFunctionToolCallOutputItem>(output).Output).Kind);
        // Written back, a shorthand string comes out as a one-element input_text array, not as the
        // original string.
        AssertJson("""{"type":"choice","choices":[{"value":"apple"}],"instructions":[{"type":"input_text","text":"Pick one."}]}""", ModelReaderWriter.Write(request.Questions[0]));
        AssertJson("""{"type":"score","instructions":[{"type":"input_text","text":"Rate it."}],"levels":[{"label":"low"}]}""", ModelReaderWriter.Write(request.Questions[1]));
        AssertJson("""{"type":"predicate","instructions":[{"type":"input_text","text":"Is it ripe?"}]}""", ModelReaderWriter.Write(request.Questions[2]));
        // A number is neither a string nor an array, so reading 'input' of 5 throws a
        // JsonException or a type derived from it.
        Assert.ThrowsAny<JsonException>(() => ModelReaderWriter.Read<DecisionCreationOptions>(BinaryData.FromString("""{"input":5,"model":"m","questions":[]}""")));
    }

    [Fact]
    public void ResponseWithEveryAnswerKindAndUsageRoundTrips()
    {
        var response = ModelReaderWriter.Read<DecisionResource>(BinaryData.FromString(Response))!;

        var choice = Assert.IsType<DecisionsChoiceAnswer>(response.Answers[0]);
        // The second choice value was the literal true, so it reads as a boolean rather than a
        // string.
        Assert.Equal(true, choice.Probabilities[1].Value.BooleanValue);
        Assert.Equal(1, Assert.IsType<DecisionsScoreAnswer>(response.Answers[1]).Score);
        // The expected value is 0.9f, compared as a float.
        Assert.Equal(0.9f, Assert.IsType<DecisionsPredicateAnswer>(response.Answers[2]).Probability);
        Assert.Equal("I can't answer that.", Assert.IsType<DecisionsRefusalAnswer>(response.Answers[3]).Refusal);
        Assert.Equal(2, response.Usage.InputTokenDetails.CachedTokenCount);
        Assert.Equal(15, response.Usage.TotalTokenCount);
        // The round trip must reproduce the whole Response, usage details included.
        AssertJson(Response, ModelReaderWriter.Write(response));
    }

    /// <summary>
    /// Each row pairs a base type with JSON whose discriminator that base type has no known subtype
    /// for. For DecisionsMessageItem the unrecognised value is the role 'critic'.
    /// </summary>
    [Theory]
    [InlineData(typeof(DecisionsItem), """{"type":"custom_tool_call","call_id":"c","input":"x"}""")]
    [InlineData(typeof(DecisionsMessageItem), """{"type":"message","role":"critic","content":"x"}""")]
    [InlineData(typeof(DecisionsQuestion), """{"type":"ranking","items":["a","b"]}""")]
    [InlineData(typeof(DecisionsInstructionsPart), """{"type":"input_audio","audio":"AAAA"}""")]
    [InlineData(typeof(DecisionsInputContentPart), """{"type":"input_file","file_id":"f"}""")]
    [InlineData(typeof(DecisionsOutputContentPart), """{"type":"output_audio","transcript":"hi"}""")]
    [InlineData(typeof(DecisionsAnswer), """{"type":"ranking","order":[1,0]}""")]
    public void UnknownKindReadsIntoItsUnknownTypeAndWritesBackUnchanged(Type baseType, string json)
    {
        // The non-generic Read takes the target type at run time.
        var model = ModelReaderWriter.Read(BinaryData.FromString(json), baseType)!;

        Assert.IsAssignableFrom(baseType, model);
        // Only the 'Unknown' prefix of the fallback type's name is checked.
        Assert.StartsWith("Unknown", model.GetType().Name);
        // Writing must keep every property of the unrecognised JSON.
        AssertJson(json, ModelReaderWriter.Write(model));
    }

    [Fact]
    public void UnknownPropertiesSurviveARoundTrip()
    {
        // Unknown properties appear in four places: 'lang' on a content part, 'trace' on an item,
        // 'weight' on a question and 'service_tier' at the root.
        const string json = """
            {"input":[{"type":"message","role":"user","content":[{"type":"input_text","text":"hi","lang":"en"}],"trace":7}],
             "model":"m","questions":[{"type":"predicate","instructions":"ok?","weight":2}],"service_tier":"flex"}
            """;

        var request = ModelReaderWriter.Read<DecisionCreationOptions>(BinaryData.FromString(json))!;

        // Everything is written back as read, except the predicate's string instructions, which
        // come out as an array.
        AssertJson("""
            {"input":[{"type":"message","role":"user","content":[{"type":"input_text","text":"hi","lang":"en"}],"trace":7}],
             "model":"m","questions":[{"type":"predicate","instructions":[{"type":"input_text","text":"ok?"}],"weight":2}],"service_tier":"flex"}
            """, ModelReaderWriter.Write(request));
    }

    [Fact]
    public void PatchSetAndRemoveOnNestedPathsReachTheChildModels()
    {
        var request = ModelReaderWriter.Read<DecisionCreationOptions>(BinaryData.FromString(Request))!;
        var response = ModelReaderWriter.Read<DecisionResource>(BinaryData.FromString(Response))!;

        // Paths are UTF-8 JSON paths from the root. A Set on an element of a list is expected to
        // reach that child model.
        request.Patch.Set("$.questions[0].name"u8, "favourite");
        request.Patch.Set("$.input[2].content[0].text"u8, "Which berry?");
        // The remove comes after the Set on input[2]. Dropping the developer message at index 1
        // moves the edited user message to index 1, where the asserts look for it.
        request.Patch.Remove("$.input[1]"u8);
        response.Patch.Set("$.usage.output_tokens_details.reasoning_tokens"u8, 5);
        response.Patch.Remove("$.answers[3]"u8);

        var written = JsonNode.Parse(ModelReaderWriter.Write(request).ToString())!;
        Assert.Equal("favourite", (string?)written["questions"]![0]!["name"]);
        // The change made through the parent is visible from the child's own Patch at the relative
        // path '$.name'.
        Assert.Equal("favourite", request.Questions[0].Patch.GetString("$.name"u8));
        // Seven input items less the removed one leaves six.
        Assert.Equal(6, written["input"]!.AsArray().Count);
        Assert.Equal("user", (string?)written["input"]![1]!["role"]);
        Assert.Equal("Which berry?", (string?)written["input"]![1]!["content"]![0]!["text"]);
        var answered = JsonNode.Parse(ModelReaderWriter.Write(response).ToString())!;
        Assert.Equal(5, (int)answered["usage"]!["output_tokens_details"]!["reasoning_tokens"]!);
        // Four answers less answers[3] leaves three.
        Assert.Equal(3, answered["answers"]!.AsArray().Count);
    }

    /// <summary>
    /// Compares parsed trees, so whitespace in the expected text does not matter. On failure the
    /// message prints both JSON strings.
    /// </summary>
    internal static void AssertJson(string expected, BinaryData actual)
    {
        Assert.True(JsonNode.DeepEquals(JsonNode.Parse(expected), JsonNode.Parse(actual.ToString())), $"Expected {expected}{Environment.NewLine}Actual   {actual}");
    }
}
