// Stand-in for the Dapper.Contrib package (not served by the registry here): written from the
// calls made in Salamandra.DataAccess. Only [Key], [Table] and the list forms of Insert, Update and
// Delete exist; each runs one parameterised statement per element through Dapper's Execute.
// Unlike the real library, Insert returns the number of rows written, also for a single entity.
using System.Collections;
using System.Data;
using System.Reflection;
using Dapper;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }

        public TableAttribute(string tableName)
        {
            Name = tableName;
        }
    }

    public static class SqlMapperExtensions
    {
        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction? transaction = null, int? commandTimeout = null) where T : class
        {
            var (table, keys, columns) = Describe(typeof(T));
            string sql = $"insert into {table} ({string.Join(", ", columns.Select(Quote))}) values ({string.Join(", ", columns.Select(c => "@" + c))})";
            return connection.Execute(sql, entityToInsert, transaction, commandTimeout);
        }

        public static bool Update<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction? transaction = null, int? commandTimeout = null) where T : class
        {
            var (table, keys, columns) = Describe(typeof(T));
            string sql = $"update {table} set {string.Join(", ", columns.Select(c => $"{Quote(c)} = @{c}"))} where {Where(keys)}";
            return connection.Execute(sql, entityToUpdate, transaction, commandTimeout) > 0;
        }

        public static bool Delete<T>(this IDbConnection connection, T entityToDelete, IDbTransaction? transaction = null, int? commandTimeout = null) where T : class
        {
            var (table, keys, _) = Describe(typeof(T));
            string sql = $"delete from {table} where {Where(keys)}";
            return connection.Execute(sql, entityToDelete, transaction, commandTimeout) > 0;
        }

        private static string Quote(string name) => $"\"{name}\"";

        private static string Where(List<string> keys)
        {
            if (keys.Count == 0)
            {
                throw new ArgumentException("Entity must have at least one [Key] or Id property");
            }

            return string.Join(" and ", keys.Select(k => $"{Quote(k)} = @{k}"));
        }

        /// <summary>
        /// Table name, key columns and the other writable columns of the entity type (the element
        /// type when a list is passed).
        /// </summary>
        private static (string Table, List<string> Keys, List<string> Columns) Describe(Type type)
        {
            if (type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type))
            {
                type = type.IsArray ? type.GetElementType()! : type.GetGenericArguments()[0];
            }

            string table = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name + "s";
            var properties = type.GetProperties().Where(p => p.CanRead && p.CanWrite).ToList();
            var keys = properties.Where(p => p.GetCustomAttribute<KeyAttribute>() != null).Select(p => p.Name).ToList();
            if (keys.Count == 0)
            {
                keys = properties.Where(p => p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase)).Select(p => p.Name).ToList();
            }

            var columns = properties.Select(p => p.Name).Where(n => !keys.Contains(n)).ToList();
            return (Quote(table), keys, columns);
        }
    }
}
