/*
 * Shows a fixed-size, always-on-top on-screen keyboard whose buttons type into a TextBox that the
 * caller assigns to EditingBox. The constructor stores each key's rectangle in KeyRectMap under
 * its base text, and its shifted text in KeyShiftMap. On Load those rectangles become Buttons,
 * indexed both by key and by button name. A click goes through KeyboardButton_Click, which edits
 * EditingBox at its caret or toggles the Caps Lock and Shift flags, then calls UpdateKeyboardView
 * to relabel the keys for the current flags. A timer clears the clipboard over and over while the
 * form is open, and on its first tick moves focus to EditingBox.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Utilities
{
    public class ezKeyboard : Form
    {
        #region Designer

        /// <summary>
        /// Set to 20 ms by the designer, raised to 200 ms when the form loads, and set back to 20
        /// ms by the first tick once that tick has moved focus to EditingBox.
        /// </summary>
        private System.Windows.Forms.Timer AntiCaptureTimer;
        private IContainer components = null;

        /// <summary>
        /// Disposes the designer container, which owns AntiCaptureTimer, only when managed
        /// resources are being released; the base Form then disposes its controls, including the
        /// buttons created in Load.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup. Equal minimum and maximum sizes of 420 by 175 fix the outer window. The
        /// 414 by 139 client area holds the key grid, and TopMost keeps the keyboard above other
        /// windows.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ezKeyboard));
            this.AntiCaptureTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // AntiCaptureTimer
            // 
            this.AntiCaptureTimer.Interval = 20;
            this.AntiCaptureTimer.Tick += new System.EventHandler(this.AntiCaptureTimer_Tick);
            // 
            // ezKeyboard
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = (System.Drawing.Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(414, 139);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(420, 175);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(420, 175);
            this.Name = "ezKeyboard";
            this.ShowIcon = false;
            this.Text = "ezKeyboard";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.ezKeyboard_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ezKeyboard_FormClosed);
            this.ResumeLayout(false);
        }

        #endregion Designer
        #region Members

        /// <summary>
        /// One-shot Shift. The SHIFT key sets it, and the next click on any key other than LOCK or
        /// SHIFT clears it again.
        /// </summary>
        protected bool ShiftOn = false;
        /// <summary>
        /// Caps Lock stays on until LOCK is clicked again. In UpdateKeyboardView it changes letters
        /// only, not digits or symbols.
        /// </summary>
        protected bool CapsLockOn = false;
        /// <summary>
        /// Maps base key text to its rectangle in client coordinates. As a SortedList it is walked
        /// in key sort order, not layout order, and that index becomes each button's name suffix.
        /// </summary>
        protected SortedList KeyRectMap = new SortedList();
        /// <summary>
        /// Maps base key text to the label shown under Shift. BKSP, LOCK, SHIFT and SPACE have no
        /// entry, which is why UpdateKeyboardView skips them.
        /// </summary>
        protected SortedList KeyShiftMap = new SortedList();
        /// <summary>
        /// Maps base key text to the Button created for it in Load; it stays empty until the form
        /// loads.
        /// </summary>
        protected SortedList KeyButtonMap = new SortedList();
        /// <summary>
        /// Maps a button name such as Button0 back to its base key, so a click is identified
        /// without relying on the label, which changes with Shift and Caps Lock.
        /// </summary>
        protected SortedList ButtonNameKeyMap = new SortedList();
        /// <summary>
        /// True from Load until the first timer tick, which uses it to move focus to EditingBox
        /// once.
        /// </summary>
        protected bool bInit = false;

        /// <summary>
        /// Receives the typed characters. Character and backspace clicks change no text while it is
        /// null.
        /// </summary>
        public TextBox EditingBox = null;
        /// <summary>
        /// Invoked after each non-modifier key click while EditingBox is set, even for a backspace
        /// at position 0 that removes nothing; LOCK and SHIFT don't invoke it.
        /// </summary>
        public ezKeyboardOnClickEvent OnClickCallback = null;
        /// <summary>
        /// Invoked from the FormClosed handler, after the window has closed.
        /// </summary>
        public ezKeyboardClosingEvent ezKeyboardClosingCallback = null;

        #endregion Members
        #region Delegates

        public delegate void ezKeyboardOnClickEvent();
        public delegate void ezKeyboardClosingEvent();

        #endregion Delegates
        #region Constructor

        /// <summary>
        /// Builds only the key geometry; the buttons are created later, in Load. Standard keys are
        /// 25 by 22 and step 27 pixels to the right, which leaves a 2 pixel gap. Each row sits 24
        /// pixels below the one before. The first row starts at x 5, so = lands at 5 + 12 * 27 =
        /// 329, and BKSP at 356, whose 54 pixel width ends at 410 inside the 414 pixel client area.
        /// </summary>
        public ezKeyboard()
        {
            InitializeComponent();

            // Size of each avail button
            Size SzKeyB = new Size(25, 22);

            // First row
            int PosX = 5, PosY = 17;

            // Every key follows the same pattern: build the rectangle at the current position,
            // record it, record the shifted text, then step right by 27.
            Point PtKeyB = new Point(PosX, PosY);
            Rectangle RcKeyB = new Rectangle(PtKeyB, SzKeyB);

            // Set rectangle
            KeyRectMap["`"] = RcKeyB;
            KeyShiftMap["`"] = "~";     // Set shift text

            PosX += 27;

            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["1"] = RcKeyB;
            KeyShiftMap["1"] = "!";     // Set shift text
    
            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["2"] = RcKeyB;
            KeyShiftMap["2"] = "@";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["3"] = RcKeyB;
            KeyShiftMap["3"] = "#";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["4"] = RcKeyB;
            KeyShiftMap["4"] = "$";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["5"] = RcKeyB;
            KeyShiftMap["5"] = "%";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["6"] = RcKeyB;
            KeyShiftMap["6"] = "^";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["7"] = RcKeyB;
            KeyShiftMap["7"] = "&";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["8"] = RcKeyB;
            KeyShiftMap["8"] = "*";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["9"] = RcKeyB;
            KeyShiftMap["9"] = "(";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["0"] = RcKeyB;
            KeyShiftMap["0"] = ")";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["-"] = RcKeyB;
            KeyShiftMap["-"] = "_";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["="] = RcKeyB;
            KeyShiftMap["="] = "+";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);

            // The wide backspace key has no shifted text, so relabelling never touches it.
            SzKeyB = new Size(54, 22);

            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["BKSP"] = RcKeyB;

            #region Second row

            // Back to the standard key size after the wide BKSP key.
            SzKeyB = new Size(25,22);

            PosY += 24;
            // This row is indented to x 40, so q sits at 40 and ] at 40 + 11 * 27 = 337; the 46
            // pixel backslash key at 364 then ends at 410, level with BKSP.
            PosX = 40;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["q"] = RcKeyB;
            KeyShiftMap["q"] = "Q";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["w"] = RcKeyB;
            KeyShiftMap["w"] = "W";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["e"] = RcKeyB;
            KeyShiftMap["e"] = "E";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["r"] = RcKeyB;
            KeyShiftMap["r"] = "R";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["t"] = RcKeyB;
            KeyShiftMap["t"] = "T";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["y"] = RcKeyB;
            KeyShiftMap["y"] = "Y";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["u"] = RcKeyB;
            KeyShiftMap["u"] = "U";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["i"] = RcKeyB;
            KeyShiftMap["i"] = "I";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["o"] = RcKeyB;
            KeyShiftMap["o"] = "O";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["p"] = RcKeyB;
            KeyShiftMap["p"] = "P";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["["] = RcKeyB;
            KeyShiftMap["["] = "{";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["]"] = RcKeyB;
            KeyShiftMap["]"] = "}";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);

            SzKeyB = new Size(46,22);
            
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["\\"] = RcKeyB;
            KeyShiftMap["\\"] = "|";     // Set shift text

            #endregion

            #region Third row

            // The Caps Lock key is 49 wide from x 5 and ends at 54, so the letters restart just
            // after it, at 55.
            SzKeyB = new Size(49, 22);

            PosY += 24;
            PosX = 5;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["LOCK"] = RcKeyB;

            SzKeyB = new Size(25, 22);

            PosX = 55;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["a"] = RcKeyB;
            KeyShiftMap["a"] = "A";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["s"] = RcKeyB;
            KeyShiftMap["s"] = "S";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["d"] = RcKeyB;
            KeyShiftMap["d"] = "D";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["f"] = RcKeyB;
            KeyShiftMap["f"] = "F";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["g"] = RcKeyB;
            KeyShiftMap["g"] = "G";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["h"] = RcKeyB;
            KeyShiftMap["h"] = "H";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["j"] = RcKeyB;
            KeyShiftMap["j"] = "J";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["k"] = RcKeyB;
            KeyShiftMap["k"] = "K";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["l"] = RcKeyB;
            KeyShiftMap["l"] = "L";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap[";"] = RcKeyB;
            KeyShiftMap[";"] = ":";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["'"] = RcKeyB;
            KeyShiftMap["'"] = "\"";     // Set shift text

            #endregion

            #region Fourth row

            // The SHIFT key is 59 wide from x 5 and ends at 64; the letters resume at 65 and end
            // with / at 65 + 9 * 27 = 308.
            SzKeyB = new Size(59,22);

            PosY += 24;
            PosX = 5;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["SHIFT"] = RcKeyB;

            SzKeyB = new Size(25,22);

            PosX = 65;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["z"] = RcKeyB;
            KeyShiftMap["z"] = "Z";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["x"] = RcKeyB;
            KeyShiftMap["x"] = "X";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["c"] = RcKeyB;
            KeyShiftMap["c"] = "C";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["v"] = RcKeyB;
            KeyShiftMap["v"] = "V";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["b"] = RcKeyB;
            KeyShiftMap["b"] = "B";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["n"] = RcKeyB;
            KeyShiftMap["n"] = "N";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["m"] = RcKeyB;
            KeyShiftMap["m"] = "M";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap[","] = RcKeyB;
            KeyShiftMap[","] = "<";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["."] = RcKeyB;
            KeyShiftMap["."] = ">";     // Set shift text

            PosX += 27;
            
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["/"] = RcKeyB;
            KeyShiftMap["/"] = "?";     // Set shift text

            #endregion

            // The space bar sits on a fifth row at y 113 and is 160 wide from x 118; its bottom
            // edge at 135 fits within the 139 pixel client height.
            SzKeyB = new Size(160, 22);
            PosY += 24;
            PosX = 118;
            PtKeyB = new Point(PosX, PosY);
            RcKeyB = new Rectangle(PtKeyB, SzKeyB);
            KeyRectMap["SPACE"] = RcKeyB;
        }

        #endregion Constructor


        #region Form events

        // Load
        private void ezKeyboard_Load(object sender, EventArgs e)
        {
            // Creates one Button for each KeyRectMap entry. The index nI follows the SortedList
            // key order, so a name such as Button0 doesn't match the on-screen position;
            // ButtonNameKeyMap links each name back to its key.
            Rectangle KeyRectB;

            for (int nI = 0; nI < KeyRectMap.Count; nI++)
            {
                KeyRectB = (Rectangle)KeyRectMap.GetByIndex(nI);

                // Dynamically create the keyboard buttons based on information from the KeyRectMap
                var newButton = new System.Windows.Forms.Button { Name = "Button" + nI };

                // Set UseMnemonic to false so that any '&' characters in the button text are
                //   shown.  Otherwise, they are removed and replaced with an underline in the
                //   text.
                // This is important so that we can display buttons with the '&' character on
                //   them.  We will not be actually using Mneumonics in our implementation.
                newButton.UseMnemonic = false;

                // change Cursor style
                newButton.Cursor = Cursors.Hand;

                // Add our custom button click event handler
                newButton.Click += new System.EventHandler(KeyboardButton_Click);

                // Event handler for mouse over/out
                newButton.MouseEnter += new System.EventHandler(KeyboardButton_MouseEnter);
                // Hover handling only changes colours; typing happens in KeyboardButton_Click.
                newButton.MouseLeave += new System.EventHandler(KeyboardButton_MouseLeave);

                // Set the size of the button to the key rectangle we calculated earlier
                newButton.AutoSize = false;
                newButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
                // PapayaWhip is the neutral colour that MouseLeave and the modifier toggles
                // restore.
                newButton.BackColor = Color.PapayaWhip;
                // Each button starts with its base key as its label; UpdateKeyboardView below
                // relabels it for the current Shift and Caps Lock state.
                newButton.Text = (string)KeyRectMap.GetKey(nI);

                // Set the location and size
                newButton.Location = new System.Drawing.Point(KeyRectB.Left, KeyRectB.Top);
                newButton.Width = KeyRectB.Width;
                newButton.Height = KeyRectB.Height;

                // Indexed by key so the modifier code and the relabelling can reach a given button
                // directly.
                KeyButtonMap[(string)KeyRectMap.GetKey(nI)] = newButton;

                // Stick in a table for quick ref later
                ButtonNameKeyMap[newButton.Name] = (string)KeyRectMap.GetKey(nI);

                // Add the newly created button to the form
                this.Controls.Add(newButton);
            }

            // Update the key values accordingly
            UpdateKeyboardView();

            // Make sure parent control (editbox) has focus
            bInit = true;

            // Finally workaround to disable Screen Captures on Vista - Win7 - Win8
            AntiCaptureTimer.Interval = 200;
            // The first tick fires 200 ms after Load, focuses EditingBox while bInit is set, and
            // then switches the timer to 20 ms.
            AntiCaptureTimer.Start();
        }

        // AntiCapture
        private void AntiCaptureTimer_Tick(object sender, EventArgs e)
        {
            // Clears the clipboard on every tick, so anything copied while the keyboard is open
            // lasts at most one interval. Clipboard.Clear throws when another process holds the
            // clipboard; the empty catch lets the timer try again on its next tick.
            try
            {
                // Clear clipboard contents
                Clipboard.Clear();

                // Set focus for the initial check
                if (bInit)
                {
                    // Cleared before the focus call, so the focus step is attempted only on this
                    // one tick.
                    bInit = false;
                    EditingBox.Focus();
                    // After the first tick, the clipboard is cleared every 20 ms.
                    AntiCaptureTimer.Interval = 20;
                }
            }
            catch (Exception) { }
        }

        // KeyboardButton_MouseLeave
        private void KeyboardButton_MouseLeave(object sender, EventArgs e)
        {
            // Restore color
            var ThisButton = (System.Windows.Forms.Button)sender;
            // Resets the button being left to the neutral colour first. If that button was an
            // active LOCK or SHIFT, the checks below paint it red again.
            ThisButton.BackColor = Color.PapayaWhip;

            // Restore lock key color
            if (CapsLockOn == true)
            {
                // Fetched from the map rather than from sender, so an active modifier keeps its
                // red highlight whichever button the pointer left.
                ThisButton = (System.Windows.Forms.Button)KeyButtonMap["LOCK"];
                ThisButton.BackColor = Color.Red;
            }

            // Restore shift key color
            if (ShiftOn == true)
            {
                ThisButton = (System.Windows.Forms.Button)KeyButtonMap["SHIFT"];
                ThisButton.BackColor = Color.Red;
            }
        }

        // KeyboardButton_MouseEnter
        private void KeyboardButton_MouseEnter(object sender, EventArgs e)
        {
            var ThisButton = (System.Windows.Forms.Button)sender;
            // The hover colour also covers the red of an active modifier until the pointer leaves
            // it.
            ThisButton.BackColor = Color.SpringGreen;
        }

        #endregion Form events


        #region Local methods

        // Update keyboard view
        private void UpdateKeyboardView()
        {
            // Relabels every character key for the current pair of flags; BKSP, LOCK, SHIFT and
            // SPACE are skipped and keep their base labels. With Shift and Caps Lock both on, 1
            // shows ! and a shows a. With Caps Lock alone, 1 shows 1 and a shows A. With Shift
            // alone, every key takes its shifted text. With neither, every key shows its base
            // text.
            System.Windows.Forms.Button ThisButton = null;
            string ThisKey = "";

            // To properly display bitmap keys, just check if the button
            //   is in this list
            string[] arrayProblemChars = { "`", "1", "2", "3", "4", "5", "6", "7", "8", 
                                               "9", "0", "-", "=", "[", "]", "\\", ";", "'", ",", ".", "/" };

            // arrayProblemChars holds every key that isn't a letter, so Contains separates digits
            // and symbols, which follow Shift only, from letters, which Caps Lock also flips.
            if (CapsLockOn == true && ShiftOn == true)
            {
                for (int nI = 0; nI < KeyButtonMap.Count; nI++)
                {
                    ThisKey = (string)KeyButtonMap.GetKey(nI);

                    // On special characters
                    if (ThisKey == "SHIFT" || ThisKey == "LOCK" || ThisKey == "SPACE" || ThisKey == "BKSP")
                        continue;

                    ThisButton = (System.Windows.Forms.Button)KeyButtonMap[ThisKey];

                    if (arrayProblemChars.Contains(ThisKey))
                    {
                        // Display bitmaps for certain keys
                        if (ThisKey == "-")
                        {
                            // The - key is drawn as a bitmap with empty text, and the click
                            // handler picks its character from ShiftOn, not from the label. If the
                            // resource isn't found, the button stays blank and keeps its previous
                            // image.
                            ThisButton.Text = "";

                            Stream imageStream = GetResourceStream("underscore.bmp");
                            if (imageStream != null)
                            {
                                // Each refresh loads a new Bitmap, so the previous image is
                                // disposed before it is replaced.
                                if (ThisButton.BackgroundImage != null) ThisButton.BackgroundImage.Dispose();
                                ThisButton.BackgroundImage = new Bitmap(imageStream);
                                ThisButton.BackgroundImageLayout = ImageLayout.None;
                            }
                        }
                        else
                        {
                            // Shift applies to digits and symbols regardless of Caps Lock.
                            ThisButton.Text = (string)KeyShiftMap[ThisKey];
                        }
                    }
                    else
                    {
                        // Only letters reach here; Shift and Caps Lock cancel out, so the
                        // lowercase base key is shown.
                        ThisButton.Text = ThisKey;
                    }
                }
            }
            else if (CapsLockOn == true)
            {
                for (int nI = 0; nI < KeyButtonMap.Count; nI++)
                {
                    ThisKey = (string)KeyButtonMap.GetKey(nI);

                    // On special characters
                    if (ThisKey == "SHIFT" || ThisKey == "LOCK" || ThisKey == "SPACE" || ThisKey == "BKSP")
                        continue;

                    ThisButton = (System.Windows.Forms.Button)KeyButtonMap[ThisKey];

                    if (arrayProblemChars.Contains(ThisKey))
                    {
                        // Display bitmaps for certain keys
                        if (ThisKey == "-")
                        {
                            ThisButton.Text = "";

                            Stream imageStream = GetResourceStream("minus.bmp");
                            if (imageStream != null)
                            {
                                if (ThisButton.BackgroundImage != null) ThisButton.BackgroundImage.Dispose();
                                ThisButton.BackgroundImage = new Bitmap(imageStream);
                                ThisButton.BackgroundImageLayout = ImageLayout.None;
                            }
                        }
                        else
                        {
                            // Caps Lock alone doesn't shift digits or symbols.
                            ThisButton.Text = ThisKey;
                        }
                    }
                    else
                    {
                        // Only letters reach here, so Caps Lock alone shows them in upper case.
                        ThisButton.Text = (string)KeyShiftMap[ThisKey];
                    }
                }
            }
            else if (ShiftOn == true)
            {
                for (int nI = 0; nI < KeyButtonMap.Count; nI++)
                {
                    ThisKey = (string)KeyButtonMap.GetKey(nI);

                    // On special characters
                    if (ThisKey == "SHIFT" || ThisKey == "LOCK" || ThisKey == "SPACE" || ThisKey == "BKSP")
                        continue;

                    ThisButton = (System.Windows.Forms.Button)KeyButtonMap[ThisKey];

                    // Display bitmaps for certain keys
                    if (ThisKey == "-")
                    {
                        ThisButton.Text = "";

                        // Each refresh loads a new Bitmap and replaces, and disposes, the previous
                        // BackgroundImage.
                        Stream imageStream = GetResourceStream("underscore.bmp");
                        if (imageStream != null)
                        {
                            if (ThisButton.BackgroundImage != null) ThisButton.BackgroundImage.Dispose();
                            ThisButton.BackgroundImage = new Bitmap(imageStream);
                            ThisButton.BackgroundImageLayout = ImageLayout.None;
                        }
                    }
                    else
                    {
                        // Shift alone takes the shifted text for letters and symbols alike.
                        ThisButton.Text = (string)KeyShiftMap[ThisKey];
                    }
                }
            }
            else
            {
                for (int nI = 0; nI < KeyButtonMap.Count; nI++)
                {
                    ThisKey = (string)KeyButtonMap.GetKey(nI);

                    // On special characters
                    if (ThisKey == "SHIFT" || ThisKey == "LOCK" || ThisKey == "SPACE" || ThisKey == "BKSP")
                        continue;

                    ThisButton = (System.Windows.Forms.Button)KeyButtonMap[ThisKey];

                    // Display bitmaps for certain keys
                    if (ThisKey == "-")
                    {
                        ThisButton.Text = "";

                        Stream imageStream = GetResourceStream("minus.bmp");
                        if (imageStream != null)
                        {
                            if (ThisButton.BackgroundImage != null) ThisButton.BackgroundImage.Dispose();
                            ThisButton.BackgroundImage = new Bitmap(imageStream);
                            ThisButton.BackgroundImageLayout = ImageLayout.None;
                        }
                    }
                    else
                    {
                        // With neither modifier on, every key shows its base text.
                        ThisButton.Text = ThisKey;
                    }
                }
            }
            return;
        }

        // Load from resource stream (embedded resources)
        private Stream GetResourceStream(string resource)
        {
            // Returns a stream for the first embedded resource of this assembly whose full name
            // ends with the given file name, so the namespace and folder prefix in the resource
            // name don't need to be known. If two resources share that ending, the one listed
            // first wins. It returns null when nothing matches, and every caller checks for that.
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            string strResource;
            string[] arrayResources = myAssembly.GetManifestResourceNames();

            for (int nI = 0; nI < arrayResources.Length; nI++)
            {
                strResource = arrayResources[nI];

                if (strResource.EndsWith(resource))
                    return myAssembly.GetManifestResourceStream(strResource);
            }
            return null;
        }

        // Object click event
        private void KeyboardButton_Click(object sender, EventArgs e)
        {
            // restore focus after on-screen keyboard usage
            if (EditingBox != null)
                EditingBox.Focus();

            // Only the buttons created in Load are wired to this handler, so the cast holds and
            // the name lookup finds the key.
            var ThisButton = (System.Windows.Forms.Button)sender;
            string ThisKey = (string)ButtonNameKeyMap[ThisButton.Name];

            // LOCK and SHIFT only toggle their flag, set their own colour and relabel the keys;
            // they never touch EditingBox or the callback.
            if (ThisKey == "LOCK")
            {
                // Toggle CAPSLOCK
                CapsLockOn = !CapsLockOn;
                if (CapsLockOn == true)
                {
                    ThisButton.BackColor = Color.Red;
                }
                else
                {
                    ThisButton.BackColor = Color.PapayaWhip;
                }
                UpdateKeyboardView();
            }
            else if (ThisKey == "SHIFT")
            {
                // Toggle SHIFT
                ShiftOn = !ShiftOn;
                if (ShiftOn == true)
                {
                    ThisButton.BackColor = Color.Red;
                }
                else
                {
                    ThisButton.BackColor = Color.PapayaWhip;
                }
                UpdateKeyboardView();
            }
            else
            {
                // Without EditingBox no text changes, but the one-shot Shift below still resets.
                if (EditingBox != null)
                {
                    // Work on the editbox click
                    int cPos = EditingBox.SelectionStart;

                    // Backspace removes the character before the caret, and does nothing at
                    // position 0. The selection length is ignored, so selected text isn't removed
                    // as a block.
                    if (ThisKey == "BKSP")
                    {
                        if (cPos > 0)
                        {
                            cPos--;

                            // For example, text abc with the caret at 2 becomes ac with the caret
                            // at 1. Assigning Text moves the caret, so SelectionStart is set again
                            // afterwards.
                            EditingBox.Text = EditingBox.Text.Remove(cPos, 1);
                            EditingBox.SelectionStart = cPos;
                        }
                    }
                    else
                    {
                        // If "-" is pressed, emit the underscore or minus sign based on the shift status
                        // Otherwise, the button click would yield the empty text of the bitmap key
                        if (ThisKey == "-")
                        {
                            // Shift on gives _, and Shift off gives -, with or without Caps Lock,
                            // matching the bitmap that UpdateKeyboardView shows.
                            ThisKey = ShiftOn ? "_" : "-";
                        }
                        else
                        {
                            // The space key emits a blank, all others their displayed text
                            ThisKey = ThisKey == "SPACE" ? " " : ThisButton.Text;
                        }

                        // Other keys insert their current label, so the relabelling decides the
                        // case: with Caps Lock on and Shift off, the a button shows A and inserts
                        // A. Text goes in at SelectionStart, and any selection is left in place.
                        EditingBox.Text = EditingBox.Text.Insert(cPos, ThisKey);
                        // Each inserted key is exactly one character, so the caret moves forward
                        // by one.
                        cPos++;
                        EditingBox.SelectionStart = cPos;
                    }

                    // Invoked only after the text edit above, so the owner sees the updated
                    // EditingBox.
                    if (OnClickCallback != null)
                        OnClickCallback();
                }

                // Single shift press resets shift controller - allows single capital entries
                if (ShiftOn == true)
                {
                    // Shift clears after this key whether or not any text changed, and the keys
                    // are relabelled back to their unshifted state.
                    ShiftOn = false;
                    ThisButton = (System.Windows.Forms.Button)KeyButtonMap["SHIFT"];
                    ThisButton.BackColor = Color.PapayaWhip;
                    UpdateKeyboardView();
                }
            }
        }

        // Form closed event
        private void ezKeyboard_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Lets the owner know the keyboard has closed; nothing happens if no callback is set.
            if (ezKeyboardClosingCallback != null)
                ezKeyboardClosingCallback();
        }

        #endregion
    }
}
