/*
 * SQLite row type for the Changers table, keyed by Id, with Name, Bl and Reserves columns.
 */
using SQLite;

namespace ObbeVan.Models
{
    [Table("Changers")]
    public class Changer
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Bl { get; set; }
        public int Reserves { get; set; }
    }
}
