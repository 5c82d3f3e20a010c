/*
 * Stores and reads a service's sent messages through the shared DB connection. Each message is a
 * MessagesSent row with child rows in RecipientsForMessagesSent, so inserts write the parent first
 * to learn its identity, and deletes remove the children first. LastMessageSent holds a row per
 * service that points at its latest message, with a saved flag. SetLastMessageSent repoints that
 * row, inserting an unsaved message through AddMessage and deleting the previous message if it was
 * unsaved. Each SqlCeException is rethrown wrapped in DBException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LanleTo.Core.Data;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Windows.Forms;
using System.Data;
using Message = LanleTo.Core.Data.Message;

namespace LanleTo.Core.Persistence
{
    public class DBMessage
    {

        public static void DeleteMessage(Int32 IDMessage)
        {
            try
            {
                SqlCeCommand command = DB.Instance.NewCommand();
                // Recipient rows go first because they reference the message, and the one @id
                // parameter serves both deletes.
                command.CommandText = "DELETE FROM RecipientsForMessagesSent WHERE idMessageSent = @id";
                command.Parameters.Add("@id", IDMessage);
                command.ExecuteNonQuery();
                command.CommandText = "DELETE FROM MessagesSent WHERE idMessage = @id";
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (SqlCeException e)
            {
                // Callers see database failures only as DBException, with the original exception
                // passed in.
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Setta l'ultimo messaggio salvato o appena inviato. Se il messaggio e' gia' memorizzato nel DB puo'
        /// contenere l'id all'interno. Viene distrutto l'ultimo record di "lastmessagesent" che non e' memorizzato.
        /// </summary>
        public static void SetLastMessageSent(Int32 IDService, ref Message mex)
        {
            try
            {

                // If the service has no LastMessageSent row, nothing is deleted here, and the
                // later UPDATE matches no rows, although an unsaved message is still inserted.
                SqlCeCommand command = DB.Instance.NewCommand();
                command.CommandText = "SELECT idMessage,saved FROM LastMessageSent WHERE idService = @ids";
                command.Parameters.Add("@ids", IDService);
                SqlCeDataReader reader = command.ExecuteReader();

                if (reader.Read())
                {
                    SqlInt32 oldIDMessage = reader.GetSqlInt32(0);
                    // A previous message with saved = false was stored only to act as the last
                    // message. It is deleted with its recipients before being replaced, while saved
                    // ones stay.
                    if (!reader.GetBoolean(1) && !oldIDMessage.IsNull)
                    {
                        SqlCeCommand delcommand = DB.Instance.NewCommand();
                        delcommand.CommandText = "DELETE FROM RecipientsForMessagesSent WHERE idMessageSent = @idm";
                        delcommand.Parameters.Add("@idm", oldIDMessage);
                        delcommand.ExecuteNonQuery();
                        delcommand.CommandText = "DELETE FROM MessagesSent WHERE idMessage = @idm";
                        delcommand.ExecuteNonQuery();
                        delcommand.Dispose();
                    }
                }
                 
                reader.Dispose();

                /* Update dell'ultimo messaggio salvato dal servizio */
                command.CommandText = "UPDATE LastMessageSent SET idMessage = @idm, saved = @saved WHERE idService = @ids";
                // This becomes the saved flag. A message whose ID is already set counts as saved,
                // while one with a null ID is inserted here with saved = false, so the next call
                // deletes it.
                bool value = true;
                if (mex.ID.IsNull)
                {
                    // AddMessage fills mex.ID through the ref parameter before that ID is bound
                    // below.
                    AddMessage(IDService,ref mex);
                    value = false;
                }
                    
                // The @ids parameter from the SELECT is still on the command, so only @idm and
                // @saved are added.
                command.Parameters.Add("@idm", mex.ID);
                command.Parameters.Add("@saved",value);
                command.ExecuteNonQuery();
                command.Dispose();
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }

        }

        public static void AddMessage(Int32 IDService,ref Message mex)
        {
            try
            {
                SqlCeCommand command = DB.Instance.NewCommand();
                command.CommandText = "INSERT INTO MessagesSent (idService, sentDate, message) VALUES (@id, @date, @mex)";
                command.Parameters.Add("@id", IDService);
                // The assignment inside the call stamps the current time both into the row and
                // back into mex.Now.
                command.Parameters.Add("@date", mex.Now = DateTime.Now);
                command.Parameters.Add("@mex", mex.Text);
                command.ExecuteNonQuery();

                // @@IDENTITY gives the last identity value generated on this connection. Because
                // all commands share one connection, it returns the message row just inserted, and
                // the Int32 is then converted into the SqlInt32 ID.
                command.CommandText = "SELECT @@IDENTITY FROM MessagesSent";
                command.Parameters.Clear();
                mex.ID = Convert.ToInt32(command.ExecuteScalar());

                command.CommandText = "INSERT INTO RecipientsForMessagesSent (idMessageSent, label, value) VALUES (@id, @label, @value)";

                // This separate command reads each recipient row's identity right after that row
                // is inserted.
                SqlCeCommand inner = DB.Instance.NewCommand();
                inner.CommandText = "SELECT @@IDENTITY FROM RecipientsForMessagesSent";

                // With no recipients, only the message row is written. Parameters are cleared on
                // each pass because the same three names are added again.
                foreach (MessageRecipient r in mex.Recipients)
                {
                    command.Parameters.Add("@id", mex.ID);
                    command.Parameters.Add("@label", r.Label);
                    command.Parameters.Add("@value", r.Value);
                    command.ExecuteNonQuery();

                    command.Parameters.Clear();

                    // The generated ID is written into the recipient object, so the caller's list
                    // ends up holding database IDs.
                    r.ID = Convert.ToInt32(inner.ExecuteScalar());
                }

                command.Dispose();
                inner.Dispose();
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        public static List<Message> GetMessages(Int32 IDService)
        {

            try
            {
                SqlCeCommand command = DB.Instance.NewCommand();
                // subCommand runs once per message while the outer reader is still open on the
                // same connection.
                SqlCeCommand subCommand = DB.Instance.NewCommand();
                command.CommandText = "SELECT idMessage,sentDate,message FROM MessagesSent WHERE idService = @id";
                command.Parameters.Add("@id", IDService);
                subCommand.CommandText = "SELECT idRecipient,label,value FROM RecipientsForMessagesSent WHERE idMessageSent = @id";

                SqlCeDataReader dr = command.ExecuteReader();
                List<Message> l = new List<Message>();

                while (dr.Read())
                {

                    // Each row becomes a message. The Int32 from column 0 converts implicitly into
                    // the SqlInt32 ID.
                    Message m = new Message
                    {
                        ID = dr.GetInt32(0),
                        Now = dr.GetDateTime(1),
                        Text = dr.GetString(2)
                    };

                    subCommand.Parameters.Add("@id", m.ID);
                    SqlCeDataReader innerdr = subCommand.ExecuteReader();
                    while (innerdr.Read())
                    {
                        MessageRecipient r = new MessageRecipient();
                        r.ID = innerdr.GetInt32(0);
                        r.Label = innerdr.GetString(1);
                        r.Value = innerdr.GetString(2);

                        m.Recipients.Add(r);
                    }

                    innerdr.Dispose();
                    // Clearing lets @id be added again with the next message's ID.
                    subCommand.Parameters.Clear();
                    l.Add(m);
                }

                dr.Dispose();

                subCommand.Dispose();
                command.Dispose();

                // The query has no ORDER BY, so messages come in the order the engine returns
                // them, and a service with no rows yields an empty list.
                return l;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }
    }
}
