/*
 * SQLite row type for the Currencies table with value equality. Two currencies are equal only when
 * both Id and Name match, and the hash code is built from the same two fields so that equal
 * instances hash alike.
 */
using System;
using SQLite;

namespace ObbeVan.Models
{
    [Table("Currencies")]
    public class Currency : IEquatable<Currency>
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        
        public bool Equals(Currency other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Id == other.Id && string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Currency) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets Id * 397 wrap on overflow instead of throwing; for example, Id 2
                // with a null Name hashes to 794.
                return (Id * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }
    }
}
