/*
 * Registers DiarizedAudioTranscription with the model reader/writer machinery and creates empty
 * instances through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class DiarizedAudioTranscription_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(DiarizedAudioTranscription);

        protected override object CreateInstance() => new DiarizedAudioTranscription();
    }
}
