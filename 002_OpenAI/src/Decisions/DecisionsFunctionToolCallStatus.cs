/*
 * Holds the status of a function tool call as an extensible string value.
 * DecisionsFunctionToolCallItem builds one from the JSON "status" string and writes it back
 * through ToString, while a JSON null leaves its Status property null and never reaches this
 * struct. Equality and hashing both ignore case with the invariant culture, so the two stay
 * consistent in dictionaries and sets.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The status of a function tool call item. </summary>
    [Experimental("OPENAI001")]
    public readonly struct DecisionsFunctionToolCallStatus : IEquatable<DecisionsFunctionToolCallStatus>
    {
        private readonly string _value;

        private const string CompletedValue = "completed";
        private const string InProgressValue = "in_progress";
        private const string IncompleteValue = "incomplete";

        public DecisionsFunctionToolCallStatus(string value)
        {
            // Rejects null; any other string, known or not, is stored as given.
            Argument.AssertNotNull(value, nameof(value));

            _value = value;
        }

        public static DecisionsFunctionToolCallStatus Completed { get; } = new DecisionsFunctionToolCallStatus(CompletedValue);

        public static DecisionsFunctionToolCallStatus InProgress { get; } = new DecisionsFunctionToolCallStatus(InProgressValue);

        public static DecisionsFunctionToolCallStatus Incomplete { get; } = new DecisionsFunctionToolCallStatus(IncompleteValue);

        public static bool operator ==(DecisionsFunctionToolCallStatus left, DecisionsFunctionToolCallStatus right) => left.Equals(right);

        public static bool operator !=(DecisionsFunctionToolCallStatus left, DecisionsFunctionToolCallStatus right) => !left.Equals(right);

        public static implicit operator DecisionsFunctionToolCallStatus(string value) => new DecisionsFunctionToolCallStatus(value);

        /// <summary>
        /// Used where the value is optional: null passes through as null rather than reaching the
        /// constructor check.
        /// </summary>
        public static implicit operator DecisionsFunctionToolCallStatus?(string value) => value == null ? null : new DecisionsFunctionToolCallStatus(value);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsFunctionToolCallStatus other && Equals(other);

        /// <param name="other"> The instance to compare to the current instance. </param>
        public bool Equals(DecisionsFunctionToolCallStatus other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        public override string ToString() => _value;
    }
}
