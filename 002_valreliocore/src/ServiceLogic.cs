/*
 * Builds SMS gateway service descriptions from a remote XML configuration, stores the user's login
 * fields for them, and sends messages through them as form-encoded POSTs. CreateService checks the
 * name against the database, then LoadConfig fetches and parses the gateway's settings into the
 * Service; storing it is a separate call to PersistService. Send builds the request body with
 * FormatText, reports progress to the ISendForm, and turns the reply into a ServerResponse: either
 * a verification image with cookies, or a code, text and remaining count. The image's cookies and
 * a typed code go back through the longer Send overload, and non-database failures surface as
 * ConnectException.
 */
using System;
using System.Xml;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Data.SqlTypes;
using valrelio.core.persist;

namespace valrelio.core
{
    public class ServiceLogic
    {

        /// <summary>
        /// Metodo per la creazione di un nuovo servizio
        /// </summary>
        /// <param name="name">Nome del servizio</param>
        /// <param name="url">Url del servizio</param>
        /// <returns>Il nuovo servizio istanziato</returns>
        public static Service CreateService(string name, string url)
        {
            //verifico che non esista gia'
            if (DBService.ExistsService(name))
            {
                // Names are compared with = in ExistsService, so "%" or "_" in a name match only
                // themselves.
                throw new Exception("Esiste gia' un servizio con questo nome");
            }

            // The Service exists only in memory here. Nothing is written until PersistService,
            // which also assigns its Id.
            Service s = new Service();
            s.Name = name;
            s.Url = url;

            // LoadConfig fills the limits, flags and character maps from the gateway. If the URL
            // cannot be reached or answers badly, CreateService throws a ConnectException and
            // returns nothing.
            LoadConfig(ref s);

            return s;
        }

        /// <summary>
        /// Metodo per la persistenza di un servizio
        /// </summary>
        /// <param name="s">Il servizio</param>
        public static void PersistService(ref Service s)
        {
            // DBService.PersistService inserts the Service row and a ServiceStat row with zero
            // messages sent. It then writes the new Id back into s.
            DBService.PersistService(ref s);
        }

