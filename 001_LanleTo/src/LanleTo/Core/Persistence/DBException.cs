/*
 * Wraps a SQL Server Compact exception, keeping its message and the original as the inner
 * exception.
 */
using System;
using System.Data.SqlServerCe;

namespace LanleTo.Core.Persistence
{
    public class DBException : Exception
    {
        public DBException(SqlCeException ex) : base(ex.Message, ex) { }
    }
}
