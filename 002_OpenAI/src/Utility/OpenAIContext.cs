using System.ClientModel.Primitives;

namespace OpenAI;

/// <summary>
/// The context the models read and write through; the System.ClientModel source generator builds
/// the type builders for the types named on it.
/// </summary>
internal partial class OpenAIContext : ModelReaderWriterContext
{
}
