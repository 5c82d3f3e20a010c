/*
 * Application-level operations on services and settings, mostly passing straight through to
 * DBService, DBMessage and DBConfig. CreateService refuses a name already stored, then LoadConfig
 * fetches the service's configuration over HTTP and fills the new Service from the returned XML.
 * CreateService itself does not store the result; PersistService does that. Settings live in
 * DBConfig as strings under fixed keys and are parsed back by the getters, each with its own
 * default when the key is missing or empty. SetLanguage switches the UI culture, the text
 * converter and the reducer together and records the choice.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LanleTo.Core.Data;
using System.Net;
using System.Xml;
using System.Data.SqlTypes;
using LanleTo.Core.Persistence;
using LanleTo.Core.Localization;

namespace LanleTo.Core
{
    public class ServiceLogic
    {
        /// <summary>
        /// Throws a plain Exception whose text comes from the localized resource, falling back to
        /// the English text if the lookup throws.
        /// </summary>
        public static Service CreateService(string name, string url)
        {
            if (DBService.ExistsService(name))
            {
                string error = "A service with the same name already exists";
                try { error = ResourceManager.Instance.GetString("ServiceLogic_srvexists"); }
                catch { }
                throw new Exception(error);
            }
            Service result = new Service();
            result.Name = name;
            result.Url = url;
            LoadConfig(ref result);
            return result;
        }

        public static void SaveMessage(int IDService, ref Message mex)
        { 
            DBMessage.AddMessage(IDService, ref mex);
        }

        public static void SetSavingLastMessageEnabled(bool value)
        {
            // Convert.ToString(bool) stores 'True' or 'False', which Convert.ToBoolean in the
            // getter reads back.
            DBConfig.set("lastMessageSaving", Convert.ToString(value));
        }

        public static bool GetSavingLastMessageEnabled()
        {
            string value = DBConfig.get("lastMessageSaving");
            // A missing or empty value means disabled; any other text that is not a boolean makes
            // Convert.ToBoolean throw FormatException.
            if (value == null || value == String.Empty)
                return false;
            else
                return Convert.ToBoolean(value);    
        }

        /* 
         * <0 --> no saving
         *  0 --> forever
         *  >0 --> max messages
        */
        public static int GetSavingMessagesEnabled()
        {
            // Missing or empty yields -1, which the rule above reads as no saving.
            string value = DBConfig.get("messageSaving");
            if (value == null || value == String.Empty)
                return -1;
            else
                return Convert.ToInt32(value);
        }

        public static int GetSavingPolicy()
        { 
            string value = DBConfig.get("savingPolicy");
            // Defaults to 1 when unset; a stored number is returned as is, with no range check.
            if (value == null || value == String.Empty)
                return 1;
            else
                return Convert.ToInt32(value);
        }

        public static void SetSavingMessagesEnabled(int savingMessages)
        {
            DBConfig.set("messageSaving", Convert.ToString(savingMessages));
        }

        public static void SetSavingPolicy(int savingPolicy)
        {
            DBConfig.set("savingPolicy", Convert.ToString(savingPolicy));
        }

        public static void PersistService(ref Service s)
        {
            DBService.PersistService(ref s);
        }

        private static void LoadConfig(ref Service s)
        {
            try
            {
                /* Charsets stuff */
                LinkedList<char> xc = new LinkedList<char>();
                LinkedList<string> sc = new LinkedList<string>();

                /* GSM7 stuff */
                LinkedList<char> cm = new LinkedList<char>();
                LinkedList<int> cf = new LinkedList<int>();            
                
                HttpWebRequest req;
                HttpWebResponse res;

                /* read service's config xml */
                req = (HttpWebRequest)WebRequest.Create(s.Url + "?" + Constants.PARAM_CONFIG + "&" + Constants.PARAM_SPV);
                req.KeepAlive = false;
                req.Method = "GET";

                res = (HttpWebResponse)req.GetResponse();

                XmlReader reader = XmlReader.Create(res.GetResponseStream());
                XmlDocument document = new XmlDocument();
                // Only the first node of the response is read; a 'res' wrapper is stepped into so
                // the same tag loop serves both response shapes.
                XmlNode node = document.ReadNode(reader);
                /* iterate in <responsetext> if in version 2 */
                if (node.Name == "res")
                    node = node.FirstChild;
                // Each child is matched by its short tag name and unknown tags are ignored. A
                // repeated tag keeps its last value, so if both 'mm' and 'mmm' appear, the later
                // one sets both the count and the mode.
                foreach (XmlNode c in node.ChildNodes)
                {
                    switch (c.Name)
                    {
                        case "t":   /* welcome */
                            s.Welcome = c.InnerText;
                            break;
                        // Flag tags count as true only for the value 1; any other integer means
                        // false, and non-numeric text throws FormatException.
                        case "nu":  /* needsusername */
                            int needsuser = Convert.ToInt32(c.InnerText);
                            s.NeedsUsername = needsuser == 1;
                            break;
                        case "np":
                            int needspass = Convert.ToInt32(c.InnerText); /* needspassword */
                            s.NeedsPassword = needspass == 1;
                            break;
                        case "nn":  /* needsnickname */
                            int needsnick = Convert.ToInt32(c.InnerText);
                            s.NeedsNickname = needsnick == 1;
                            break;
                        case "mr":  /* maxrecipiens */
                            s.MaxRecipiens = Convert.ToInt32(c.InnerText);
                            break;
                        case "mc":  /* maxchars */
                            s.MaxChars = Convert.ToInt32(c.InnerText);
                            break;
                        case "in":  /* internal type */
                            // The integer is cast straight to the enum; C# accepts values that
                            // match no named member.
                            s.Type = (Service.ServiceType)Convert.ToInt32(c.InnerText);
                            break;
                        case "mm":  /* maxmessages */
                            s.MaxMessages = Convert.ToInt32(c.InnerText);
                            s.MMMode = Service.MaxMessagesMode.DAILY;
                            break;
                        case "mmm": /* max messags - monthly mode */
                            s.MaxMessages = Convert.ToInt32(c.InnerText);
                            s.MMMode = Service.MaxMessagesMode.MONTHLY;
                            break;
                        /* charsests stuff */
                        case "xc":                            
                            // Lists are '|'-separated, and for 'xc' and 'cm' only the first
                            // character of each item is kept. An empty item, as in 'a||b', throws
                            // IndexOutOfRangeException.
                            string[] xchars = c.InnerText.Split('|');
                            foreach (string xchar in xchars)
                                xc.AddLast(xchar.ToCharArray()[0]);
                            break;
                        case "sc":
                            string[] schars = c.InnerText.Split('|');
                            foreach (string schar in schars)
                                sc.AddLast(schar);
                            break;

                        /* gsm7 stuff */
                        case "cm":
                            string[] cmones = c.InnerText.Split('|');
                            foreach (string cmone in cmones)
                                cm.AddLast(cmone.ToCharArray()[0]);
                            break;
                        case "cf":
                            string[] cfours = c.InnerText.Split('|');
                            foreach (string cfour in cfours)
                                cf.AddLast(Convert.ToInt32(cfour));
                            break;
                    }
                }
                reader.Close();
                res.Close();

                /* let us fill the charset dictionary */
                if (xc.Count > 0 && xc.Count == sc.Count)
                {
                    LinkedList<char>.Enumerator xce = xc.GetEnumerator();
                    LinkedList<string>.Enumerator sce = sc.GetEnumerator();
                    while (xce.MoveNext() && sce.MoveNext())
                        s.CharsToReplace.Add(xce.Current, sce.Current);
                }
                /* Incorrect charset response */
                else if (xc.Count != sc.Count)
                {
                    string error = "The Service response is incorrect";
                    try { error = ResourceManager.Instance.GetString("ServiceLogic_badsrvres"); }
                    catch { }
                    throw new XmlException(error);
                }

                /* do the same for GSM7 support */
                if (cm.Count > 0 && cm.Count == cf.Count)
                {
                    LinkedList<char>.Enumerator cme = cm.GetEnumerator();
                    LinkedList<int>.Enumerator cfe = cf.GetEnumerator();
                    while (cme.MoveNext() && cfe.MoveNext())
                        s.CharsToRecount.Add(cme.Current, cfe.Current);
                }
                else if (cm.Count != cf.Count)
                {
                    string error = "The Service response is incorrect. Maybe the service is incompatible";
                    try { error = ResourceManager.Instance.GetString("ServiceLogic_badsrvres"); }
                    catch { }
                    throw new XmlException(error);
                }

            }
            catch (DBException ex) { throw ex; }
            catch (XmlException)
            {
                string error = "The Service response is incorrect. Maybe the service is incompatible";
                try { error = ResourceManager.Instance.GetString("ServiceLogic_badsrvres"); }
                catch { }
                throw new Exception(error);
            }
            /* error connectig to the service */
            catch (Exception)
            {
                string error = "Cannot connect to the service. Maybe the internet connection is absent.";
                try { error = ResourceManager.Instance.GetString("ServiceLogic_loadex1"); }
                catch { }
                throw new ConnectException(error);
            }       
        }

        /// <summary>
        /// Creates Config on first use, then keeps each credential only if the service needs it.
        /// Otherwise it writes SqlString.Null, dropping the passed value, before persisting the
        /// whole config.
        /// </summary>
        public static void SaveServiceConfig(Service s, string username, string nickname, string password)
        {
            if (s.Config == null)
                s.Config = new Service.ServiceConfig();
            s.Config.Username = (s.NeedsUsername) ? new SqlString(username) : SqlString.Null;
            s.Config.Password = (s.NeedsPassword) ? new SqlString(password) : SqlString.Null;
            s.Config.Nickname = (s.NeedsNickname) ? new SqlString(nickname) : SqlString.Null;
            DBService.PersistServiceConfig(s);   
        }

        /// <summary>
        /// Needs s.Id to hold a value, because s.Id.Value is read for the message lookup.
        /// </summary>
        public static void DeleteService(Service s)
        {
            // DBService deletes the recipients of s.Messages, which the lists do not fill.
            s.Messages = DBMessage.GetMessages(s.Id.Value);
            DBService.DeleteService(s);
        }

        /// <summary>
        /// Updates the resource culture and the Converter and Reducer singletons' commands
        /// together, so UI text and text processing switch at once. The choice is then stored in
        /// DBConfig under 'lang'.
        /// </summary>
        public static void SetLanguage(Language l)
        {
            ResourceManager.Instance.Culture = l.CultureInfo;
            Localization.Reducer.Converter.Instance.cmd = l.Converter;
            Localization.Reducer.Reducer.Instance.cmd = l.Reducer;
            DBConfig.set("lang", l.LangCode);    
        }

        /// <summary>
        /// Records message as the service's last sent message; it needs service.Id to hold a value.
        /// </summary>
        internal static void SaveLastMessage(Service service, ref Message message)
        {
            DBMessage.SetLastMessageSent(service.Id.Value, ref message);
        }
    }
}