        /// <summary>
        /// Metodo privato per il caricamento del file di configurazione del servizio
        /// </summary>
        /// <param name="s">Il servizio</param>
        private static void LoadConfig(ref Service s)
        {
            // Any failure below, including parse errors and the pairing checks, leaves this method
            // as a ConnectException wrapping the original exception.
            try
            {
                // These lists collect the pipe-separated values of xc, sc, cm and cf. The two
                // halves of each pair arrive in separate elements, so they are joined by position
                // only after the whole document has been read.
                LinkedList<char> charsToReplace = new LinkedList<char>();
                LinkedList<string> newCharsToReplace = new LinkedList<string>();
                LinkedList<char> charsToCount = new LinkedList<char>();
                LinkedList<int> newCharsToCount = new LinkedList<int>();
                //richiedo il file di configurazione al server
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(s.Url + "?" + Constants.PARAM_CONFIG + "&" + Constants.PARAM_SPV);
                // The configuration is requested with a GET whose query string carries the two
                // Constants parameters. Send, by contrast, posts to the bare URL.
                request.KeepAlive = false;
                request.Method = "GET";

                HttpWebResponse resp = (HttpWebResponse)request.GetResponse();

                //ricevo la risposta del server
                XmlReader reader = XmlReader.Create(resp.GetResponseStream());
                XmlDocument doc = new XmlDocument();

                // ReadNode returns the first node of the stream. When that node is a res wrapper,
                // its first child is the element whose children hold the settings.
                XmlNode node = doc.ReadNode(reader);

                if (node.Name == "res")
                    node = node.FirstChild;

                foreach (XmlNode child in node.ChildNodes)
                {
                    // Each known tag sets one field, and unknown tags are skipped. The flags nu,
                    // np and nn are true only for the value 1, so both 0 and 2 mean false.
                    switch (child.Name)
                    {
                        case "t": s.Welcome = child.InnerText;
                            break;
                        case "nu":
                            int nu = Convert.ToInt32(child.InnerText);
                            s.NeedsUsername = (nu == 1);
                            break;
                        case "np":
                            int np = Convert.ToInt32(child.InnerText);
                            s.NeedsPassword = (np == 1);
                            break;
                        case "nn":
                            int nn = Convert.ToInt32(child.InnerText);
                            s.NeedsNickname = (nn == 1);
                            break;
                        case "mr":
                            s.MaxRecipiens = Convert.ToInt32(child.InnerText);
                            break;
                        case "mc":
                            s.MaxChars = Convert.ToInt32(child.InnerText);
                            break;
                        case "in":
                            // The number is cast straight to ServiceType, with no range check.
                            s.Type = (Service.ServiceType)Convert.ToInt32(child.InnerText);
                            break;
                        // mm and mmm both write MaxMessages and differ only in the mode. If both
                        // elements appear, the later one wins.
                        case "mm":
                            s.MaxMessages = Convert.ToInt32(child.InnerText);
                            s.MMMode = Service.MaxMessagesMode.DAILY;
                            break;
                        case "mmm":
                            s.MaxMessages = Convert.ToInt32(child.InnerText);
                            s.MMMode = Service.MaxMessagesMode.MONTHLY;
                            break;
                        case "xc": 
                            // Only the first character of each piece is kept, so "a|bc" yields 'a'
                            // and 'b'. An empty piece makes the indexing throw.
                            string[] xcs = child.InnerText.Split('|');
                            foreach (string xc in xcs)
                                charsToReplace.AddLast(xc.ToCharArray()[0]);
                            break;
                        case "sc":
                            string[] scs = child.InnerText.Split('|');
                            foreach (string sc in scs)
                                newCharsToReplace.AddLast(sc);
                            break;
                        case "cm":
                            // cm pairs with cf the way xc pairs with sc: each counted character
                            // gets an integer that cf gives through Convert.ToInt32.
                            string[] cms = child.InnerText.Split('|');
                            foreach (string cm in cms)
                                charsToCount.AddLast(cm.ToCharArray()[0]);
                            break;
                        case "cf":
                            string[] cfs = child.InnerText.Split('|');
                            foreach (string cf in cfs)
                                newCharsToCount.AddLast(Convert.ToInt32(cf));
                            break;
                    }
                }

                reader.Close();
                resp.Close();

                //creo le associazioni
                if (charsToReplace.Count > 0 && charsToReplace.Count == newCharsToReplace.Count)
                {
                    IEnumerator<char> ch = charsToReplace.GetEnumerator();
                    IEnumerator<string> sch = newCharsToReplace.GetEnumerator();
                    while (ch.MoveNext() && sch.MoveNext())
                        s.CharsToReplace.Add(ch.Current, sch.Current);
                }
                else if (charsToReplace.Count != newCharsToReplace.Count)
                {
                    throw new Exception("Il servizio non ha risposto correttamente");
                }

                // The counting map is paired the same way: cm "x|y" with cf "2|3" stores x→2 and
                // y→3.
                if (charsToCount.Count > 0 && charsToCount.Count == newCharsToCount.Count)
                {
                    IEnumerator<char> ch = charsToCount.GetEnumerator();
                    IEnumerator<int> in_ = newCharsToCount.GetEnumerator();
                    while (ch.MoveNext() && in_.MoveNext())
                        s.CharsToRecount.Add(ch.Current, in_.Current);
                }
                else if (charsToCount.Count != newCharsToCount.Count)
                {
                    throw new Exception("Il servizio non ha risposto correttamente");
                }

            }
            catch (DBException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new ConnectException(e);
            }
        }
        /// <summary>
        /// Salvataggio configurazione servizio
        /// </summary>
        /// <param name="s">Il servizio</param>
        public static void SaveServiceConfig(Service s, string username, string nickname, string password)
        {
            // A Service read without a ServiceConfig row has no Config yet, so one is created
            // before its fields are set.
            if (s.Config == null)
            {
                s.Config = new Service.ServiceConfig();
            }
            // Only the fields the gateway asks for keep a value; the others are stored as
            // SqlString.Null. Send reads .Value only for fields whose flag is set.
            // PersistServiceConfig then chooses between insert and update.
            s.Config.Username = s.NeedsUsername ? new SqlString(username) : SqlString.Null;
            s.Config.Password = s.NeedsPassword ? new SqlString(password) : SqlString.Null;
            s.Config.Nickname = s.NeedsNickname ? new SqlString(nickname) : SqlString.Null;
            DBService.PersistServiceConfig(s);
        }

