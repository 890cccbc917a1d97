/*
 * Registers InternalUnknownChunkingStrategyConfig with the model reader/writer machinery and
 * creates empty instances of it through the parameterless constructor for deserialization.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class InternalUnknownChunkingStrategyConfig_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(InternalUnknownChunkingStrategyConfig);

        protected override object CreateInstance() => new InternalUnknownChunkingStrategyConfig();
    }
}
