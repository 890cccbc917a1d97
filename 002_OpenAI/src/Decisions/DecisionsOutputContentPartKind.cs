#pragma warning disable

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsOutputContentPartKind. </summary>
    [Experimental("OPENAI001")]
    public readonly partial struct DecisionsOutputContentPartKind : IEquatable<DecisionsOutputContentPartKind>
    {
        /// <summary>
        /// Equality ignores case under the invariant culture, while the discriminator switch during
        /// reading compares exactly.
        /// </summary>
        private readonly string _value;
        /// <summary>
        /// "output_text" and "refusal" must match the cases in the base class switch that chooses
        /// the subclass.
        /// </summary>
        private const string OutputTextValue = "output_text";
        private const string RefusalValue = "refusal";

        /// <summary> output_text. </summary>
        public static DecisionsOutputContentPartKind OutputText { get; } = new DecisionsOutputContentPartKind(OutputTextValue);

        /// <summary> refusal. </summary>
        public static DecisionsOutputContentPartKind Refusal { get; } = new DecisionsOutputContentPartKind(RefusalValue);

        /// <summary> Creates a new instance of <see cref="DecisionsOutputContentPartKind"/>. </summary>
        /// <exception cref="ArgumentNullException"> <paramref name="value"/> is null. </exception>
        public DecisionsOutputContentPartKind(string value)
        {
            // Only null is rejected; any other string, including an unknown kind, is kept.
            Argument.AssertNotNull(value, nameof(value));

            // default(DecisionsOutputContentPartKind) leaves this null, and GetHashCode returns 0
            // for it.
            _value = value;
        }

        /// <summary> Determines if two <see cref="DecisionsOutputContentPartKind"/> values are the same. </summary>
        public static bool operator ==(DecisionsOutputContentPartKind left, DecisionsOutputContentPartKind right) => left.Equals(right);

        /// <summary> Determines if two <see cref="DecisionsOutputContentPartKind"/> values are not the same. </summary>
        public static bool operator !=(DecisionsOutputContentPartKind left, DecisionsOutputContentPartKind right) => !left.Equals(right);

        /// <summary> Converts a string to a <see cref="DecisionsOutputContentPartKind"/>. </summary>
        public static implicit operator DecisionsOutputContentPartKind(string value) => new DecisionsOutputContentPartKind(value);

        /// <summary> Converts a string to a <see cref="DecisionsOutputContentPartKind"/>. </summary>
        public static implicit operator DecisionsOutputContentPartKind?(string value) => value == null ? null : new DecisionsOutputContentPartKind(value);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsOutputContentPartKind other && Equals(other);

        /// <inheritdoc />
        public bool Equals(DecisionsOutputContentPartKind other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        /// <inheritdoc />
        public override string ToString() => _value;
    }
}
