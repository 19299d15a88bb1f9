using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dapper.Test
{
    /// <summary>
    /// Takes statements in the forms that Dapper does not: #Name# placeholders, a single value or a
    /// Hashtable as the parameter, and rows as dictionaries. Everything else goes on to Dapper.
    /// </summary>
    public static class DbConnectionExtensions
    {
        public static int Execute(this IDbConnection cnn, string sql, object param = null, IDbTransaction transaction = null)
        {
            // Each #Name# is the parameter Name.
            sql = Regex.Replace(sql, @"#(\w+)#", "@$1");
            var table = param as Hashtable;
            if (table != null || param is IConvertible)
            {
                var parameters = new DynamicParameters();
                if (table != null)
                {
                    foreach (DictionaryEntry entry in table)
                    {
                        parameters.Add((string)entry.Key, entry.Value);
                    }
                }
                else
                {
                    // A single value fills every placeholder of the statement.
                    foreach (Match placeholder in Regex.Matches(sql, @"@(\w+)"))
                    {
                        parameters.Add(placeholder.Groups[1].Value, param);
                    }
                }
                param = parameters;
            }
            return SqlMapper.Execute(cnn, sql, param, transaction);
        }

        public static IEnumerable<T> Query<T>(this IDbConnection cnn, string sql)
        {
            if (typeof(T) != typeof(Dictionary<string, object>))
            {
                return SqlMapper.Query<T>(cnn, sql);
            }
            // Dapper's untyped rows are dictionaries of column name to value.
            return SqlMapper.Query(cnn, sql).Select(row => (T)(object)new Dictionary<string, object>((IDictionary<string, object>)row));
        }
    }
}
