/*
 * Registers AudioTranscriptionDurationUsage with the model reader/writer machinery and creates
 * empty instances of it through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranscriptionDurationUsage_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranscriptionDurationUsage);

        protected override object CreateInstance() => new AudioTranscriptionDurationUsage();
    }
}
