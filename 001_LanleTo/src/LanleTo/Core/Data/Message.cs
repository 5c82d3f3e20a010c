/*
 * Holds a sent message's ID, time, text and recipients, plus a variant that copies another message
 * and records whether it is stored in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace LanleTo.Core.Data
{
    public class Message
    {
        public SqlInt32 ID;
        public DateTime Now;
        public String Text;
        public List<MessageRecipient> Recipients = new List<MessageRecipient>();
    }

    public class LastMessage : Message
    {
        /* e' persistente in DB? */
        public bool IsPersistent;

        public LastMessage(Message m,bool IsPersistent)
        {
            ID = m.ID;
            Now = m.Now;
            // The list object is shared with the source message, so a change to either list shows
            // in both.
            Recipients = m.Recipients;
            Text = m.Text;
            this.IsPersistent = IsPersistent;
        }
    }
}
