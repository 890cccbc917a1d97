/*
 * Registers InternalSpeechAudioDoneEvent with the model reader/writer machinery and creates empty
 * instances of it through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class InternalSpeechAudioDoneEvent_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(InternalSpeechAudioDoneEvent);

        protected override object CreateInstance() => new InternalSpeechAudioDoneEvent();
    }
}
