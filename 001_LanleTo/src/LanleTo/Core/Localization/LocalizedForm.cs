using System.Collections.Generic;
using System.Windows.Forms;

namespace LanleTo.Core.Localization
{
    /// <summary>
    /// Base of the program's screens. UpdateResources reads each text from ResourceManager under
    /// "&lt;form Name&gt;_&lt;control Name or key&gt;" ("_Text" for the form's own title); a text
    /// with no string stays as the designer set it.
    /// </summary>
    public class LocalizedForm : Form
    {
        private Dictionary<MenuItem, string> menus = new Dictionary<MenuItem, string>();
        private Dictionary<ColumnHeader, string> columns = new Dictionary<ColumnHeader, string>();

        protected virtual void AddMenusToDictionary() { }

        protected virtual void AddColumnsToDictionary() { }

        protected void AddMenuToDictionary(MenuItem item, string key)
        {
            menus[item] = key;
        }

        protected void AddColumnToDictionary(ColumnHeader column, string key)
        {
            columns[column] = key;
        }

        protected void UpdateResources()
        {
            Text = Tr("Text", Text);
            UpdateControls(Controls);
            foreach (KeyValuePair<MenuItem, string> m in menus)
                m.Key.Text = Tr(m.Value, m.Key.Text);
            foreach (KeyValuePair<ColumnHeader, string> c in columns)
                c.Key.Text = Tr(c.Value, c.Key.Text);
        }

        private void UpdateControls(Control.ControlCollection controls)
        {
            foreach (Control c in controls)
            {
                c.Text = Tr(c.Name, c.Text);
                UpdateControls(c.Controls);
            }
        }

        private string Tr(string key, string text)
        {
            return Utility.Tr(Name + "_" + key, text);
        }
    }
}
