/*
 * Static data-access methods for services, all built on commands from the shared DB.Instance, read
 * and write the Service, ServiceConfig, ServiceStat, LastMessageSent and message tables.
 * PersistService writes the manifest and then creates the stat and last-message rows that
 * GetServiceManifests and GetUsableServices inner-join on, so a service is listed only after it
 * has gone through PersistService. The CharsToReplace and CharsToRecount maps are flattened into
 * "key=value|key=value" text on write and parsed back by newService, which reads columns 0–11 by
 * position; the joined queries append their extra columns from index 12. Each method wraps
 * SqlCeException in DBException.
 */
using LanleTo.Core.Data;
using System.Collections.Generic;
using System.Data.SqlServerCe;
using System;
using System.Text;
using System.Data.SqlTypes;

namespace LanleTo.Core.Persistence
{
    /// <summary>
    /// Classe che consente l'accesso al database
    /// </summary>
    public class DBService
    {
        /// <summary>
        /// Compares with =, so a % or _ in the name matches only itself.
        /// </summary>
        public static bool ExistsService(string name)
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                c.CommandText = "SELECT COUNT(*) FROM Service WHERE name = @name";
                c.Parameters.Add("@name", name);
                // COUNT(*) yields exactly one row, so the scalar is never null; Convert.ToInt32
                // unboxes it to an int.
                Int32 count = Convert.ToInt32(c.ExecuteScalar());
                c.Dispose();
                return count > 0;
            }
            catch (SqlCeException eX)
            {
                // Only SqlCeException is wrapped; any other exception propagates unchanged to the
                // caller.
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Salva la descrizione di un Service.
        /// </summary>
        /// <param name="s">Oggetto contenente la descrizione del servizio.</param>
        public static void PersistService(ref Service s)
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                // Enum fields are stored as their int values and cast back to the enum types in
                // newService.
                c.CommandText = "INSERT INTO Service (name, url, needs, maxRecipiens, maxChars, type, maxMessages, mmType, charsToReplace, charsToCount, welcome) VALUES (@name, @url, @needs, @mr, @mc, @type, @mm, @mmt, @ctr, @ctc, @wcm)";
                c.Parameters.Add("@name", s.Name);
                c.Parameters.Add("@url", s.Url);
                c.Parameters.Add("@needs", s.Needs);
                c.Parameters.Add("@mr", s.MaxRecipiens);
                c.Parameters.Add("@mc", s.MaxChars);
                c.Parameters.Add("@type", (int)s.Type);
                c.Parameters.Add("@mm", s.MaxMessages);
                c.Parameters.Add("@mmt", (int)s.MMMode);
                // Each entry is written as key=value, joined by "|"; for example {'x' -> "ab", 'y'
                // -> "c"} becomes "x=ab|y=c". newService splits on '|' and then '=' and keeps only
                // the first character of the key, so keys and values must not contain those
                // separators if they are to read back as written.
                if (s.CharsToReplace.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    // The flag is false only for the first entry, so "|" goes between entries and
                    // never before the first or after the last.
                    bool comma = false;
                    foreach (KeyValuePair<char, String> kvp in s.CharsToReplace)
                    {
                        if (comma) sb.Append("|");
                        else comma = true;
                        sb.Append(kvp.Key + "=" + kvp.Value);
                    }
                    c.Parameters.Add("@ctr", sb.ToString());
                }
                else c.Parameters.Add("@ctr", "");
                // Same format with int values: {'x' -> 2, 'y' -> 3} is stored as "x=2|y=3". An
                // empty map is stored as "", which newService treats as "nothing to parse".
                if (s.CharsToRecount.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    bool comma = false;
                    foreach (KeyValuePair<char, int> kvp in s.CharsToRecount)
                    {
                        if (comma) sb.Append("|");
                        else comma = true;
                        sb.Append(kvp.Key + "=" + kvp.Value);
                    }
                    c.Parameters.Add("@ctc", sb.ToString());
                }
                else c.Parameters.Add("@ctc", "");
                // A null Welcome is stored as "" rather than NULL.
                c.Parameters.Add("@wcm",
                    (s.Welcome != null) ? s.Welcome : "");
                c.ExecuteNonQuery();
                // Clearing the parameters lets the same command object be reused for the follow-up
                // statements.
                c.Parameters.Clear();
                // @@IDENTITY is the last identity value generated on this connection, which is the
                // new Service row's id. The query returns one identical row per Service row, and
                // ExecuteScalar takes the first.
                c.CommandText = "SELECT @@IDENTITY FROM Service";
                s.Id = Convert.ToInt32(c.ExecuteScalar());
                // Creates the stat row with a count of zero and the current time.
                // UpdateServiceStat only updates existing rows, and both listing queries
                // inner-join ServiceStat, so without this row the service would never be listed.
                c.CommandText = "INSERT INTO ServiceStat (idService, date, mexSent) VALUES (@id, @date, @mexSent)";
                c.Parameters.Add("@id", s.Id);
                c.Parameters.Add("@date", DateTime.Now);
                c.Parameters.Add("@mexSent", "0");
                c.ExecuteNonQuery();
                c.Parameters.Clear();
                // Creates the last-message row with saved = false and no idMessage;
                // GetUsableServices reads this row and treats a NULL idMessage as "no last
                // message".
                c.CommandText = "INSERT INTO LastMessageSent (idService, saved) VALUES (@id, @saved)";
                c.Parameters.Add("@id", s.Id);
                c.Parameters.Add("@saved", false);
                c.ExecuteNonQuery();
                c.Dispose();
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Loads every service that has a ServiceStat row, keyed by id. Column order is s.* at
        /// 0–11, then date at 12 and mexSent at 13. If one service has two stat rows,
        /// Dictionary.Add throws ArgumentException.
        /// </summary>
        private static Dictionary<int, Service> GetServiceManifests()
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                c.CommandText = "SELECT s.*, ss.date, ss.mexSent FROM Service s INNER JOIN ServiceStat ss ON s.id = ss.idService";
                SqlCeDataReader d = c.ExecuteReader();
                Dictionary<int, Service> ret = new Dictionary<int, Service>();
                while (d.Read())
                {
                    Service service = newService(d);
                    service.Stat = new Service.ServiceStat();
                    service.Stat.Date = d.GetDateTime(12);
                    service.Stat.Sent = d.GetInt32(13);
                    // Id is nullable, so the cast throws if it is unset; newService always sets it
                    // from column 0.
                    ret.Add((int)service.Id, service);
                }
                d.Close();
                c.Dispose();
                return ret;
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Builds a Service from the current reader row, assuming s.* yields id, name, url, needs,
        /// maxRecipiens, maxChars, type, maxMessages, mmType, charsToReplace, charsToCount, welcome
        /// at indices 0–11.
        /// </summary>
        private static Service newService(SqlCeDataReader dr)
        {
            try
            {
                Service s = new Service();
                s.Id = dr.GetInt32(0);
                s.Name = dr.GetString(1);
                s.Url = dr.GetString(2);
                s.Needs = (Service.ServiceNeeds)dr.GetInt32(3);
                s.MaxRecipiens = dr.GetInt32(4);
                s.MaxChars = dr.GetInt32(5);
                s.Type = (Service.ServiceType)dr.GetInt32(6);
                s.MaxMessages = dr.GetInt32(7);
                s.MMMode = (Service.MaxMessagesMode)dr.GetInt32(8);
                SqlString ctr = dr.GetSqlString(9);
                // The explicit cast from SqlString throws on a NULL column. PersistService always
                // writes "" instead of NULL, and an empty string leaves the dictionary unassigned.
                if (((String)ctr).Length > 0)
                {
                    s.CharsToReplace = new Dictionary<char, String>();
                    string[] kvss = ctr.ToString().Split('|');
                    foreach (string kvs in kvss)
                    {
                        string[] kv = kvs.Split('=');
                        // "x=ab|y=c" splits into "x=ab" and "y=c". Each then splits into key 'x'
                        // (first char of the left part) and value "ab". A repeated key makes Add
                        // throw ArgumentException.
                        s.CharsToReplace.Add(kv[0].ToCharArray()[0], kv[1]);
                    }
                }
                SqlString ctc = dr.GetSqlString(10);
                if (((String)ctc).Length > 0)
                {
                    s.CharsToRecount = new Dictionary<char, int>();
                    string[] kvss = ctc.ToString().Split('|');
                    foreach (string kvs in kvss)
                    {
                        string[] kv = kvs.Split('=');
                        // A value that is not numeric makes Convert.ToInt32 throw FormatException,
                        // which the SqlCeException handler does not catch.
                        s.CharsToRecount.Add(kv[0].ToCharArray()[0], Convert.ToInt32(kv[1]));
                    }
                }
                s.Welcome = dr.GetSqlString(11);
                return s;
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Maps idService (column 0) to its username, password and nickname at columns 1–3.
        /// GetSqlString tolerates the NULL columns left by PersistServiceConfig for fields a
        /// service does not need.
        /// </summary>
        private static Dictionary<int, Service.ServiceConfig> GetServiceConfigs()
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                c.CommandText = "SELECT * FROM ServiceConfig";
                SqlCeDataReader d = c.ExecuteReader();
                Dictionary<int, Service.ServiceConfig> ret = new Dictionary<int, Service.ServiceConfig>();
                while (d.Read())
                {
                    Service.ServiceConfig config = new Service.ServiceConfig();
                    config.Username = d.GetSqlString(1);
                    config.Password = d.GetSqlString(2);
                    config.Nickname = d.GetSqlString(3);
                    ret.Add(d.GetInt32(0), config);
                }
                d.Close();
                c.Dispose();
                return ret;
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Restituisce una lista di tutti i servizi salvati nel database. Nest la configurazione dei service ci sono chiavi e password.
        /// </summary>
        public static Service[] GetServices()
        {
            try
            {
                // Manifests and configs are loaded separately and matched by id; a service with no
                // ServiceConfig row keeps whatever Config it had after construction.
                Dictionary<int, Service> services = GetServiceManifests();
                Dictionary<int, Service.ServiceConfig> configs = GetServiceConfigs();
                foreach (int i in services.Keys)
                    if (configs.ContainsKey(i)) services[i].Config = configs[i];
                Service[] ret = new Service[services.Count];
                services.Values.CopyTo(ret, 0);
                // Sorts with the default comparer for Service, so the order depends on Service's
                // own comparison.
                Array.Sort(ret);
                return ret;
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        //Il metodo si occupa di aggiornare o salvare le configurazioni di un servizio
        public static void PersistServiceConfig(Service s)
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                c.CommandText = "SELECT COUNT(*) FROM ServiceConfig WHERE idService = @id";
                c.Parameters.Add("@id", s.Id);
                // Counts the config rows for this id to decide between INSERT and UPDATE; the @id
                // parameter added here is reused by the statement built below.
                Int32 count = (Int32)c.ExecuteScalar();
                StringBuilder sb = new StringBuilder();
                // The column list and the placeholder list are built in parallel so they always
                // line up. With NeedsUsername and NeedsPassword set, the result is "INSERT INTO
                // ServiceConfig (idService,username,password) VALUES (@id,@username,@password)".
                if (count == 0)
                {
                    sb.Append("INSERT INTO ServiceConfig (idService");
                    StringBuilder sbc = new StringBuilder();
                    if (s.NeedsUsername)
                    {
                        sb.Append(",username");
                        sbc.Append(",@username");
                    }
                    if (s.NeedsNickname)
                    {
                        sb.Append(",nickname");
                        sbc.Append(",@nickname");
                    }
                    if (s.NeedsPassword)
                    {
                        sb.Append(",password");
                        sbc.Append(",@password");
                    }
                    sb.Append(") VALUES (@id");
                    sb.Append(sbc.ToString());
                    sb.Append(")");
                }
                else
                {
                    // The leading comma is added only when an earlier field was written. If no
                    // field is needed, the row is set to what it holds, since "SET  WHERE" is not
                    // valid SQL.
                    sb.Append("UPDATE ServiceConfig SET ");
                    if (!(s.NeedsUsername || s.NeedsNickname || s.NeedsPassword)) sb.Append("idService = @id");
                    if (s.NeedsUsername) sb.Append("username = @username");
                    // With only NeedsNickname and NeedsPassword set, the text becomes "SET
                    // nickname = @nickname,password = @password WHERE idService = @id".
                    if (s.NeedsNickname) sb.Append((s.NeedsUsername ? "," : "") + "nickname = @nickname");
                    if (s.NeedsPassword) sb.Append(((s.NeedsUsername || s.NeedsNickname) ? "," : "") + "password = @password");
                    sb.Append(" WHERE idService = @id");
                }
                c.CommandText = sb.ToString();
                // Parameters are added only for the placeholders emitted above. s.Config must be
                // non-null whenever any Needs flag is set.
                if (s.NeedsUsername) c.Parameters.Add("@username", s.Config.Username);
                if (s.NeedsNickname) c.Parameters.Add("@nickname", s.Config.Nickname);
                if (s.NeedsPassword) c.Parameters.Add("@password", s.Config.Password);
                c.ExecuteNonQuery();
                c.Dispose();
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        public static void DeleteService(Service s)
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                // A single @id parameter serves all the deletes that follow; the order of
                // statements runs from child tables to Service.
                c.Parameters.Add("@id", s.Id);
                // The ServiceConfig delete runs only when a config is loaded on the object, so a
                // stored config row for a service whose Config is null stays in the table.
                if (s.Config != null)
                {
                    c.CommandText = "DELETE FROM ServiceConfig WHERE idService = @id";
                    c.ExecuteNonQuery();
                }
                c.CommandText = "DELETE FROM MessagesSent WHERE idService = @id";
                c.ExecuteNonQuery();
                c.CommandText = "DELETE FROM ServiceStat WHERE idService = @id";
                c.ExecuteNonQuery();
                c.CommandText = "DELETE FROM Service WHERE id = @id";
                c.ExecuteNonQuery();
                c.CommandText = "DELETE FROM LastMessageSent WHERE idService = @id";
                c.ExecuteNonQuery();
                // Recipient rows are removed per message, using the IDs in s.Messages, so only
                // messages present in that list are covered.
                c.CommandText = "DELETE FROM RecipientsForMessagesSent WHERE idMessageSent = @idm";
                foreach (Message m in s.Messages)
                {
                    // Clearing drops @id, which this last statement does not use, and replaces
                    // @idm for each message.
                    c.Parameters.Clear();
                    c.Parameters.Add("@idm", m.ID);
                    c.ExecuteNonQuery();
                }
                c.Dispose();
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Restituisce una lista di tutti i servizi verificandone la possibilità di utilizzo (ovvero, non abbiano raggiunto il limite massimo).
        /// </summary>
        public static Service[] GetUsableServices()
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                // The inner join with ServiceConfig returns only services that have a config row.
                // The config columns come at 12–14 and the stat columns at 15–16, after the twelve
                // read by newService.
                c.CommandText = "SELECT s.*,sc.username,sc.password,sc.nickname,ss.date,ss.mexSent FROM Service s INNER JOIN ServiceConfig sc ON s.id = sc.idService INNER JOIN ServiceStat ss ON s.id = ss.idService";
                // A second command is used because reader d stays open while the per-service
                // LastMessageSent lookup runs.
                SqlCeCommand cS = DB.Instance.NewCommand();
                cS.CommandText = "SELECT idMessage,saved FROM LastMessageSent WHERE idService = @id";
                SqlCeDataReader d = c.ExecuteReader();
                LinkedList<Service> lserv = new LinkedList<Service>();
                while (d.Read())
                {
                    Service s = newService(d);
                    s.Config = new Service.ServiceConfig();
                    s.Config.Username = d.GetSqlString(12);
                    s.Config.Password = d.GetSqlString(13);
                    s.Config.Nickname = d.GetSqlString(14);
                    s.Stat = new Service.ServiceStat();
                    s.Stat.Date = d.GetDateTime(15);
                    s.Stat.Sent = d.GetInt32(16);
                    s.Messages = DBMessage.GetMessages(s.Id.Value);
                    // The parameter is added for each row and cleared after the lookup, so the
                    // command never holds two @id parameters.
                    cS.Parameters.Add("@id", s.Id);
                    SqlCeDataReader idreader = cS.ExecuteReader();
                    if (idreader.Read())
                    {
                        SqlInt32 idmex = idreader.GetSqlInt32(0);
                        Message m = null;
                        // A NULL idMessage, as written by PersistService, leaves LastMessage unset
                        // and Messages untouched.
                        if (!idmex.IsNull)
                        {
                            foreach (Message s_m in s.Messages)
                            {
                                if (s_m.ID == idmex)
                                {
                                    bool saved = idreader.GetBoolean(1);
                                    s.LastMessage = new LastMessage(s_m, saved);
                                    // An unsaved last message is removed from Messages and kept
                                    // only as LastMessage; a saved one stays in both.
                                    if (!saved)
                                        m = s_m;
                                    break;
                                }
                            }
                        }
                        if (m != null)
                            s.Messages.Remove(m);
                    }
                    cS.Parameters.Clear();
                    idreader.Dispose();
                    lserv.AddLast(s);
                }
                d.Close();
                cS.Dispose();
                c.Dispose();
                Service[] ret = new Service[lserv.Count];
                lserv.CopyTo(ret, 0);
                Array.Sort(ret);
                return ret;
            }
            catch (SqlCeException eX)
            {
                throw new DBException(eX);
            }
        }

        /// <summary>
        /// Aggiorna le informazioni riguardanti lo stato statistico del servizio.
        /// </summary>
        public static void UpdateServiceStat(Service s)
        {
            try
            {
                SqlCeCommand c = DB.Instance.NewCommand();
                // Only updates; if the row PersistService creates is missing, zero rows change and
                // no error is raised.
                c.CommandText = "UPDATE ServiceStat SET date = @date, mexSent = @ms WHERE idService = @id";
                c.Parameters.Add("@date", s.Stat.Date);
                c.Parameters.Add("@ms", s.Stat.Sent);
                c.Parameters.Add("@id", s.Id);
                c.ExecuteNonQuery();
                c.Dispose();
            }
            catch (SqlCeException sqlex)
            {
                throw new DBException(sqlex);
            }
        }
    }
}
