#nullable disable

using System;
using System.ClientModel.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary>
    /// A text part for Decisions API request instructions.
    /// </summary>
    [Experimental("OPENAI001")]
    public partial class DecisionsInputTextInstructionsPart : DecisionsInstructionsPart
    {
        /// <summary>
        /// Creates a new text part based on <paramref name="text"/>.
        /// </summary>
        /// <param name="text"> The text of the instructions. </param>
        /// <exception cref="ArgumentNullException"> <paramref name="text"/> is null. </exception>
        public DecisionsInputTextInstructionsPart(string text) : base(DecisionsInstructionsPartKind.InputText)
        {
            Argument.AssertNotNull(text, nameof(text));

            Text = text;
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputTextInstructionsPart"/> whose text is set afterwards. </summary>
        internal DecisionsInputTextInstructionsPart() : base(DecisionsInstructionsPartKind.InputText)
        {
        }

        /// <summary> Initializes a new instance of <see cref="DecisionsInputTextInstructionsPart"/> for deserialization. </summary>
        /// <param name="kind"> The type of the part. </param>
        /// <param name="patch"> Contains the data that was set on this instance for serialization. </param>
        /// <param name="text"> The text of the instructions. </param>
        internal DecisionsInputTextInstructionsPart(DecisionsInstructionsPartKind kind, in JsonPatch patch, string text) : base(kind, in patch)
        {
            // Deserialized text may be null when the "text" key was missing.
            Text = text;
        }

        /// <summary> The text of the instructions. </summary>
        public string Text { get; set; }
    }
}
