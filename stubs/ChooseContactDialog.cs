// Stand-in for Microsoft.WindowsMobile.Forms.ChooseContactDialog and
// Microsoft.WindowsMobile.PocketOutlook.ContactProperty, the device's contact picker.
// The contacts come from a text file whose path the LANLETO_CONTACTS environment setting
// gives, one contact a line: name;mobile number;e-mail. Only the members LanleTo calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Microsoft.WindowsMobile.PocketOutlook
{
    public enum ContactProperty
    {
        MobileTelephoneNumber = 1,
        Email1Address = 2
    }
}

namespace Microsoft.WindowsMobile.Forms
{
    public class ChooseContactDialog
    {
        public ContactProperty[] RequiredProperties = new ContactProperty[0];
        /// <summary>
        /// This stub never reads AllowNewContactSelection and so offers no new-contact entry,
        /// unlike the device's picker, which does when this is true.
        /// </summary>
        public bool AllowNewContactSelection = true;
        public bool ChooseContactOnly = true;
        public bool ChoosePropertyOnly = false;
        public string SelectedContactName;
        public string SelectedPropertyValue;

        /// <summary>Name, mobile number and e-mail of each contact in the file.</summary>
        internal static List<string[]> ReadContacts()
        {
            List<string[]> list = new List<string[]>();
            string path = Environment.GetEnvironmentVariable("LANLETO_CONTACTS");
            if (path == null || !File.Exists(path))
                return list;
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = (line + ";;").Split(';');
                if (f[0].Trim().Length > 0)
                    list.Add(new string[] { f[0].Trim(), f[1].Trim(), f[2].Trim() });
            }
            return list;
        }

        private bool Has(string[] c, ContactProperty p)
        {
            return c[(int)p].Length > 0;
        }

        /// <summary>
        /// Lists the contacts that have every RequiredProperty or, in ChoosePropertyOnly mode,
        /// the selected contact's values of those properties.
        /// </summary>
        public DialogResult ShowDialog()
        {
            List<string> shown = new List<string>();
            List<string> values = new List<string>();
            foreach (string[] c in ReadContacts())
            {
                if (ChoosePropertyOnly && c[0] != SelectedContactName)
                    continue;
                ContactProperty[] props = RequiredProperties.Length > 0 ? RequiredProperties
                    : new ContactProperty[] { ContactProperty.MobileTelephoneNumber, ContactProperty.Email1Address };
                if (!ChoosePropertyOnly)
                {
                    if (Array.TrueForAll(RequiredProperties, delegate(ContactProperty p) { return Has(c, p); }))
                    {
                        shown.Add(c[0]);
                        values.Add(c[0]);
                    }
                    continue;
                }
                foreach (ContactProperty p in props)
                    if (Has(c, p))
                    {
                        shown.Add(p + ": " + c[(int)p]);
                        values.Add(c[(int)p]);
                    }
            }

            Form f = new Form();
            f.Text = "Contacts";
            f.ClientSize = new System.Drawing.Size(240, 294);
            ListBox lst = new ListBox();
            lst.Name = "lstContacts";
            lst.Dock = DockStyle.Fill;
            lst.Items.AddRange(shown.ToArray());
            Button ok = new Button();
            ok.Text = "OK";
            ok.Dock = DockStyle.Bottom;
            ok.DialogResult = DialogResult.OK;
            f.Controls.Add(lst);
            f.Controls.Add(ok);
            f.AcceptButton = ok;
            lst.DoubleClick += delegate { f.DialogResult = DialogResult.OK; };
            DialogResult r = f.ShowDialog();
            if (r != DialogResult.OK || lst.SelectedIndex < 0)
                return DialogResult.Cancel;
            if (ChoosePropertyOnly)
                SelectedPropertyValue = values[lst.SelectedIndex];
            else
                SelectedContactName = values[lst.SelectedIndex];
            return DialogResult.OK;
        }
    }
}
