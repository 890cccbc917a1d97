/*
 * Registers AudioTranslation with the model reader/writer machinery, creating empty instances
 * through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranslation_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranslation);

        protected override object CreateInstance() => new AudioTranslation();
    }
}
