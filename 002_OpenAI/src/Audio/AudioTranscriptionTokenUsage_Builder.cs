/*
 * Registers AudioTranscriptionTokenUsage with the model reader/writer machinery and creates empty
 * instances of it through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranscriptionTokenUsage_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranscriptionTokenUsage);

        protected override object CreateInstance() => new AudioTranscriptionTokenUsage();
    }
}
