/*
 * Password dialog that shows the Title, Prompt and Hints set by the caller. Return stores the
 * typed text in Password and closes with DialogResult OK; Escape closes with Cancel. While the
 * password box has focus, an ezKeyboard window is opened for it and moved up 150 pixels. That
 * window is closed when the box loses focus or the form closes. Its closing callback clears the
 * reference, so the next focus creates a new one. Set the public fields before the form loads,
 * because Load copies them into the controls.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Utilities
{
    /// <summary>
    /// Password prompt showing the hints associated with the password.
    /// </summary>
    public class ZenroLiaLogin : System.Windows.Forms.Form
    {
        #region Public Variables 
        
        /// <summary>
        /// The designer sets the same default texts, but Load overwrites the caption and prompt
        /// with these fields.
        /// </summary>
        public string Title="ZenroLia Login";
        public string Prompt="Enter the password associated with these hints.";
        public string Hints="";
        /// <summary>
        /// Assigned only when Return is pressed, so it stays "" after Escape or any other way of
        /// closing.
        /// </summary>
        public string Password = "";

        #endregion

        #region Private Variables

        private System.Windows.Forms.Label HintsDisplayLabel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.ComponentModel.IContainer components = null;

        #endregion

        #region Constructors

        public ZenroLiaLogin()
        {
            InitializeComponent();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZenroLiaLogin));
            this.HintsDisplayLabel = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // HintsDisplayLabel
            // 
            this.HintsDisplayLabel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HintsDisplayLabel.ForeColor = System.Drawing.Color.Blue;
            this.HintsDisplayLabel.Location = new System.Drawing.Point(26, 65);
            this.HintsDisplayLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.HintsDisplayLabel.Name = "HintsDisplayLabel";
            this.HintsDisplayLabel.Size = new System.Drawing.Size(450, 39);
            this.HintsDisplayLabel.TabIndex = 0;
            this.HintsDisplayLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(30, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(446, 43);
            this.label1.TabIndex = 2;
            this.label1.Text = "Enter the password associated with these hints.";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Location = new System.Drawing.Point(30, 108);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '%';
            this.PasswordTextBox.Size = new System.Drawing.Size(446, 27);
            this.PasswordTextBox.TabIndex = 3;
            this.PasswordTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PasswordTextBox_KeyDown);
            this.PasswordTextBox.Leave += new System.EventHandler(this.PasswordTextBox_Leave);
            this.PasswordTextBox.Enter += new System.EventHandler(this.PasswordTextBox_Enter);
            // 
            // ZenroLiaLogin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 19F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.AntiqueWhite;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(527, 167);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.HintsDisplayLabel);
            this.Font = new System.Drawing.Font("Tahoma", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(535, 205);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(535, 205);
            this.Name = "ZenroLiaLogin";
            this.Text = "ZenroLia Login";
            this.Load += new System.EventHandler(this.ZenroLiaLogin_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ZenroLiaLogin_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void ZenroLiaLogin_Load(object sender, EventArgs e)
        {
            CenterToParent();

            // The fields are read only here, so changes made after the form has loaded are not
            // shown.
            Text = this.Title;
            label1.Text = Prompt;

            this.HintsDisplayLabel.Text = this.Hints;
            this.PasswordTextBox.Focus();
        }

        private void PasswordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The only place the typed text is copied out of the box.
                this.Password = this.PasswordTextBox.Text;
                this.DialogResult = DialogResult.OK;
                Close();
            }
            if (e.KeyCode == Keys.Escape)
            {
                this.DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        /// <summary>
        /// Kept in a field so repeated Enter events reuse one window instead of opening another.
        /// </summary>
        private ezKeyboard AntiKeyLogger = null;

        private void ezKeyboardClosingCallback()
        { AntiKeyLogger = null; }

        private void PasswordTextBox_Enter(object sender, EventArgs e)
        {            
            if (AntiKeyLogger == null)
            {
                AntiKeyLogger = new ezKeyboard();
                // sender is the password box, because only that control is wired to this handler.
                AntiKeyLogger.EditingBox = (TextBox)sender;
                AntiKeyLogger.ezKeyboardClosingCallback += new ezKeyboard.ezKeyboardClosingEvent(ezKeyboardClosingCallback);
            }

            AntiKeyLogger.Show();

            // Moves the window up 150 pixels from wherever Show placed it.
            AntiKeyLogger.Location = new Point(AntiKeyLogger.Location.X, 
                                               AntiKeyLogger.Location.Y-150);
       
        }

        private void PasswordTextBox_Leave(object sender, EventArgs e)
        {
            if (AntiKeyLogger != null)
            {
                AntiKeyLogger.Close();
                AntiKeyLogger = null;
            }
        }

        private void ZenroLiaLogin_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The Leave handler ignores its arguments, so nulls are fine. This closes the keyboard
            // window when the dialog closes while the box still has focus.
            PasswordTextBox_Leave(null, null);
        }
    }
}
