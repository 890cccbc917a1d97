/*
 * Registers AudioTranscriptionUsage with the model reader/writer machinery and creates empty
 * instances through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranscriptionUsage_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranscriptionUsage);

        protected override object CreateInstance() => new AudioTranscriptionUsage();
    }
}