        /// <summary>
        /// Metodo per la cancellazione di un servizio
        /// </summary>
        /// <param name="s">Il servizio da cancellare</param>
        public static void DeleteService(Service s)
        {
            // Removes the config row when s.Config is set, then the statistics row, then the
            // service row.
            DBService.DeleteService(s);
        }

        /// <summary>
        /// Metodo privato per l'encoding di una porzione di testo
        /// </summary>
        /// <param name="text">Il testo da formattare</param>
        /// <returns>Il testo formattato</returns>
        private static string FormatText(string text)
        {
            // Percent-encodes the characters the gateway body treats as special, with one Replace
            // pass per character. Characters not listed pass through unchanged, and Send later
            // turns the body into ASCII bytes, so any other non-ASCII character becomes '?'.
            StringBuilder b = new StringBuilder(text);
            //la prima regola pero' deve necessariamente essere questa
            b.Replace("%", "%25"); //da fare sempre per primo
            // Because % was replaced first, the % signs added by these escapes are not encoded
            // again. "5%+1" becomes "5%25%2B1"; with % done last, the %2B would turn into %252B.
            b.Replace("+", "%2B");
            b.Replace("&", "%26");
            b.Replace("$", "%24");
            // The backslash and the slash keep their own escapes, "%5C" and "%2F".
            b.Replace("\\", "%5C");
            b.Replace("/", "%2F");
            b.Replace("=", "%3D");
            b.Replace("'", "%27");
            b.Replace(";", "%3B");
            // Accented letters get their single-byte ISO-8859-1 codes, for instance à becomes %E0,
            // not UTF-8 sequences.
            b.Replace("È", "%C8");
            b.Replace("É", "%C9");
            b.Replace("à", "%E0");
            b.Replace("á", "%E1");
            b.Replace("è", "%E8");
            b.Replace("é", "%E9");
            b.Replace("ì", "%EC");
            b.Replace("í", "%ED");
            b.Replace("ò", "%F2");
            b.Replace("ó", "%F3");
            b.Replace("ù", "%F9");
            b.Replace("#", "%23");
            b.Replace("£", "%A3");
            b.Replace("@", "%40");
            // Space becomes %20 rather than +, because + itself was already escaped above as %2B.
            b.Replace(" ", "%20");
            return b.ToString();
        }

        /// <summary>
        /// Invio di un messaggio SMS
        /// </summary>
        /// <param name="s">Il servizio</param>
        /// <param name="rec">La lista dei destinatari</param>
        /// <param name="message">Il messaggio</param>
        /// <returns>La risposta del server</returns>
        public static ServerResponse Send(
            ISendForm form, Service s, List<string> rec, string message)
        {
            // This overload is the first attempt, with no verification code and no cookies, so
            // progress runs over 4 steps.
            return Send(form, s, null, null, rec, message);
        }

