/*
 * Gives each table model an integer Id that Dapper.Contrib treats as key.
 */
using Dapper.Contrib.Extensions;

namespace Salamandra.DataAccess.Models
{
    public class BaseModel
    {
        [Key]
        public int Id { get; set; }
    }
}
