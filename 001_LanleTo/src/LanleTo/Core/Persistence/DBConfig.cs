/*
 * Reads and writes key/value rows of the Config table using commands from the shared DB instance.
 * set calls get first to choose between INSERT and UPDATE, and both methods wrap SqlCeException in
 * DBException.
 */
using System;
using System.Data.SqlServerCe;

namespace LanleTo.Core.Persistence
{
    class DBConfig
    {
        //Get config value
        public static string get(string key)
        {
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "SELECT cvalue FROM Config WHERE ckey = @ckey";
                cmd.Parameters.Add("@ckey", key);
                object obj = cmd.ExecuteScalar();
                // A missing key makes ExecuteScalar return null, so the method returns null for
                // it.
                string ret = (obj != null ? Convert.ToString(cmd.ExecuteScalar()) : null);
                cmd.Dispose();
                return ret;
            }
            catch (SqlCeException e)
            {
                // Callers only see DBException, with the SQL CE error wrapped inside.
                throw new DBException(e);
            }
        }

        //Set config value
        public static void set(string key, string value)
        {
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                // A key with no row gets an INSERT, which depends on the Config columns being
                // ordered key then value.
                cmd.CommandText = (get(key) == null
                    ? "INSERT INTO Config VALUES (@ckey, @cvalue)"
                    : "UPDATE Config SET cvalue = @cvalue WHERE ckey = @ckey");

                cmd.Parameters.Add("@ckey", key);
                cmd.Parameters.Add("@cvalue", value);
                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

      
    }
}
