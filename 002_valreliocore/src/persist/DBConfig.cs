/*
 * Stores key/value settings in the Config table through the shared DB connection. get reads one
 * value, and set writes one, choosing INSERT or UPDATE by whether get finds the key. A
 * SqlCeException from either is rethrown as DBException.
 */
using System;
using System.Data.SqlServerCe;

namespace valrelio.core.persist {
    internal class DBConfig {

        #region METHODS
        public static string get(string key) {
            try {
                SqlCeCommand cmd = DB.Instance.NewCommand();

                /* Prepare SQL command */
                cmd.CommandText = "SELECT cvalue FROM Config WHERE ckey = @ckey";
                cmd.Parameters.Add("@ckey", key);

                /* Retrieve result */
                string val;
                // ExecuteScalar runs twice: first to test for no row (null), then to fetch the
                // value. A stored DBNull is not null, so Convert.ToString turns it into an empty
                // string.
                val = cmd.ExecuteScalar() == null ? null : Convert.ToString(
                    cmd.ExecuteScalar()
                    );
                cmd.Dispose();

                return val;
            } catch (SqlCeException ex) {
                throw new DBException(ex);
            }
        }

        public static void set(string key, string value) {
            try {
                SqlCeCommand cmd = DB.Instance.NewCommand();

                /* Prepare SQL command */
                cmd.CommandText = get(key) == null ? "INSERT INTO Config VALUES (@ckey, @cvalue)" : "UPDATE Config SET cvalue = @cvalue WHERE ckey = @ckey";
                cmd.Parameters.Add("@ckey", key);
                cmd.Parameters.Add("@cvalue", value);

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            } catch (SqlCeException ex) {
                throw new DBException(ex);
            }
        }
        #endregion METHODS
    }
}
