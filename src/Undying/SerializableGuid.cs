/*
 * Stores a Guid as text so Unity's serializer keeps it, and parses that text on every read through
 * Guid. Equality, hashing and ToString all use the parsed Guid, not the stored text.
 */
using System;
using UnityEngine;

namespace Undying
{
    /// <summary>
    /// A Guid that the engine can serialize: kept as its string, read back as a System.Guid.
    /// </summary>
    [Serializable]
    public struct SerializableGuid : IEquatable<SerializableGuid>
    {
        [SerializeField] private string value;

        public SerializableGuid(Guid guid)
        {
            value = guid.ToString();
        }

        /// <summary>
        /// Takes the text as it is; it is parsed only when Guid is read.
        /// </summary>
        public SerializableGuid(string guid)
        {
            value = guid;
        }

        /// <summary>
        /// Null or empty text reads as Guid.Empty; other text that is not a Guid makes Guid.Parse
        /// throw FormatException.
        /// </summary>
        public Guid Guid => string.IsNullOrEmpty(value) ? Guid.Empty : Guid.Parse(value);

        public static implicit operator Guid(SerializableGuid guid) => guid.Guid;

        public static implicit operator SerializableGuid(Guid guid) => new SerializableGuid(guid);

        public static explicit operator SerializableGuid(string guid) => new SerializableGuid(guid);

        /// <summary>
        /// Returns the stored text itself, which can differ from ToString, since that prints the
        /// parsed Guid in lowercase hyphenated form.
        /// </summary>
        public static implicit operator string(SerializableGuid guid) => guid.value;

        public static bool operator ==(SerializableGuid a, SerializableGuid b) => a.Guid == b.Guid;

        public static bool operator !=(SerializableGuid a, SerializableGuid b) => a.Guid != b.Guid;

        public static bool operator ==(SerializableGuid a, Guid b) => a.Guid == b;

        public static bool operator !=(SerializableGuid a, Guid b) => a.Guid != b;

        public static bool operator ==(Guid a, SerializableGuid b) => a == b.Guid;

        public static bool operator !=(Guid a, SerializableGuid b) => a != b.Guid;

        public bool Equals(SerializableGuid other) => Guid == other.Guid;

        public override bool Equals(object obj) => obj is SerializableGuid other && Equals(other);

        public override int GetHashCode() => Guid.GetHashCode();

        public override string ToString() => Guid.ToString();
    }
}