        /// <summary>
        /// Invio di un messaggio SMS
        /// </summary>
        /// <param name="form">La form chiamante</param>
        /// <param name="s">Il servizio</param>
        /// <param name="verCode">Il codice di verifica</param>
        /// <param name="cookies">I cookies</param>
        /// <param name="rec">La lista dei destinatari</param>
        /// <param name="message">Il messaggio</param>
        /// <returns>La risposta del server</returns>
        public static ServerResponse Send(ISendForm form, Service s,
            string verCode, string cookies, 
            List<string> rec, string message)
        {
            // The maximum is 4 without a code and 7 with one. This method itself advances the bar
            // three times: after composing, after connecting and after sending.
            if (verCode == null)
                form.MaxProgress(4);
            else
                form.MaxProgress(7);
            try
            {
                form.UpdateStatus("Composizione richiesta");
                StringBuilder sb = new StringBuilder();
                // The body starts with the PARAM_SPV constant, followed by name=value pairs joined
                // by &, each value passed through FormatText.
                sb.Append(Constants.PARAM_SPV);

                ASCIIEncoding asciiEncoding = new ASCIIEncoding();

                // .Value throws on SqlString.Null, so Config must hold the fields that
                // SaveServiceConfig fills for each set flag.
                if (s.NeedsUsername)
                {
                    sb.Append("&user=" + FormatText(s.Config.Username.Value));
                }
                if (s.NeedsPassword)
                {
                    sb.Append("&pass=" + FormatText(s.Config.Password.Value));
                }
                if (s.NeedsNickname)
                {
                    // An empty nickname still sends the bare key "nick", with no = and no value.
                    sb.Append("&nick");
                    if (s.Config.Nickname.Value.Length != 0)
                    {
                        sb.Append("=" + FormatText(s.Config.Nickname.Value));
                    }
                }
                sb.Append("&text=" + FormatText(message));
                StringBuilder sbR = null;
                // Recipients are joined with ';' before encoding, so ["3331", "3332"] reaches the
                // body as rcpt=3331%3B3332. An empty list leaves sbR null, and the ToString below
                // then throws, ending as a ConnectException.
                foreach (string r in rec)
                { 
                    if (sbR == null)
                        sbR = new StringBuilder(r);
                    else
                        sbR.Append(";" + r);
                }

                sb.Append("&rcpt=" + FormatText(sbR.ToString()));
                sb.Append("&lang=" + FormatText(DBConfig.get("lang")));

                // The typed verification code goes into the ic field only on the second attempt,
                // the one that carries a code.
                if (verCode != null)
                {
                    sb.Append("&ic=" + FormatText(verCode));
                }

                // ContentLength must equal this byte count, which is why the body is encoded once
                // and the same array is used for both the length and the write.
                byte[] data = asciiEncoding.GetBytes(sb.ToString());

                form.NextProgress();
                form.UpdateStatus("Connessione al server");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(s.Url);
                // The cookies received with the image are sent back so the gateway can tie the
                // typed code to the same session.
                if (cookies != null)
                    request.Headers["Cookie"] = cookies;
                
                form.NextProgress();
                form.UpdateStatus("Invio richiesta");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                form.NextProgress();
                form.UpdateStatus("Ricezione risposta");
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                // An image reply asks for a verification code. It is returned as TMP_IMAGE
                // together with the Set-Cookie header, without reading any XML.
                if (response.ContentType.StartsWith("image"))
                {
                    Stream imageStream = response.GetResponseStream();
                    // A Bitmap needs its stream as long as it lives: the copy does not.
                    Bitmap read = new Bitmap(imageStream);
                    Bitmap image = new Bitmap(read);
                    read.Dispose();
                    imageStream.Close();
                    // The session cookie the gateway sets.
                    cookies = response.Headers["Set-Cookie"];
                    response.Close();
                    return new ServerResponse(image, cookies);
                }

                XmlReader reader = XmlReader.Create(response.GetResponseStream());
                XmlDocument doc = new XmlDocument();

                XmlNode node = doc.ReadNode(reader);

                // These defaults hold when elements are missing: OTHER_ERROR, empty text and -1
                // remaining. The num value is cast to ResponseType by enum order, and numbers
                // outside the enum pass the cast unchecked.
                ServerResponse.ResponseType code = ServerResponse.ResponseType.OTHER_ERROR;
                string message_ = "";
                int remains = -1;
                
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.Name == "num")
                    {
                        code = (ServerResponse.ResponseType)Convert.ToInt32(child.InnerText);
                    }
                    else if (child.Name == "txt")
                    {
                        message_ = child.InnerText;
                    }
                    else if (child.Name == "srm" || child.Name == "srmm")
                    {
                        // srm and srmm fill the same count, so if both appear, the later one wins.
                        remains = Convert.ToInt32(child.InnerText);
                    }
                }
                // A reply with neither num nor txt falls back to a fixed message, so the caller
                // still gets text to show.
                if (code == ServerResponse.ResponseType.OTHER_ERROR
                    && message_.Length == 0)
                {
                    message_ = "Risposta del server non corretta";
                }

                
                reader.Close();
                response.Close();

                return new ServerResponse(code, message_, remains);
            }
            catch (DBException dbe)
            {
                // Database errors, such as a failed read of lang, keep their DBException type. Any
                // other failure is wrapped in a ConnectException.
                throw dbe;
            }
            catch (Exception e)
            {
                throw new ConnectException(e);
            }
        }

        /// <summary>
        /// SaveConfig and the public LoadConfig overload read and write single keys of the local
        /// settings through DBConfig. This is the same store Send reads lang from.
        /// </summary>
        public static void SaveConfig(string key, string value)
        {
            DBConfig.set(key, value);
        }

        public static string LoadConfig(string key)
        {
            return DBConfig.get(key);
        }
    }
}
