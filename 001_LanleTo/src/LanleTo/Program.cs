/*
 * Starts the application and handles fatal errors. Main records the folder of the executing
 * module, hands the assembly to ResourceManager, shows the splash dialog modally and, only after
 * it closes, runs the main form. Any exception reaching Main is written to debug.txt in that
 * folder and shown in a message box. Tr returns a localized string, or the given default when the
 * lookup throws.
 */
using System;
using System.Windows.Forms;
using System.IO;
using LanleTo.Core.Localization;
using System.Reflection;
using LanleTo.Core.Persistence;
using System.Data.SqlServerCe;
using System.Data;

namespace LanleTo
{    
    static class Program
    {
        /// <summary>
        /// Null until Main sets it; FireGenericException builds its file path from it.
        /// </summary>
        private static string _path;

        public static string Path
        { get { return _path; } }

        [MTAThread]
        static void Main()
        {
            try
            {
                Assembly exec = Assembly.GetExecutingAssembly();
                _path = System.IO.Path.GetDirectoryName(exec.GetModules()[0].FullyQualifiedName);
                ResourceManager.Instance.CallingAssembly = exec;
                // The splash creates or updates the database and picks the language first.
                new Gui.SplashForm().ShowDialog();
                Application.Run(new Gui.MainForm());
            }
            catch (Exception ex)
            {
                Utility.FireGenericException(ex);
            }
        }
    }

    public static class Utility
    {
        public static void FireGenericException(Exception e)
        {
            string message = "Program aborted with the following exception: {0}\n\rA file called debug.txt has been created in the application folder";

            string path = Program.Path + "\\debug.txt";

            // File.Create overwrites any earlier debug.txt, so only the latest failure's message
            // and stack trace are kept.
            FileStream fs = File.Create(path);
            StreamWriter writer = new StreamWriter(fs);
            writer.WriteLine("Message: " + e.Message);
            writer.WriteLine("StackTrace: " + e.StackTrace);
            writer.Flush();
            writer.Close();
            fs.Close();

            MessageBox.Show(String.Format(message, e.Message), "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        /* used when creating a new CE database is not important to catch exception...just pass default values*/
        public static string Tr(string tr, string defValue)
        {
            try
            {
                return ResourceManager.Instance.GetString(tr);
            }
            catch
            {
                return defValue;
            }
        }
    }
}
