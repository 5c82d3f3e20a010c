/*
 * Checks the rules that the user jobs rely on: the reducer levels for English and Italian, and
 * Italian accent conversion. It also covers the errors raised for bad gateway settings, failed
 * sends and invalid recipients, and the older core sending through the same gateway and database.
 * The tests share the `TestEnv` helpers and the `Ui` runner used by `JobTests`, and each one that
 * touches the database resets it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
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
    /// <summary>The rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void EnglishReducer_LevelsAddUp()
        {
            IRedCmd en = Languages.GetLanguage("en").Reducer;
            const string text = "before you see one thing, come too without something";

            // Each level keeps the changes of the levels below it. L1 turns `one` into `1` and
            // drops the space after the comma. L2 adds `be4` and `2`. L3 adds `w/o` and `s/t`. L4
            // adds `b4`, `u` and `c`.
            Assert.Equal("before you see 1 thing,come too without something", en.Reduce(ReduceLevel.L1, text));
            Assert.Equal("be4 you see 1 thing,come 2 without something", en.Reduce(ReduceLevel.L2, text));
            Assert.Equal("be4 you see 1 thing,come 2 w/o s/t", en.Reduce(ReduceLevel.L3, text));
            Assert.Equal("b4 u c 1 thing,come 2 w/o s/t", en.Reduce(ReduceLevel.L4, text));
        }

        [Fact]
        public void ItalianReducer_LevelsAddUpAndConversionUsesApostrophes()
        {
            Language it = Languages.GetLanguage("it-IT");
            const string text = "Non so perche' questo e' un piu' difficile";

            // Accented vowels become the vowel plus an apostrophe, capitals included: `È` becomes
            // `E'`.
            Assert.Equal("E' piu' perche' Ancora", it.Converter.Convert("È più perché Ancora"));
            // L1 rewrites `perche'` as `xche'` and `un piu'` as `1+`, closing up the spaces around
            // them. L2 shortens whole words. L3 removes the spaces and capitalizes each word. L4
            // then shortens `difficile` as well.
            Assert.Equal("Non so xche' questo e'1+difficile", it.Reducer.Reduce(ReduceLevel.L1, text));
            Assert.Equal("Nn so xke' qst e'1+difficile", it.Reducer.Reduce(ReduceLevel.L2, text));
            Assert.Equal("NnSoXke'QstE'1+difficile", it.Reducer.Reduce(ReduceLevel.L3, text));
            Assert.Equal("NnSoXke'QstE'1+dfficle", it.Reducer.Reduce(ReduceLevel.L4, text));
        }

        [Fact]
        public void ServiceSettings_IncorrectResponseUnreachableUrlAndUsedName()
        {
            TestEnv.FreshDb();
            TestEnv.AddService("Sms", "sms");

            Exception bad = Assert.ThrowsAny<Exception>(() => ServiceLogic.CreateService("Bad", TestEnv.Url("bad")));
            Assert.StartsWith("The Service response is incorrect", bad.Message);
            // Port 1 on the local machine refuses the connection, which gives `ConnectException`
            // and not the wrong-response error.
            Assert.IsType<ConnectException>(Record.Exception(() => ServiceLogic.CreateService("Nobody", "http://127.0.0.1:1/none")));
            // The `mail` URL answers correctly, so the error comes from the duplicate name alone.
            Assert.Equal("A service with the same name already exists", Record.Exception(() => ServiceLogic.CreateService("Sms", TestEnv.Url("mail"))).Message);
        }

        [Fact]
        public void Sending_LoginAndDataErrorsAreShownAndNothingIsDelivered()
        {
            TestEnv.FreshDb();
            TestEnv.AddService("Sms", "sms", "alice", "wrong");
            TestEnv.AddService("Mail", "mail", nick: "me");
            // Counted before the sends, because the outbox may already hold lines; the check at
            // the end compares against this count.
            long delivered = File.Exists(TestEnv.Outbox) ? File.ReadAllLines(TestEnv.Outbox).Length : 0;

            Message login = new Message { Text = "x" };
            login.Recipients.Add(new MessageRecipient { Label = "a", Value = "+39333000111" });
            Ui ui = new Ui();
            // A wrong password ends the send with `Cancel` and a login message box.
            Assert.Equal(DialogResult.Cancel, ui.Show(new SendMessageForm(TestEnv.Usable("Sms"), login)));

            Message data = new Message { Text = "y" };
            foreach (string r in new[] { "a@example.org", "not-an-address" })
                data.Recipients.Add(new MessageRecipient { Label = r, Value = r });
            // One malformed address is enough to refuse the whole mail send.
            Assert.Equal(DialogResult.Cancel, ui.Show(new SendMessageForm(TestEnv.Usable("Mail"), data)));

            Assert.Contains("Maybe login failed", ui.Boxes[0]);
            Assert.Contains("Maybe recipients are malformed", ui.Boxes[1]);
            Assert.Equal(delivered, File.Exists(TestEnv.Outbox) ? File.ReadAllLines(TestEnv.Outbox).Length : 0);
            Assert.Equal(0, TestEnv.Usable("Sms").Stat.Sent);
        }

        [Fact]
        public void Recipients_InvalidNumberRefusedAndPrefixAddedOnce()
        {
            TestEnv.FreshDb();
            DBConfig.set("prefix", "+39");
            NewMessageForm form = new NewMessageForm(TestEnv.AddService("Sms", "sms", "alice", "secret"));
            TextBox custom = (TextBox)TestEnv.Get(form, "txtCustom");
            ListView recipients = (ListView)TestEnv.Get(form, "recLst");
            Ui ui = new Ui();

            Form host = new Form();
            // The adds run inside the callback of a shown host form. The box text they raise is
            // collected by `ui.Boxes`, and the callback closes the host when it is done.
            ui.Show(host, DialogResult.OK, delegate
            {
                foreach (string r in new[] { "call me", "+39333111222" })
                {
                    custom.Text = r;
                    TestEnv.Call(form, "btnAddCustom_Click", null, EventArgs.Empty);
                }
                host.Close();
                return true;
            });

            Assert.Equal(new[] { "Insert a valid phone number" }, ui.Boxes);
            // The number already starts with `+39`, so the prefix is not added a second time.
            Assert.Equal("+39333111222", recipients.Items.Cast<ListViewItem>().Single().Text);

            // A service of both kinds keeps an address holding digits as typed.
            NewMessageForm both = new NewMessageForm(TestEnv.AddService("Code", "code", "bob", "letmein"));
            ((TextBox)TestEnv.Get(both, "txtCustom")).Text = "anna123456@example.org";
            TestEnv.Call(both, "btnAddCustom_Click", null, EventArgs.Empty);
            Assert.Equal("anna123456@example.org", ((ListView)TestEnv.Get(both, "recLst")).Items[0].Text);
        }

        /// <summary>The older core, on the same database and gateway.</summary>
        class SendForm : valrelio.core.ISendForm
        {
            /// <summary>
            /// Status and progress are discarded; the test checks only the responses and the
            /// outbox.
            /// </summary>
            public void UpdateStatus(string message) { }
            public void NextProgress() { }
            public void MaxProgress(int max) { }
        }

        [Fact]
        public void OlderCore_SendsThroughAnImageCodeInItsSessionWithTheLettersAsTyped()
        {
            TestEnv.FreshDb();
            // Clears the older core's private static `instance` field through reflection, so that
            // core holds no DB object left over from an earlier test.
            typeof(valrelio.core.ServiceLogic).Assembly.GetType("valrelio.core.persist.DB").GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            valrelio.core.persist.Service s = valrelio.core.ServiceLogic.CreateService("Code", TestEnv.Url("code"));
            s.Config = new valrelio.core.persist.Service.ServiceConfig { Username = "bob", Password = "letmein" };
            List<string> to = new List<string> { "3330001111" };
            const string text = "È ó \\ /";

            // The first send stops at the image code. Its cookies are passed to the second send,
            // so the code is answered in the same session.
            valrelio.core.ServerResponse image = valrelio.core.ServiceLogic.Send(new SendForm(), s, to, text);
            string code = (string)((Dictionary<string, string>)TestEnv.PendingCodes.Values.Cast<object>().Single())["code"];
            valrelio.core.ServerResponse done = valrelio.core.ServiceLogic.Send(new SendForm(), s, code, image.Cookies, to, text);

            Assert.Equal(valrelio.core.ServerResponse.ResponseType.DONE, done.Type);
            // The older core sends the text as typed: accents, backslash and slash are left
            // unconverted.
            Assert.EndsWith("\tcode\tbob\t3330001111\t" + text, File.ReadAllLines(TestEnv.Outbox).Last());
        }

        [Fact]
        public void LastMessage_IsKeptApartAndReplacedByTheNext()
        {
            TestEnv.FreshDb();
            Service sms = TestEnv.AddService("Sms", "sms", "alice", "secret");
            Message first = new Message { Text = "first" };
            // A last message that was never saved is kept apart from the saved messages, so
            // `Messages` stays empty.
            ServiceLogic.SaveLastMessage(sms, ref first);

            Service listed = TestEnv.Usable("Sms");
            Assert.Equal("first", listed.LastMessage.Text);
            Assert.False(listed.LastMessage.IsPersistent);
            Assert.Empty(listed.Messages);

            Message second = new Message { Text = "second" };
            ServiceLogic.SaveMessage(sms.Id.Value, ref second);
            // A message that is already saved becomes the last message without adding a second row
            // to `MessagesSent`.
            ServiceLogic.SaveLastMessage(sms, ref second);

            listed = TestEnv.Usable("Sms");
            Assert.True(listed.LastMessage.IsPersistent);
            Assert.Equal(new[] { "second" }, listed.Messages.Select(m => m.Text));
            Assert.Equal(1, TestEnv.Scalar("SELECT COUNT(*) FROM MessagesSent"));
        }

        [Fact]
        public void LocalizedForm_KeepsTheDesignerTextWhereTheTableHasNoString()
        {
            TestEnv.FreshDb();
            ServiceLogic.SetLanguage(Languages.GetLanguage("it-IT"));
            NewServiceForm form = new NewServiceForm();

            // The Italian table has a string for the name label but none for the URL label, so the
            // URL label keeps its designer text.
            Assert.Equal("Nome", ((Label)TestEnv.Get(form, "lblName")).Text);
            Assert.Equal("URL", ((Label)TestEnv.Get(form, "lblUrl")).Text);
            Assert.Equal("valreLio - Nuovo servizio", form.Text);
            // A missing key makes `ResourceManager` throw, while `Utility.Tr` returns the fallback
            // it is given.
            Assert.Throws<System.Resources.MissingManifestResourceException>(() => ResourceManager.Instance.GetString("NewServiceForm_lblUrl"));
            Assert.Equal("fallback", Utility.Tr("NoSuchKey", "fallback"));
        }
    }
}
