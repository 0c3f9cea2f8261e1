using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;

namespace RFC.IO
{
    /// <summary>
    /// The relational part of a project file: typed tables in the file's SQLite database. A row type's
    /// public instance fields and read-write properties, in declaration order, are the table's columns
    /// (column name = member name). Supported member types: string, bool, the integer types, float,
    /// double, decimal, enums, byte[], Guid and DateTime (and their nullable forms).
    /// </summary>
    public class Database
    {
        /// <summary>
        /// The first 16 bytes of every SQLite 3 database file.
        /// </summary>
        private static readonly byte[] SQLITE_HEADER = Encoding.ASCII.GetBytes("SQLite format 3\0");

        private readonly SqliteConnection _connection;
        private readonly Func<SqliteTransaction> _transaction;

        /// <summary>
        /// A database over an open connection; <paramref name="transaction"/> gives the transaction in
        /// progress (or null) that every command joins.
        /// </summary>
        internal Database(SqliteConnection connection, Func<SqliteTransaction> transaction)
        {
            _connection = connection;
            _transaction = transaction;
        }

        /// <summary>
        /// True if the file exists and is a SQLite 3 database (the project file format from version 4.0).
        /// </summary>
        public static bool is_valid_database(string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            byte[] header = new byte[SQLITE_HEADER.Length];
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    int read = 0;
                    while (read < header.Length)
                    {
                        int n = stream.Read(header, read, header.Length - read);
                        if (n == 0)
                            return false;
                        read += n;
                    }
                }
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            return header.SequenceEqual(SQLITE_HEADER);
        }

        #region Tables

