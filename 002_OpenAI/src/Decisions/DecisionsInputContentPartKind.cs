/*
 * Names the type of an input content part as an extensible string value. DecisionsInputContentPart
 * stores it as Kind and writes it as the "type" property via ToString unless the patch already
 * holds "$.type". Reading goes the other way without this struct: the base deserializer switches
 * on the raw "type" string and sends any other or missing value to
 * UnknownDecisionsInputContentPart.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace OpenAI.Decisions
{
    /// <summary> Specifies the type of content in an input message item. </summary>
    [Experimental("OPENAI001")]
    public readonly struct DecisionsInputContentPartKind : IEquatable<DecisionsInputContentPartKind>
    {
        private readonly string _value;

        /// <summary>
        /// These three strings match the cases in the base deserializer's switch, which compares
        /// them exactly rather than ignoring case as Equals here does.
        /// </summary>
        private const string InputImageValue = "input_image";
        private const string InputJsonValue = "input_json";
        private const string InputTextValue = "input_text";

        public DecisionsInputContentPartKind(string value)
        {
            Argument.AssertNotNull(value, nameof(value));

            _value = value;
        }

        public static DecisionsInputContentPartKind InputImage { get; } = new DecisionsInputContentPartKind(InputImageValue);

        public static DecisionsInputContentPartKind InputJson { get; } = new DecisionsInputContentPartKind(InputJsonValue);

        public static DecisionsInputContentPartKind InputText { get; } = new DecisionsInputContentPartKind(InputTextValue);

        public static bool operator ==(DecisionsInputContentPartKind left, DecisionsInputContentPartKind right) => left.Equals(right);

        public static bool operator !=(DecisionsInputContentPartKind left, DecisionsInputContentPartKind right) => !left.Equals(right);

        /// <summary>
        /// A null string throws through the constructor check; use the nullable overload when null
        /// is possible.
        /// </summary>
        public static implicit operator DecisionsInputContentPartKind(string value) => new DecisionsInputContentPartKind(value);

        public static implicit operator DecisionsInputContentPartKind?(string value) => value == null ? null : new DecisionsInputContentPartKind(value);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Equals(object obj) => obj is DecisionsInputContentPartKind other && Equals(other);

        /// <param name="other"> The instance to compare to the current instance. </param>
        public bool Equals(DecisionsInputContentPartKind other) => string.Equals(_value, other._value, StringComparison.InvariantCultureIgnoreCase);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int GetHashCode() => _value == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(_value);

        /// <summary>
        /// Returns the stored text unchanged, or null for a default instance.
        /// </summary>
        public override string ToString() => _value;
    }
}
