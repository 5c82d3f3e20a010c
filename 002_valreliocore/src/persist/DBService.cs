/*
 * Stores gateway services in a SQL Server CE database across three tables: Service for the
 * definition, ServiceStat for date and sent count, and ServiceConfig for the user's login fields.
 * Each method that builds a command takes it from DB.Instance.NewCommand, disposes it on success,
 * and rethrows SqlCeException as DBException. PersistService writes a Service and its ServiceStat
 * row together; the config row arrives later through PersistServiceConfig, and DeleteService
 * removes rows child tables first. Reads go through newService, which rebuilds a Service from the
 * first twelve columns of s.*, including the character maps that PersistService flattened to text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlServerCe;
using System.Data.SqlTypes;
using System.Data;

namespace valrelio.core.persist
{
    public class DBService
    {

        /// <summary>
        /// Metodo per la verifica di esistenza di un servizio
        /// </summary>
        /// <param name="name">Il nome del servizio</param>
        /// <returns>true se esiste, false se non esiste</returns>
        public static bool ExistsService(string name)
        {
            // Any count above zero means the name is already taken.
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "SELECT COUNT(*) " +
                                  "FROM Service " +
                                  "WHERE name = @name";
                cmd.Parameters.Add("@name", name);

                int num = Convert.ToInt32(cmd.ExecuteScalar());

                cmd.Dispose();

                return num > 0;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Metodo per il salvataggio di un servizio su DB
        /// </summary>
        /// <param name="s">Il servizio da salvare</param>
        public static void PersistService(ref Service s)
        {
            // Inserts the Service row, reads its identity back into s.Id, then inserts the
            // matching ServiceStat row. All three statements reuse one command object, with its
            // parameters cleared in between.
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "INSERT INTO Service (" +
                                        "name, " +
                                        "url, " +
                                        "needs, " +
                                        "maxRecipiens, " +
                                        "maxChars, " +
                                        "type, " +
                                        "maxMessages, " +
                                        "mmType, " +
                                        "charsToReplace, " +
                                        "charsToCount, " +
                                        "welcome) " +
                                    "VALUES (" +
                                        "@name, @url, @needs, @mr, @mc, @type, @mm, @mmt, @ctr, @ctc, @wcm)";

                cmd.Parameters.Add("@name", s.Name);
                cmd.Parameters.Add("@url", s.Url);
                // Needs, Type and MMMode are stored as their enum values, and newService reads
                // them back with casts.
                cmd.Parameters.Add("@needs", s.Needs);

                cmd.Parameters.Add("@mr", s.MaxRecipiens);
                cmd.Parameters.Add("@mc", s.MaxChars);
                cmd.Parameters.Add("@type", s.Type);
                cmd.Parameters.Add("@mm", s.MaxMessages);
                cmd.Parameters.Add("@mmt", s.MMMode);
                // Maps are flattened to key=value pairs joined by '|', so à→a' and è→e' become
                // "à=a'|è=e'". newService splits on '|' and then '=' to rebuild them. An empty map
                // is stored as an empty string, which newService reads as no entries.
                if (s.CharsToReplace.Count > 0)
                {
                    StringBuilder ctr = new StringBuilder();
                    Dictionary<char, string>.Enumerator e = s.CharsToReplace.GetEnumerator();
                    // first starts false and means no entry has been written yet, so the separator
                    // goes before every entry except the first.
                    bool first = false;
                    while (e.MoveNext())
                    {
                        if (!first)
                        {
                            first = true;
                        }
                        else
                        {
                            ctr.Append("|");
                        }
                        ctr.Append(e.Current.Key + "=" + e.Current.Value);
                    }
                    cmd.Parameters.Add("@ctr", ctr.ToString());
                }
                else
                {
                    cmd.Parameters.Add("@ctr", "");
                }
                if (s.CharsToRecount.Count > 0)
                {
                    StringBuilder ctc = new StringBuilder();
                    Dictionary<char, int>.Enumerator e = s.CharsToRecount.GetEnumerator();
                    bool first = false;
                    while (e.MoveNext())
                    {
                        if (!first)
                        {
                            first = true;
                        }
                        else
                        {
                            ctc.Append("|");
                        }
                        ctc.Append(e.Current.Key + "=" + e.Current.Value);
                    }
                    cmd.Parameters.Add("@ctc", ctc.ToString());
                }
                else
                {
                    cmd.Parameters.Add("@ctc", "");
                }
                
                // A null Welcome is stored as an empty string.
                cmd.Parameters.Add("@wcm", (s.Welcome != null ? s.Welcome : ""));
                cmd.ExecuteNonQuery();
                // Clearing the parameters lets the identity query and the stat insert start with
                // only their own.
                cmd.Parameters.Clear();

                // @@IDENTITY returns the last identity value created on this connection, which
                // here is the id of the row just inserted.
                cmd.CommandText = "SELECT @@IDENTITY FROM Service";
                s.Id = Convert.ToInt32(cmd.ExecuteScalar());

                //salviamo anche le statistiche iniziali
                cmd.CommandText = "INSERT INTO ServiceStat (" +
                                        "idService, " +
                                        "date," +
                                        "mexSent) " +
                                  "VALUES (@id, @date, @mexSent)";
                // Each service gets one statistics row at creation, dated now with 0 sent. Both
                // list methods join on this row, so a service without it is not listed.
                cmd.Parameters.Add("@id", s.Id);
                cmd.Parameters.Add("@date", DateTime.Now);
                cmd.Parameters.Add("@mexSent", "0");
                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Metodo privato per il recupero dei dati principali del servizio
        /// </summary>
        /// <returns>Un dictionary con chiave l'id del servizio e valore il servizio</returns>
        private static Dictionary<int, Service> GetServiceManifests()
        {
            // The inner join with ServiceStat returns only services that have a stat row. s.*
            // fills ordinals 0 to 11 for newService, so date and mexSent sit at 12 and 13. A
            // service with two stat rows would make Add throw on its repeated id.
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "SELECT s.*, ss.date, ss.mexSent " +
                                  "FROM " +
                                        "Service s " +
                                            "INNER JOIN " +
                                        "ServiceStat ss ON s.id = ss.idService";
                SqlCeDataReader r = cmd.ExecuteReader();

                Dictionary<int, Service> ris = new Dictionary<int, Service>();
                while (r.Read())
                {
                    Service s = newService(r);
                    s.Stat = new Service.ServiceStat();
                    s.Stat.Date = r.GetDateTime(12);
                    s.Stat.Sent = r.GetInt32(13);

                    ris.Add((int)s.Id, s);
                }
                r.Close();
                cmd.Dispose();
                return ris;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Creazione nuovo servizio con parametri letti da un datareader
        /// </summary>
        /// <param name="dr">Il datareader</param>
        /// <returns>Il servizio</returns>
        private static Service newService(SqlCeDataReader dr)
        {
            // Reads columns by position in this order: id, name, url, needs, maxRecipiens,
            // maxChars, type, maxMessages, mmType, charsToReplace, charsToCount, welcome. Every
            // query that calls it must start with s.* in that layout.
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
                
                // ctr.Value throws on a null column; PersistService writes an empty string, never
                // null. Text like "à=a'|è=e'" splits into "à=a'" and "è=e'", giving à→a' and è→e'.
                // Empty text leaves the map as the Service had it.
                SqlString ctr = dr.GetSqlString(9);
                if (ctr.Value.Length > 0)
                {
                    s.CharsToReplace = new Dictionary<char, string>();
                    string[] arr = ctr.ToString().Split('|');
                    foreach (string a in arr)
                    {
                        string[] b = a.Split('=');
                        s.CharsToReplace.Add(b[0].ToCharArray()[0], b[1]);
                    }
                }
                SqlString ctc = dr.GetSqlString(10);
                if (ctc.Value.Length > 0)
                {
                    s.CharsToRecount = new Dictionary<char, int>();
                    string[] arr = ctc.ToString().Split('|');
                    foreach (string a in arr)
                    {
                        string[] b = a.Split('=');
                        // Counts are parsed back with Convert.ToInt32, so "x=2|y=3" gives x→2 and
                        // y→3.
                        s.CharsToRecount.Add(b[0].ToCharArray()[0], Convert.ToInt32(b[1]));
                    }
                }

                s.Welcome = dr.GetSqlString(11);

                return s;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Recupero delle configurazioni dei singoli servizi
        /// </summary>
        /// <returns>Un dictionary con chiave l'id del servizio e valore il servizio</returns>
        private static Dictionary<int, Service.ServiceConfig> GetServiceConfigs()
        {
            // Columns are read by position: 0 is idService, 1 username, 2 password, 3 nickname.
            // Null columns come back as SqlString.Null.
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "SELECT * FROM ServiceConfig";
                SqlCeDataReader r = cmd.ExecuteReader();

                Dictionary<int, Service.ServiceConfig> ris = new Dictionary<int, Service.ServiceConfig>();
                while (r.Read())
                {
                    Service.ServiceConfig sc = new Service.ServiceConfig();
                    sc.Username = r.GetSqlString(1);
                    sc.Password = r.GetSqlString(2);
                    sc.Nickname = r.GetSqlString(3);

                    ris.Add(r.GetInt32(0), sc);
                }
                r.Close();
                cmd.Dispose();

                return ris;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Metodo per il recupero dei servizi
        /// </summary>
        /// <returns>I servizi</returns>
        public static Service[] GetServices()
        {
            // Runs two queries, one for services with stats and one for all configs, and merges
            // them by id. A service with no config row keeps whatever Config newService left on
            // it.
            try
            {
                Dictionary<int, Service> man = GetServiceManifests();
                Dictionary<int, Service.ServiceConfig> conf = GetServiceConfigs();
                //merge delle configurazioni
                foreach (int id in man.Keys)
                {
                    if (conf.ContainsKey(id))
                    {
                        man[id].Config = conf[id];
                    }
                }

                // The array follows the dictionary's enumeration order; no ORDER BY is applied.
                Service[] ris = new Service[man.Count];
                man.Values.CopyTo(ris, 0);

                return ris;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Salvataggio della configurazione di un servizio
        /// </summary>
        /// <param name="s">Il servizio</param>
        public static void PersistServiceConfig(Service s)
        {
            // The COUNT decides between INSERT and UPDATE. The @id parameter added here is reused
            // by the statement built next.
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();
                //verifico se sto inserendo o aggiornando
                cmd.CommandText = "SELECT COUNT(*) FROM ServiceConfig WHERE idService = @id";
                cmd.Parameters.Add("@id", s.Id);
                int count = (int)cmd.ExecuteScalar();

                StringBuilder sql = new StringBuilder();
                //inserimento
                if (count == 0)
                {
                    // Only flagged fields are named. With username and password set, this builds
                    // INSERT INTO ServiceConfig (idService,username,password) VALUES
                    // (@id,@username,@password).
                    sql.Append("INSERT INTO ServiceConfig (idService");
                    StringBuilder valuesPart = new StringBuilder();
                    if (s.NeedsUsername)
                    {
                        sql.Append(",username");
                        valuesPart.Append(",@username");
                    }
                    if (s.NeedsNickname)
                    {
                        sql.Append(",nickname");
                        valuesPart.Append(",@nickname");
                    }
                    if (s.NeedsPassword)
                    {
                        sql.Append(",password");
                        valuesPart.Append(",@password");
                    }
                    sql.Append(") VALUES (@id");
                    sql.Append(valuesPart.ToString());
                    sql.Append(")");
                }
                else//aggiornamento
                {
                    // With nickname and password set, this builds UPDATE ServiceConfig SET
                    // nickname = @nickname,password = @password WHERE idService = @id.
                    sql.Append("UPDATE ServiceConfig SET ");
                    if (s.NeedsUsername) { sql.Append("username = @username"); }
                    // The commas are placed by hand according to which earlier flags are set. If
                    // all three flags are false, the row is set to what it holds.
                    if (!(s.NeedsUsername || s.NeedsNickname || s.NeedsPassword)) { sql.Append("idService = @id"); }
                    if (s.NeedsNickname) { sql.Append((s.NeedsUsername ? "," : "")
                        + "nickname = @nickname"); }
                    if (s.NeedsPassword) { sql.Append((s.NeedsUsername || s.NeedsNickname ? "," : "")
                        + "password = @password"); }
                    sql.Append(" WHERE idService = @id");
                    
                }
                cmd.CommandText = sql.ToString();
                // Parameters are added under the same three flags that built the SQL, so each
                // placeholder gets exactly one value. On update, unflagged fields keep their
                // stored value.
                if (s.NeedsUsername)
                {
                    cmd.Parameters.Add("@username", s.Config.Username);
                }
                if (s.NeedsNickname)
                {
                    cmd.Parameters.Add("@nickname", s.Config.Nickname);
                }
                if (s.NeedsPassword)
                {
                    cmd.Parameters.Add("@password", s.Config.Password);
                }
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Metodo per la cancellazione di un servizio
        /// </summary>
        /// <param name="s">Il servizio</param>
        public static void DeleteService(Service s)
        {
            try
            {
                SqlCeCommand cmd = DB.Instance.NewCommand();

                // One @id parameter serves all three deletes. They run child tables first:
                // ServiceConfig only when s.Config is set, then ServiceStat, then Service, so no
                // row is left pointing at a removed service.
                cmd.Parameters.Add("@id", s.Id);

                if (s.Config != null)
                {
                    cmd.CommandText = "DELETE FROM ServiceConfig WHERE idService = @id";
                    cmd.ExecuteNonQuery();
                }
                cmd.CommandText = "DELETE FROM ServiceStat WHERE idService = @id";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "DELETE FROM Service WHERE id = @id";
                cmd.ExecuteNonQuery();

                cmd.Dispose();
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Metodo per il recupero dei servizi utilizzabili
        /// </summary>
        /// <returns>I servizi</returns>
        public static Service[] GetUsableServices()
        {
            try
            {
                // Usable means having both a ServiceConfig and a ServiceStat row; the inner joins
                // drop any service missing either one. After s.* at 0 to 11 come username 12,
                // password 13, nickname 14, date 15 and mexSent 16.
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "SELECT s.*,sc.username,sc.password,sc.nickname,ss.date,ss.mexSent " +
                                  "FROM Service s " +
                                      "INNER JOIN ServiceConfig sc ON s.id = sc.idService " +
                                      "INNER JOIN ServiceStat ss ON s.id = ss.idService";
                SqlCeDataReader r = cmd.ExecuteReader();

                LinkedList<Service> ls = new LinkedList<Service>();
                while (r.Read())
                {
                    Service s = newService(r);
                    s.Config = new Service.ServiceConfig();
                    s.Config.Username = r.GetSqlString(12);
                    s.Config.Password = r.GetSqlString(13);
                    s.Config.Nickname = r.GetSqlString(14);
                    s.Stat = new Service.ServiceStat();
                    s.Stat.Date = r.GetDateTime(15);
                    s.Stat.Sent = r.GetInt32(16);

                    ls.AddLast(s);
                }
                // The reader is closed, so it does not stay open on the shared connection.
                r.Close();
                cmd.Dispose();
                // The LinkedList carries the reader's row order into the array.
                Service[] ris = new Service[ls.Count];
                ls.CopyTo(ris, 0);
                return ris;
            }
            catch (SqlCeException e)
            {
                throw new DBException(e);
            }
        }

        /// <summary>
        /// Metodo per l'aggiornamento delle statistiche del servizio
        /// </summary>
        /// <param name="s">Il servizio</param>
        public static void UpdateServiceStat(Service s)
        {
            try
            {
                // Overwrites the stat row of s with the date and count in s.Stat, so s.Stat must
                // be set, as both list methods do. If no row matches, nothing changes and no error
                // is raised.
                SqlCeCommand cmd = DB.Instance.NewCommand();
                cmd.CommandText = "UPDATE ServiceStat " +
                                  "SET date = @date, mexSent = @ms " +
                                  "WHERE idService = @id";

                cmd.Parameters.Add("@date", s.Stat.Date);
                cmd.Parameters.Add("@ms", s.Stat.Sent);
                cmd.Parameters.Add("@id", s.Id);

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
