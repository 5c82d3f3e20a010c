/*
 * Wraps a SqlCeException, keeping its message and the original as inner exception.
 */
using System;
using System.Data.SqlServerCe;

namespace valrelio.core.persist {
    public class DBException : Exception {

        #region CTOR
        public DBException(SqlCeException ex) : 
            base(ex.Message, ex) {}
        #endregion CTOR
    }
}
