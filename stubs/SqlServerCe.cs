// Stand-in for System.Data.SqlServerCe (SQL Server Compact), which runs only on Windows.
// It hands every call on to SQLite through Mono.Data.Sqlite, on the real file that the
// connection string's "Data Source" names, and covers what SQL Server Compact does that
// SQLite does not: @@IDENTITY, IDENTITY columns, 32-bit integers, SqlTypes, enum and bool
// parameter values, SQL NULL read as SqlString.Null/SqlInt32.Null, backslashed paths.
// Only the members that LanleTo calls are here.
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Stands in for SQL Server Compact by passing each call to SQLite; `GetString` converts
    /// whatever the column holds, so a NULL or a number comes back as a string, where the library
    /// throws.
    /// </summary>
    public class SqlCeException : Exception
    {
        public SqlCeException(string message, Exception inner) : base(message, inner) { }
    }

    public class SqlCeEngine : IDisposable
    {
        private string file;

        public SqlCeEngine(string connectionString)
        {
            file = SqlCeConnection.DataSource(connectionString);
        }

        public void CreateDatabase()
        {
            if (System.IO.File.Exists(file))
                throw new SqlCeException("The database file already exists: " + file, null);
            SqliteConnection.CreateFile(file);
        }

        public void Dispose() { }
    }

    public class SqlCeConnection
    {
        internal SqliteConnection conn;
        private string file;

        public SqlCeConnection(string connectionString)
        {
            file = DataSource(connectionString);
            conn = new SqliteConnection("Data Source=" + file + ";Version=3;FailIfMissing=True");
        }

        internal static string DataSource(string connectionString)
        {
            Match m = Regex.Match(connectionString, @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            return m.Groups[1].Value.Trim().Replace('\\', '/');
        }

        public string Database { get { return file; } }

        public void Open()
        {
            try { conn.Open(); }
            catch (SqliteException e) { throw new SqlCeException(e.Message, e); }
        }

        public void Close() { conn.Close(); }

        public SqlCeCommand CreateCommand() { return new SqlCeCommand(this); }
    }

    public class SqlCeParameterCollection
    {
        internal List<KeyValuePair<string, object>> items = new List<KeyValuePair<string, object>>();

        public void Add(string name, object value)
        {
            items.Add(new KeyValuePair<string, object>(name, value));
        }

        public void Clear() { items.Clear(); }
    }

    public class SqlCeCommand : IDisposable
    {
        private SqlCeConnection connection;
        private SqlCeParameterCollection parameters = new SqlCeParameterCollection();

        internal SqlCeCommand(SqlCeConnection connection)
        {
            this.connection = connection;
        }

        public string CommandText { get; set; }

        public SqlCeParameterCollection Parameters { get { return parameters; } }

        /// <summary>Translates the SQL Server Compact dialect the scripts and queries use.</summary>
        private SqliteCommand Prepare()
        {
            string sql = CommandText ?? "";
            sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            SqliteCommand cmd = connection.conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (KeyValuePair<string, object> p in parameters.items)
            {
                // SQL Server Compact binds by name; a name the statement does not use is left out.
                if (!Regex.IsMatch(sql, Regex.Escape(p.Key) + @"\b") || cmd.Parameters.Contains(p.Key))
                    continue;
                cmd.Parameters.Add(new SqliteParameter(p.Key, ToDbValue(p.Value)));
            }
            return cmd;
        }

        private static object ToDbValue(object v)
        {
            INullable n = v as INullable;
            if (v == null || (n != null && n.IsNull)) return DBNull.Value;
            if (v is SqlString) return ((SqlString)v).Value;
            if (v is SqlInt32) return ((SqlInt32)v).Value;
            if (v is SqlBoolean) return ((SqlBoolean)v).Value;
            if (v is Enum) return Convert.ToInt32(v);
            return v;
        }

        public int ExecuteNonQuery()
        {
            // A command with empty text returns 0 here, while the library's `ExecuteNonQuery`
            // throws `InvalidOperationException` when `CommandText` is not set.
            if ((CommandText ?? "").Trim().Length == 0) return 0;
            try { using (SqliteCommand cmd = Prepare()) return cmd.ExecuteNonQuery(); }
            catch (SqliteException e) { throw new SqlCeException(e.Message, e); }
        }

        public object ExecuteScalar()
        {
            try
            {
                using (SqliteCommand cmd = Prepare())
                {
                    object v = cmd.ExecuteScalar();
                    // SQL Server Compact's integers are 32-bit.
                    if (v is long && (long)v >= int.MinValue && (long)v <= int.MaxValue)
                        return (int)(long)v;
                    return v;
                }
            }
            catch (SqliteException e) { throw new SqlCeException(e.Message, e); }
        }

        public SqlCeDataReader ExecuteReader()
        {
            try { return new SqlCeDataReader(Prepare()); }
            catch (SqliteException e) { throw new SqlCeException(e.Message, e); }
        }

        public void Dispose() { }
    }

    public class SqlCeDataReader : IDisposable
    {
        private SqliteCommand cmd;
        private SqliteDataReader reader;

        internal SqlCeDataReader(SqliteCommand cmd)
        {
            this.cmd = cmd;
            reader = cmd.ExecuteReader();
        }

        public bool Read() { return reader.Read(); }

        public int GetInt32(int i) { return Convert.ToInt32(reader.GetValue(i)); }

        public string GetString(int i) { return Convert.ToString(reader.GetValue(i)); }

        public bool GetBoolean(int i) { return Convert.ToBoolean(reader.GetValue(i)); }

        public DateTime GetDateTime(int i)
        {
            object v = reader.GetValue(i);
            return v is DateTime ? (DateTime)v : DateTime.Parse(Convert.ToString(v), CultureInfo.InvariantCulture);
        }

        public SqlString GetSqlString(int i)
        {
            return reader.IsDBNull(i) ? SqlString.Null : new SqlString(GetString(i));
        }

        public SqlInt32 GetSqlInt32(int i)
        {
            return reader.IsDBNull(i) ? SqlInt32.Null : new SqlInt32(GetInt32(i));
        }

        public void Close()
        {
            reader.Close();
            cmd.Dispose();
        }

        public void Dispose() { Close(); }
    }
}
