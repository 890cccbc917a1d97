/*
 * Registers InternalCreateVoiceConsentRequest with the model reader/writer machinery and creates
 * empty instances of it through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class InternalCreateVoiceConsentRequest_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(InternalCreateVoiceConsentRequest);

        protected override object CreateInstance() => new InternalCreateVoiceConsentRequest();
    }
}
