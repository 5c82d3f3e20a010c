/*
 * Holds one server reply as a result type, a message text and a remaining count, all set once by
 * the constructor and read through properties whose setters are private, so callers cannot change
 * them afterwards.
 */
using System;

namespace LanleTo.Core
{
    public class ServerResponse
    {
        # region Fields

        private ResponseType type;

        private string message;

        private int remains;

        #endregion
        # region Properties

        public ResponseType Type
        {
            get { return type; }
            private set { type = value; }
        }

        public string Message
        {
            get { return message; }
            private set { message = value; }
        }

        public int Remains
        {
            get { return remains; }
            private set { remains = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Values are stored as given with no checks, so Message may be null or empty and Remains
        /// may be zero or negative.
        /// </summary>
        public ServerResponse(ResponseType Type, string Message, int Remains)
        {
            this.Type = Type;
            this.Message = Message;
            this.Remains = Remains;
        }

        #endregion

        /// <summary>
        /// DONE is the only success value; the other three separate data, login and other failures.
        /// </summary>
        public enum ResponseType
        {
            DONE,
            DATA_ERROR,
            LOGIN_ERROR,
            OTHER_ERROR
        }
    }
}
