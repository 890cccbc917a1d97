#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary>
    /// An image content part for Decisions API request input.
    /// </summary>
    [Experimental("OPENAI001")]
    public partial class DecisionsInputImageContentPart : DecisionsInputContentPart
    {
        /// <summary>
        /// Creates an image part that refers to the image at <paramref name="imageUri"/>.
        /// </summary>
        /// <param name="imageUri"> The URI for the image to use in the request. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="imageUri"/> was null. </exception>
        public DecisionsInputImageContentPart(string imageUri) : base(DecisionsInputContentPartKind.InputImage)
        {
            // A null imageUri is rejected here, though the property setter and deserialization
            // both accept null.
            Argument.AssertNotNull(imageUri, nameof(imageUri));

            ImageUri = imageUri;
            // The propagators are registered so that patch paths under prompt_cache_breakpoint
            // reach the nested object's patch.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputImageContentPart"/> for deserialization. </summary>
        /// <param name="kind"> The type of the part. </param>
        /// <param name="patch"> Contains the data that was set on this instance for serialization. </param>
        /// <param name="imageUri"> The URI for the image to use in the request. </param>
        /// <param name="imageDetailLevel"> The level of detail for the image. </param>
        /// <param name="promptCacheBreakpoint"> Explicit cache breakpoint for this item. </param>
        internal DecisionsInputImageContentPart(DecisionsInputContentPartKind kind, in JsonPatch patch, string imageUri, DecisionsImageDetailLevel? imageDetailLevel, DecisionsPromptCacheBreakpoint promptCacheBreakpoint) : base(kind, in patch)
        {
            // No null check is made here, because deserialized input may lack image_url.
            ImageUri = imageUri;
            ImageDetailLevel = imageDetailLevel;
            PromptCacheBreakpoint = promptCacheBreakpoint;
            // Both constructors must register the propagators, or deserialized instances would not
            // pass patches on to the breakpoint.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputImageContentPart"/> for reads through <see cref="ModelReaderWriter"/>. </summary>
        internal DecisionsInputImageContentPart()
        {
        }

        /// <summary>
        /// The URI for the image to use in the request.
        /// </summary>
        public string ImageUri { get; set; }
        /// <summary> The level of detail for the image. </summary>
        public DecisionsImageDetailLevel? ImageDetailLevel { get; set; }
        /// <summary> Explicit cache breakpoint for this item. </summary>
        public DecisionsPromptCacheBreakpoint PromptCacheBreakpoint { get; set; }
    }
}
