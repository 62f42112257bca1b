/*
 * A from/to pair of currencies, serialized by Newtonsoft.Json in opt-in mode so that only the
 * marked properties go into the JSON. Equality compares both ends with Currency's value equality,
 * so a direction read back from JSON equals one built from the same currencies.
 */
using System;
using Newtonsoft.Json;

namespace ObbeVan.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Direction : IEquatable<Direction>
    {
        [JsonProperty]
        public Currency From { get; }

        [JsonProperty]
        public Currency To { get; }

        /// <summary>
        /// Rebuilt on every read in the form "A ► B", and written to the JSON too. Reading it
        /// throws NullReferenceException if either end is null.
        /// </summary>
        [JsonProperty]
        public string DirectionToString => $"{From.Name} {'►'} {To.Name}";

        

        /// <summary>
        /// There is no parameterless constructor and From and To are get-only, so Newtonsoft.Json
        /// fills them through this constructor by matching the parameter names to the JSON property
        /// names.
        /// </summary>
        public Direction(Currency from, Currency to)
        {
            From = from;
            To = to;
        }

        public bool Equals(Direction other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(From, other.From) && Equals(To, other.To);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Direction) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null end counts as 0, so a direction with both ends null hashes to 0.
                return ((From != null ? From.GetHashCode() : 0) * 397) ^ (To != null ? To.GetHashCode() : 0);
            }
        }
    }
}
