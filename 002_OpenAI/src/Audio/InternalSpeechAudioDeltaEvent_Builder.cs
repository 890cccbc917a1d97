/*
 * Registers InternalSpeechAudioDeltaEvent with the model reader/writer machinery and creates empty
 * instances of it through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class InternalSpeechAudioDeltaEvent_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(InternalSpeechAudioDeltaEvent);

        protected override object CreateInstance() => new InternalSpeechAudioDeltaEvent();
    }
}
