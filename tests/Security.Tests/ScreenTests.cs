/*
 * Drives three screens through their own controls: the message box in each mode, the login
 * dialog's password box, and the on-screen keyboard. Modal dialogs are handled by WhenOpen, armed
 * before ShowDialog so its timer acts inside the modal loop; the returned check is called after
 * ShowDialog returns and rethrows any failure from that loop.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Utilities;
using Xunit;
using static Security.Tests.TestHelpers;

namespace Security.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void MessageBoxShowsTheButtonsOfEachModeAndAnswersForThem()
        {
            string[] buttons = { "Button1", "Button2", "Button3", "Button4" };
            // Each answer sits at its button's position, and None marks a button that must stay
            // hidden; for example, mode_okcancel hides Button1 and answers OK on Button2 and
            // Cancel on Button3.
            var table = new (MyMessageMode mode, DialogResult[] answers)[]
            {
                (MyMessageMode.mode_ok, new[] { DialogResult.OK }),
                (MyMessageMode.mode_yesno, new[] { DialogResult.Yes, DialogResult.No }),
                (MyMessageMode.mode_okcancel, new[] { DialogResult.None, DialogResult.OK, DialogResult.Cancel }),
                (MyMessageMode.mode_yesnocancel, new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }),
                (MyMessageMode.mode_yesyesallnocancel, new[] { DialogResult.Yes, DialogResult.Ignore, DialogResult.No, DialogResult.Cancel }),
            };
            foreach (var row in table)
            {
                for (int b = 0; b < buttons.Length; b++)
                {
                    // Buttons past the end of the answers are hidden too, so mode_ok expects
                    // Button2 to Button4 to be hidden.
                    bool expectVisible = b < row.answers.Length && row.answers[b] != DialogResult.None;
                    // A new box is needed for every button, since each ShowDialog run ends by
                    // closing it.
                    EZMessageBox box = new EZMessageBox { MessageMode = row.mode, Message = "message" };
                    bool visible = false;
                    // The lambda captures the shared loop variable b, but it runs during the
                    // ShowDialog call below, before b moves on.
                    Action check = WhenOpen<EZMessageBox>(form =>
                    {
                        Button button = Get<Button>(form, buttons[b]);
                        visible = button.Visible;
                        if (visible) button.PerformClick(); else form.Close();
                    });
                    DialogResult result = box.ShowDialog();
                    check();
                    Assert.True(expectVisible == visible, row.mode + " " + buttons[b]);
                    Assert.Equal(expectVisible ? row.answers[b] : DialogResult.Cancel, result);
                }
            }
        }

        [Fact]
        public void LoginReturnTakesThePasswordAndEscapeCancels()
        {
            ZenroLiaLogin login = new ZenroLiaLogin { Hints = "a + b + c + d" };
            // The text box is taken before the dialog opens, so the lambda types into the same
            // control that is shown.
            TextBox box = Get<TextBox>(login, "PasswordTextBox");
            Action check = WhenOpen<ZenroLiaLogin>(form =>
            {
                box.Text = "abcd";
                // The key handler is invoked directly, as its event wiring would call it, instead
                // of sending a real keystroke.
                Call(form, "PasswordTextBox_KeyDown", box, new KeyEventArgs(Keys.Return));
            });
            DialogResult result = login.ShowDialog();
            check();
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal("abcd", login.Password);

            // A fresh dialog is used because the first one has closed; Escape must give Cancel and
            // leave Password empty although text was typed.
            login = new ZenroLiaLogin();
            box = Get<TextBox>(login, "PasswordTextBox");
            check = WhenOpen<ZenroLiaLogin>(form =>
            {
                box.Text = "typed";
                Call(form, "PasswordTextBox_KeyDown", box, new KeyEventArgs(Keys.Escape));
            });
            result = login.ShowDialog();
            check();
            Assert.Equal(DialogResult.Cancel, result);
            Assert.Equal("", login.Password);
        }

        [Fact]
        public void KeyboardTypesAtTheCaretWithShiftLockAndBackspace()
        {
            TextBox editing = new TextBox();
            ezKeyboard keyboard = new ezKeyboard { EditingBox = editing };
            // Show is not modal, so the buttons can be clicked straight from the test without
            // WhenOpen.
            keyboard.Show();
            SortedList keys = Get<SortedList>(keyboard, "KeyButtonMap");
            Action<string> click = k => ((Button)keys[k]).PerformClick();

            click("a");
            // SHIFT applies to one key and LOCK lasts until pressed again: a, B, c, then D and E
            // under LOCK, then f.
            click("SHIFT"); click("b"); click("c");
            click("LOCK"); click("d"); click("e"); click("LOCK"); click("f");
            Assert.Equal("aBcDEf", editing.Text);

            // With the caret after the 'a', BKSP deletes that 'a' and leaves the caret at 0; "-"
            // then goes in at 0 and the shifted "_" at 1, giving "-_BcDEf".
            editing.SelectionStart = 1;
            click("BKSP");
            Assert.Equal("BcDEf", editing.Text);
            click("-");
            click("SHIFT"); click("-");
            Assert.Equal("-_BcDEf", editing.Text);
            keyboard.Close();
        }
    }
}
