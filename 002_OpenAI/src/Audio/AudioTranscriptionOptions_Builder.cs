/*
 * Registers AudioTranscriptionOptions with the model reader/writer machinery and creates empty
 * instances through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranscriptionOptions_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranscriptionOptions);

        protected override object CreateInstance() => new AudioTranscriptionOptions();
    }
}
