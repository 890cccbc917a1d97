#pragma warning disable
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsItemKind. </summary>
    [Experimental("OPENAI001")]
    public readonly partial struct DecisionsItemKind : IEquatable<DecisionsItemKind>
    {
        /// <summary>
        /// Holds the wire string as given; comparison and hashing ignore case, so "MESSAGE" equals
        /// Message while ToString returns the original casing.
        /// </summary>
        private readonly string _value;
        /// <summary>
        /// These constants are the exact strings sent on the wire; changing one changes what is
        /// serialized and what the static properties compare equal to.
        /// </summary>
        private const string CustomToolCallValue = "custom_tool_call";
        private const string CustomToolCallOutputValue = "custom_tool_call_output";
        private const string FunctionToolCallValue = "function_call";
        private const string FunctionToolCallOutputValue = "function_call_output";
        private const string MessageValue = "message";

        /// <summary> function_call. </summary>
        public static DecisionsItemKind FunctionToolCall { get; } = new DecisionsItemKind(FunctionToolCallValue);

        /// <summary> function_call_output. </summary>
        public static DecisionsItemKind FunctionToolCallOutput { get; } = new DecisionsItemKind(FunctionToolCallOutputValue);

        /// <summary> custom_tool_call. </summary>
        public static DecisionsItemKind CustomToolCall { get; } = new DecisionsItemKind(CustomToolCallValue);

        /// <summary> custom_tool_call_output. </summary>
        public static DecisionsItemKind CustomToolCallOutput { get; } = new DecisionsItemKind(CustomToolCallOutputValue);

        /// <summary> message. </summary>
        public static DecisionsItemKind Message { get; } = new DecisionsItemKind(MessageValue);

        /// <summary> Creates a new instance of <see cref="DecisionsItemKind"/>. </summary>
        /// <exception cref="ArgumentNullException"> <paramref name="value"/> is null. </exception>
        public DecisionsItemKind(string value)
        {
            // A null string is rejected here, but default(DecisionsItemKind) still carries a null
            // value, which is why GetHashCode and ToString must tolerate null.
            Argument.AssertNotNull(value, nameof(value));

            // Any string is accepted, so kinds the service adds later round-trip without a code
            // change.
            _value = value;
        }

        /// <summary> Determines if two <see cref="DecisionsItemKind"/> values are the same. </summary>
        public static bool operator ==(DecisionsItemKind left, DecisionsItemKind right) => left.Equals(right);

        /// <summary> Determines if two <see cref="DecisionsItemKind"/> values are not the same. </summary>
        public static bool operator !=(DecisionsItemKind left, DecisionsItemKind right) => !left.Equals(right);

        /// <summary> Converts a string to a <see cref="DecisionsItemKind"/>. </summary>
        public static implicit operator DecisionsItemKind(string value) => new DecisionsItemKind(value);

        /// <summary> Converts a string to a <see cref="DecisionsItemKind"/>. </summary>
        public static implicit operator DecisionsItemKind?(string value) => value == null ? null : new DecisionsItemKind(value);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsItemKind other && Equals(other);

        /// <inheritdoc />
        public bool Equals(DecisionsItemKind other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        /// <inheritdoc />
        public override string ToString() => _value;
    }
}
