/*
 * These tests drive the safe both directly and through the private static methods of Program,
 * reached by reflection. Each modal dialog is handled by a WhenOpen callback set up before the
 * call that blocks. The callback finds controls by name and clicks or types in them. Answer sets
 * up the next message box: it returns a function that gives the box's text and presses Button1.
 * Reopen checks changes against the file itself. Every test works under a fresh TempDir.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AlreNor;
using Utilities;
using Xunit;
using static Security.Tests.TestHelpers;

namespace Security.Tests
{
    public class SafeTests
    {
        /// <summary>
        /// Program is a non-public static class, so it is looked up by name in the assembly that
        /// holds VirtualFolder.
        /// </summary>
        public static readonly Type Program = typeof(VirtualFolder).Assembly.GetType("AlreNor.Program");
        static readonly string[] Hints = { "cat", "dog", "sun", "sea", "sky" };

        /// <summary>A saved safe with the five hints, hint password "p" + hint.</summary>
        public static CryptoSafeData NewSafe(out string safePath)
        {
            safePath = Path.Combine(TempDir(), "CryptoSafe.xml");
            CryptoSafeData safe = new CryptoSafeData();
            foreach (string h in Hints) safe.AddHint(h, "p" + h, true);
            safe.SaveDataSet(safePath);
            return safe;
        }

        /// <summary>
        /// Each hint password is "p" plus the hint, in the order of the challenge. For example,
        /// "sun + cat + sky + dog" gives "psunpcatpskypdog".
        /// </summary>
        static string Answer4(string challenge)
        {
            return string.Concat(challenge.Split(new[] { " + " }, StringSplitOptions.None).Select(h => "p" + h));
        }

        [Fact]
        public void SafeFileOpensWithTheChallengePasswordsOrTheAdminPassword()
        {
            CryptoSafeData safe = new CryptoSafeData();
            foreach (string h in Hints) safe.AddHint(h, "p" + h, true);
            safe.AddLocation("web", "secret", "me", "n1", "n2", "r");
            string safePath = Path.Combine(TempDir(), "CryptoSafe.xml");
            safe.SaveDataSet(safePath);

            // The challenge is read from the file with no password.
            string challenge = safe.GetCryptoSafePasswordHints(safePath);
            string[] shown = challenge.Split(new[] { " + " }, StringSplitOptions.None);
            Assert.Equal(4, shown.Distinct().Count());
            Assert.All(shown, h => Assert.Contains(h, Hints));

            CryptoSafeData opened = new CryptoSafeData();
            opened.LoadCurrentDataSet(safePath, Answer4(challenge));
            Assert.Equal("secret", ((LocationListItem)opened.LocationPasswordList()["web"]).Password);
            // The next challenge leaves out the first hint of the one that opened the safe.
            string nextPath = Path.Combine(TempDir(), "CryptoSafe.xml");
            opened.SaveDataSet(nextPath);
            Assert.DoesNotContain(shown[0], opened.GetCryptoSafePasswordHints(nextPath).Split(new[] { " + " }, StringSplitOptions.None));

            // A wrong password clears CurrentDataSet on the same object that opened before.
            opened.LoadCurrentDataSet(safePath, "wrong");
            Assert.Null(opened.CurrentDataSet);
            // A path under a file makes SaveDataSet return false rather than throw.
            Assert.False(safe.SaveDataSet(Path.Combine(safePath, "not a folder", "CryptoSafe.xml")));

            // With admin options on, the admin password also opens the safe.
            safe.UpdateAdminOptions(true, "admin");
            safe.SaveDataSet(safePath);
            opened.LoadCurrentDataSet(safePath, "admin");
            Assert.NotNull(opened.CurrentDataSet);
        }

        [Fact]
        public void FirstRunWizardCreatesTheSafeAndTheLoginOpensIt()
        {
            string safePath = Path.Combine(TempDir(), "CryptoSafe.xml");
            MultiLanguage language = new MultiLanguage();
            CryptoSafeData safe = new CryptoSafeData();
            List<string> refused = new List<string>();
            int stepsKept = 0;

            // check is called after the blocking OpenSafe call returns.
            Action check = WhenOpen<EZWizard>(wiz =>
            {
                Button next = Get<Button>(wiz, "NextButton");
                TextBox hint = Get<TextBox>(wiz, "InitHintText");
                TextBox pw = Get<TextBox>(wiz, "InitHintsPasswordText");
                TextBox verify = Get<TextBox>(wiz, "InitHintsVerifyPasswordText");
                Action<string, string, string, bool> enter = (h, p, v, valid) =>
                {
                    hint.Text = h; pw.Text = p; verify.Text = v;
                    // The message box is set up before the click that raises it, and its text is
                    // read after the click.
                    Func<string> message = valid ? null : Answer("Button1");
                    int before = wiz.LocationListItemMap.Count;
                    next.PerformClick();
                    // stepsKept counts refused entries that added no hint to the map.
                    if (!valid) { refused.Add(message()); stepsKept += wiz.LocationListItemMap.Count == before ? 1 : 0; }
                };
                // The first click leaves the opening step.
                next.PerformClick();
                // The four entries are an empty hint, the first "cat", a second "cat" and a verify
                // that does not match. The first is refused, the second added, and the last two
                // refused. That gives the three kept steps and the three messages asserted below.
                enter("", "x", "x", false);
                enter("cat", "pcat", "pcat", true);
                enter("cat", "pcat", "pcat", false);
                enter("dog", "pdog", "other", false);
                // The remaining four hints bring the total to five, and the last click finishes
                // the wizard with OK.
                foreach (string h in Hints.Skip(1)) enter(h, "p" + h, "p" + h, true);
                next.PerformClick();
            }, WizardReady);
            // No file exists yet, so OpenSafe takes the wizard branch.
            bool opened = (bool)CallStatic(Program, "OpenSafe", safe, language, safePath);
            check();
            Assert.True(opened);
            Assert.Equal(3, stepsKept);
            Assert.Equal(new[] { "Hint must not be empty.", "Hint{cat} already exists. Hints must be unique.",
                "Hint password and verify password do not match." }, refused);
            Assert.True(File.Exists(safePath));
            Assert.All(Hints, h => Assert.Equal("p" + h, safe.GetHintPassword(h)));

            // The next start shows four hints and opens with their passwords.
            CryptoSafeData next2 = new CryptoSafeData();
            check = WhenOpen<ZenroLiaLogin>(login =>
            {
                TextBox box = Get<TextBox>(login, "PasswordTextBox");
                // login.Hints holds the challenge, so the answer is built from it.
                box.Text = Answer4(login.Hints);
                // The key handler is not public, so Enter is sent by calling it directly.
                Call(login, "PasswordTextBox_KeyDown", box, new KeyEventArgs(Keys.Return));
            });
            Assert.True((bool)CallStatic(Program, "OpenSafe", next2, language, safePath));
            check();
            // The "sky" hint is present, which shows the whole safe was loaded.
            Assert.True(next2.HintExists("sky"));

            // A wrong password is told and ends the program.
            Func<string> told = null;
            check = WhenOpen<ZenroLiaLogin>(login =>
            {
                TextBox box = Get<TextBox>(login, "PasswordTextBox");
                box.Text = "wrong";
                // The message is set up before Enter, because OpenSafe shows it after the login
                // closes.
                told = Answer("Button1");
                Call(login, "PasswordTextBox_KeyDown", box, new KeyEventArgs(Keys.Return));
            });
            Assert.False((bool)CallStatic(Program, "OpenSafe", new CryptoSafeData(), language, safePath));
            check();
            Assert.Equal("The password does not match the hints.", told());
        }

        /// <summary>Opens the wizard through Program, picks the function and runs the steps.</summary>
        static void RunWizard(string method, CryptoSafeData safe, string safePath, string function, Action<EZWizard, Button> steps)
        {
            Action check = WhenOpen<EZWizard>(wiz =>
            {
                // function names the wizard's radio button for that function.
                Get<RadioButton>(wiz, function).PerformClick();
                steps(wiz, Get<Button>(wiz, "NextButton"));
            }, WizardReady);
            // An empty MultiLanguage is passed, so the wizard keeps its own texts.
            CallStatic(Program, method, safe, new MultiLanguage(), safePath);
            check();
        }

        /// <summary>Goes to the list step, picks the name and says Yes to the confirmation.</summary>
        static void PickAndConfirm(EZWizard wiz, Button next, string name)
        {
            // The first click reaches the list, the name is chosen, and the second click asks for
            // the confirmation that Button1 answers.
            next.PerformClick();
            ComboBox list = Get<ComboBox>(wiz, "LocationList");
            list.SelectedIndex = list.FindStringExact(name);
            Func<string> confirm = Answer("Button1");
            next.PerformClick();
            confirm();
        }

        static CryptoSafeData Reopen(CryptoSafeData safe, string safePath)
        {
            CryptoSafeData opened = new CryptoSafeData();
            // The safe is opened from the file with the current challenge's answer, which proves
            // the change was saved.
            opened.LoadCurrentDataSet(safePath, Answer4(safe.GetCryptoSafePasswordHints(safePath)));
            return opened;
        }

        [Fact]
        public void PasswordWizardAddsModifiesAndRemovesLocations()
        {
            string safePath;
            CryptoSafeData safe = NewSafe(out safePath);

            RunWizard("PasswordWizard", safe, safePath, "AddNewPassword", (wiz, next) =>
            {
                // The wizard goes through the name and id step, the password and verify step, the
                // notes step and then finishes.
                next.PerformClick();
                Get<TextBox>(wiz, "LocationNameText").Text = "web";
                Get<TextBox>(wiz, "UserIdText").Text = "me";
                next.PerformClick();
                Get<TextBox>(wiz, "PasswordTextBox").Text = "secret";
                Get<TextBox>(wiz, "VerifyPasswordText").Text = "secret";
                next.PerformClick();
                Get<TextBox>(wiz, "Note1Text").Text = "note";
                next.PerformClick();
            });
            LocationListItem item = (LocationListItem)Reopen(safe, safePath).LocationPasswordList()["web"];
            Assert.Equal(new[] { "me", "secret", "note" }, new[] { item.Id, item.Password, item.Note1 });

            Func<string> refused = null;
            int step = 0;
            RunWizard("PasswordWizard", safe, safePath, "AddNewPassword", (wiz, next) =>
            {
                next.PerformClick();
                Get<TextBox>(wiz, "LocationNameText").Text = "web";
                Get<TextBox>(wiz, "UserIdText").Text = "other";
                refused = Answer("Button1");
                // A name that already exists is refused on step 2, and Cancel then means nothing
                // is saved.
                next.PerformClick();
                step = Get<int>(wiz, "CurrentStep");
                Get<Button>(wiz, "CancelButton").PerformClick();
            });
            Assert.Equal(2, step);
            Assert.StartsWith("There is already a password", refused());

            RunWizard("PasswordWizard", safe, safePath, "ModifyPassword", (wiz, next) =>
            {
                next.PerformClick();
                ComboBox list = Get<ComboBox>(wiz, "LocationList");
                list.SelectedIndex = list.FindStringExact("web");
                // "web" is picked, the id is changed, and the remaining steps are clicked through
                // with the password and note unchanged.
                next.PerformClick();
                Get<TextBox>(wiz, "UserIdText").Text = "you";
                next.PerformClick();
                next.PerformClick();
                next.PerformClick();
            });
            item = (LocationListItem)Reopen(safe, safePath).LocationPasswordList()["web"];
            Assert.Equal(new[] { "you", "secret", "note" }, new[] { item.Id, item.Password, item.Note1 });

            // After removal the saved list is empty.
            RunWizard("PasswordWizard", safe, safePath, "RemovePassword", (wiz, next) => PickAndConfirm(wiz, next, "web"));
            Assert.Empty(Reopen(safe, safePath).LocationPasswordList());
        }

        [Fact]
        public void HintWizardAddsRemovesAndListsHints()
        {
            string safePath;
            CryptoSafeData safe = NewSafe(out safePath);

            Func<string> refused = null;
            RunWizard("HintWizard", safe, safePath, "AddHintFunction", (wiz, next) =>
            {
                next.PerformClick();
                // The hint is typed into the UserIdText box.
                TextBox hint = Get<TextBox>(wiz, "UserIdText");
                hint.Text = "cat";
                refused = Answer("Button1");
                // "cat" is refused, and "moon" is then accepted in the same step.
                next.PerformClick();
                hint.Text = "moon";
                next.PerformClick();
                Get<TextBox>(wiz, "PasswordTextBox").Text = "pmoon";
                Get<TextBox>(wiz, "VerifyPasswordText").Text = "pmoon";
                next.PerformClick();
            });
            Assert.StartsWith("Hint{cat} already exists.", refused());
            Assert.Equal("pmoon", Reopen(safe, safePath).GetHintPassword("moon"));

            RunWizard("HintWizard", safe, safePath, "RemoveHintFunction", (wiz, next) => PickAndConfirm(wiz, next, "cat"));
            Assert.False(Reopen(safe, safePath).HintExists("cat"));

            string[] hashed = null, plain = null;
            RunWizard("HintWizard", safe, safePath, "ViewHintsListFunction", (wiz, next) =>
            {
                next.PerformClick();
                ListView view = Get<ListView>(wiz, "HintsListView");
                // Before the box is ticked, the second column shows 40-character values rather
                // than the passwords.
                hashed = view.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
                CheckBox plainText = Get<CheckBox>(wiz, "PlainTextPasswordCheck");
                plainText.Checked = true;
                // Setting Checked raises CheckedChanged but not Click, so the Click handler is
                // called directly.
                Call(wiz, "PlainTextPasswordCheck_Click", plainText, EventArgs.Empty);
                plain = view.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + "=" + i.SubItems[1].Text).ToArray();
                next.PerformClick();
            });
            // "cat" has been removed and "moon" added, so these five pairs remain.
            Assert.Equal(new[] { "dog=pdog", "moon=pmoon", "sea=psea", "sky=psky", "sun=psun" }, plain.OrderBy(x => x));
            Assert.All(hashed, h => Assert.Equal(40, h.Length));
        }

        [Fact]
        public void SafeRulesForLocationsHintsAndOptions()
        {
            CryptoSafeData safe = new CryptoSafeData();
            safe.InitializeCryptoSafeDataset();
            // A location with an empty id is not added.
            safe.AddLocation("web", "pw", "", "", "", "");
            Assert.Empty(safe.LocationPasswordList());
            safe.AddLocation("web", "pw", "me", "n1", "n2", "r");
            safe.AddLocation("bank", "pw2", "me2", "", "", "");
            safe.ModifyLocation("web", "pw3", "you", "a", "b", "c");
            SortedList list = safe.LocationPasswordList();
            // The list is a SortedList, so "bank" comes before "web".
            Assert.Equal(new object[] { "bank", "web" }, list.Keys.Cast<object>().ToArray());
            Assert.Equal("pw3", ((LocationListItem)list["web"]).Password);

            safe.AddHint("b", "p2");
            // A hint with an apostrophe is stored, found and read back.
            safe.AddHint("it's", "p1");
            Assert.True(safe.HintExists("it's"));
            Assert.Equal("p1", safe.GetHintPassword("it's"));
            // An unknown hint gives an empty password.
            Assert.Equal("", safe.GetHintPassword("none"));
            string hints, passwords;
            safe.GetEZGinaLogonCrypto(out hints, out passwords);
            // Both lists keep the order the hints were added in and are joined with carriage
            // returns.
            Assert.Equal("b\rit's", hints);
            Assert.Equal("p2\rp1", passwords);
            safe.RemoveHint("it's");
            Assert.False(safe.HintExists("it's"));

            // The arguments (false, true, false, true, false, "z") come back as tray false, alt
            // true, ctrl false, shift true, win false and key "z". Admin stays at its default of
            // false.
            safe.UpdateHotKeyOptions(false, true, false, true, false, "z");
            bool admin, tray, alt, ctrl, shift, win;
            string adminPassword, key;
            safe.GetCurrentOptions(out admin, out adminPassword, out tray, out alt, out ctrl, out shift, out win, out key);
            Assert.Equal(new[] { false, false, true, false, true, false }, new[] { admin, tray, alt, ctrl, shift, win });
            Assert.Equal("z", key);
        }

        [Fact]
        public void MultiLanguageLooksUpSavesLoadsAndTranslatesTheWizard()
        {
            MultiLanguage language = new MultiLanguage();
            // A new MultiLanguage lists only English.
            Assert.Equal(new[] { "English" }, language.GetLanguages().Cast<LanguageListItem>().Select(l => l.Language));
            language.UpdateLanguage("CancelButton", "0", "Abbrechen");
            language.UpdateLanguage("CancelButton", "1", "Annuler");
            // Updating the same key and code again replaces the text.
            language.UpdateLanguage("CancelButton", "1", "Annuler!");
            // The one-key indexer gives the text for code "0".
            Assert.Equal("Abbrechen", language["CancelButton"]);
            Assert.Equal("Annuler!", language["CancelButton", "1"]);
            // A missing key gives an empty string.
            Assert.Equal("", language["missing"]);

            // The language table is added by hand so that the saved file lists both languages.
            DataTable languages = language.LanguageDataSet.Tables.Add(MultiLanguage.Language_Table);
            languages.Columns.Add(MultiLanguage.Field_Language);
            languages.Columns.Add(MultiLanguage.Field_Language_Code);
            languages.Rows.Add("Deutsch", "0");
            languages.Rows.Add("Francais", "1");

            string dir = TempDir();
            string file = Path.Combine(dir, "Language.xml");
            language.SaveXml(file);
            MultiLanguage loaded = new MultiLanguage();
            Assert.True(loaded.LoadXml(file));
            Assert.Equal("Annuler!", loaded["CancelButton", "1"]);
            Assert.Equal(new[] { "Deutsch", "Francais" }, loaded.GetLanguages().Cast<LanguageListItem>().Select(l => l.Language));

            File.WriteAllText(Path.Combine(dir, "foreign.xml"), "<a>plain</a>");
            // An XML file of another shape and a missing file both give false.
            Assert.False(new MultiLanguage().LoadXml(Path.Combine(dir, "foreign.xml")));
            Assert.False(new MultiLanguage().LoadXml(Path.Combine(dir, "missing.xml")));

            // The wizard uses the loaded texts, so its Cancel button shows the code "0" text.
            EZWizard wizard = new EZWizard { MultiLanguageData = loaded, mCryptoSafe = NewSafe(out file), WizardType = EZWizard.EZWizardType.EZWizardType_Hint };
            string text = null;
            Action check = WhenOpen<EZWizard>(w => { text = Get<Button>(w, "CancelButton").Text; w.Close(); }, WizardReady);
            wizard.ShowDialog();
            check();
            Assert.Equal("Abbrechen", text);
        }
    }
}
