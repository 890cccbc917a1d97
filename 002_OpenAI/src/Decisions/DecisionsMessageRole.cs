#pragma warning disable

using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> The DecisionsMessageRole. </summary>
    [Experimental("OPENAI001")]
    public readonly partial struct DecisionsMessageRole : IEquatable<DecisionsMessageRole>
    {
        /// <summary>
        /// Values are compared ignoring case under the invariant culture, so "User" and "user" are
        /// the same role and hash alike.
        /// </summary>
        private readonly string _value;
        /// <summary>
        /// These strings are what goes on the wire; renaming one breaks matching against service
        /// responses.
        /// </summary>
        private const string AssistantValue = "assistant";
        private const string DeveloperValue = "developer";
        private const string SystemValue = "system";
        private const string UserValue = "user";

        /// <summary> assistant. </summary>
        public static DecisionsMessageRole Assistant { get; } = new DecisionsMessageRole(AssistantValue);

        /// <summary> developer. </summary>
        public static DecisionsMessageRole Developer { get; } = new DecisionsMessageRole(DeveloperValue);

        /// <summary> system. </summary>
        public static DecisionsMessageRole System { get; } = new DecisionsMessageRole(SystemValue);

        /// <summary> user. </summary>
        public static DecisionsMessageRole User { get; } = new DecisionsMessageRole(UserValue);

        /// <summary> Creates a new instance of <see cref="DecisionsMessageRole"/>. </summary>
        /// <exception cref="ArgumentNullException"> <paramref name="value"/> is null. </exception>
        public DecisionsMessageRole(string value)
        {
            // Only null is refused; empty or unknown roles are kept as given so unfamiliar roles
            // survive a round trip.
            Argument.AssertNotNull(value, nameof(value));

            // default(DecisionsMessageRole) skips this constructor and leaves the value null,
            // which ToString returns as is.
            _value = value;
        }

        /// <summary> Determines if two <see cref="DecisionsMessageRole"/> values are the same. </summary>
        public static bool operator ==(DecisionsMessageRole left, DecisionsMessageRole right) => left.Equals(right);

        /// <summary> Determines if two <see cref="DecisionsMessageRole"/> values are not the same. </summary>
        public static bool operator !=(DecisionsMessageRole left, DecisionsMessageRole right) => !left.Equals(right);

        /// <summary> Converts a string to a <see cref="DecisionsMessageRole"/>. </summary>
        public static implicit operator DecisionsMessageRole(string value) => new DecisionsMessageRole(value);

        /// <summary> Converts a string to a <see cref="DecisionsMessageRole"/>. </summary>
        public static implicit operator DecisionsMessageRole?(string value) => value == null ? null : new DecisionsMessageRole(value);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsMessageRole other && Equals(other);

        /// <inheritdoc />
        public bool Equals(DecisionsMessageRole other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        /// <inheritdoc />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        /// <inheritdoc />
        public override string ToString() => _value;
    }
}
