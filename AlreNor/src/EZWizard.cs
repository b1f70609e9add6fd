/*
 * Runs a modal, multi-step dialog that adds, modifies or removes stored password entries, adds,
 * removes or lists hints, or collects the first five hints, showing one stacked panel per step.
 * Load hides every panel and applies translations, then a one-shot timer calls InitializeFunction,
 * which shows the starting panel for WizardType. Each Next click goes through NextButton_Click to
 * a Process method that branches on the shared CurrentStep counter, validates the visible inputs,
 * advances the step, rewrites caption and instruction and swaps panels. The last step of most
 * flows fills the public result fields, edits the selected LocationListItem in place or calls
 * mCryptoSafe, then closes with OK. The caller must set WizardType, plus LocationListItemMap for
 * the password flows and mCryptoSafe for the hint flows, before the dialog loads.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Utilities;

namespace AlreNor
{
	/// <summary>
	/// Wizard that guides the user through maintaining passwords and hints.
	/// </summary>
	public class EZWizard : System.Windows.Forms.Form
	{
        //Public Enums

        //  Type of the wizard
        public enum EZWizardType
        {
            /// <summary>
            /// Each value selects a flow in NextButton_Click. Password and Hint start at a
            /// function-choice panel. Init_Hints runs the fixed five-hint setup and switches itself
            /// to Hint once the hints are stored.
            /// </summary>
            EZWizardType_Password,
            EZWizardType_Hint,
            /// <summary>
            /// CancelButton_Click asks for confirmation only while this value is set, and
            /// InitializeFunction resets CurrentStep to 0 and LocationListItemMap to null for it,
            /// so that the map doubles as the hint buffer.
            /// </summary>
            EZWizardType_Init_Hints
        }


        //-----------------------------------------------------------------
        //Private data members
        //-----------------------------------------------------------------

        //  wizard state
        private int CurrentStep      = 1;
        /// <summary>
        /// NumberOfSteps is used only to fill %2 in the caption. Each flow resets it on its first
        /// step, e.g. 4 for add password, 5 for modify password.
        /// </summary>
        private int NumberOfSteps    = 2;

        /// <summary>
        /// Every lookup in this class falls back to a built-in English text when the key is missing
        /// or maps to an empty string.
        /// </summary>
        public MultiLanguage MultiLanguageData = new MultiLanguage();

        //  hints variables
        public  EZWizardType  WizardType;
        /// <summary>
        /// In the remove-hint flow, RefreshHintListView fills this with hint strings, which are
        /// then copied into LocationList.
        /// </summary>
        private ArrayList CurrentHintsList = new ArrayList();

        //  password variables
        public  SortedList LocationListItemMap;
        /// <summary>
        /// This holds the Name of the clicked radio button, and NextButton_Click matches it against
        /// literal strings. Renaming a radio button in the designer therefore stops its flow from
        /// running.
        /// </summary>
        public  string     SelectedFunctionId = "AddNewPassword";
        /// <summary>
        /// These fields are outputs. They are read back after the dialog closes with OK and are
        /// filled only by the steps that finish a flow.
        /// </summary>
        public  string     theLocationName    = "";
        /// <summary>
        /// This field is written only by the add-password flow. The modify flow writes the id
        /// straight into the selected LocationListItem instead.
        /// </summary>
        public  string     theLocationId      = "";
        /// <summary>
        /// After an add finishes, this holds the password exactly as typed in PasswordTextBox,
        /// which step 3 has already matched against the verify box.
        /// </summary>
        public  string     theLocationPassword= "";
        public  string     theLocationNote1   = "";
        public  string     theLocationNote2   = "";
        public  string     theLocationRemarks = "";

        /// <summary>
        /// This saves the designer height of the instruction label while the intro screen enlarges
        /// it, so the next screen can restore it.
        /// </summary>
        private Size       InstructionLabelSize;

        /// <summary>
        /// The hint and init flows reach hint storage only through HintExists, AddHint, RemoveHint
        /// and RefreshHintListView on this object. Nothing in this class assigns it, so it must be
        /// set before those flows run. The password flows never use it.
        /// </summary>
        public CryptoSafeData mCryptoSafe;

        /// <summary>
        /// At most one on-screen keyboard exists at a time. Null means none is open.
        /// </summary>
        private Utilities.ezKeyboard AntiKeyLogger = null;

        //  designer controls
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Next starts disabled. Its Text is switched to Finish or Close on a flow's last step and
        /// is not set back, because the following click closes the dialog.
        /// </summary>
        private System.Windows.Forms.Button NextButton;
        /// <summary>
        /// The new modifier hides the inherited Form.CancelButton property. Every this.CancelButton
        /// in this class refers to this button, not to the form's Escape-key setting.
        /// </summary>
        private new System.Windows.Forms.Button CancelButton;
        /// <summary>
        /// This label shows the step caption built from the %1 and %2 templates, or a one-off
        /// message on the init screens.
        /// </summary>
        private System.Windows.Forms.Label WizardCaptionLabel;
        private System.Windows.Forms.Label InstructionLabel;
        private System.Windows.Forms.Panel EZFunctionPanel;
        private System.Windows.Forms.RadioButton RemovePassword;
        private System.Windows.Forms.RadioButton ModifyPassword;
        private System.Windows.Forms.RadioButton AddNewPassword;
        private System.Windows.Forms.Panel SelectLocationPanel;
        /// <summary>
        /// The password flows fill this sorted combo with LocationListItem objects, and the
        /// remove-hint flow fills it with plain strings. One dialog instance fills it only one of
        /// these ways, because each starts in a different WizardType.
        /// </summary>
        private System.Windows.Forms.ComboBox LocationList;
        private System.Windows.Forms.Label LocationNameLabel;
        private System.Windows.Forms.Panel EnterLocationNamePanel;
        /// <summary>
        /// In the password flows this holds the location name. The add-hint flow hides it together
        /// with LacationLabel.
        /// </summary>
        private System.Windows.Forms.TextBox LocationNameText;
        private System.Windows.Forms.Label LacationLabel;
        private System.Windows.Forms.Panel LocationPasswordPanel;
        private System.Windows.Forms.TextBox VerifyPasswordText;
        private System.Windows.Forms.Label VerifyPasswordLabel;
        /// <summary>
        /// The add, modify and add-hint flows share this box. Its Enter and Leave events open and
        /// close the on-screen keyboard.
        /// </summary>
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.Label PasswordLabel;
        /// <summary>
        /// In the password flows this holds the user id. In the add-hint flow it becomes the hint
        /// entry after its label and position are changed.
        /// </summary>
        private System.Windows.Forms.TextBox UserIdText;
        private System.Windows.Forms.Label LocationIdLabel;
        private System.Windows.Forms.Panel LocationNotesPanel;
        private System.Windows.Forms.TextBox RemarksText;
        private System.Windows.Forms.Label RemarksLabel;
        private System.Windows.Forms.TextBox Note2Text;
        private System.Windows.Forms.Label Note2Label;
        private System.Windows.Forms.TextBox Note1Text;
        private System.Windows.Forms.Label Note1Label;
        private System.Windows.Forms.Panel HintFunctionPanel;
        private System.Windows.Forms.RadioButton RemoveHintFunction;
        private System.Windows.Forms.RadioButton AddHintFunction;
        private System.Windows.Forms.RadioButton ViewHintsListFunction;
        private System.Windows.Forms.Panel ViewHintsListPanel;
        /// <summary>
        /// RefreshHintListView fills this list. Its two column titles come from the keys
        /// HintsListView_0 and HintsListView_1.
        /// </summary>
        private System.Windows.Forms.ListView HintsListView;
        private System.Windows.Forms.ColumnHeader HintHeader;
        private System.Windows.Forms.ColumnHeader HintPasswordHeader;
        /// <summary>
        /// Each click refills HintsListView, passing the box's current Checked state to
        /// RefreshHintListView.
        /// </summary>
        private System.Windows.Forms.CheckBox PlainTextPasswordCheck;
        /// <summary>
        /// This timer is a one-shot delay between Load and InitializeFunction. Its interval is set
        /// in Load, not in the designer.
        /// </summary>
        private System.Windows.Forms.Timer MyTimer;
        /// <summary>
        /// Only the Init_Hints flow uses this panel. It takes one hint with its password and verify
        /// entry per Next click.
        /// </summary>
        private System.Windows.Forms.Panel InitHintsPanel;
        private System.Windows.Forms.TextBox InitHintsVerifyPasswordText;
        private System.Windows.Forms.Label InitVerifyPasswordLabel;
        private System.Windows.Forms.TextBox InitHintsPasswordText;
        private System.Windows.Forms.Label InitPasswordLabel;
        private System.Windows.Forms.Label InitHintLabel;
        /// <summary>
        /// Its TextChanged handler sets Next enabled, and clearing it after each stored hint fires
        /// that handler again.
        /// </summary>
        private System.Windows.Forms.TextBox InitHintText;


		/// <summary>
		/// The constructor only builds the controls. Which screen appears is decided after Load,
		/// from fields set on the instance before it is shown.
		/// </summary>
		public EZWizard()
		{
            InitializeComponent();
		}

        /// <summary>
        /// The components container owns MyTimer, so disposing it stops and frees the timer before
        /// the base form disposes its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both the password and the hint radio buttons share this handler. Next starts disabled in
        /// the designer and is enabled only once a function is chosen.
        /// </summary>
        private void EZPasswordFunction_Click(object sender, EventArgs e)
        {
            // The cast holds because the designer wires this handler only to the six radio buttons
            // on EZFunctionPanel and HintFunctionPanel.
            RadioButton func = (RadioButton)sender;
            SelectedFunctionId            = func.Name;
            this.NextButton.Enabled = true;
        }

        //  anti key logger functionality
        private void ezKeyboardClosingCallback()
        {
             // The keyboard raises this when it closes. Clearing the field makes the next Enter
             // create a new keyboard instead of reusing the closed instance.
             AntiKeyLogger = null;
        }

        /// <summary>
        /// EditingBox is bound only when the keyboard is created. This still follows the focused
        /// box because Leave always closes and clears the keyboard.
        /// </summary>
        private void AntiKeyLoggerTextBox_Enter(object sender, EventArgs e)
        {
            // This handler is wired to four boxes: PasswordTextBox, VerifyPasswordText,
            // InitHintsPasswordText and InitHintsVerifyPasswordText.
            TextBox textBox = (TextBox)sender;

            //  initialize Anti Key-Logger
            if (AntiKeyLogger == null)
            {
                AntiKeyLogger = new Utilities.ezKeyboard();
                // The keyboard is created hidden. It becomes visible only after Show and after its
                // Location has been set below.
                AntiKeyLogger.Visible = false;
                AntiKeyLogger.EditingBox = textBox;
                // The closing event resets AntiKeyLogger to null, so the null checks here and in
                // Leave match whether a keyboard is open.
                AntiKeyLogger.ezKeyboardClosingCallback += new ezKeyboard.ezKeyboardClosingEvent(ezKeyboardClosingCallback);
            }

            AntiKeyLogger.Show ();
            // The keyboard is placed 50 px in from the form's left edge and 10 px above its bottom
            // edge. For example, a form at (200, 100) with height 300 puts the keyboard at (250,
            // 390).
            AntiKeyLogger.Location = new Point (this.Location.X + 50, this.Location.Y + this.Height - 10);
            AntiKeyLogger.Visible  = true;

        }

        /// <summary>
        /// Leave fires on each of the same four password boxes. Closing here means a keyboard never
        /// outlives the box it was bound to.
        /// </summary>
        private void AntiKeyLoggerTextBox_Leave(object sender, EventArgs e)
        {
            if (AntiKeyLogger != null)
            {
                AntiKeyLogger.Close ();
                // The field is cleared here as well as in the closing callback, so it is null
                // after Leave whichever of the two runs first.
                AntiKeyLogger = null;
            }
        }


        /// <summary>
        /// This is a shortcut for a message with only an OK button under the fixed title string
        /// used across this dialog.
        /// </summary>
        protected DialogResult ShowMessageDlg(string msg)
        {
            return ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_ok);
        }

        /// <summary>
        /// The message box keeps its own button captions unless a non-empty translation exists for
        /// that button.
        /// </summary>
        protected DialogResult ShowMessageDlg (string msg, string title, MyMessageMode mode)
        {
            // A new message box is built on each call, so the translated button captions are
            // looked up again every time.
            EZMessageBox eZMessageBox = new EZMessageBox();

            string buttonName;

            buttonName = MultiLanguageData["EZ_Message_YesText"]; 
            if (buttonName != null && buttonName != string.Empty)
            {
                eZMessageBox.YesText = buttonName;
            }
            buttonName = MultiLanguageData["EZ_Message_NoText"]; 
            if (buttonName != null && buttonName != string.Empty)
            {
                eZMessageBox.NoText = buttonName;
            }
            buttonName = MultiLanguageData["EZ_Message_OkText"]; 
            if (buttonName != null && buttonName != string.Empty)
            {
                eZMessageBox.OkText = buttonName;
            }
            buttonName = MultiLanguageData["EZ_Message_CancelText"]; 
            if (buttonName != null && buttonName != string.Empty)
            {
                eZMessageBox.CancelText = buttonName;
            }
            buttonName = MultiLanguageData["EZ_Message_YesToAllText"]; 
            if (buttonName != null && buttonName != string.Empty)
            {
                eZMessageBox.YesToAllText = buttonName;
            }

            eZMessageBox.AppLabelText  = title;
            eZMessageBox.Message       = msg;
            eZMessageBox.MessageMode   = mode;
            // ShowDialog blocks until the box closes. Callers compare the returned value with Yes
            // or No to branch.
            DialogResult ret           = eZMessageBox.ShowDialog();
            return ret;
        }

        //  Process Add new password functionality for Password Wizard.
        private void ProcessAddNewPassword ()
        {
            string msg = "";

            //  first step, initialize data
            if (CurrentStep == 1)
            {
                //  update current step and number of steps
                CurrentStep    = 2;
                // The add flow has four steps: function choice, then name and id, then password,
                // then notes. The caption template turns these into text such as "Step 2 of 4".
                NumberOfSteps  = 4;

                //  update instruction
                msg = MultiLanguageData["AddPasswordInstruction2"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter a location name and the user id associated with the password. "
                              + "The location name will be used to access the password. Click on Next to continue.";
                }
                this.InstructionLabel.Text = msg;

               
                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                // Placeholders are replaced by plain text substitution. For example, "Step %1 of
                // %2" at step 2 of 4 becomes "Step 2 of 4".
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;

                this.EZFunctionPanel.Visible       = false;
                this.EnterLocationNamePanel.Visible= true;
            }

            //  second step, collect location name, and userid
            else if (CurrentStep == 2)
            {
                //  validate data
                if (this.LocationNameText.Text == string.Empty || this.UserIdText.Text == string.Empty)
                {
                    msg = MultiLanguageData["EZ_Message_01"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Location name and id cannot be empty.";
                    }
                    this.ShowMessageDlg(msg);
                    // Returning without changing CurrentStep keeps step 2 and its panel, so the
                    // next click repeats the same validation.
                    return;
                }

                //  data must be unique
                if (this.LocationListItemMap.Contains(this.LocationNameText.Text))
                {
                    msg = MultiLanguageData["EZ_Message_02"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "There is already a password associated with the location name provided. "
                            + "Location name must be unique.";
                    }
                    this.ShowMessageDlg(msg); 
                    // The uniqueness test uses the keys of the caller's LocationListItemMap, so it
                    // follows that SortedList's comparer for case and culture.
                    return;
                }

                //  update instruction level
                CurrentStep    = 3;

                //  update instruction
                msg = MultiLanguageData["AddPasswordInstruction3"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter the password and re-enter password to verify, then click on Next to continue.";
                }
                this.InstructionLabel.Text = msg;

                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;

                //  switch to the next layout
                this.EnterLocationNamePanel.Visible = false;
                this.LocationPasswordPanel.Visible  = true;
                // Focus goes to the password box, which also fires its Enter handler and opens the
                // on-screen keyboard.
                this.PasswordTextBox.Focus();
            }

            //  third step, collect password, and verify password
            else if (CurrentStep == 3)
            {
                //  validate data
                if (this.PasswordTextBox.Text == string.Empty)
                {
                    msg = MultiLanguageData["EZ_Message_03"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Location password is empty.";
                    }
                    this.ShowMessageDlg(msg); 
                    return;
                }
                // The two boxes are compared as exact strings, so a trailing space in one of them
                // counts as a mismatch.
                if (this.PasswordTextBox.Text != this.VerifyPasswordText.Text)
                {
                    msg = MultiLanguageData["EZ_Message_04"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Location password and verify password do not match.";
                    }
                    this.ShowMessageDlg(msg); 
                    return;
                }

                //  update instruction level
                CurrentStep    = 4;
                // Step 4 is the last one, so Next is relabeled Finish before the notes panel
                // appears.
                msg = MultiLanguageData["NextButton_Finish"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Finish";
                }
                this.NextButton.Text    = msg;

                //  update instruction
                msg = MultiLanguageData["AddPasswordInstruction4"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter any additional information in the notes and remarks text boxes. Click on Finish to continue.";
                }
                this.InstructionLabel.Text = msg;

                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;

                //  switch to the next layout
                this.LocationPasswordPanel.Visible = false;
                // Only the notes panel is visible now. The name, id and password typed earlier
                // stay in their hidden boxes until step 4 reads them.
                this.LocationNotesPanel.Visible    = true;
            }

            //  fourth step, collect additional data
            else if (CurrentStep == 4)
            {
                // Fields are copied from the text boxes only here. Cancelling at any earlier step
                // leaves them at their previous values.
                theLocationName    = this.LocationNameText.Text;
                theLocationId      = this.UserIdText.Text;
                theLocationPassword= this.PasswordTextBox.Text;
                theLocationNote1   = this.Note1Text.Text;
                theLocationNote2   = this.Note2Text.Text;
                theLocationRemarks = this.RemarksText.Text;
            
                // Setting DialogResult before Close is what lets the caller of ShowDialog see OK
                // and then read the result fields.
                this.DialogResult  = DialogResult.OK;
                this.Close();
            }
        }

        //  Process Remove Location functionality for Password Wizard.
        private void ProcessRemoveLocation()
        {
            string msg = "";

            if (CurrentStep == 1)
            {
                //  update instruction level
                CurrentStep    = 2;          
                // The remove flow has two steps: choose the function, then select a location and
                // confirm.
                NumberOfSteps  = 2;          
                msg = MultiLanguageData["NextButton_Finish"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Finish";
                }
                // Selection is already the last step here, so Next becomes Finish as soon as the
                // list appears.
                this.NextButton.Text    = msg;

                //  update instruction
                msg = MultiLanguageData["RemoveLocationInstruction2"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Select the location associated with the password you "
                        + "want to remove. Click on Finish to continue." ;
                }
                this.InstructionLabel.Text = msg;

                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;



                //  reset list box selected items
                this.LocationList.SelectedIndex    = -1;

                //  hide current panel and show next panel
                this.EZFunctionPanel.Visible       = false;
                this.SelectLocationPanel.Visible   = true;
            }
            else if (CurrentStep == 2)
            {
                // validate data
                // make sure an item is selected
                if (this.LocationList.SelectedIndex < 0)
                {
                    msg = MultiLanguageData["EZ_Message_05"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Select the location associated with password that you want to remove.";
                    }
                    this.ShowMessageDlg(msg); 
                    // With nothing selected, the flow stays at step 2 and shows the prompt again
                    // on each click.
                    return;
                }

                //  ask the uer to confirm the deletion
                msg = MultiLanguageData["EZ_Message_06"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Are you sure that you want to remove the location '%1' and its associated password?";
                }

                // In the password flow, LocationList holds LocationListItem objects, so this cast
                // depends on InitializeFunction having filled it with them.
                LocationListItem item = ((LocationListItem) this.LocationList.SelectedItem);
                // The placeholder is filled by text replacement. For example, a location named
                // Bank turns "remove the location '%1'" into "remove the location 'Bank'".
                msg = msg.Replace("%1", item.Location);

                // The confirmation uses the Yes/No mode, so the branch below sees DialogResult.Yes
                // or DialogResult.No.
                DialogResult ret = this.ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno);

                // Only an explicit No aborts. Any other result from the message box goes on to
                // remove the location.
                if (ret == DialogResult.No)
                {
                    return;
                }

                // The removal is reported only through theLocationName. This method does not
                // change LocationListItemMap.
                theLocationName    = item.Location;
         
                this.DialogResult  = DialogResult.OK;
                this.Close();
            }
        }

        //  Process Modify Password functionality for Password Wizard.
        private void ProcessModifyPassword()
        {
            string msg = "";

            //  first step display list of locations
            if (CurrentStep == 1)
            {
                //  update instruction level
                CurrentStep    = 2;
                // The modify flow has five steps: function, select location, user id, password,
                // notes. Step 2 of 5 is the location list.
                NumberOfSteps  = 5;
                msg = MultiLanguageData["ModifyPasswordInstruction2"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Select the location associated with the password you "
                        + "want to modify. Click on Next to continue.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text  = msg;

                //  hide current panel and show next panel
                this.EZFunctionPanel.Visible       = false;
                this.SelectLocationPanel.Visible   = true;
            }

            //  second step, provide location name, user id
            else if (CurrentStep == 2)
            {
                //  a location must be selected
                if (this.LocationList.SelectedIndex < 0)
                {
                    // Without a selection this step returns without a message, and CurrentStep
                    // stays 2.
                    return;
                }

                //  populate data in text boxes from the selected location
                LocationListItem item = ((LocationListItem) this.LocationList.SelectedItem);
                // Steps 4 and 5 read SelectedItem again rather than keeping this reference, so the
                // selection must not change while the later panels are shown.
                this.LocationNameText.Text = item.Location;
                // The location name is the map key, so the box is disabled to keep it from being
                // edited. The name box stays disabled for the rest of this dialog.
                this.LocationNameText.Enabled = false;
                // All fields are loaded from the item at once. The later steps can then show the
                // current id and notes and keep them unless edited.
                this.UserIdText.Text       = item.Id;
                this.PasswordTextBox.Text  = item.Password;
                this.Note1Text.Text        = item.Note1;
                this.Note2Text.Text        = item.Note2;
                this.RemarksText.Text      = item.Remarks;

                //  update instruction level
                CurrentStep    = 3;
                msg = MultiLanguageData["ModifyPasswordInstruction3"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Modify the user id or click on Next to continue and keep the current user id.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text  = msg;

                //  hide current panel and show next panel
                this.SelectLocationPanel.Visible    = false;
                this.EnterLocationNamePanel.Visible = true;
            }

            //  third step, collect password, and verify password
            else if (CurrentStep == 3)
            {
                //  update instruction level
                CurrentStep    = 4;
                msg = MultiLanguageData["ModifyPasswordInstruction4"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter the new password and verify password or leave both of them "
                            + "blanks to keep the current passowrd. Click on Next to continue.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text  = msg;

                //  hide current panel and show next panel
                this.PasswordTextBox.Text          = "";
                // Both boxes start empty at step 4, and leaving the password box empty there keeps
                // the stored password.
                this.VerifyPasswordText.Text       = "";
                this.EnterLocationNamePanel.Visible= false;
                this.LocationPasswordPanel.Visible = true;
            }

            //  fourth step, verify password
            else if (CurrentStep == 4)
            {

                //  if both fields are empty keep the current password
                if (this.PasswordTextBox.Text == string.Empty)
                {
                    // An empty password box restores item.Password and skips the match check,
                    // whatever the verify box holds. For example, a blank password with "abc" in
                    // the verify box keeps the stored password.
                    LocationListItem item = ((LocationListItem) this.LocationList.SelectedItem);
                    this.PasswordTextBox.Text  = item.Password;
                }

                //  make sure to verify the new password
                //  validate data
                else if (this.PasswordTextBox.Text != string.Empty && this.PasswordTextBox.Text != this.VerifyPasswordText.Text)
                {
                    msg = MultiLanguageData["EZ_Message_04"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Location password and verify password do not match.";
                    }
                    this.ShowMessageDlg(msg); 
                    // A mismatch returns at step 4, and both boxes keep their contents for
                    // correction.
                    return;
                }

                //  update instruction level
                CurrentStep    = 5;
                // Notes are the last step of modify as well, so Finish is set before the notes
                // panel appears.
                msg = MultiLanguageData["NextButton_Finish"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Finish";
                }
                this.NextButton.Text    = msg;

                //  update instruction
                msg = MultiLanguageData["AddPasswordInstruction4"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter any additional information in the notes and remarks text boxes. Click on Finish to continue.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["PasswordWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text  = msg;

                //  switch to the next layout
                this.LocationPasswordPanel.Visible = false;
                this.LocationNotesPanel.Visible    = true;
            }

            //  fifth step, collect additional data
            else if (CurrentStep == 5)
            {
                // This is the same object that InitializeFunction took from LocationListItemMap.
                // Because LocationListItem is a reference type, the assignments below change the
                // caller's map entry directly.
                LocationListItem item = ((LocationListItem) this.LocationList.SelectedItem);
                theLocationName       = item.Location;

                // The location name is not reassigned here. Only the id, password, notes and
                // remarks of the existing item change.
                item.Id               = this.UserIdText.Text;
                // PasswordTextBox holds either the new password or, after step 4, the restored old
                // one, so the stored value is never blanked by this flow.
                item.Password         = this.PasswordTextBox.Text;
                item.Note1            = this.Note1Text.Text;
                item.Note2            = this.Note2Text.Text; 
                item.Remarks          = this.RemarksText.Text;
            
                // The edited values reach the caller only through the shared item. theLocationName
                // identifies which entry changed.
                this.DialogResult     = DialogResult.OK;
                this.Close();
            }
        }

        //  Process Add New Hint functionality for Hint Wizard.
        private void ProcessAddNewHint ()
        {
            string msg = "";

            //  first step, initialize data
            if (CurrentStep == 1)
            {
                //  hide current panel and show next panel
                this.HintFunctionPanel.Visible  = false;
                // The name row is hidden and UserIdText is reused as the hint entry, so step 2
                // validates UserIdText, not LocationNameText.
                this.LocationNameText.Visible   = false;
                this.LacationLabel.Visible      = false;
                msg = MultiLanguageData["Hint"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint:";
                }
                // The "Hint:" label replaces "User Id:" on the same label control, using the Hint
                // translation key.
                this.LocationIdLabel.Text       = msg;
                // The label and box are shifted 40 px left and 20 px up from their current spots
                // into the space left by the hidden name row. These are relative moves, applied
                // once because step 1 runs once per dialog.
                this.LocationIdLabel.Location   = new Point (this.LocationIdLabel.Location.X - 40, this.LocationIdLabel.Location.Y - 20);
                this.UserIdText.Location        = new Point (this.UserIdText.Location.X - 40, this.UserIdText.Location.Y - 20);
                // The name panel is reused for the hint entry instead of a separate panel.
                this.EnterLocationNamePanel.Visible = true;


                //  update current step and number of steps
                CurrentStep    = 2;
                // The add-hint flow has three steps: function, hint text, then password. Password
                // entry is the last one.
                NumberOfSteps  = 3;

                //  update instruction
                msg = MultiLanguageData["AddHintInstruction2"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter the hint name. Click on Next to continue.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["HintWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;

            }

            //  second step, collect hint
            else if (CurrentStep == 2)
            {
                //  validate data
                if (this.UserIdText.Text == string.Empty)
                {
                    msg = MultiLanguageData["EZ_Message_07"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint must not be empty.";
                    }
                    this.ShowMessageDlg(msg);
                    // An empty hint leaves the flow at step 2, and no call is made to mCryptoSafe.
                    return;
                }

                //  data must be unique
                if (mCryptoSafe.HintExists(this.UserIdText.Text))
                {
                    msg = MultiLanguageData["EZ_Message_08"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint{%1} already exists. To change its password remove it first, "
                              + "then add it again with the new password.";
                    }
                    // For example, the hint "dog" turns the fallback into "Hint{dog} already
                    // exists...".
                    msg = msg.Replace("%1", this.UserIdText.Text);
                    this.ShowMessageDlg(msg); 
                    return;
                }


                // Step 3 is the last one, so Finish is set before the password panel appears.
                msg = MultiLanguageData["NextButton_Finish"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Finish";
                }
                // This relabel happens before CurrentStep changes, so it applies even though the
                // caption below still reads step 3 of 3.
                this.NextButton.Text = msg;

                //  update instruction level
                CurrentStep    = 3;

                //  update instruction
                msg = MultiLanguageData["AddHintInstruction3"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Enter the password and re-enter password to verify, then click on Next to continue.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["HintWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;

                this.EnterLocationNamePanel.Visible= false;
                // The hint text remains in the hidden UserIdText, and step 3 reads it from there
                // when storing.
                this.LocationPasswordPanel.Visible = true;
            }

            //  third step, collect password and hint
            else if (CurrentStep == 3)
            {
                //  validate data
                if (this.PasswordTextBox.Text == string.Empty)
                {
                    msg = MultiLanguageData["EZ_Message_09"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint password is empty.";
                    }
                    this.ShowMessageDlg(msg);
                    return;
                }
                // The password and verify boxes must match exactly, as in the password flow.
                if (this.PasswordTextBox.Text != this.VerifyPasswordText.Text)
                {
                    msg = MultiLanguageData["EZ_Message_10"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint password and verify password do not match.";
                    }
                    this.ShowMessageDlg(msg); 
                    return;
                }

                //  add the hint to the list of hints
                mCryptoSafe.AddHint(this.UserIdText.Text, this.PasswordTextBox.Text);

                // Only mCryptoSafe records the new hint. None of the public result fields is
                // written by this flow.
                this.DialogResult      = DialogResult.OK;
                this.Close();
            }
        }

        //  Process Remove Hint functionality for Hint Wizard.
        private void ProcessRemoveHint()
        {
            string msg = "";

            //  first step, initialize data
            if (CurrentStep == 1)
            {
                //  update instruction level
                CurrentStep    = 2;
                // The remove-hint flow has two steps: list the hints, then select and confirm.
                NumberOfSteps  = 2;
                msg = MultiLanguageData["NextButton_Finish"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Finish";
                }
                // Selection is the last step here, so Next shows Finish immediately.
                this.NextButton.Text    = msg;

                //  update instruction
                msg = MultiLanguageData["RemoveHintInstruction2"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Select the hint that you want to remove. Click on Finish to continue.";
                }
                this.InstructionLabel.Text = msg;
                msg = MultiLanguageData["HintWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint wizard Step %1 of %2";
                }
                msg = msg.Replace("%1", CurrentStep.ToString()); 
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;


                //  read the list of hints and populate the list box
                mCryptoSafe.RefreshHintListView (CurrentHintsList);
                // The strings returned through CurrentHintsList are added as plain items, which is
                // why step 2 casts SelectedItem to String.
                for (int i = 0; i < CurrentHintsList.Count; i++)
                {
                    // LocationList is sorted, so hints appear alphabetically regardless of the
                    // order in CurrentHintsList.
                    LocationList.Items.Add((String) CurrentHintsList[i]);
                }
                //  reset list box selected items
                LocationList.SelectedIndex = -1;

                //  hide current panel and show next panel
                HintFunctionPanel.Visible  = false;
                // SelectLocationPanel is shared with the password flows. Here its combo holds hint
                // strings instead of LocationListItem objects.
                SelectLocationPanel.Visible= true;
            }


            //  second step, remove hint
            else if (CurrentStep == 2)
            {
                //  validate data
                if (LocationList.SelectedIndex < 0)
                {
                    msg = MultiLanguageData["EZ_Message_11"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Select the Hint that you want to remove.";
                    }
                    this.ShowMessageDlg(msg);
                    return;
                }


                //  ask the uer to confirm the deletion
                msg = MultiLanguageData["EZ_Message_11"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Are you sure that you want to remove the selected hint (%1)?";
                }

                // The selected string serves as the key passed to RemoveHint and as the name
                // reported back to the caller.
                theLocationName    = ((String) LocationList.SelectedItem);
                msg = msg.Replace("%1", theLocationName);

                // The same Yes/No confirmation as the password removal, with the hint text placed
                // into %1.
                DialogResult ret = this.ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno);

                // Only an explicit No aborts the removal.
                if (ret == DialogResult.No)
                {
                    // A No answer keeps the flow at step 2 with the selection intact.
                    return;
                }

                //  remove the hint from the safe
                mCryptoSafe.RemoveHint (theLocationName);

                // The hint has already been removed through mCryptoSafe when the dialog returns
                // OK.
                this.DialogResult   = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// This two-click flow shows the list, then closes with OK. Cancel is disabled while the
        /// list is shown, so the only exit is the Close button. ProcessInitHints also enters it
        /// directly with CurrentStep reset to 1.
        /// </summary>
        private void ProcessViewHintsList ()
        {
            //  first step, initialize data
            if (CurrentStep == 1)
            {
                // The view flow has two steps: show the list, then close.
                CurrentStep    = 2;
                NumberOfSteps  = 2;
                string msg = MultiLanguageData["NextButton_Close"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Close";
                }
                // The Close label tells the user that the next click ends the dialog rather than
                // moving on.
                this.NextButton.Text = msg;
                this.CancelButton.Enabled = false;

                //  update list of hints
                mCryptoSafe.RefreshHintListView (this.HintsListView, this.PlainTextPasswordCheck.Checked);
                //  hide current panel and show next panel
                this.HintFunctionPanel.Visible = false;
                // ViewHintsListPanel is the one panel RePositionControls leaves at its designer
                // location.
                this.ViewHintsListPanel.Visible = true;
            }
            else if (CurrentStep == 2)
            {
                // The view flow changes nothing, so OK here only means the user closed the list.
                this.DialogResult             = DialogResult.OK;
                this.Close();
            }
        }

        //  Process Initial Process Hints functionality for Hint Wizard.
        private void ProcessInitHints ()
        {
            string msg = "";

            // This variable is reused both for each hint being stored and for each hint handed to
            // AddHint in the final loop.
            LocationListItem item = null;

            //  prepare for adding the next hint
            if (LocationListItemMap == null)
            {
                msg = MultiLanguageData["InitHintsWizardSteps0"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Let's get you started";
                }
                // At this point CurrentStep is 0, so a translated caption using %1 shows 0.
                msg = msg.Replace("%1",CurrentStep.ToString());
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                // This caption is set while the map is still null. It is followed by the larger
                // intro instruction text.
                this.WizardCaptionLabel.Text = msg;

                //  Save InstructionLabel Size
                InstructionLabelSize = InstructionLabel.Size;

                //  Resize the Label so all text is visible
                InstructionLabel.Size  = new Size (InstructionLabelSize.Width, 180);

                // This intro text is long, which is why the label was enlarged to a height of 180
                // just above.
                msg = MultiLanguageData["InitAddHintInstruction"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "You need at least 5 hints to start using the "
                            + "program. The hints and their associated passwords "
                            + "are the key to opening the passwords safe. Every time "
                            + "you start the program 4 of your hints will be used as the "
                            + "challange. You will have to enter the password for each of the hints "
                            + "in the order presented. Think of 5 hints only significant "
                            + "to you and a hard to guess password for each hint. "
                            + "When you are ready "
                            + "click on Next to continue.";
                }
                InstructionLabel.Text        = msg;
                // The designer leaves Next disabled, so enabling it here is what lets the user
                // leave the intro.
                NextButton.Enabled           = true;

                // A non-null map marks the intro as done, so the next click enters the CurrentStep
                // 0 branch.
                LocationListItemMap          = new SortedList();

                // Returning here leaves CurrentStep at 0, so the next click is caught by the
                // branch below.
                return;
            }

            //  prepare for adding the first hint
            if (CurrentStep == 0)
            {
                // Hint 1 of 5 starts here. NumberOfSteps equals the five hints that this flow
                // requires.
                CurrentStep   = 1;
                NumberOfSteps = 5;

                //  update title and message display
                msg = MultiLanguageData["InitHintsWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Initialize password file hint %1 of %2";
                }
                msg = msg.Replace("%1",CurrentStep.ToString());
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;


                // This restores the designer size saved on the intro screen.
                this.InstructionLabel.Size = InstructionLabelSize;

                msg = MultiLanguageData["InitAddHintInstruction"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "You need at least 5 hints to start using the "
                            + "program. Enter the hint and the hint password. "
                            + "Click on Next to continue.";
                }
                // This instruction stays on screen while the first hint is typed. Each stored hint
                // replaces it with the remaining count.
                InstructionLabel.Text  = msg;

                //  show the InitHintsPanel for user input
                InitHintsPanel.Visible = true;
                // Returning here keeps the empty InitHintsPanel from being validated on the same
                // click that shows it.
                return;
            }


            //verify hint information
            if (LocationListItemMap.Count != 5)
            {
                // validate hint data
                if (InitHintText.Text == string.Empty)
                {
                    msg = MultiLanguageData["EZ_Message_07"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint must not be empty.";
                    }
                    this.ShowMessageDlg(msg);
                    return;
                }

                //  hints data must be unique within the current list
                if (LocationListItemMap.Contains(InitHintText.Text))
                {
                    // Duplicates are checked only against the hints typed in this dialog, through
                    // the SortedList keys. The existing hint storage is not consulted.
                    msg = MultiLanguageData["EZ_Message_12"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint{%1} already exists. Hints must be unique.";
                    }
                    msg = msg.Replace("%1", InitHintText.Text);
                    this.ShowMessageDlg(msg); 
                    return;
                }
                //  validate password
                if (InitHintsPasswordText.Text == string.Empty)
                {
                    msg = MultiLanguageData["EZ_Message_09"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint password is empty.";
                    }
                    this.ShowMessageDlg(msg);
                    return;
                }
                // The password and its verify entry must match exactly before the hint is stored.
                if (InitHintsPasswordText.Text != InitHintsVerifyPasswordText.Text)
                {
                    msg = MultiLanguageData["EZ_Message_10"]; 
                    if (msg == null || msg == string.Empty)
                    {
                        msg = "Hint password and verify password do not match.";
                    }
                    this.ShowMessageDlg(msg); 
                    return;
                }

		        // A new LocationListItem is created for each hint, so each map entry is a separate
		        // object.
		        item         = new LocationListItem();
                item.Location= InitHintText.Text;
                item.Password= InitHintsPasswordText.Text;

                // Only the hint text and its password are kept. The other LocationListItem fields
                // stay at their defaults.
                LocationListItemMap[InitHintText.Text] = item;

                //  clear hint input data
                InitHintText.Text               = "";
                // Clearing the boxes readies the panel for the next hint. The previous hint text
                // was not empty, so clearing it fires TextChanged, which sets Next enabled.
                InitHintsPasswordText.Text      = "";
                InitHintsVerifyPasswordText.Text= "";

                //  update instruction level
                CurrentStep    = LocationListItemMap.Count + 1;
                // CurrentStep becomes Count + 1. For example, after the second hint is stored
                // Count is 2, so the caption reads hint 3 of 5. After the fifth hint it briefly
                // computes 6 of 5, but the block below replaces the caption in the same call.
                NumberOfSteps = 5;

                msg = MultiLanguageData["InitHintsWizardSteps"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Initialize password file hint %1 of %2";
                }
                msg = msg.Replace("%1",CurrentStep.ToString());
                msg = msg.Replace("%2",NumberOfSteps.ToString());
                this.WizardCaptionLabel.Text = msg;

                msg = MultiLanguageData["InitAddHintInstruction2"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "At least 5 hints are needed to start using the program. You have %1 more hints to add. "
                            + "Enter the hint and the hint password. Click on Next to continue.";
                }
                // For example, 2 stored hints gives 5 - 2 = 3 more to add.
                msg = msg.Replace("%1", (5- LocationListItemMap.Count).ToString());
                // For example, with four hints stored, the fallback text reads "You have 1 more
                // hints to add".
                InstructionLabel.Text = msg;
            }



            //  go to the next phase
            if (LocationListItemMap.Count == 5)
            {
                // SortedList.GetByIndex walks the keys in sorted order. The hints are therefore
                // passed to AddHint sorted by hint text, not in the order they were typed.
                for (int i = 0; i < LocationListItemMap.Count; i++)
                {
                    item = (LocationListItem) LocationListItemMap.GetByIndex(i);
                    // The third argument, true, is passed only from this setup loop. The add-hint
                    // flow calls the two-argument form.
                    mCryptoSafe.AddHint(item.Location, item.Password, true);
                }

                //  hide the data entry for hint password
                InitHintsPanel.Visible = false;

                //  update instruction
                msg = MultiLanguageData["InitHintsWizardSteps6"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hints added. Click on Close to save the file.";
                }
                this.WizardCaptionLabel.Text = msg;

			    // The column titles are set here because InitializeFunction's Hint branch, which
			    // also titles them, returned early for Init_Hints.
			    ColumnHeader columnHeader = HintsListView.Columns[0];
                msg = MultiLanguageData["HintsListView_0"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint";
                }
			    columnHeader.Text         = msg;

			    // The second column takes the HintsListView_1 key, or the fallback "Password".
			    columnHeader = HintsListView.Columns[1];
                msg = MultiLanguageData["HintsListView_1"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password";
                }
			    columnHeader.Text         = msg;

                // Switching WizardType and SelectedFunctionId sends later Next clicks to the
                // view-list flow. Setting CurrentStep to 1 makes the call below show the list, and
                // the next click closes with OK. From here the Cancel confirmation for init mode
                // no longer applies.
                CurrentStep    = 1;
                SelectedFunctionId = "ViewHintsListFunction";
                WizardType         = EZWizardType.EZWizardType_Hint;

                ProcessViewHintsList();
            }
        }

	    /// <summary>
	    /// This dispatches on WizardType first, then on the selected radio button name. An
	    /// unrecognized name leaves the click without effect.
	    /// </summary>
	    private void NextButton_Click (object sender, System.EventArgs e)
        {
            //  Password Wizard
            if (WizardType == EZWizardType.EZWizardType_Password)
            {
                // The names match the Name properties of the three radio buttons on
                // EZFunctionPanel. The default case covers any other value.
                switch (SelectedFunctionId)
                {
                    case "AddNewPassword":
                        this.ProcessAddNewPassword();
                        break;

                    case "ModifyPassword":
                        this.ProcessModifyPassword();
                        break;

                    case "RemovePassword":
                        this.ProcessRemoveLocation();
                        break;

                    default:
                        break;
                }
            }

            //  Hints Wizard
            else if (WizardType == EZWizardType.EZWizardType_Hint)
            {
                // The field's initial value, AddNewPassword, matches no case here. Next stays
                // disabled until a hint button is clicked, and that click replaces the value.
                switch (SelectedFunctionId)
                {
                    case "AddHintFunction":
                        this.ProcessAddNewHint();
                        break;

                    case "RemoveHintFunction":
                        this.ProcessRemoveHint();
                        break;

                    case "ViewHintsListFunction":

                        this.ProcessViewHintsList();
                        break;

                    default:
                        break;
                }
            }

            //  Init Hints Wizard
            else if (WizardType == EZWizardType.EZWizardType_Init_Hints)
            {
                // Init mode ignores SelectedFunctionId. ProcessInitHints tracks its progress
                // through the map's null state, CurrentStep and the map's Count.
                this.ProcessInitHints();
            }
        }

        /// <summary>
        /// During initial hint setup, cancelling needs confirmation. Yes means keep adding hints,
        /// and any other answer closes with Cancel.
        /// </summary>
        private void CancelButton_Click(object sender, System.EventArgs e)
        {
            if (WizardType == EZWizardType.EZWizardType_Init_Hints)
            {
                string msg = MultiLanguageData["Init_Hints_Cancelled"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "You need at least 5 hints to start using the program. "
                                + "If you abort now, any hints created will be discarded and the program "
                                + "will terminate. Continue Adding the hints? Click on 'Yes' to continue "
                                + "adding the hints. Click on 'No' to abort and exit the program.";
                }
                
                // A Yes answer returns at once, leaving the current step and the hints typed so
                // far as they are.
                if (this.ShowMessageDlg(msg, "ZenroLia", MyMessageMode.mode_yesno) == DialogResult.Yes)
                {
                    return;
                }
            }

            // The result fields are not reset here, so any values written before a cancel remain
            // on the instance.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// The designer leaves the panels at scattered positions. This stacks them at nearly the
        /// same spot, so the flows must keep exactly one panel visible at a time.
        /// </summary>
        private void RePositionControls ()
        {
            // The InitHints, password and notes panels sit at y 120, and the three panels 100 px
            // high sit at y 125. ViewHintsListPanel keeps its designer spot at (5, 38).
            InitHintsPanel.Location       = new Point (14, 120);
            HintFunctionPanel.Location    = new Point (14,125);
            SelectLocationPanel.Location  = new Point (14,125);
            EnterLocationNamePanel.Location=new Point (14,125);
            LocationPasswordPanel.Location= new Point (14,120);
            LocationNotesPanel.Location   = new Point (14,120);
        }

        /// <summary>
        /// The timer is stopped first so InitializeFunction runs only once, 250 ms after Load.
        /// </summary>
        private void MyTimer_Tick(object sender, System.EventArgs e)
        {
            MyTimer.Stop();

            // Because the tick comes after Load has finished, the first screen is chosen only once
            // translation and panel hiding are done.
            InitializeFunction();
        }



        /// <summary>
        /// This walks the control tree recursively, using each control's Name as the translation
        /// key. When no translation exists and UpdateLanguageDataFile is set, the control's current
        /// text is recorded under that key for the current language. Controls with no Name, and
        /// their children, are skipped.
        /// </summary>
        private void SetMultiLanguageText (Control ctrl, string language)
        {
            if (ctrl == null || ctrl.Name == null || ctrl.Name == String.Empty)
            {
                return;
            }
            // The control's Name serves as the translation key, so renaming a control in the
            // designer changes which text it gets.
            string keyName = ctrl.Name;
            string ctrlText = MultiLanguageData[keyName];
            if (ctrlText == null || ctrlText == string.Empty)
            {
                if (MultiLanguageData.UpdateLanguageDataFile)
                {
                    MultiLanguageData.UpdateLanguage (keyName, MultiLanguageData.CurrentLanguage, ctrl.Text);
                }
            }
            else
            {
                ctrl.Text = ctrlText;
            }

            // Children are visited after their parent, depth first, in their Controls order.
            for (int i = 0; i < ctrl.Controls.Count; i++)
            {
                SetMultiLanguageText (ctrl.Controls[i], language);
            }
        }

        private void SetMultiLanguageText (string language)
        {
            // The language is set before the walk, so every UpdateLanguage call below records text
            // under this language.
            MultiLanguageData.CurrentLanguage = language;

            Control ctrl = null;

            for (int i = 0; i < this.Controls.Count; i++) 
            {
                ctrl = Controls[i];
                SetMultiLanguageText(ctrl, language);
            }
            // The form is walked last. Its walk visits the same child controls a second time and
            // also translates the form's own title through the key EZWizard.
            SetMultiLanguageText (this, language);



            //  Handle the ListView Column Header Manually

            ColumnHeader colHeader   = null;
            string langText          = "";
            // ColumnHeader is not a Control, so the recursive walk never reaches the headers. They
            // are matched by index to the keys HintsListView_0 and HintsListView_1.
            for (int i = 0; i < this.HintsListView.Columns.Count; i++)
            {
                colHeader   = HintsListView.Columns[i];
                langText    = MultiLanguageData["HintsListView_" + i.ToString()];
                if (langText != null && langText != string.Empty)
                {
                    colHeader.Text = langText;
                }
            }
        }

        /// <summary>
        /// Every panel is hidden here. InitializeFunction later shows the one that fits WizardType.
        /// </summary>
        private void EZWizard_Load(object sender, System.EventArgs e)
		{
            // CenterToParent fixes the form's Location. The on-screen keyboard is later positioned
            // relative to that Location.
            CenterToParent();

            string msg = MultiLanguageData["PasswordWizardStep0"]; 
            if (msg == null || msg == string.Empty)
            {
                msg = "One moment. Loading Password File....";
            }
            WizardCaptionLabel.Text = msg;

            //  reposition panels
            this.RePositionControls();

            //  hide all panels
            this.InstructionLabel.Text      = "";
            this.InitHintsPanel.Visible     = false;
            this.HintFunctionPanel.Visible  = false;				
            this.EZFunctionPanel.Visible    = false;
            this.ViewHintsListPanel.Visible  = false;
            this.SelectLocationPanel.Visible= false;
            this.EnterLocationNamePanel.Visible=false;
            this.LocationPasswordPanel.Visible=false;
            this.LocationNotesPanel.Visible = false;

            //  Set language
            SetMultiLanguageText (this.MultiLanguageData.CurrentLanguage);

            //  Wait for Language Translations to complete
            this.MyTimer.Interval = 250;
            // Translations are applied synchronously above. The timer only delays
            // InitializeFunction by 250 ms after Load returns.
            this.MyTimer.Start();
        }

        /// <summary>
        /// InitializeFunction chooses the starting screen for WizardType, and MyTimer_Tick calls it
        /// once.
        /// </summary>
        private void InitializeFunction ()
        {
            String msg         = "";

            //  init hints
            if (WizardType == EZWizardType.EZWizardType_Init_Hints)
            {
                // A null map plus step 0 makes the first ProcessInitHints call show the intro
                // screen.
                CurrentStep = 0;
                this.LocationListItemMap = null;
                ProcessInitHints();
                return;
            }

            // The password and hint types share this instruction text. Init mode has already
            // returned with its own intro.
            msg = MultiLanguageData["PasswordWizardStart"]; 
            if (msg == null || msg == string.Empty)
            {
                msg = "What will you like to do? Select the operation you want and "
                        + "click on Next to continue. Click Cancel to abort.";
            }
            InstructionLabel.Text = msg;

            // password wizard
            if (this.WizardType == EZWizardType.EZWizardType_Password)
            {
                msg = MultiLanguageData["PasswordWizardStep1"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password wizard Step 1";
                }
                WizardCaptionLabel.Text = msg;
                LocationListItem item = null;
                // The items are added in the map's sorted key order. The combo is sorted as well,
                // and the same objects are later edited in place by the modify flow.
                for (int i = 0; i < LocationListItemMap.Count; i++)
                {
                    item = (LocationListItem) LocationListItemMap.GetByIndex(i);
                    // The combo displays each LocationListItem by its string form and sorts by it,
                    // since no display member is set.
                    LocationList.Items.Add(item);
                }
                //  reset list box selected items
                LocationList.SelectedIndex = -1;

                // hide current panel and show next panel
                HintFunctionPanel.Visible = false;
                // Next stays disabled until one of the three password radio buttons is clicked.
                EZFunctionPanel.Visible   = true;
                return;
            }

            // hint wizard
            if (WizardType == EZWizardType.EZWizardType_Hint)
            {
                msg = MultiLanguageData["HintWizardStep1"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint wizard Step 1";
                }
                WizardCaptionLabel.Text = msg;

                // Titling the columns here prepares the list for the view-hints flow, which fills
                // it later.
                ColumnHeader columnHeader = HintsListView.Columns[0];
                msg = MultiLanguageData["HintsListView_0"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Hint";
                }
                columnHeader.Text = msg;
                columnHeader      = HintsListView.Columns[1];
                msg = MultiLanguageData["HintsListView_1"]; 
                if (msg == null || msg == string.Empty)
                {
                    msg = "Password";
                }
                columnHeader.Text = msg;

                EZFunctionPanel.Visible    = false;
                // Only HintFunctionPanel is shown, and Next stays disabled until one of its
                // buttons is clicked.
                this.HintFunctionPanel.Visible = true;
            }
        }

        private void PlainTextPasswordCheck_Click(object sender, System.EventArgs e)
        {
            // The Checked state is read after the click has toggled it, so the refill uses the
            // box's new state.
            mCryptoSafe.RefreshHintListView (this.HintsListView, PlainTextPasswordCheck.Checked);
        }

        private void InitHintText_TextChanged(object sender, System.EventArgs e)
        {
            // This re-enables Next whenever the hint text changes.
            NextButton.Enabled = true;
        }

        //  designer layout
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EZWizard));
            this.NextButton = new System.Windows.Forms.Button();
            this.CancelButton = new System.Windows.Forms.Button();
            this.WizardCaptionLabel = new System.Windows.Forms.Label();
            this.InstructionLabel = new System.Windows.Forms.Label();
            this.EZFunctionPanel = new System.Windows.Forms.Panel();
            this.RemovePassword = new System.Windows.Forms.RadioButton();
            this.ModifyPassword = new System.Windows.Forms.RadioButton();
            this.AddNewPassword = new System.Windows.Forms.RadioButton();
            this.SelectLocationPanel = new System.Windows.Forms.Panel();
            this.LocationList = new System.Windows.Forms.ComboBox();
            this.LocationNameLabel = new System.Windows.Forms.Label();
            this.EnterLocationNamePanel = new System.Windows.Forms.Panel();
            this.UserIdText = new System.Windows.Forms.TextBox();
            this.LocationIdLabel = new System.Windows.Forms.Label();
            this.LocationNameText = new System.Windows.Forms.TextBox();
            this.LacationLabel = new System.Windows.Forms.Label();
            this.LocationPasswordPanel = new System.Windows.Forms.Panel();
            this.VerifyPasswordText = new System.Windows.Forms.TextBox();
            this.VerifyPasswordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.LocationNotesPanel = new System.Windows.Forms.Panel();
            this.RemarksText = new System.Windows.Forms.TextBox();
            this.RemarksLabel = new System.Windows.Forms.Label();
            this.Note2Text = new System.Windows.Forms.TextBox();
            this.Note2Label = new System.Windows.Forms.Label();
            this.Note1Text = new System.Windows.Forms.TextBox();
            this.Note1Label = new System.Windows.Forms.Label();
            this.HintFunctionPanel = new System.Windows.Forms.Panel();
            this.ViewHintsListFunction = new System.Windows.Forms.RadioButton();
            this.RemoveHintFunction = new System.Windows.Forms.RadioButton();
            this.AddHintFunction = new System.Windows.Forms.RadioButton();
            this.ViewHintsListPanel = new System.Windows.Forms.Panel();
            this.PlainTextPasswordCheck = new System.Windows.Forms.CheckBox();
            this.HintsListView = new System.Windows.Forms.ListView();
            this.HintHeader = new System.Windows.Forms.ColumnHeader();
            this.HintPasswordHeader = new System.Windows.Forms.ColumnHeader();
            this.MyTimer = new System.Windows.Forms.Timer(this.components);
            this.InitHintsPanel = new System.Windows.Forms.Panel();
            this.InitHintLabel = new System.Windows.Forms.Label();
            this.InitHintText = new System.Windows.Forms.TextBox();
            this.InitHintsVerifyPasswordText = new System.Windows.Forms.TextBox();
            this.InitVerifyPasswordLabel = new System.Windows.Forms.Label();
            this.InitHintsPasswordText = new System.Windows.Forms.TextBox();
            this.InitPasswordLabel = new System.Windows.Forms.Label();
            this.EZFunctionPanel.SuspendLayout();
            this.SelectLocationPanel.SuspendLayout();
            this.EnterLocationNamePanel.SuspendLayout();
            this.LocationPasswordPanel.SuspendLayout();
            this.LocationNotesPanel.SuspendLayout();
            this.HintFunctionPanel.SuspendLayout();
            this.ViewHintsListPanel.SuspendLayout();
            this.InitHintsPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // NextButton
            // 
            this.NextButton.Enabled = false;
            this.NextButton.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.NextButton.Location = new System.Drawing.Point(354, 242);
            this.NextButton.Name = "NextButton";
            this.NextButton.Size = new System.Drawing.Size(102, 28);
            this.NextButton.TabIndex = 0;
            this.NextButton.Text = "Next";
            this.NextButton.UseVisualStyleBackColor = true;
            this.NextButton.Click += new System.EventHandler(this.NextButton_Click);
            // 
            // CancelButton
            // 
            this.CancelButton.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.CancelButton.Location = new System.Drawing.Point(242, 242);
            this.CancelButton.Name = "CancelButton";
            this.CancelButton.Size = new System.Drawing.Size(102, 28);
            this.CancelButton.TabIndex = 1;
            this.CancelButton.Text = "Cancel";
            this.CancelButton.UseVisualStyleBackColor = true;
            this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // WizardCaptionLabel
            // 
            this.WizardCaptionLabel.BackColor = System.Drawing.Color.Transparent;
            this.WizardCaptionLabel.Font = new System.Drawing.Font("Verdana", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.WizardCaptionLabel.ForeColor = System.Drawing.Color.White;
            this.WizardCaptionLabel.Location = new System.Drawing.Point(12, 9);
            this.WizardCaptionLabel.Name = "WizardCaptionLabel";
            this.WizardCaptionLabel.Size = new System.Drawing.Size(444, 31);
            this.WizardCaptionLabel.TabIndex = 2;
            this.WizardCaptionLabel.Text = "Password wizard  Step 1";
            // 
            // InstructionLabel
            // 
            this.InstructionLabel.BackColor = System.Drawing.Color.Transparent;
            this.InstructionLabel.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InstructionLabel.ForeColor = System.Drawing.Color.White;
            this.InstructionLabel.Location = new System.Drawing.Point(11, 48);
            this.InstructionLabel.Name = "InstructionLabel";
            this.InstructionLabel.Size = new System.Drawing.Size(443, 58);
            this.InstructionLabel.TabIndex = 3;
            this.InstructionLabel.Text = "instruction";
            // 
            // EZFunctionPanel
            // 
            this.EZFunctionPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.EZFunctionPanel.Controls.Add(this.RemovePassword);
            this.EZFunctionPanel.Controls.Add(this.ModifyPassword);
            this.EZFunctionPanel.Controls.Add(this.AddNewPassword);
            this.EZFunctionPanel.Location = new System.Drawing.Point(14, 125);
            this.EZFunctionPanel.Name = "EZFunctionPanel";
            this.EZFunctionPanel.Size = new System.Drawing.Size(440, 100);
            this.EZFunctionPanel.TabIndex = 11;
            // 
            // RemovePassword
            // 
            this.RemovePassword.AutoSize = true;
            this.RemovePassword.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RemovePassword.Location = new System.Drawing.Point(16, 67);
            this.RemovePassword.Name = "RemovePassword";
            this.RemovePassword.Size = new System.Drawing.Size(333, 20);
            this.RemovePassword.TabIndex = 11;
            this.RemovePassword.Text = "I want to remove a location and its  password";
            this.RemovePassword.UseVisualStyleBackColor = true;
            this.RemovePassword.Click += new System.EventHandler(this.EZPasswordFunction_Click);
            // 
            // ModifyPassword
            // 
            this.ModifyPassword.AutoSize = true;
            this.ModifyPassword.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ModifyPassword.Location = new System.Drawing.Point(16, 43);
            this.ModifyPassword.Name = "ModifyPassword";
            this.ModifyPassword.Size = new System.Drawing.Size(386, 20);
            this.ModifyPassword.TabIndex = 10;
            this.ModifyPassword.Text = "I want to modify the password for an existing location";
            this.ModifyPassword.UseVisualStyleBackColor = true;
            this.ModifyPassword.Click += new System.EventHandler(this.EZPasswordFunction_Click);
            // 
            // AddNewPassword
            // 
            this.AddNewPassword.AutoSize = true;
            this.AddNewPassword.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AddNewPassword.Location = new System.Drawing.Point(16, 17);
            this.AddNewPassword.Name = "AddNewPassword";
            this.AddNewPassword.Size = new System.Drawing.Size(229, 20);
            this.AddNewPassword.TabIndex = 9;
            this.AddNewPassword.Text = "I want to add a new password";
            this.AddNewPassword.UseVisualStyleBackColor = true;
            this.AddNewPassword.Click += new System.EventHandler(this.EZPasswordFunction_Click);
            // 
            // SelectLocationPanel
            // 
            this.SelectLocationPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.SelectLocationPanel.Controls.Add(this.LocationList);
            this.SelectLocationPanel.Controls.Add(this.LocationNameLabel);
            this.SelectLocationPanel.Location = new System.Drawing.Point(96, 6);
            this.SelectLocationPanel.Name = "SelectLocationPanel";
            this.SelectLocationPanel.Size = new System.Drawing.Size(440, 100);
            this.SelectLocationPanel.TabIndex = 12;
            // 
            // LocationList
            // 
            this.LocationList.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LocationList.FormattingEnabled = true;
            this.LocationList.Location = new System.Drawing.Point(146, 38);
            this.LocationList.Name = "LocationList";
            this.LocationList.Size = new System.Drawing.Size(276, 24);
            this.LocationList.Sorted = true;
            this.LocationList.TabIndex = 12;
            // 
            // LocationNameLabel
            // 
            this.LocationNameLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LocationNameLabel.Location = new System.Drawing.Point(4, 42);
            this.LocationNameLabel.Name = "LocationNameLabel";
            this.LocationNameLabel.Size = new System.Drawing.Size(144, 15);
            this.LocationNameLabel.TabIndex = 11;
            this.LocationNameLabel.Text = "Location Name:";
            this.LocationNameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EnterLocationNamePanel
            // 
            this.EnterLocationNamePanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.EnterLocationNamePanel.Controls.Add(this.UserIdText);
            this.EnterLocationNamePanel.Controls.Add(this.LocationIdLabel);
            this.EnterLocationNamePanel.Controls.Add(this.LocationNameText);
            this.EnterLocationNamePanel.Controls.Add(this.LacationLabel);
            this.EnterLocationNamePanel.Location = new System.Drawing.Point(8, 73);
            this.EnterLocationNamePanel.Name = "EnterLocationNamePanel";
            this.EnterLocationNamePanel.Size = new System.Drawing.Size(440, 100);
            this.EnterLocationNamePanel.TabIndex = 13;
            // 
            // UserIdText
            // 
            this.UserIdText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.UserIdText.Location = new System.Drawing.Point(137, 57);
            this.UserIdText.Name = "UserIdText";
            this.UserIdText.Size = new System.Drawing.Size(285, 23);
            this.UserIdText.TabIndex = 9;
            // 
            // LocationIdLabel
            // 
            this.LocationIdLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LocationIdLabel.Location = new System.Drawing.Point(19, 59);
            this.LocationIdLabel.Name = "LocationIdLabel";
            this.LocationIdLabel.Size = new System.Drawing.Size(111, 16);
            this.LocationIdLabel.TabIndex = 8;
            this.LocationIdLabel.Text = "User Id:";
            this.LocationIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LocationNameText
            // 
            this.LocationNameText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LocationNameText.Location = new System.Drawing.Point(137, 30);
            this.LocationNameText.Name = "LocationNameText";
            this.LocationNameText.Size = new System.Drawing.Size(285, 23);
            this.LocationNameText.TabIndex = 7;
            // 
            // LacationLabel
            // 
            this.LacationLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LacationLabel.Location = new System.Drawing.Point(7, 32);
            this.LacationLabel.Name = "LacationLabel";
            this.LacationLabel.Size = new System.Drawing.Size(131, 18);
            this.LacationLabel.TabIndex = 6;
            this.LacationLabel.Text = "Location Name:";
            this.LacationLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LocationPasswordPanel
            // 
            this.LocationPasswordPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.LocationPasswordPanel.Controls.Add(this.VerifyPasswordText);
            this.LocationPasswordPanel.Controls.Add(this.VerifyPasswordLabel);
            this.LocationPasswordPanel.Controls.Add(this.PasswordTextBox);
            this.LocationPasswordPanel.Controls.Add(this.PasswordLabel);
            this.LocationPasswordPanel.Location = new System.Drawing.Point(11, 192);
            this.LocationPasswordPanel.Name = "LocationPasswordPanel";
            this.LocationPasswordPanel.Size = new System.Drawing.Size(440, 117);
            this.LocationPasswordPanel.TabIndex = 14;
            // 
            // VerifyPasswordText
            // 
            this.VerifyPasswordText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.VerifyPasswordText.Location = new System.Drawing.Point(137, 66);
            this.VerifyPasswordText.Name = "VerifyPasswordText";
            this.VerifyPasswordText.PasswordChar = '%';
            this.VerifyPasswordText.Size = new System.Drawing.Size(285, 23);
            this.VerifyPasswordText.TabIndex = 15;
            this.VerifyPasswordText.Leave += new System.EventHandler(this.AntiKeyLoggerTextBox_Leave);
            this.VerifyPasswordText.Enter += new System.EventHandler(this.AntiKeyLoggerTextBox_Enter);
            // 
            // VerifyPasswordLabel
            // 
            this.VerifyPasswordLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.VerifyPasswordLabel.Location = new System.Drawing.Point(9, 66);
            this.VerifyPasswordLabel.Name = "VerifyPasswordLabel";
            this.VerifyPasswordLabel.Size = new System.Drawing.Size(126, 18);
            this.VerifyPasswordLabel.TabIndex = 14;
            this.VerifyPasswordLabel.Text = "Verify Password:";
            this.VerifyPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordTextBox.Location = new System.Drawing.Point(137, 30);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '@';
            this.PasswordTextBox.Size = new System.Drawing.Size(285, 23);
            this.PasswordTextBox.TabIndex = 13;
            this.PasswordTextBox.Leave += new System.EventHandler(this.AntiKeyLoggerTextBox_Leave);
            this.PasswordTextBox.Enter += new System.EventHandler(this.AntiKeyLoggerTextBox_Enter);
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PasswordLabel.Location = new System.Drawing.Point(24, 31);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(111, 16);
            this.PasswordLabel.TabIndex = 12;
            this.PasswordLabel.Text = "Password:";
            this.PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // LocationNotesPanel
            // 
            this.LocationNotesPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.LocationNotesPanel.Controls.Add(this.RemarksText);
            this.LocationNotesPanel.Controls.Add(this.RemarksLabel);
            this.LocationNotesPanel.Controls.Add(this.Note2Text);
            this.LocationNotesPanel.Controls.Add(this.Note2Label);
            this.LocationNotesPanel.Controls.Add(this.Note1Text);
            this.LocationNotesPanel.Controls.Add(this.Note1Label);
            this.LocationNotesPanel.Location = new System.Drawing.Point(11, 2);
            this.LocationNotesPanel.Name = "LocationNotesPanel";
            this.LocationNotesPanel.Size = new System.Drawing.Size(440, 117);
            this.LocationNotesPanel.TabIndex = 15;
            // 
            // RemarksText
            // 
            this.RemarksText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RemarksText.Location = new System.Drawing.Point(117, 64);
            this.RemarksText.Multiline = true;
            this.RemarksText.Name = "RemarksText";
            this.RemarksText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.RemarksText.Size = new System.Drawing.Size(305, 40);
            this.RemarksText.TabIndex = 17;
            // 
            // RemarksLabel
            // 
            this.RemarksLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RemarksLabel.Location = new System.Drawing.Point(16, 64);
            this.RemarksLabel.Name = "RemarksLabel";
            this.RemarksLabel.Size = new System.Drawing.Size(101, 18);
            this.RemarksLabel.TabIndex = 16;
            this.RemarksLabel.Text = "Remarks:";
            this.RemarksLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Note2Text
            // 
            this.Note2Text.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Note2Text.Location = new System.Drawing.Point(117, 36);
            this.Note2Text.Name = "Note2Text";
            this.Note2Text.Size = new System.Drawing.Size(305, 23);
            this.Note2Text.TabIndex = 15;
            // 
            // Note2Label
            // 
            this.Note2Label.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Note2Label.Location = new System.Drawing.Point(16, 36);
            this.Note2Label.Name = "Note2Label";
            this.Note2Label.Size = new System.Drawing.Size(101, 18);
            this.Note2Label.TabIndex = 14;
            this.Note2Label.Text = "Note 2:";
            this.Note2Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // Note1Text
            // 
            this.Note1Text.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Note1Text.Location = new System.Drawing.Point(117, 10);
            this.Note1Text.Name = "Note1Text";
            this.Note1Text.Size = new System.Drawing.Size(305, 23);
            this.Note1Text.TabIndex = 13;
            // 
            // Note1Label
            // 
            this.Note1Label.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Note1Label.Location = new System.Drawing.Point(22, 7);
            this.Note1Label.Name = "Note1Label";
            this.Note1Label.Size = new System.Drawing.Size(95, 20);
            this.Note1Label.TabIndex = 12;
            this.Note1Label.Text = "Note 1:";
            this.Note1Label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // HintFunctionPanel
            // 
            this.HintFunctionPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.HintFunctionPanel.Controls.Add(this.ViewHintsListFunction);
            this.HintFunctionPanel.Controls.Add(this.RemoveHintFunction);
            this.HintFunctionPanel.Controls.Add(this.AddHintFunction);
            this.HintFunctionPanel.Location = new System.Drawing.Point(14, 89);
            this.HintFunctionPanel.Name = "HintFunctionPanel";
            this.HintFunctionPanel.Size = new System.Drawing.Size(440, 100);
            this.HintFunctionPanel.TabIndex = 16;
            // 
            // ViewHintsListFunction
            // 
            this.ViewHintsListFunction.AutoSize = true;
            this.ViewHintsListFunction.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ViewHintsListFunction.Location = new System.Drawing.Point(37, 68);
            this.ViewHintsListFunction.Name = "ViewHintsListFunction";
            this.ViewHintsListFunction.Size = new System.Drawing.Size(258, 20);
            this.ViewHintsListFunction.TabIndex = 11;
            this.ViewHintsListFunction.Text = "I want to view a list of all my hints";
            this.ViewHintsListFunction.UseVisualStyleBackColor = true;
            this.ViewHintsListFunction.Click += new System.EventHandler(this.EZPasswordFunction_Click);
            // 
            // RemoveHintFunction
            // 
            this.RemoveHintFunction.AutoSize = true;
            this.RemoveHintFunction.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RemoveHintFunction.Location = new System.Drawing.Point(37, 40);
            this.RemoveHintFunction.Name = "RemoveHintFunction";
            this.RemoveHintFunction.Size = new System.Drawing.Size(247, 20);
            this.RemoveHintFunction.TabIndex = 10;
            this.RemoveHintFunction.Text = "I want to remove an existing hint";
            this.RemoveHintFunction.UseVisualStyleBackColor = true;
            this.RemoveHintFunction.Click += new System.EventHandler(this.EZPasswordFunction_Click);
            // 
            // AddHintFunction
            // 
            this.AddHintFunction.AutoSize = true;
            this.AddHintFunction.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.AddHintFunction.Location = new System.Drawing.Point(37, 14);
            this.AddHintFunction.Name = "AddHintFunction";
            this.AddHintFunction.Size = new System.Drawing.Size(192, 20);
            this.AddHintFunction.TabIndex = 9;
            this.AddHintFunction.Text = "I want to add a new hint";
            this.AddHintFunction.UseVisualStyleBackColor = true;
            this.AddHintFunction.Click += new System.EventHandler(this.EZPasswordFunction_Click);
            // 
            // ViewHintsListPanel
            // 
            this.ViewHintsListPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.ViewHintsListPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ViewHintsListPanel.Controls.Add(this.HintsListView);
            this.ViewHintsListPanel.Controls.Add(this.PlainTextPasswordCheck);
            this.ViewHintsListPanel.Location = new System.Drawing.Point(5, 38);
            this.ViewHintsListPanel.Name = "ViewHintsListPanel";
            this.ViewHintsListPanel.Size = new System.Drawing.Size(458, 200);
            this.ViewHintsListPanel.TabIndex = 20;
            // 
            // PlainTextPasswordCheck
            // 
            this.PlainTextPasswordCheck.AutoSize = true;
            this.PlainTextPasswordCheck.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PlainTextPasswordCheck.Location = new System.Drawing.Point(24, 176);
            this.PlainTextPasswordCheck.Name = "PlainTextPasswordCheck";
            this.PlainTextPasswordCheck.Size = new System.Drawing.Size(215, 20);
            this.PlainTextPasswordCheck.TabIndex = 1;
            this.PlainTextPasswordCheck.Text = "View Passwords in plain text";
            this.PlainTextPasswordCheck.UseVisualStyleBackColor = true;
            this.PlainTextPasswordCheck.Click += new System.EventHandler(this.PlainTextPasswordCheck_Click);
            // 
            // HintsListView
            // 
            this.HintsListView.BackColor = System.Drawing.Color.Wheat;
            this.HintsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.HintHeader,
            this.HintPasswordHeader});
            this.HintsListView.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.HintsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.HintsListView.Location = new System.Drawing.Point(4, 3);
            this.HintsListView.MultiSelect = false;
            this.HintsListView.Name = "HintsListView";
            this.HintsListView.Size = new System.Drawing.Size(448, 170);
            this.HintsListView.TabIndex = 0;
            this.HintsListView.UseCompatibleStateImageBehavior = false;
            this.HintsListView.View = System.Windows.Forms.View.Details;
            // 
            // HintHeader
            // 
            this.HintHeader.Text = "Hint";
            this.HintHeader.Width = 150;
            // 
            // HintPasswordHeader
            // 
            this.HintPasswordHeader.Text = "Password";
            this.HintPasswordHeader.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.HintPasswordHeader.Width = 288;
            // 
            // MyTimer
            // 
            this.MyTimer.Tick += new System.EventHandler(this.MyTimer_Tick);
            // 
            // InitHintsPanel
            // 
            this.InitHintsPanel.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.InitHintsPanel.Controls.Add(this.InitHintLabel);
            this.InitHintsPanel.Controls.Add(this.InitHintText);
            this.InitHintsPanel.Controls.Add(this.InitHintsVerifyPasswordText);
            this.InitHintsPanel.Controls.Add(this.InitVerifyPasswordLabel);
            this.InitHintsPanel.Controls.Add(this.InitHintsPasswordText);
            this.InitHintsPanel.Controls.Add(this.InitPasswordLabel);
            this.InitHintsPanel.Location = new System.Drawing.Point(5, 159);
            this.InitHintsPanel.Name = "InitHintsPanel";
            this.InitHintsPanel.Size = new System.Drawing.Size(440, 117);
            this.InitHintsPanel.TabIndex = 21;
            // 
            // InitHintLabel
            // 
            this.InitHintLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InitHintLabel.Location = new System.Drawing.Point(22, 20);
            this.InitHintLabel.Name = "InitHintLabel";
            this.InitHintLabel.Size = new System.Drawing.Size(111, 16);
            this.InitHintLabel.TabIndex = 17;
            this.InitHintLabel.Text = "Hint:";
            this.InitHintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // InitHintText
            // 
            this.InitHintText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InitHintText.Location = new System.Drawing.Point(137, 17);
            this.InitHintText.Name = "InitHintText";
            this.InitHintText.Size = new System.Drawing.Size(285, 23);
            this.InitHintText.TabIndex = 16;
            this.InitHintText.TextChanged += new System.EventHandler(this.InitHintText_TextChanged);
            // 
            // InitHintsVerifyPasswordText
            // 
            this.InitHintsVerifyPasswordText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InitHintsVerifyPasswordText.Location = new System.Drawing.Point(137, 80);
            this.InitHintsVerifyPasswordText.Name = "InitHintsVerifyPasswordText";
            this.InitHintsVerifyPasswordText.PasswordChar = '%';
            this.InitHintsVerifyPasswordText.Size = new System.Drawing.Size(285, 23);
            this.InitHintsVerifyPasswordText.TabIndex = 15;
            this.InitHintsVerifyPasswordText.Leave += new System.EventHandler(this.AntiKeyLoggerTextBox_Leave);
            this.InitHintsVerifyPasswordText.Enter += new System.EventHandler(this.AntiKeyLoggerTextBox_Enter);
            // 
            // InitVerifyPasswordLabel
            // 
            this.InitVerifyPasswordLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InitVerifyPasswordLabel.Location = new System.Drawing.Point(9, 80);
            this.InitVerifyPasswordLabel.Name = "InitVerifyPasswordLabel";
            this.InitVerifyPasswordLabel.Size = new System.Drawing.Size(126, 18);
            this.InitVerifyPasswordLabel.TabIndex = 14;
            this.InitVerifyPasswordLabel.Text = "Verify Password:";
            this.InitVerifyPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // InitHintsPasswordText
            // 
            this.InitHintsPasswordText.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InitHintsPasswordText.Location = new System.Drawing.Point(137, 48);
            this.InitHintsPasswordText.Name = "InitHintsPasswordText";
            this.InitHintsPasswordText.PasswordChar = '@';
            this.InitHintsPasswordText.Size = new System.Drawing.Size(285, 23);
            this.InitHintsPasswordText.TabIndex = 13;
            this.InitHintsPasswordText.Leave += new System.EventHandler(this.AntiKeyLoggerTextBox_Leave);
            this.InitHintsPasswordText.Enter += new System.EventHandler(this.AntiKeyLoggerTextBox_Enter);
            // 
            // InitPasswordLabel
            // 
            this.InitPasswordLabel.Font = new System.Drawing.Font("Verdana", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.InitPasswordLabel.Location = new System.Drawing.Point(24, 49);
            this.InitPasswordLabel.Name = "InitPasswordLabel";
            this.InitPasswordLabel.Size = new System.Drawing.Size(111, 16);
            this.InitPasswordLabel.TabIndex = 12;
            this.InitPasswordLabel.Text = "Password:";
            this.InitPasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // EZWizard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(469, 278);
            this.Controls.Add(this.InitHintsPanel);
            this.Controls.Add(this.SelectLocationPanel);
            this.Controls.Add(this.LocationNotesPanel);
            this.Controls.Add(this.ViewHintsListPanel);
            this.Controls.Add(this.HintFunctionPanel);
            this.Controls.Add(this.LocationPasswordPanel);
            this.Controls.Add(this.EnterLocationNamePanel);
            this.Controls.Add(this.EZFunctionPanel);
            this.Controls.Add(this.InstructionLabel);
            this.Controls.Add(this.WizardCaptionLabel);
            this.Controls.Add(this.CancelButton);
            this.Controls.Add(this.NextButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "EZWizard";
            this.ShowInTaskbar = false;
            this.Text = "EZ Password Wizard";
            this.Load += new System.EventHandler(this.EZWizard_Load);
            this.EZFunctionPanel.ResumeLayout(false);
            this.EZFunctionPanel.PerformLayout();
            this.SelectLocationPanel.ResumeLayout(false);
            this.EnterLocationNamePanel.ResumeLayout(false);
            this.EnterLocationNamePanel.PerformLayout();
            this.LocationPasswordPanel.ResumeLayout(false);
            this.LocationPasswordPanel.PerformLayout();
            this.LocationNotesPanel.ResumeLayout(false);
            this.LocationNotesPanel.PerformLayout();
            this.HintFunctionPanel.ResumeLayout(false);
            this.HintFunctionPanel.PerformLayout();
            this.ViewHintsListPanel.ResumeLayout(false);
            this.ViewHintsListPanel.PerformLayout();
            this.InitHintsPanel.ResumeLayout(false);
            this.InitHintsPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
