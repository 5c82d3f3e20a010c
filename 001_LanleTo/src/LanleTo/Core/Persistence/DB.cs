/*
 * Manages a SQL Server Compact file named gtpdb.sdf in the application folder. Static methods
 * create that file, run an embedded script to build or upgrade its schema, and check whether it
 * exists, each opening and closing its own connection. The single instance is built on first use
 * of Instance. It keeps one connection opened at construction and hands out commands bound to it,
 * which the message persistence code uses for its queries. CreateDB takes the folder from
 * Program.Path, while the other methods use the executing assembly's module path.
 */
using System;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Data.SqlTypes;

namespace LanleTo.Core.Persistence
{
    class DB
    {
        #region "Statico"
        static DB instance;

        public static void CreateDB()
        {
            string startPath = Program.Path;

            string connectionString = "Data Source=" + startPath + "\\" + "gtpdb.sdf";
            SqlCeEngine engine = new SqlCeEngine(connectionString);

            engine.CreateDatabase();

            engine.Dispose();
        }

        public static void UpdateDB()
        {
            String startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            string connectionString = "Data Source=" + startPath + "\\" + "gtpdb.sdf";
            SqlCeConnection _conn = new SqlCeConnection(connectionString);

            _conn.Open();

            // If the named resource is not embedded, the stream is null and the StreamReader
            // constructor throws before any statement runs.
            StreamReader textReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("LanleTo.Core.Persistence.updateFromBeta1.sql"));
            string sqlalltext = textReader.ReadToEnd();
            // The script is split at each semicolon, and every piece runs as its own command in
            // script order.
            string[] sqllines = sqlalltext.Split(';');
            textReader.Close();

            SqlCeCommand command = _conn.CreateCommand();
            // A failing statement still closes the command and the connection to the file.
            try
            {
                foreach(String line in sqllines)
                {
                    command.CommandText = line;
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                command.Dispose();

                _conn.Close();
            }
        }

        public static void InstallDB()
        {
            String startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

            string connectionString = "Data Source=" + startPath + "\\" + "gtpdb.sdf";
            SqlCeConnection _conn = new SqlCeConnection(connectionString);

            _conn.Open();

            // Same flow as UpdateDB, but with the script that builds the full schema instead of
            // the upgrade script.
            StreamReader textReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("LanleTo.Core.Persistence.db.sql"));
            string sqlalltext = textReader.ReadToEnd();
            string[] sqllines = sqlalltext.Split(';');
            textReader.Close();

            SqlCeCommand command = _conn.CreateCommand();
            // A failing statement still closes the command and the connection to the file.
            try
            {
                foreach(String line in sqllines)
                {
                    command.CommandText = line;
                    command.ExecuteNonQuery();
                }
            }
            finally
            {
                command.Dispose();

                _conn.Close();
            }
        }

        public static bool ExistsDB()
        {
            String startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            string connectionString = "Data Source=" + startPath + "\\" + "gtpdb.sdf";
            SqlCeConnection _conn = new SqlCeConnection(connectionString);
            // The check relies on Database naming the data source file, which is read without
            // opening the connection, so the result is simply whether that file is on disk.
            String DBName = _conn.Database;
            _conn.Close();

            return File.Exists(DBName);
        }
        #endregion

        /// <summary>
        /// The connection opened once by the constructor; every command from NewCommand runs on it.
        /// </summary>
        private SqlCeConnection _conn;

        private DB()
        {
            String startPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            string connectionString = "Data Source=" + startPath + "\\" + "gtpdb.sdf";
            _conn = new SqlCeConnection(connectionString);

            _conn.Open();
        }

        /// <summary>
        /// Runs when the collector finalizes the instance, so the shared connection closes only
        /// then.
        /// </summary>
        ~DB()
        {
            _conn.Close();
        }

        /* Property */
        public static DB Instance
        {
            get
            {
                // The first access creates the object and opens the connection, and later calls
                // return that same object.
                if (instance == null)
                {
                    instance = new DB();

                }
                return instance;
            }
            private set
            {
                instance = value;
            }
        }

        /// <summary>
        /// The command is bound to the shared open connection, and callers set its text and
        /// parameters and dispose of it.
        /// </summary>
        public SqlCeCommand NewCommand()
        {
            return _conn.CreateCommand();
        }

    }
}
