/*
 * Represents an image detail level as a string-backed value type with four presets, open to other
 * strings. Instances compare by their text ignoring case, and ToString returns the text exactly as
 * it was given, so a round trip keeps the caller's spelling. Only null is refused at construction;
 * the nullable conversion turns a null string into a null value instead.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The detail level of the image to be sent to the model. </summary>
    [Experimental("OPENAI001")]
    public readonly struct DecisionsImageDetailLevel : IEquatable<DecisionsImageDetailLevel>
    {
        private readonly string _value;

        private const string AutoValue = "auto";
        private const string HighValue = "high";
        private const string LowValue = "low";
        /// <summary>
        /// One of four known presets; the set is not closed, since the constructor stores any
        /// non-null string.
        /// </summary>
        private const string OriginalValue = "original";

        public DecisionsImageDetailLevel(string value)
        {
            Argument.AssertNotNull(value, nameof(value));

            _value = value;
        }

        public static DecisionsImageDetailLevel Auto { get; } = new DecisionsImageDetailLevel(AutoValue);

        public static DecisionsImageDetailLevel High { get; } = new DecisionsImageDetailLevel(HighValue);

        public static DecisionsImageDetailLevel Low { get; } = new DecisionsImageDetailLevel(LowValue);

        public static DecisionsImageDetailLevel Original { get; } = new DecisionsImageDetailLevel(OriginalValue);

        /// <summary>
        /// Delegates to Equals, so High == "HIGH" holds after the implicit string conversion.
        /// </summary>
        public static bool operator ==(DecisionsImageDetailLevel left, DecisionsImageDetailLevel right) => left.Equals(right);

        public static bool operator !=(DecisionsImageDetailLevel left, DecisionsImageDetailLevel right) => !left.Equals(right);

        public static implicit operator DecisionsImageDetailLevel(string value) => new DecisionsImageDetailLevel(value);

        public static implicit operator DecisionsImageDetailLevel?(string value) => value == null ? null : new DecisionsImageDetailLevel(value);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsImageDetailLevel other && Equals(other);

        /// <param name="other"> The instance to compare to the current instance. </param>
        public bool Equals(DecisionsImageDetailLevel other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        /// <summary>
        /// Matches the case-insensitive Equals, so values that compare equal always produce the
        /// same hash.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        public override string ToString() => _value;
    }
}
