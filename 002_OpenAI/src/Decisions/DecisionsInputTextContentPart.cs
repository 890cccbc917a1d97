#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary>
    /// Decisions API input content part containing plain text.
    /// </summary>
    [Experimental("OPENAI001")]
    public partial class DecisionsInputTextContentPart : DecisionsInputContentPart
    {
        /// <summary>
        /// Creates a new text part based on <paramref name="text"/>.
        /// </summary>
        /// <param name="text"> The text content to include as a part. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="text"/> is null. </exception>
        public DecisionsInputTextContentPart(string text) : base(DecisionsInputContentPartKind.InputText)
        {
            // A null text is rejected here, though the setter and deserialization allow null.
            Argument.AssertNotNull(text, nameof(text));

            Text = text;
            // The propagators send patch paths under prompt_cache_breakpoint to that object.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputTextContentPart"/> for deserialization. </summary>
        /// <param name="kind"> The type of the part. </param>
        /// <param name="patch"> Contains the data that was set on this instance for serialization. </param>
        /// <param name="text"> The text content of the input part. </param>
        /// <param name="promptCacheBreakpoint"> Explicit cache breakpoint for this item. </param>
        internal DecisionsInputTextContentPart(DecisionsInputContentPartKind kind, in JsonPatch patch, string text, DecisionsPromptCacheBreakpoint promptCacheBreakpoint) : base(kind, in patch)
        {
            // Deserialized text may be null when the "text" key was missing.
            Text = text;
            PromptCacheBreakpoint = promptCacheBreakpoint;
            // The propagators are registered again so that deserialized instances also pass on
            // breakpoint patches.
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputTextContentPart"/> whose text is set afterwards. </summary>
        internal DecisionsInputTextContentPart() : base(DecisionsInputContentPartKind.InputText)
        {
            Patch.SetPropagators(PropagateSet, PropagateGet);
        }

        /// <summary> The text content of the input part. </summary>
        public string Text { get; set; }
        /// <summary> Explicit cache breakpoint for this item. </summary>
        public DecisionsPromptCacheBreakpoint PromptCacheBreakpoint { get; set; }
    }
}
