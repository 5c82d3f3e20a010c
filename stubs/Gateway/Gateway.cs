// Stand-in for the SMS/e-mail gateways and the services catalog that LanleTo talks to, none of
// which can be had here (see shared PROTOCOL.md). It serves the services of its settings file
// (gateway.xml) on this machine, answers each request from what the request carries, appends
// each delivered message to an outbox file and keeps an image-code request under its cookie.
// Usage: mono Gateway.exe [port] [settings file] [outbox file]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace LanleTo.Stubs
{
    public class Gateway
    {
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        readonly int port;
        readonly XmlDocument settings = new XmlDocument();
        readonly string outbox;
        readonly Dictionary<string, Dictionary<string, string>> pending = new Dictionary<string, Dictionary<string, string>>();
        readonly Random random = new Random();

        public Gateway(int port, string settingsFile, string outbox)
        {
            this.port = port;
            this.outbox = outbox;
            settings.Load(settingsFile);
        }

        public static void Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            int port = args.Length > 0 ? int.Parse(args[0]) : 8642;
            Gateway g = new Gateway(port, args.Length > 1 ? args[1] : Path.Combine(dir, "gateway.xml"),
                args.Length > 2 ? args[2] : "outbox.txt");
            g.Run();
        }

        public void Run()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            Console.WriteLine("Gateway stand-in on port " + port + ", outbox " + Path.GetFullPath(outbox));
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try { Answer(ctx); }
                catch (Exception e) { Console.WriteLine(e); }
                ctx.Response.Close();
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/');
            if (path == "srvscatalog.xml")
            {
                Write(ctx, "text/xml", Catalog());
                return;
            }
            XmlElement service = (XmlElement)settings.SelectSingleNode("/gateway/service[@id='" + path.Replace("'", "") + "']");
            if (service == null)
            {
                ctx.Response.StatusCode = 404;
                return;
            }
            if (ctx.Request.HttpMethod == "GET")
            {
                Write(ctx, "text/xml", "<res><config>" + service.InnerXml + "</config></res>");
                return;
            }
            string body = new StreamReader(ctx.Request.InputStream, Encoding.ASCII).ReadToEnd();
            Dictionary<string, string> form = ParseForm(body);
            if (form.ContainsKey("ic"))
            {
                string cookie = ctx.Request.Headers["Cookie"] ?? "";
                Dictionary<string, string> first;
                if (!pending.TryGetValue(cookie, out first) || first["code"] != form["ic"])
                {
                    Write(ctx, "text/xml", Response(1, "Wrong image code", -1, false));
                    return;
                }
                pending.Remove(cookie);
                form = first;
            }
            else
            {
                string error = Check(service, form);
                if (error != null)
                {
                    Write(ctx, "text/xml", error);
                    return;
                }
                if (service.GetAttribute("imagecode") == "1")
                {
                    string code = random.Next(1000, 10000).ToString();
                    string cookie = "ic=" + random.Next().ToString("x8");
                    form["code"] = code;
                    pending[cookie] = form;
                    ctx.Response.Headers.Add("Set-Cookie", cookie);
                    ctx.Response.ContentType = "image/png";
                    byte[] png = CodeImage(code);
                    ctx.Response.OutputStream.Write(png, 0, png.Length);
                    return;
                }
            }
            Write(ctx, "text/xml", Deliver(service, form));
        }

        string Catalog()
        {
            StringBuilder sb = new StringBuilder("<services>");
            foreach (XmlElement s in settings.SelectNodes("/gateway/service"))
            {
                sb.AppendFormat("<service name=\"{0}\" url=\"http://127.0.0.1:{1}/{2}\">", s.GetAttribute("name"), port, s.GetAttribute("id"));
                foreach (string tag in s.GetAttribute("tags").Split('|'))
                    sb.Append("<tag>" + tag + "</tag>");
                sb.Append("</service>");
            }
            return sb.Append("</services>").ToString();
        }

        /// <summary>Splits the form and decodes each %XX as one Latin-1 byte.</summary>
        static Dictionary<string, string> ParseForm(string body)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                form[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }
            return form;
        }

        static string Decode(string s)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '%' && i + 2 < s.Length)
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    bytes.Add((byte)s[i]);
            }
            return Latin1.GetString(bytes.ToArray());
        }

        string Setting(XmlElement service, string name)
        {
            XmlNode n = service.SelectSingleNode(name);
            return n == null ? "" : n.InnerText;
        }

        /// <summary>The LOGIN_ERROR or DATA_ERROR answer a request earns, or null.</summary>
        string Check(XmlElement service, Dictionary<string, string> form)
        {
            if ((Setting(service, "nu") == "1" && Value(form, "user") != service.GetAttribute("user"))
                || (Setting(service, "np") == "1" && Value(form, "pass") != service.GetAttribute("pass")))
                return Response(2, "Wrong username or password", -1, false);
            string[] rcpts = Value(form, "rcpt").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (rcpts.Length == 0 || rcpts.Length > int.Parse(Setting(service, "mr")))
                return Response(1, "From 1 to " + Setting(service, "mr") + " recipients", -1, false);
            string type = Setting(service, "in");
            foreach (string r in rcpts)
            {
                bool phone = Regex.IsMatch(r, @"^\+?[0-9]{3,20}$");
                bool email = Regex.IsMatch(r, @"^[^@\s]+@[^@\s]+\.[A-Za-z]{2,}$");
                if (!(type == "0" ? email : type == "1" ? phone : phone || email))
                    return Response(1, "Not a valid recipient: " + r, -1, false);
            }
            if (Weight(service, Value(form, "text")) > int.Parse(Setting(service, "mc")))
                return Response(1, "The text is longer than " + Setting(service, "mc") + " characters", -1, false);
            if (Left(service, Account(form)) <= 0)
                return Response(1, "No messages left", 0, Setting(service, "mmm").Length > 0);
            return null;
        }

        static string Value(Dictionary<string, string> form, string key)
        {
            string v;
            return form.TryGetValue(key, out v) ? v : "";
        }

        int Weight(XmlElement service, string text)
        {
            string[] chars = Setting(service, "cm").Split('|');
            string[] weights = Setting(service, "cf").Split('|');
            int count = 0;
            foreach (char c in text)
            {
                int w = 1;
                for (int i = 0; i < chars.Length && i < weights.Length; i++)
                    if (chars[i].Length > 0 && chars[i][0] == c)
                        w = int.Parse(weights[i]);
                count += w;
            }
            return count;
        }

        static string Account(Dictionary<string, string> form)
        {
            return Value(form, "user").Length > 0 ? Value(form, "user") : Value(form, "nick");
        }

        /// <summary>Messages the account may still send today (mm) or this month (mmm), from the outbox.</summary>
        int Left(XmlElement service, string account)
        {
            bool monthly = Setting(service, "mmm").Length > 0;
            int max = int.Parse(monthly ? Setting(service, "mmm") : Setting(service, "mm"));
            string period = DateTime.Now.ToString(monthly ? "yyyy-MM" : "yyyy-MM-dd");
            int used = 0;
            if (File.Exists(outbox))
                foreach (string line in File.ReadAllLines(outbox))
                {
                    string[] f = line.Split('\t');
                    if (f.Length > 3 && f[0].StartsWith(period) && f[1] == service.GetAttribute("id") && f[2] == account)
                        used++;
                }
            return max - used;
        }

        string Deliver(XmlElement service, Dictionary<string, string> form)
        {
            string account = Account(form);
            string text = Value(form, "text").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", " ");
            File.AppendAllText(outbox, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\t" + service.GetAttribute("id")
                + "\t" + account + "\t" + Value(form, "rcpt") + "\t" + text + Environment.NewLine, new UTF8Encoding(false));
            int recipients = Value(form, "rcpt").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Length;
            return Response(0, "Message delivered to " + recipients + " recipient(s)", Left(service, account), Setting(service, "mmm").Length > 0);
        }

        static string Response(int num, string txt, int left, bool monthly)
        {
            string srm = left < 0 ? "" : string.Format("<{0}>{1}</{0}>", monthly ? "srmm" : "srm", left);
            return "<res><num>" + num + "</num><txt>" + System.Security.SecurityElement.Escape(txt) + "</txt>" + srm + "</res>";
        }

        static byte[] CodeImage(string code)
        {
            using (Bitmap bmp = new Bitmap(60, 20))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font f = new Font(FontFamily.GenericSansSerif, 10))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(code, f, Brushes.Black, 4, 2);
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        static void Write(HttpListenerContext ctx, string type, string text)
        {
            byte[] b = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = type;
            ctx.Response.OutputStream.Write(b, 0, b.Length);
        }
    }
}
