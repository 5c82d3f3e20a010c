/*
 * Wraps any exception, keeping its message and the original as inner exception.
 */
using System;

namespace valrelio.core {
    public class ConnectException : Exception {

        #region CTOR
        public ConnectException(Exception e) : base(e.Message, e) {}
        #endregion CTOR
    }
}
