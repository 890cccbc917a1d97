#pragma warning disable
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsQuestionKind. </summary>
    [Experimental("OPENAI001")]
    public readonly partial struct DecisionsQuestionKind : IEquatable<DecisionsQuestionKind>
    {
        /// <summary>
        /// Holds the wire string as given; comparison and hashing ignore case, so "CHOICE" equals
        /// Choice while ToString returns the original casing.
        /// </summary>
        private readonly string _value;
        /// <summary>
        /// These constants are the exact strings sent on the wire; changing one changes what is
        /// serialized and what the static properties compare equal to.
        /// </summary>
        private const string ChoiceValue = "choice";
        private const string PredicateValue = "predicate";
        private const string ScoreValue = "score";

        /// <summary> choice. </summary>
        public static DecisionsQuestionKind Choice { get; } = new DecisionsQuestionKind(ChoiceValue);

        /// <summary> score. </summary>
        public static DecisionsQuestionKind Score { get; } = new DecisionsQuestionKind(ScoreValue);

        /// <summary> predicate. </summary>
        public static DecisionsQuestionKind Predicate { get; } = new DecisionsQuestionKind(PredicateValue);

        /// <summary> Creates a new instance of <see cref="DecisionsQuestionKind"/>. </summary>
        /// <exception cref="ArgumentNullException"> <paramref name="value"/> is null. </exception>
        public DecisionsQuestionKind(string value)
        {
            // A null string is rejected here, but default(DecisionsQuestionKind) still carries a null
            // value, which is why GetHashCode and ToString must tolerate null.
            Argument.AssertNotNull(value, nameof(value));

            // Any string is accepted, so kinds the service adds later round-trip without a code
            // change.
            _value = value;
        }

        /// <summary> Determines if two <see cref="DecisionsQuestionKind"/> values are the same. </summary>
        public static bool operator ==(DecisionsQuestionKind left, DecisionsQuestionKind right) => left.Equals(right);

        /// <summary> Determines if two <see cref="DecisionsQuestionKind"/> values are not the same. </summary>
        public static bool operator !=(DecisionsQuestionKind left, DecisionsQuestionKind right) => !left.Equals(right);

        /// <summary> Converts a string to a <see cref="DecisionsQuestionKind"/>. </summary>
        public static implicit operator DecisionsQuestionKind(string value) => new DecisionsQuestionKind(value);

        /// <summary> Converts a string to a <see cref="DecisionsQuestionKind"/>. </summary>
        public static implicit operator DecisionsQuestionKind?(string value) => value == null ? null : new DecisionsQuestionKind(value);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsQuestionKind other && Equals(other);

        /// <inheritdoc />
        public bool Equals(DecisionsQuestionKind other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        /// <inheritdoc />
        public override string ToString() => _value;
    }
}