        /// <summary>
        /// True if the table exists.
        /// </summary>
        public bool table_exists(string table)
        {
            using (SqliteCommand command = _command("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = $name"))
            {
                command.Parameters.AddWithValue("$name", table);
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// The names of all tables of the database.
        /// </summary>
        public IList<string> table_names()
        {
            var names = new List<string>();
            using (SqliteCommand command = _command("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name"))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    names.Add(reader.GetString(0));
            }
            return names;
        }

        /// <summary>
        /// Creates the table with one column per public field or property of <typeparamref name="T"/>,
        /// if it does not exist yet.
        /// </summary>
        public void create_table<T>(string table)
        {
            var columns = _columns(typeof(T)).Select(c => $"{_quote(c.Name)} {_sql_type(c.Type)}");
            using (SqliteCommand command = _command($"CREATE TABLE IF NOT EXISTS {_quote(table)} ({string.Join(", ", columns)})"))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Drops the table if it exists.
        /// </summary>
        public void erase_table(string table)
        {
            using (SqliteCommand command = _command($"DROP TABLE IF EXISTS {_quote(table)}"))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes every row of the table and keeps the table.
        /// </summary>
        public void clear_table(string table)
        {
            if (!table_exists(table))
                return;
            using (SqliteCommand command = _command($"DELETE FROM {_quote(table)}"))
                command.ExecuteNonQuery();
        }

        /// <summary>
        /// The number of rows of the table (0 if it does not exist).
        /// </summary>
        public long count_table_entries(string table)
        {
            if (!table_exists(table))
                return 0;
            using (SqliteCommand command = _command($"SELECT COUNT(*) FROM {_quote(table)}"))
                return Convert.ToInt64(command.ExecuteScalar());
        }

        #endregion

        #region Rows

        /// <summary>
        /// Appends the rows to the table; the table is created first if it does not exist.
        /// </summary>
        public void add_table_entries<T>(string table, IEnumerable<T> entries)
        {
            create_table<T>(table);
            List<Column> columns = _columns(typeof(T));
            string names = string.Join(", ", columns.Select(c => _quote(c.Name)));
            string values = string.Join(", ", columns.Select((c, i) => "$p" + i));
            using (SqliteCommand command = _command($"INSERT INTO {_quote(table)} ({names}) VALUES ({values})"))
            {
                var parameters = columns.Select((c, i) => command.Parameters.Add(new SqliteParameter("$p" + i, null))).ToList();
                command.Prepare();
                foreach (T entry in entries)
                {
                    for (int i = 0; i < columns.Count; i++)
                        parameters[i].Value = _to_db(columns[i].Get(entry));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Appends one row to the table; the table is created first if it does not exist.
        /// </summary>
        public void add_table_entry<T>(string table, T entry)
        {
            add_table_entries(table, new[] { entry });
        }

        /// <summary>
        /// Every row of the table, in insertion order (none if the table does not exist).
        /// </summary>
        public IEnumerable<T> get_table_entries<T>(string table)
        {
            if (!table_exists(table))
                return Enumerable.Empty<T>();
            using (SqliteCommand command = _command($"SELECT * FROM {_quote(table)} ORDER BY rowid"))
                return _read<T>(command);
        }

        /// <summary>
        /// The rows of the table whose <paramref name="column"/> equals <paramref name="value"/>, in
        /// insertion order (none if the table does not exist).
        /// </summary>
        public IEnumerable<T> get_values_by_column<T, V>(string table, string column, V value)
        {
            if (!table_exists(table))
                return Enumerable.Empty<T>();
            using (SqliteCommand command = _command($"SELECT * FROM {_quote(table)} WHERE {_quote(column)} = $value ORDER BY rowid"))
            {
                command.Parameters.AddWithValue("$value", _to_db(value));
                return _read<T>(command);
            }
        }

        /// <summary>
        /// Deletes the rows of the table whose <paramref name="column"/> equals <paramref name="value"/>.
        /// </summary>
        public void remove_values_by_column<V>(string table, string column, V value)
        {
            if (!table_exists(table))
                return;
            using (SqliteCommand command = _command($"DELETE FROM {_quote(table)} WHERE {_quote(column)} = $value"))
            {
                command.Parameters.AddWithValue("$value", _to_db(value));
                command.ExecuteNonQuery();
            }
        }

        #endregion

        #region Mapping

        private sealed class Column
        {
            public string Name;
            public Type Type;
            public Func<object, object> Get;
            public Action<object, object> Set;
        }

        private static readonly Dictionary<Type, List<Column>> _column_cache = new();

        private static List<Column> _columns(Type type)
        {
            lock (_column_cache)
            {
                if (_column_cache.TryGetValue(type, out List<Column> cached))
                    return cached;
                var columns = new List<Column>();
                foreach (MemberInfo member in type.GetMembers(BindingFlags.Public | BindingFlags.Instance).OrderBy(m => m.MetadataToken))
                {
                    if (member is FieldInfo field && !field.IsInitOnly)
                        columns.Add(new Column { Name = field.Name, Type = field.FieldType, Get = field.GetValue, Set = field.SetValue });
                    else if (member is PropertyInfo property && property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
                        columns.Add(new Column { Name = property.Name, Type = property.PropertyType, Get = property.GetValue, Set = property.SetValue });
                }
                if (columns.Count == 0)
                    throw new ArgumentException($"{type} has no public field or property to store.");
                _column_cache[type] = columns;
                return columns;
            }
        }

        private static string _sql_type(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(short) || type == typeof(ushort)
                || type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong))
                return "INTEGER";
            if (type == typeof(float) || type == typeof(double) || type == typeof(decimal))
                return "REAL";
            if (type == typeof(byte[]))
                return "BLOB";
            return "TEXT";
        }

        private static object _to_db(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case Enum e:
                    return Convert.ToInt64(e);
                case bool b:
                    return b ? 1L : 0L;
                case ulong u:
                    return unchecked((long)u);
                case Guid g:
                    return g.ToString();
                case DateTime d:
                    return d.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                default:
                    return value;
            }
        }

        private static object _from_db(object value, Type type)
        {
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value, culture));
            if (type == typeof(bool))
                return Convert.ToInt64(value, culture) != 0;
            if (type == typeof(ulong))
                return unchecked((ulong)Convert.ToInt64(value, culture));
            if (type == typeof(byte[]))
                return (byte[])value;
            if (type == typeof(Guid))
                return Guid.Parse((string)value);
            if (type == typeof(DateTime))
                return DateTime.Parse((string)value, culture, System.Globalization.DateTimeStyles.RoundtripKind);
            if (type == typeof(string))
                return Convert.ToString(value, culture);
            return Convert.ChangeType(value, type, culture);
        }

        private static List<T> _read<T>(SqliteCommand command)
        {
            List<Column> columns = _columns(typeof(T));
            var rows = new List<T>();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                var ordinals = new int[columns.Count];
                for (int i = 0; i < columns.Count; i++)
                {
                    ordinals[i] = -1;
                    for (int j = 0; j < reader.FieldCount; j++)
                        if (reader.GetName(j) == columns[i].Name)
                            ordinals[i] = j;
                }
                while (reader.Read())
                {
                    object row = Activator.CreateInstance(typeof(T), true);
                    for (int i = 0; i < columns.Count; i++)
                        if (ordinals[i] >= 0)
                            columns[i].Set(row, _from_db(reader.GetValue(ordinals[i]), columns[i].Type));
                    rows.Add((T)row);
                }
            }
            return rows;
        }

        private static string _quote(string identifier)
        {
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

        private SqliteCommand _command(string sql)
        {
            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction();
            return command;
        }

        #endregion
    }
}
