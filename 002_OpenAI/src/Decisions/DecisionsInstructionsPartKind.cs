#pragma warning disable
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsInstructionsPartKind. </summary>
    [Experimental("OPENAI001")]
    public readonly partial struct DecisionsInstructionsPartKind : IEquatable<DecisionsInstructionsPartKind>
    {
        /// <summary>
        /// Holds the wire string as given; comparison and hashing ignore case, so "INPUT_TEXT" equals
        /// InputText while ToString returns the original casing.
        /// </summary>
        private readonly string _value;
        /// <summary>
        /// These constants are the exact strings sent on the wire; changing one changes what is
        /// serialized and what the static properties compare equal to.
        /// </summary>
        private const string InputImageValue = "input_image";
        private const string InputJsonValue = "input_json";
        private const string InputTextValue = "input_text";

        /// <summary> input_text. </summary>
        public static DecisionsInstructionsPartKind InputText { get; } = new DecisionsInstructionsPartKind(InputTextValue);

        /// <summary> input_image. </summary>
        public static DecisionsInstructionsPartKind InputImage { get; } = new DecisionsInstructionsPartKind(InputImageValue);

        /// <summary> input_json. </summary>
        public static DecisionsInstructionsPartKind InputJson { get; } = new DecisionsInstructionsPartKind(InputJsonValue);

        /// <summary> Creates a new instance of <see cref="DecisionsInstructionsPartKind"/>. </summary>
        /// <exception cref="ArgumentNullException"> <paramref name="value"/> is null. </exception>
        public DecisionsInstructionsPartKind(string value)
        {
            // A null string is rejected here, but default(DecisionsInstructionsPartKind) still carries a null
            // value, which is why GetHashCode and ToString must tolerate null.
            Argument.AssertNotNull(value, nameof(value));

            // Any string is accepted, so kinds the service adds later round-trip without a code
            // change.
            _value = value;
        }

        /// <summary> Determines if two <see cref="DecisionsInstructionsPartKind"/> values are the same. </summary>
        public static bool operator ==(DecisionsInstructionsPartKind left, DecisionsInstructionsPartKind right) => left.Equals(right);

        /// <summary> Determines if two <see cref="DecisionsInstructionsPartKind"/> values are not the same. </summary>
        public static bool operator !=(DecisionsInstructionsPartKind left, DecisionsInstructionsPartKind right) => !left.Equals(right);

        /// <summary> Converts a string to a <see cref="DecisionsInstructionsPartKind"/>. </summary>
        public static implicit operator DecisionsInstructionsPartKind(string value) => new DecisionsInstructionsPartKind(value);

        /// <summary> Converts a string to a <see cref="DecisionsInstructionsPartKind"/>. </summary>
        public static implicit operator DecisionsInstructionsPartKind?(string value) => value == null ? null : new DecisionsInstructionsPartKind(value);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsInstructionsPartKind other && Equals(other);

        /// <inheritdoc />
        public bool Equals(DecisionsInstructionsPartKind other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        /// <inheritdoc />
        public override string ToString() => _value;
    }
}
