using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LanleTo;
using LanleTo.Core;
using LanleTo.Core.Data;
using LanleTo.Core.Localization;
using LanleTo.Core.Persistence;
using LanleTo.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanleTo.Tests
{
    /// <summary>
    /// Sets the program up as Program.Main does, on a database beside LanleTo.exe, and runs the
    /// gateway stand-in on a free port of this machine, reached as the program's proxy.
    /// </summary>
    static class TestEnv
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>Where LanleTo.exe runs from (the runner may shadow-copy it), as DB reads it.</summary>
        public static readonly string Dir = Path.GetDirectoryName(typeof(Program).Assembly.GetModules()[0].FullyQualifiedName);
        static readonly string output = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly int Port;
        public static readonly string Outbox = Path.Combine(output, "test-outbox.txt");
        static readonly Gateway gateway;

        static TestEnv()
        {
            typeof(Program).GetField("_path", Any).SetValue(null, Dir);
            ResourceManager.Instance.CallingAssembly = typeof(Program).Assembly;

            Port = FreePort();
            // The shipped settings, plus a service whose charset pairs do not match.
            XmlDocument settings = new XmlDocument();
            settings.Load(Path.Combine(output, "gateway.xml"));
            XmlElement bad = settings.CreateElement("service");
            bad.SetAttribute("id", "bad");
            bad.InnerXml = "<nu>0</nu><np>0</np><nn>0</nn><mr>1</mr><mc>10</mc><in>1</in><mm>1</mm><xc>a|b</xc><sc>x</sc>";
            settings.DocumentElement.AppendChild(bad);
            string file = Path.Combine(output, "test-gateway.xml");
            settings.Save(file);
            File.Delete(Outbox);
            gateway = new Gateway(Port, file, Outbox);
            new Thread(gateway.Run) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
            for (int i = 0; i < 50; i++)
            {
                try { new WebClient().DownloadString(Url("srvscatalog.xml")); break; }
                catch (WebException) { Thread.Sleep(100); }
            }
        }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Answers the program's next requests, as its proxy on a free port of this machine, with
        /// the replies in turn (a string as XML, a Bitmap as a PNG), each once gate is set; then
        /// the gateway stand-in is the proxy again.
        /// </summary>
        public static void Answer(WaitHandle gate, params object[] replies)
        {
            int port = FreePort();
            HttpListener l = new HttpListener();
            l.Prefixes.Add("http://+:" + port + "/");
            l.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            new Thread(delegate ()
            {
                foreach (object reply in replies)
                {
                    HttpListenerContext ctx = l.GetContext();
                    new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    gate.WaitOne();
                    MemoryStream png = new MemoryStream();
                    if (reply is Bitmap)
                        ((Bitmap)reply).Save(png, ImageFormat.Png);
                    ctx.Response.ContentType = reply is Bitmap ? "image/png" : "text/xml";
                    // Closing the listener writes an empty answer on a connection kept alive,
                    // which Mono's client reads on past the reply's length.
                    ctx.Response.KeepAlive = false;
                    ctx.Response.Close(reply is Bitmap ? png.ToArray() : Encoding.UTF8.GetBytes((string)reply), false);
                }
                l.Close();
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
            }) { IsBackground = true }.Start();
        }

        /// <summary>A gateway that is not on the loopback address, which requests reach through the proxy alone.</summary>
        public const string Elsewhere = "http://gateway.invalid/";

        public static string Url(string path)
        {
            return "http://127.0.0.1:" + Port + "/" + path;
        }

        /// <summary>Closes the program's connection and removes gtpdb.sdf.</summary>
        public static void DeleteDb()
        {
            FieldInfo instance = typeof(DB).GetField("instance", Any);
            object db = instance.GetValue(null);
            if (db != null)
                ((System.Data.SqlServerCe.SqlCeConnection)typeof(DB).GetField("_conn", Any).GetValue(db)).Close();
            instance.SetValue(null, null);
            File.Delete(Path.Combine(Dir, "gtpdb.sdf"));
        }

        /// <summary>A new database as the splash installs it, in English.</summary>
        public static void FreshDb()
        {
            DeleteDb();
            DB.CreateDB();
            DB.InstallDB();
            ServiceLogic.SetLanguage(Languages.GetLanguage("en"));
        }

        public static object Scalar(string sql, object id = null)
        {
            var c = DB.Instance.NewCommand();
            c.CommandText = sql;
            if (id != null)
                c.Parameters.Add("@id", id);
            object o = c.ExecuteScalar();
            c.Dispose();
            return o;
        }

        public static void Exec(string sql)
        {
            var c = DB.Instance.NewCommand();
            c.CommandText = sql;
            c.ExecuteNonQuery();
            c.Dispose();
        }

        /// <summary>Downloads and stores a gateway service, configured with the given credentials.</summary>
        public static Service AddService(string name, string id, string user = null, string pass = null, string nick = null)
        {
            Service s = ServiceLogic.CreateService(name, Url(id));
            ServiceLogic.PersistService(ref s);
            if (user != null || nick != null)
                ServiceLogic.SaveServiceConfig(s, user, nick, pass);
            return s;
        }

        public static Service Usable(string name)
        {
            return DBService.GetUsableServices().Single(s => s.Name == name);
        }

        /// <summary>The pending image codes the gateway keeps, by cookie.</summary>
        public static IDictionary PendingCodes
        {
            get { return (IDictionary)typeof(Gateway).GetField("pending", Any).GetValue(gateway); }
        }

        public static object Get(object o, string name)
        {
            return o.GetType().GetField(name, Any).GetValue(o);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, Any).Invoke(o, args);
        }
    }

    /// <summary>
    /// Shows a form modally while a timer answers its message boxes and runs a step of the
    /// test's own; the texts of the boxes are kept.
    /// </summary>
    class Ui
    {
        public readonly List<string> Boxes = new List<string>();

        public DialogResult Show(Form form, DialogResult answer = DialogResult.OK, Func<bool> step = null)
        {
            // Two timers: one that answers the boxes keeps ticking while the step waits in one.
            System.Windows.Forms.Timer boxes = new System.Windows.Forms.Timer { Interval = 50 };
            System.Windows.Forms.Timer steps = new System.Windows.Forms.Timer { Interval = 50 };
            Stopwatch clock = Stopwatch.StartNew();
            boxes.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                    if (open.GetType().Name == "MessageBoxForm" && open.Visible)
                    {
                        Boxes.Add(MessageText(open));
                        open.DialogResult = answer;
                    }
                if (clock.Elapsed > TimeSpan.FromSeconds(30))
                    form.Close();
            };
            steps.Tick += delegate
            {
                if (step != null && step())
                    step = null;
            };
            boxes.Start();
            steps.Start();
            DialogResult r = form.ShowDialog();
            boxes.Stop();
            steps.Stop();
            return r;
        }

        static string MessageText(Form box)
        {
            foreach (FieldInfo f in box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (f.FieldType == typeof(string) && f.Name.Contains("text"))
                    return (string)f.GetValue(box);
            return box.Text;
        }
    }
}
