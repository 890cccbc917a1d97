/*
 * Registers AudioTranscription with the model reader/writer machinery, creating empty instances
 * through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranscription_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranscription);

        protected override object CreateInstance() => new AudioTranscription();
    }
}
