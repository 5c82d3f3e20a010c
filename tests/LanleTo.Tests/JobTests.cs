/*
 * Runs each user job of the program from end to end. Every test first resets the database through
 * `TestEnv` and adds services whose URL comes from `TestEnv.Url`. It then either calls
 * `ServiceLogic` and the DB classes directly, or opens a real form with `Ui.Show` and reaches its
 * private controls and handlers by name with `TestEnv.Get` and `TestEnv.Call`. Callbacks given to
 * `Ui.Show` act on the open form and return true once they have finished with it, and `Ui.Boxes`
 * collects the text of the message boxes raised. Results are checked in the database, in services
 * read back with `TestEnv.Usable`, and in the lines of the outbox file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LanleTo.Core;
using LanleTo.Core.Data;
using LanleTo.Core.Localization;
using LanleTo.Core.Localization.Reducer;
using LanleTo.Core.Persistence;
using LanleTo.Gui;
using Xunit;
using Message = LanleTo.Core.Data.Message;

namespace LanleTo.Tests
{
    /// <summary>One test a job, through the program's own code.</summary>
    public class JobTests
    {
        [Fact]
        public void FirstStart_SplashCreatesAndFillsTheDatabaseAndSetsALanguage()
        {
            TestEnv.DeleteDb();
            // Cleared first, so the last assertion proves that the splash screen itself sets up
            // the converter's command.
            Converter.Instance.cmd = null;

            new Ui().Show(new SplashForm());

            Assert.True(DB.ExistsDB());
            Assert.Equal("2.0", DBConfig.get("_build_of_"));
            foreach (string table in new[] { "Service", "ServiceStat", "ServiceConfig", "MessagesSent", "RecipientsForMessagesSent", "LastMessageSent", "Config" })
                Assert.Equal(0L, Convert.ToInt64(TestEnv.Scalar("SELECT COUNT(*) FROM " + table + " WHERE 1 = 0")));
            Assert.NotNull(Languages.GetLanguage(DBConfig.get("lang")));
            Assert.NotNull(Converter.Instance.cmd);
        }

        [Fact]
        public void FirstStart_SplashUpdatesABeta1Database()
        {
            TestEnv.DeleteDb();
            DB.CreateDB();
            // Builds the older schema by hand: four tables and no message tables. The update run
            // by the splash screen must add `MessagesSent`, `RecipientsForMessagesSent` and
            // `LastMessageSent`. The `int IDENTITY(1,1)` column is rewritten for SQLite in the
            // command's `Prepare`.
            TestEnv.Exec("CREATE TABLE Service (id int IDENTITY(1,1) PRIMARY KEY, name nvarchar(100), url nvarchar(255), needs int, maxRecipiens int, maxChars int, type int, maxMessages int, mmType int, charsToReplace nvarchar(1000), charsToCount nvarchar(1000), welcome ntext)");
            TestEnv.Exec("CREATE TABLE ServiceStat (idService int, date datetime, mexSent int)");
            TestEnv.Exec("CREATE TABLE ServiceConfig (idService int, username nvarchar(100), password nvarchar(100), nickname nvarchar(100))");
            TestEnv.Exec("CREATE TABLE Config (ckey nvarchar(50), cvalue nvarchar(255))");
            TestEnv.Exec("INSERT INTO Service (name, url, needs, maxRecipiens, maxChars, type, maxMessages, mmType, charsToReplace, charsToCount, welcome) VALUES ('Old', 'http://old', 0, 1, 160, 1, 5, 0, '', '', '')");
            TestEnv.Exec("INSERT INTO ServiceStat VALUES (1, '2020-01-01 00:00:00', 2)");
            TestEnv.Exec("INSERT INTO ServiceConfig VALUES (1, NULL, NULL, NULL)");
            TestEnv.Exec("INSERT INTO Config VALUES ('lang', 'en')");

            new Ui().Show(new SplashForm());

            Assert.Equal("2.0", DBConfig.get("_build_of_"));
            // The expected value is the int 1. `ExecuteScalar` narrows SQLite's long to int, and
            // both values are compared as objects, so a boxed long 1 would not equal 1. The update
            // must have given the existing service 1 its `LastMessageSent` row.
            Assert.Equal(1, TestEnv.Scalar("SELECT COUNT(*) FROM LastMessageSent WHERE idService = @id", 1));
            Message m = new Message { Text = "after the update" };
            // Saving a message only works once the update has created the message tables.
            ServiceLogic.SaveMessage(1, ref m);
            Assert.Equal("after the update", TestEnv.Usable("Old").Messages.Single().Text);
        }

        [Fact]
        public void ServicesList_ListsServicesAndDeletesOneWithItsRows()
        {
            TestEnv.FreshDb();
            TestEnv.AddService("Mail", "mail", nick: "me");
            TestEnv.AddService("Sms", "sms", "alice", "secret");
            Message m = new Message { Text = "hi" };
            m.Recipients.Add(new MessageRecipient { Label = "A", Value = "+39111222" });
            ServiceLogic.SaveMessage(TestEnv.Usable("Sms").Id.Value, ref m);

            Service[] listed = DBService.GetServices();
            Assert.Equal(new[] { "Mail", "Sms" }, listed.Select(s => s.Name));
            // Deletes `Sms`, the one service that has a stat, a config, a saved message with a
            // recipient and a last-message row. The loop below checks that each of those rows went
            // with it.
            ServiceLogic.DeleteService(listed[1]);

            Assert.Equal(new[] { "Mail" }, DBService.GetServices().Select(s => s.Name));
            foreach (string table in new[] { "ServiceStat", "ServiceConfig", "MessagesSent", "LastMessageSent" })
                Assert.Equal(0, TestEnv.Scalar("SELECT COUNT(*) FROM " + table + " WHERE idService = @id", listed[1].Id.Value));
            Assert.Equal(0, TestEnv.Scalar("SELECT COUNT(*) FROM RecipientsForMessagesSent"));

            // Through the services screen: a confirmed delete tells the caller that services changed.
            ServicesForm form = new ServicesForm();
            ListView list = (ListView)TestEnv.Get(form, "srvLst");
            bool deleting = false;
            // The callback returns false until the list is enabled. On the next call it selects
            // the first row and starts one delete, with `DialogResult.Yes` as the answer. On the
            // call after that it closes the form. The flag keeps the delete from running twice.
            DialogResult r = new Ui().Show(form, DialogResult.Yes, delegate
            {
                if (!list.Enabled)
                    return false;
                if (!deleting)
                {
                    list.Items[0].Selected = true;
                    deleting = true;
                    TestEnv.Call(form, "mnuDel_Click", null, EventArgs.Empty);
                    return false;
                }
                form.Close();
                return true;
            });
            Assert.Equal(DialogResult.OK, r);
            Assert.Empty(DBService.GetServices());
        }

        [Fact]
        public void NewService_FromTheGatewaySettings()
        {
            TestEnv.FreshDb();
            // `CreateService` reads the gateway's settings from the URL, and `PersistService`
            // stores them. The assertions that follow check each field that came from the gateway,
            // along with a new stat of zero.
            Service s = ServiceLogic.CreateService("Sms", TestEnv.Url("sms"));
            ServiceLogic.PersistService(ref s);

            Service stored = DBService.GetServices().Single();
            Assert.Equal(TestEnv.Url("sms"), stored.Url);
            Assert.True(stored.NeedsUsername && stored.NeedsPassword && !stored.NeedsNickname);
            Assert.Equal(Service.ServiceType.PHONE, stored.Type);
            Assert.Equal(Service.MaxMessagesMode.DAILY, stored.MMMode);
            Assert.Equal(new[] { 5, 160, 10 }, new[] { stored.MaxRecipiens, stored.MaxChars, stored.MaxMessages });
            Assert.Equal("EUR", stored.CharsToReplace['€']);
            Assert.Equal(2, stored.CharsToRecount['[']);
            Assert.Equal(0, stored.Stat.Sent);
        }

        [Fact]
        public void NewServiceFromCatalog_ReadsAndFiltersIt()
        {
            TestEnv.FreshDb();
            FromRepositoryForm form = new FromRepositoryForm();
            // Calls the loader directly so the catalog is read at once, with no wait for the
            // screen.
            TestEnv.Call(TestEnv.Get(form, "logic"), "LoadProcedure");
            ListView services = (ListView)TestEnv.Get(form, "lstSrvs");
            ListView tags = (ListView)TestEnv.Get(form, "lstTags");

            Assert.Equal(4, services.Items.Count);
            // Choose stays disabled until a service is selected.
            Assert.False(((MenuItem)TestEnv.Get(form, "mnuChoose")).Enabled);
            Assert.Contains("Image code", tags.Items.Cast<ListViewItem>().Select(i => i.Text));
            // The text filter and the `Free` tag together keep two of the four services, in the
            // order asserted.
            TestEnv.Call(form, "Search", "stand-in", new List<string> { "Free" });
            Assert.Equal(new[] { "Stand-in SMS", "Stand-in Mail" }, services.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(TestEnv.Url("mail"), ((ServiceCandidate)services.Items[1].Tag).URL);
            TestEnv.Call(form, "Search", "sms", new List<string> { "Image code" });
            // The search leaves a single row, and its `Tag` holds no `ServiceCandidate`.
            Assert.Null(services.Items.Cast<ListViewItem>().Single().Tag);

            // The screen is closed before the catalog arrives: its loader still reaches the
            // handler subscribed after the screen's own, which a throwing screen would skip.
            ManualResetEvent arrives = new ManualResetEvent(false);
            // The catalog answer is held back until `arrives` is set, which happens only after the
            // screen has closed.
            TestEnv.Answer(arrives, "<services/>");
            FromRepositoryForm closed = new FromRepositoryForm();
            object logic = TestEnv.Get(closed, "logic");
            EventInfo ended = logic.GetType().GetEvent("LoadProcedureEndedEvent");
            // `CatalogEnded` is private and static, so it is found with these binding flags. Its
            // parameters must match the event's delegate type, or `CreateDelegate` throws.
            ended.AddEventHandler(logic, Delegate.CreateDelegate(ended.EventHandlerType, typeof(JobTests).GetMethod("CatalogEnded", BindingFlags.NonPublic | BindingFlags.Static)));
            new Ui().Show(closed, DialogResult.OK, delegate { closed.Close(); return true; });
            arrives.Set();
            // Waits at most 50 × 100 ms, five seconds, for the handler to set the flag.
            for (int i = 0; i < 50 && !catalogEnded; i++)
                Thread.Sleep(100);
            Assert.True(catalogEnded);
        }

        /// <summary>
        /// Set only by `CatalogEnded`. Nothing resets it between runs in the same process.
        /// </summary>
        static bool catalogEnded;

        static void CatalogEnded(List<ServiceCandidate> services, Dictionary<string, List<ServiceCandidate>> tags)
        {
            catalogEnded = true;
        }

        [Fact]
        public void ServiceConfiguration_SavesTheCredentialsItNeedsAndNullForTheOthers()
        {
            TestEnv.FreshDb();
            Service mail = TestEnv.AddService("Mail", "mail");
            // The mail service needs only a nickname, so the username and password given here must
            // be stored as NULL. The second save replaces the nickname rather than adding a second
            // config row.
            ServiceLogic.SaveServiceConfig(mail, "user", "nick", "pass");
            ServiceLogic.SaveServiceConfig(mail, "user", "nick2", "pass");

            Service.ServiceConfig c = TestEnv.Usable("Mail").Config;
            Assert.Equal("nick2", c.Nickname.Value);
            Assert.True(c.Username.IsNull && c.Password.IsNull);
        }

        [Fact]
        public void ComposingAMessage_ChecksRecipientsConvertsCountsAndCompresses()
        {
            TestEnv.FreshDb();
            DBConfig.set("prefix", "+39");
            // With Italian active, `è` is written as `e'`, as the text assertion expects.
            ServiceLogic.SetLanguage(Languages.GetLanguage("it-IT"));
            NewMessageForm form = new NewMessageForm(TestEnv.AddService("Sms", "sms", "alice", "secret"));
            TestEnv.Call(form, "NewMessageForm_Load", null, EventArgs.Empty);
            TextBox custom = (TextBox)TestEnv.Get(form, "txtCustom");
            TextBox text = (TextBox)TestEnv.Get(form, "txtMessage");

            custom.Text = "3331234567";
            // The typed number has no prefix, so the `+39` from the config is put in front:
            // `3331234567` becomes `+393331234567`.
            TestEnv.Call(form, "btnAddCustom_Click", null, EventArgs.Empty);
            text.Text = "è [uno]";

            Assert.Equal("+393331234567", ((ListView)TestEnv.Get(form, "recLst")).Items[0].Text);
            Assert.Equal("e' [uno]", text.Text);
            // `e' [uno]` is eight characters, yet 10 is expected. The count is weighted by the sms
            // gateway's recount table, which `NewService_FromTheGatewaySettings` shows gives `[` a
            // weight of 2.
            Assert.Equal("10/160", ((Label)TestEnv.Get(form, "lblTxtCount")).Text);
            // Compressing to fit 160 characters shortens the number word, so `[uno]` becomes
            // `[1]`.
            CompressMessage cm = new CompressMessage { Message = text.Text, MessageCount = 160 };
            Assert.Equal("e' [1]", cm.Message);
        }

        [Fact]
        public void Sending_DeliversUpdatesTheCountAndSavesTheMessage()
        {
            TestEnv.FreshDb();
            // With saving set to 0, the sent message is stored anyway, as the final
            // `Messages.Single()` check expects.
            ServiceLogic.SetSavingMessagesEnabled(0);
            Service sms = TestEnv.AddService("Sms", "sms", "alice", "secret");
            Message m = new Message { Text = "Ciao à tutti" };
            foreach (string n in new[] { "+39333000111", "+39333000222" })
                m.Recipients.Add(new MessageRecipient { Label = n, Value = n });

            Ui ui = new Ui();
            Assert.Equal(DialogResult.OK, ui.Show(new SendMessageForm(TestEnv.Usable("Sms"), m)));

            Assert.Contains("Message sent!", ui.Boxes);
            // Each outbox line ends with tab-separated fields: service, username, recipients
            // joined by `;`, and the text unchanged with its accent.
            Assert.EndsWith("\tsms\talice\t+39333000111;+39333000222\tCiao à tutti", File.ReadAllLines(TestEnv.Outbox).Last());
            Service after = TestEnv.Usable("Sms");
            // The stored count must equal the outbox lines dated today for this service and user.
            Assert.Equal(File.ReadAllLines(TestEnv.Outbox).Count(l => l.Contains("\tsms\talice\t") && l.StartsWith(DateTime.Now.ToString("yyyy-MM-dd"))), after.Stat.Sent);
            Assert.Equal("Ciao à tutti", after.Messages.Single().Text);

            // A reply whose result follows an XML declaration.
            TestEnv.Answer(new ManualResetEvent(true), "<?xml version=\"1.0\"?><res><num>0</num><txt>ok</txt><srm>4</srm></res>");
            after.Url = TestEnv.Elsewhere;
            Assert.Equal(DialogResult.OK, ui.Show(new SendMessageForm(after, m)));
            Assert.Equal(6, TestEnv.Usable("Sms").Stat.Sent);
        }

        [Fact]
        public void Sending_WithAnImageCode()
        {
            TestEnv.FreshDb();
            TestEnv.AddService("Code", "code", "bob", "letmein");
            Message m = new Message { Text = "code" };
            m.Recipients.Add(new MessageRecipient { Label = "x", Value = "3330001111" });
            SendMessageForm form = new SendMessageForm(TestEnv.Usable("Code"), m);
            Panel image = (Panel)TestEnv.Get(form, "pnlImage");

            Ui ui = new Ui();
            DialogResult r = ui.Show(form, DialogResult.OK, delegate
            {
                // Waits until the image panel shows, then types the code that the gateway is
                // holding for this send, and continues.
                if (!image.Visible)
                    return false;
                ((TextBox)TestEnv.Get(form, "txtCod")).Text = (string)((Dictionary<string, string>)TestEnv.PendingCodes.Values.Cast<object>().Single())["code"];
                TestEnv.Call(form, "btnContinue_Click", null, EventArgs.Empty);
                return true;
            });

            Assert.Equal(DialogResult.OK, r);
            Assert.EndsWith("\tcode\tbob\t3330001111\tcode", File.ReadAllLines(TestEnv.Outbox).Last());
            // Using the code removes it from the gateway's pending codes.
            Assert.Empty(TestEnv.PendingCodes);

            // A gateway that asks for a code three times before it takes the message.
            Bitmap code = new Bitmap(40, 10);
            // Three images come before the final reply. The callback types `1234` each time and
            // reports done only on the third continue.
            TestEnv.Answer(new ManualResetEvent(true), code, code, code, "<res><num>0</num><txt>ok</txt></res>");
            Service elsewhere = TestEnv.Usable("Code");
            elsewhere.Url = TestEnv.Elsewhere;
            form = new SendMessageForm(elsewhere, m);
            image = (Panel)TestEnv.Get(form, "pnlImage");
            int codes = 0;
            r = ui.Show(form, DialogResult.OK, delegate
            {
                if (!image.Visible)
                    return false;
                ((TextBox)TestEnv.Get(form, "txtCod")).Text = "1234";
                TestEnv.Call(form, "btnContinue_Click", null, EventArgs.Empty);
                return ++codes == 3;
            });
            Assert.Equal(DialogResult.OK, r);
            Assert.Equal("Message sent!", ui.Boxes.Last());
        }

        [Fact]
        public void SavedMessages_AreStoredWithRecipientsListedAndDeleted()
        {
            TestEnv.FreshDb();
            int id = TestEnv.AddService("Sms", "sms", "alice", "secret").Id.Value;
            Message m = new Message { Text = "saved" };
            m.Recipients.Add(new MessageRecipient { Label = "Anna", Value = "+39111" });
            m.Recipients.Add(new MessageRecipient { Label = "Bea", Value = "+39222" });
            // Two recipients are stored in their own table, and `GetMessages` returns them in the
            // same order.
            ServiceLogic.SaveMessage(id, ref m);

            Message listed = DBMessage.GetMessages(id).Single();
            Assert.Equal("saved", listed.Text);
            Assert.Equal(new[] { "Anna:+39111", "Bea:+39222" }, listed.Recipients.Select(r => r.Label + ":" + r.Value));

            DBMessage.DeleteMessage(listed.ID.Value);
            Assert.Empty(DBMessage.GetMessages(id));
            // Deleting the message also removes its recipient rows.
            Assert.Equal(0, TestEnv.Scalar("SELECT COUNT(*) FROM RecipientsForMessagesSent"));

            // Through the saved messages screen: once one is deleted, Open and Delete wait for a
            // new selection.
            foreach (string text in new[] { "one", "two" })
            {
                Message saved = new Message { Text = text };
                ServiceLogic.SaveMessage(id, ref saved);
            }
            MessagesSavedForm form = new MessagesSavedForm(TestEnv.Usable("Sms"));
            ListView list = (ListView)TestEnv.Get(form, "lstMessages");
            bool deleting = false, menus = true;
            // The callback deletes the first saved message once. It then waits until one row is
            // left, records whether Open or Delete is still enabled, and closes the form.
            new Ui().Show(form, DialogResult.OK, delegate
            {
                if (!deleting)
                {
                    list.Items[0].Selected = true;
                    deleting = true;
                    TestEnv.Call(form, "mnuDel_Click", null, EventArgs.Empty);
                }
                if (list.Items.Count != 1)
                    return false;
                menus = ((MenuItem)TestEnv.Get(form, "mnuOpen")).Enabled || ((MenuItem)TestEnv.Get(form, "mnuDel")).Enabled;
                form.Close();
                return true;
            });
            Assert.False(menus);
            Assert.Single(DBMessage.GetMessages(id));
        }

        [Fact]
        public void Settings_SavePrefixLanguageAndSavingOptions()
        {
            TestEnv.FreshDb();
            ConfigForm form = new ConfigForm();
            TestEnv.Call(form, "ConfigForm_Load", null, EventArgs.Empty);
            ((TextBox)TestEnv.Get(form, "txtPrefix")).Text = " +39 ";
            ((ComboBox)TestEnv.Get(form, "cmbLang")).SelectedItem = Languages.GetLanguage("it-IT");
            ((ComboBox)TestEnv.Get(form, "cmbSaving")).SelectedIndex = 2;
            ((ComboBox)TestEnv.Get(form, "cmbPolicy")).SelectedIndex = 0;
            ((CheckBox)TestEnv.Get(form, "chkLastMessage")).Checked = true;

            TestEnv.Call(form, "mnuSave_Click", null, EventArgs.Empty);

            Assert.Equal("+39", DBConfig.get("prefix"));
            Assert.Equal("it-IT", DBConfig.get("lang"));
            Assert.Equal(new[] { 1, 0 }, new[] { ServiceLogic.GetSavingMessagesEnabled(), ServiceLogic.GetSavingPolicy() });
            Assert.True(ServiceLogic.GetSavingLastMessageEnabled());
            ConfigForm reopened = new ConfigForm();
            TestEnv.Call(reopened, "ConfigForm_Load", null, EventArgs.Empty);
            Assert.Equal("Salva", ((MenuItem)TestEnv.Get(reopened, "mnuSave")).Text);
            Assert.Equal("+39", ((TextBox)TestEnv.Get(reopened, "txtPrefix")).Text);
            Assert.Equal("Chiedi", ((ComboBox)TestEnv.Get(reopened, "cmbSaving")).Text);
            // Saving the language also switches the converter and reducer to Italian. Level 3
            // joins words with capitals, as
            // `ItalianReducer_LevelsAddUpAndConversionUsesApostrophes` shows.
            Assert.Equal("a'", Converter.Instance.Convert("à"));
            Assert.Equal("CiaoATutti", Reducer.Instance.Reduce(3, "ciao a tutti"));
        }

        [Fact]
        public void MainWindow_ListsUsableServicesWithTheMessagesLeft()
        {
            TestEnv.FreshDb();
            Service sms = TestEnv.AddService("Sms", "sms", "alice", "secret");
            Service mail = TestEnv.AddService("Mail", "mail", nick: "me");
            // This service is given no credentials, and it is missing from the list asserted
            // below.
            TestEnv.AddService("Unconfigured", "code");
            // `Sms` has 10 messages a day and has sent 3 today, which leaves 7. `Mail`'s 40 were
            // sent a month ago, so its count starts over and shows the full 100.
            sms.Stat = new Service.ServiceStat { Date = DateTime.Now, Sent = 3 };
            DBService.UpdateServiceStat(sms);
            mail.Stat = new Service.ServiceStat { Date = DateTime.Now.AddMonths(-1), Sent = 40 };
            DBService.UpdateServiceStat(mail);

            MainForm form = new MainForm();
            // Reading `Handle` creates the window before the list is loaded.
            IntPtr handle = form.Handle;
            form.LoadServices();

            ListView list = (ListView)TestEnv.Get(form, "srvLst");
            Assert.Equal(new[] { "Mail 100", "Sms 7" }, list.Items.Cast<ListViewItem>().Select(i => i.Text + " " + i.SubItems[1].Text));
        }
    }
}
