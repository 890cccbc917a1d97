using System.ClientModel.Primitives;
using OpenAI.Decisions;

namespace OpenAI;

/// <summary>
/// The context the models read and write through; the System.ClientModel source generator builds
/// the type builders for the request and the response named on it.
/// </summary>
[ModelReaderWriterBuildable(typeof(DecisionCreationOptions))]
[ModelReaderWriterBuildable(typeof(DecisionResource))]
internal partial class OpenAIContext : ModelReaderWriterContext
{
}
