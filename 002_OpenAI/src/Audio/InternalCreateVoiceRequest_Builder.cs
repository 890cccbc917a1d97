/*
 * Registers InternalCreateVoiceRequest with the model reader/writer machinery and creates empty
 * instances through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class InternalCreateVoiceRequest_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(InternalCreateVoiceRequest);

        protected override object CreateInstance() => new InternalCreateVoiceRequest();
    }
}
