/*
 * A string-backed, open-ended status value: the three static properties cover the known values,
 * but any non-null string can be wrapped, so values the library does not list still round-trip.
 * Equality and hashing both ignore case under the invariant culture, and ToString hands back the
 * wrapped string unchanged.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> An optional status for this custom tool call output. Should not be provided in most cases. </summary>
    [Experimental("OPENAI001")]
    public readonly struct DecisionsCustomToolCallOutputStatus : IEquatable<DecisionsCustomToolCallOutputStatus>
    {
        /// <summary>
        /// Null only in a default-constructed instance, which Equals and GetHashCode both tolerate;
        /// ToString then returns null.
        /// </summary>
        private readonly string _value;

        private const string CompletedValue = "completed";
        private const string InProgressValue = "in_progress";
        private const string IncompleteValue = "incomplete";

        public DecisionsCustomToolCallOutputStatus(string value)
        {
            Argument.AssertNotNull(value, nameof(value));

            _value = value;
        }

        public static DecisionsCustomToolCallOutputStatus Completed { get; } = new DecisionsCustomToolCallOutputStatus(CompletedValue);

        public static DecisionsCustomToolCallOutputStatus InProgress { get; } = new DecisionsCustomToolCallOutputStatus(InProgressValue);

        public static DecisionsCustomToolCallOutputStatus Incomplete { get; } = new DecisionsCustomToolCallOutputStatus(IncompleteValue);

        public static bool operator ==(DecisionsCustomToolCallOutputStatus left, DecisionsCustomToolCallOutputStatus right) => left.Equals(right);

        public static bool operator !=(DecisionsCustomToolCallOutputStatus left, DecisionsCustomToolCallOutputStatus right) => !left.Equals(right);

        public static implicit operator DecisionsCustomToolCallOutputStatus(string value) => new DecisionsCustomToolCallOutputStatus(value);

        /// <summary>
        /// Lets a null string become a null status instead of reaching the constructor's null
        /// check.
        /// </summary>
        public static implicit operator DecisionsCustomToolCallOutputStatus?(string value) => value == null ? null : new DecisionsCustomToolCallOutputStatus(value);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsCustomToolCallOutputStatus other && Equals(other);

        /// <param name="other"> The instance to compare to the current instance. </param>
        public bool Equals(DecisionsCustomToolCallOutputStatus other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        public override string ToString() => _value;
    }
}
