/*
 * Shows a modal message dialog whose buttons and returned DialogResult depend on a MyMessageMode.
 * Callers, usually through the static ShowMessage overloads, must set the public text and mode
 * fields before the form is shown, because the Load handler reads them once to set the title and
 * text and to choose which of four fixed buttons appear, with what caption and where. Each
 * button's Click handler maps that button, under the current mode, to a DialogResult and closes
 * the form, and ShowDialog returns that result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    public partial class EZMessageBox : Form
    {
        /// <summary>
        /// Load lays out the buttons from this once, and the click handlers read it again, so it
        /// should not change while the form is shown.
        /// </summary>
        public MyMessageMode MessageMode = MyMessageMode.mode_ok;
        public String AppLabelText = "";
        public String Message = "";
        /// <summary>
        /// An empty string selects the built-in caption for that button; any other value, null
        /// included, is used as given.
        /// </summary>
        public String YesText = "";
        public String NoText = "";
        public String OkText = "";
        public String CancelText = "";
        public String YesToAllText = "";

        public EZMessageBox()
        {
            InitializeComponent();
        }

        private void EZMessageBox_Load(object sender, EventArgs e)
        {
            CenterToParent();

            this.MessageTextBox.BackColor = Color.FromArgb(211, 229, 250);

            this.Text = AppLabelText; //Title
            this.MessageTextBox.Text = this.Message;
            this.MessageTextBox.DeselectAll(); //There are a few times where it remains selected, very annoying, but not all the time, hence why this call is here. 
            // Every button is hidden first so that only the ones the chosen mode turns back on are
            // shown.
            Button1.Visible = false;
            Button2.Visible = false;
            Button3.Visible = false;
            Button4.Visible = false;

            // The same button plays a different role in each mode, and the click handlers depend
            // on this mapping: in mode_okcancel Button2 is Ok and Button3 is Cancel, while in
            // mode_yesyesallnocancel Button2 is Yes to all and Button3 is No.
            switch (MessageMode)
            {
                case MyMessageMode.mode_yesno:
                    Button1.Text = YesText == String.Empty ? "Yes" : YesText;
                    Button2.Text = NoText == String.Empty ? "No" : NoText;
                    Button1.Visible = true;
                    Button2.Visible = true;

                    // Two 71-pixel buttons at x 112 and 194 leave an 11-pixel gap and sit roughly
                    // centred in the 374-pixel client area.
                    Button1.Location = new Point(112, 200);
                    Button2.Location = new Point(194, 200);
                    Button1.Focus();
                    break;
                case MyMessageMode.mode_okcancel:
                    Button2.Text = OkText == String.Empty ? "Ok" : OkText;
                    Button3.Text = CancelText == String.Empty ? "Cancel" : CancelText;
                    Button2.Visible = true;
                    Button3.Visible = true;

                    Button2.Location = new Point(112, 200);
                    Button3.Location = new Point(194, 200);
                    Button2.Focus();
                    break;
                case MyMessageMode.mode_yesnocancel:
                    Button1.Text = YesText == String.Empty ? "Yes" : YesText;
                    Button2.Text = NoText == String.Empty ? "No" : NoText;
                    Button3.Text = CancelText == String.Empty ? "Cancel" : CancelText;
                    Button1.Visible = true;
                    Button2.Visible = true;
                    Button3.Visible = true;

                    Button1.Location = new Point(62, 200);
                    Button2.Location = new Point(144, 200);
                    Button3.Location = new Point(225, 200);
                    Button1.Focus();
                    break;
                case MyMessageMode.mode_yesyesallnocancel:
                    Button1.Text = YesText == String.Empty ? "Yes" : YesText;
                    Button2.Text = YesToAllText == String.Empty ? "Yes to all" : YesToAllText;
                    Button3.Text = NoText == String.Empty ? "No" : NoText;
                    Button4.Text = CancelText == String.Empty ? "Cancel" : CancelText;
                    Button1.Visible = true;
                    Button2.Visible = true;
                    Button3.Visible = true;
                    Button4.Visible = true;

                    // Buttons placed 80 pixels apart and 71 wide span x 30 to 341, which fits
                    // within the 374-pixel client width.
                    Button1.Location = new Point(30, 200);
                    Button2.Location = new Point(110, 200);
                    Button3.Location = new Point(190, 200);
                    Button4.Location = new Point(270, 200); 
                    Button3.Focus();
                    break;
                case MyMessageMode.mode_ok:
                default:
                    Button1.Text = OkText == String.Empty ? "Ok" : OkText;
                    Button1.Visible = true;
                    Button1.Location = new Point(153, 200);
                    Button1.Focus();
                    break;
            }

            Button1.Focus(); //Setup default button
        }

        private void Button2_Click(object sender, EventArgs e)
        {
            switch (MessageMode)
            {
                case MyMessageMode.mode_yesyesallnocancel:
                    // DialogResult has no Yes-to-all value, so Ignore carries that choice back to
                    // the caller.
                    this.DialogResult = DialogResult.Ignore; //This button is named "Yes to all"
                    break;
                case MyMessageMode.mode_yesno:
                case MyMessageMode.mode_yesnocancel:
                    this.DialogResult = DialogResult.No;
                    break;
                case MyMessageMode.mode_okcancel:
                case MyMessageMode.mode_ok:
                    // In OK/Cancel mode Button2 is the Ok button.
                    this.DialogResult = DialogResult.OK;
                    break;
            }
            
            this.Close();
        }

        private void Button1_Click(object sender, EventArgs e)
        {
            // Button1 is the form's AcceptButton, so pressing Enter also comes here; it answers
            // Yes in the Yes modes and OK otherwise.
            switch (MessageMode)
            {
                case MyMessageMode.mode_yesno:
                case MyMessageMode.mode_yesnocancel:
                case MyMessageMode.mode_yesyesallnocancel:
                    this.DialogResult = DialogResult.Yes;
                    break;
                case MyMessageMode.mode_okcancel:
                case MyMessageMode.mode_ok:
                    this.DialogResult = DialogResult.OK;
                    break;
            }

            this.Close();
        }

        private void Button3_Click(object sender, EventArgs e)
        {
            // The designer sets Button3's own DialogResult to Cancel, and WinForms copies that to
            // the form before raising Click, so mode_okcancel, which has no case here, still
            // returns Cancel, while the mode_yesyesallnocancel case overwrites it with No.
            switch (MessageMode)
            {
                case MyMessageMode.mode_yesnocancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
                case MyMessageMode.mode_yesyesallnocancel:
                    this.DialogResult = DialogResult.No;
                    break;
            }
            
            this.Close();
        }

        private void Button4_Click(object sender, EventArgs e)
        {
            // Button4 is shown only in mode_yesyesallnocancel, where it is Cancel.
            switch (MessageMode)
            {
                case MyMessageMode.mode_yesyesallnocancel:
                    this.DialogResult = DialogResult.Cancel;
                    break;
            }

            this.Close();
        }

        #region STATIC
        public static DialogResult ShowMessage(string message)
        {
            return ShowMessage(message, "", MyMessageMode.mode_ok);
        }

        public static DialogResult ShowMessage(string message, string appTitle)
        {
            return ShowMessage(message, appTitle, MyMessageMode.mode_ok);
        }

        /// <summary>
        /// Blocks in ShowDialog until the dialog ends, then disposes the form, which a modally
        /// shown form needs because closing it does not dispose it.
        /// </summary>
        public static DialogResult ShowMessage(string message, string appTitle, MyMessageMode mode)
        {
            EZMessageBox msgBox = new EZMessageBox();
            msgBox.AppLabelText = appTitle;
            msgBox.Message = message;
            msgBox.MessageMode = mode;
            DialogResult result = msgBox.ShowDialog();
            msgBox.Dispose();
            return result;
        }
        #endregion
    }
}
