/*
 * Lazily creates one shared SQL Server Compact connection to gtpdb.sdf in the assembly's
 * directory. The first time that file is missing, it builds the database from an embedded SQL
 * script. Callers such as DBConfig get commands through Instance.NewCommand, and those commands
 * run on that one open connection.
 */
using System;
using System.Data.SqlServerCe;
using System.Reflection;
using System.IO;

namespace valrelio.core.persist {
    internal class DB {

        #region VARIABLES
       /// <summary>
       /// Holds the single DB, set on the first read of Instance.
       /// </summary>
       private static DB instance;
        private  SqlCeConnection conn;
        #endregion VARIABLES

        #region CTOR & DTOR
        private DB() {
            /* Retrieve application's path */
            Module mainModule = Assembly.GetExecutingAssembly().GetModules()[0];
            // Uses the directory of the executing assembly's first module, so the .sdf file sits
            // beside the binary rather than in the working directory.
            string appPath = Path.GetDirectoryName(
                mainModule.FullyQualifiedName
                );

            /* Create DB connection if SDF file does not exist */
            string connString = "Data Source=" + appPath + @"\gtpdb.sdf";
            conn = new SqlCeConnection(connString);
            // Database is the file named in Data Source, so the schema is created only when that
            // file is absent.
            if (!File.Exists(conn.Database)) {
                SqlCeEngine sqlce = new SqlCeEngine(connString);
                sqlce.CreateDatabase();

                conn = new SqlCeConnection(connString);
                conn.Open();

                /* Retrieve DB's SQL script */
                StreamReader sr = new StreamReader(
                    Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "valrelio.core.persist.db.sql")
                    );

                // Each piece split on ';' runs as one command, so a semicolon inside a string
                // literal in the script would cut that statement in two.
                string[] sql = sr.ReadToEnd().Split(';');
                sr.Close();

                /* Execute all the SQL commands */
                SqlCeCommand cmd = conn.CreateCommand();
                // Closed here, also when a command fails, so the shared Open below runs on both
                // the new and the existing file path.
                try {
                    foreach (string s in sql)
                    {
                        cmd.CommandText = s;
                        cmd.ExecuteNonQuery();
                    }
                } finally {
                    cmd.Dispose();
                    conn.Close();
                }
            }

            // From here the connection stays open for the life of the instance, and NewCommand
            // relies on that.
            conn.Open();
        }

        /// <summary>
        /// The connection is closed only when the garbage collector finalizes the instance.
        /// </summary>
        ~DB() {
            conn.Close();
        }
        #endregion CTOR & DTOR

        #region PROPERTIES
        /// <summary>
        /// Only the getter assigns through the private setter. If the constructor throws, instance
        /// stays null, so the next read tries to build the DB again.
        /// </summary>
        public static DB Instance {
            private set {
                DB.instance = value;
            }
            get {
                if (DB.instance == null) {
                    Instance = new DB();
                }

                return DB.instance;
            }
        }
        #endregion PROPERTIES

        #region METHODS
        /// <summary>
        /// The returned command is bound to the shared connection; callers dispose the command,
        /// never the connection.
        /// </summary>
        public SqlCeCommand NewCommand() {
            return conn.CreateCommand();
        }
        #endregion METHODS
    }
}
