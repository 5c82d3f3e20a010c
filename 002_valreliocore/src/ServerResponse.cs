/*
 * Immutable result of one send attempt, built by ServiceLogic.Send. It holds either a gateway
 * outcome (code, text and remaining-message count) or a verification image with the session
 * cookies, typed TMP_IMAGE.
 */
using System;
using System.Drawing;

namespace valrelio.core
{
    /// <summary>
    /// Classe immutabile rappresentante la risposta del server SMS
    /// </summary>
    public class ServerResponse
    {
        /// <summary>
        /// Send casts the gateway's numeric code onto this enum by position, so 0 is DONE, 1
        /// DATA_ERROR, 2 LOGIN_ERROR and 3 OTHER_ERROR.
        /// </summary>
        public enum ResponseType { DONE, DATA_ERROR, LOGIN_ERROR, OTHER_ERROR, TMP_IMAGE };

        private ResponseType type;
        private string message;
        private int remains;
        private Bitmap image;
        private string cookies;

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

        public Bitmap Image
        {
            get { return image; }
            private set { image = value; }
        }

        public string Cookies {
            get { return cookies;  }
            private set { cookies = value; }
        }

        public ServerResponse(ResponseType Type, string Message, int Remains)
        {
            this.Type = Type;
            this.Message = Message;
            this.Remains = Remains;
        }

        /// <summary>
        /// The image form sets no Message, and Remains stays 0. The text form above leaves Image
        /// and Cookies null.
        /// </summary>
        public ServerResponse(Bitmap Image, string Cookies)
        {
            this.Image = Image;
            this.Type = ResponseType.TMP_IMAGE;
            this.Cookies = Cookies;
        }
    }
}
