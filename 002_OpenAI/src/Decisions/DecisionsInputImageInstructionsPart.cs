#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary>
    /// An image part for Decisions API request instructions.
    /// </summary>
    [Experimental("OPENAI001")]
    public partial class DecisionsInputImageInstructionsPart : DecisionsInstructionsPart
    {
        /// <summary>
        /// Creates an image part that refers to the image at <paramref name="imageUri"/>.
        /// </summary>
        /// <param name="imageUri"> The URI for the image to use in the request. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="imageUri"/> was null. </exception>
        public DecisionsInputImageInstructionsPart(string imageUri) : base(DecisionsInstructionsPartKind.InputImage)
        {
            // A null imageUri is rejected here, though the setter and deserialization still accept
            // null.
            Argument.AssertNotNull(imageUri, nameof(imageUri));

            ImageUri = imageUri;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputImageInstructionsPart"/> for deserialization. </summary>
        /// <param name="kind"> The type of the part. </param>
        /// <param name="patch"> Contains the data that was set on this instance for serialization. </param>
        /// <param name="imageUri"> The URI for the image to use in the request. </param>
        /// <param name="imageDetailLevel"> The level of detail for the image. </param>
        internal DecisionsInputImageInstructionsPart(DecisionsInstructionsPartKind kind, in JsonPatch patch, string imageUri, DecisionsImageDetailLevel? imageDetailLevel) : base(kind, in patch)
        {
            // Deserialized values are taken as is, so ImageUri may be null when image_url was
            // absent.
            ImageUri = imageUri;
            // Without a nested model there is nothing to pass on, so no propagators are set.
            ImageDetailLevel = imageDetailLevel;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputImageInstructionsPart"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsInputImageInstructionsPart()
        {
        }

        /// <summary>
        /// The URI for the image to use in the request.
        /// </summary>
        public string ImageUri { get; set; }
        /// <summary> The level of detail for the image. </summary>
        public DecisionsImageDetailLevel? ImageDetailLevel { get; set; }
    }
}
