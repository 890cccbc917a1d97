/*
 * Registers AudioTranslationOptions with the model reader/writer machinery and creates empty
 * instances through the parameterless constructor.
 */
using System.ClientModel.Primitives;

namespace OpenAI.Audio
{
    internal class AudioTranslationOptions_Builder : ModelReaderWriterTypeBuilder
    {
        protected override System.Type BuilderType => typeof(AudioTranslationOptions);

        protected override object CreateInstance() => new AudioTranslationOptions();
    }
}
