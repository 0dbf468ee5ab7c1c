/*
 * Lets the user give each key button, alone or together with Fn, an action, and saves the result
 * as a binary file. The constructor builds the controls, fills InputKeys and Specials, and reads
 * the file into ConfigData and ConfigCmds; the Load event then fills the two drop-down lists.
 * Choosing a key or a tab runs SelectedChanged, which finds that key's field through
 * GetSelectedAction and shows its value with ShowAction, while the action controls' handlers write
 * back through the same ref. Each action is a UInt16: 0xffff for nothing, 1 to 0xff for a key
 * code, 0xff00 to 0xff07 for a command slot in ConfigCmds, and 0xff08 to 0xfffe for specials. OK
 * saves and notifies a running window; Cancel drops the edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;

namespace akbcf {
    public partial class EditForm : Form {
        
        /* ---- Controls ---- */
        
        private TabControl Tab;
        /// <summary>
        /// The two pages each hold one button per key. Each page is its own container, so at most
        /// one key per page is checked, and Tab.SelectedIndex decides which page's buttons
        /// GetSelectedAction reads.
        /// </summary>
        private TabPage Singles;
        private TabPage Combinations;
        /// <summary>
        /// Buttons for keys pressed alone. Only Eject, Alnum and Kana are enabled, and those three
        /// are exactly the ones GetSelectedAction maps to a ConfigData.Alone field.
        /// </summary>
        private RadioButton F1;
        private RadioButton F2;
        private RadioButton F3;
        private RadioButton F4;
        private RadioButton F5;
        private RadioButton F6;
        private RadioButton F7;
        private RadioButton F8;
        private RadioButton F9;
        private RadioButton F10;
        private RadioButton F11;
        private RadioButton F12;
        private RadioButton Eject;
        private RadioButton Del;
        private RadioButton Alnum;
        private RadioButton Space;
        private RadioButton Kana;
        private RadioButton Up;
        private RadioButton Left;
        private RadioButton Down;
        private RadioButton Right;
        /// <summary>
        /// Buttons for Fn combinations. FnAlnum, FnSpace and FnKana are disabled, and every other
        /// button here maps to a ConfigData.Fn field in GetSelectedAction.
        /// </summary>
        private RadioButton FnF1;
        private RadioButton FnF2;
        private RadioButton FnF3;
        private RadioButton FnF4;
        private RadioButton FnF6;
        private RadioButton FnF7;
        private RadioButton FnF8;
        private RadioButton FnF5;
        private RadioButton FnF9;
        private RadioButton FnF10;
        private RadioButton FnF11;
        private RadioButton FnF12;
        private RadioButton FnEject;
        private RadioButton FnDel;
        private RadioButton FnAlnum;
        private RadioButton FnSpace;
        private RadioButton FnKana;
        private RadioButton FnUp;
        private RadioButton FnLeft;
        private RadioButton FnDown;
        private RadioButton FnRight;
        /// <summary>
        /// The four action radio buttons share this one container, so checking one unchecks the
        /// others; the lists, text box and find button beside them carry the actual value.
        /// </summary>
        private GroupBox Action;
        private RadioButton DoNothing;
        private RadioButton InputKey;
        private ComboBox InputKeyList;
        private RadioButton Special;
        private ComboBox SpecialList;
        private RadioButton Exec;
        private TextBox ExecCommand;
        private Button ExecFind;
        private Button Cancel;
        private Button Apply;
        private OpenFileDialog FileDlg;
        private Container components;
        
        /* ---- Field & Property ---- */
        
        private string ConfigPath;
        /// <summary>
        /// Working copy of every key's action. GetSelectedAction hands out refs into its Alone and
        /// Fn members, so edits land here directly and reach the disk only through SaveConfig.
        /// </summary>
        private Config ConfigData;
        /// <summary>
        /// Command strings addressed by action values 0xff00 + i, where an empty string marks a
        /// free slot. The slot count and the 0xff00 to 0xff07 ranges in ShowAction,
        /// ExecCommand_TextChanged and ResetActionsExceptFor must change together.
        /// </summary>
        private string[] ConfigCmds;
        /// <summary>
        /// While true, the action handlers return without touching ConfigData; ShowAction and
        /// ResetActionsExceptFor wrap their own control updates in a ScopedFlag over this field.
        /// </summary>
        private bool IsSuspended;
        /// <summary>
        /// Key code to list label. Every code here must lie in 1 to 0xff, the range ShowAction
        /// reads as a key; a code outside it would not show as a key at all.
        /// </summary>
        private Dictionary<UInt16, String> InputKeys;
        /// <summary>
        /// Special action code to list label. Every code must lie in 0xff08 to 0xfffe, the range
        /// ShowAction reads as special, which keeps them apart from 0xffff and from the command
        /// slots.
        /// </summary>
        private Dictionary<UInt16, String> Specials;
        
        /* ---- Constructor ---- */
        
        public EditForm (String[] args) {
            // Stays false until every setup step below has finished; if any step throws, the
            // finally block disposes the base form before the exception leaves the constructor.
            bool go = false;
            
            try {
                InitializeComponent ();
                // Fills InputKeys and Specials, which EditForm_Load and the two list handlers read
                // later.
                LoadResources ();
                
                // Default file is akb.cf beside the executable. LoadConfig replaces it with
                // args[0] when an argument is given, and SaveConfig writes back to whichever path
                // ends up here.
                ConfigPath = Path.Combine (AppDomain.CurrentDomain.BaseDirectory, "akb.cf");
                ConfigData = new Config ();
                // Eight empty slots, all free. LoadConfig sizes its read buffer from this array,
                // so it must be set before that call.
                ConfigCmds = new String[8] {"", "", "", "", "", "", "", ""};
                
                LoadConfig (args);
                
                // Reached only after every step succeeded; the return then passes through finally
                // with go true, so the finished form is kept.
                go = true;
                return;
            }
            finally {
                if (!go) base.Dispose (true);
            }
        }
        
        /* ---- Protected methods ---- */
        
        protected override void Dispose (bool disposing) {
            // components is disposed only on an explicit Dispose, and base.Dispose runs in finally
            // even if that throws.
            try {
                if (disposing && components != null) components.Dispose ();
            }
            finally {
                base.Dispose (disposing);
            }
        }
        
        /* ---- Private methods ---- */
        
        private void InitializeComponent () {
            // Creates every control first, then suspends layout on each container so the property
            // settings below do not each trigger a layout pass; the matching ResumeLayout calls
            // end the method.
            Tab = new TabControl ();
            Singles = new TabPage ();
            F1 = new RadioButton ();
            F2 = new RadioButton ();
            F3 = new RadioButton ();
            F4 = new RadioButton ();
            F5 = new RadioButton ();
            F6 = new RadioButton ();
            F7 = new RadioButton ();
            F8 = new RadioButton ();
            F9 = new RadioButton ();
            F10 = new RadioButton ();
            F11 = new RadioButton ();
            F12 = new RadioButton ();
            Eject = new RadioButton ();
            Del = new RadioButton ();
            Alnum = new RadioButton ();
            Space = new RadioButton ();
            Kana = new RadioButton ();
            Up = new RadioButton ();
            Left = new RadioButton ();
            Down = new RadioButton ();
            Right = new RadioButton ();
            Combinations = new TabPage ();
            FnF1 = new RadioButton ();
            FnF2 = new RadioButton ();
            FnF3 = new RadioButton ();
            FnF4 = new RadioButton ();
            FnF5 = new RadioButton ();
            FnF6 = new RadioButton ();
            FnF7 = new RadioButton ();
            FnF8 = new RadioButton ();
            FnF9 = new RadioButton ();
            FnF10 = new RadioButton ();
            FnF11 = new RadioButton ();
            FnF12 = new RadioButton ();
            FnEject = new RadioButton ();
            FnDel = new RadioButton ();
            FnAlnum = new RadioButton ();
            FnSpace = new RadioButton ();
            FnKana = new RadioButton ();
            FnUp = new RadioButton ();
            FnLeft = new RadioButton ();
            FnDown = new RadioButton ();
            FnRight = new RadioButton ();
            Action = new GroupBox ();
            DoNothing = new RadioButton ();
            InputKey = new RadioButton ();
            InputKeyList = new ComboBox ();
            Special = new RadioButton ();
            SpecialList = new ComboBox ();
            Exec = new RadioButton ();
            ExecCommand = new TextBox ();
            ExecFind = new Button ();
            Cancel = new Button ();
            Apply = new Button ();
            FileDlg = new OpenFileDialog ();
            Tab.SuspendLayout ();
            Singles.SuspendLayout ();
            Combinations.SuspendLayout ();
            Action.SuspendLayout ();
            this.SuspendLayout ();
            // 
            // Tab
            // 
            Tab.Appearance = TabAppearance.FlatButtons;
            Tab.Controls.Add (Singles);
            Tab.Controls.Add (Combinations);
            Tab.Dock = DockStyle.Top;
            Tab.Location = new Point (0, 0);
            Tab.Margin = new Padding (0);
            Tab.Name = "Tab";
            Tab.SelectedIndex = 0;
            Tab.Size = new Size (654, 145);
            Tab.TabIndex = 0;
            // Switching pages calls SelectedChanged, because GetSelectedAction reads a different
            // set of key buttons on each page and the shown action must follow.
            Tab.SelectedIndexChanged += new EventHandler (SelectedChanged);
            // 
            // Singles
            // 
            Singles.Controls.Add (F1);
            Singles.Controls.Add (F2);
            Singles.Controls.Add (F3);
            Singles.Controls.Add (F4);
            Singles.Controls.Add (F5);
            Singles.Controls.Add (F6);
            Singles.Controls.Add (F7);
            Singles.Controls.Add (F8);
            Singles.Controls.Add (F9);
            Singles.Controls.Add (F10);
            Singles.Controls.Add (F11);
            Singles.Controls.Add (F12);
            Singles.Controls.Add (Eject);
            Singles.Controls.Add (Del);
            Singles.Controls.Add (Alnum);
            Singles.Controls.Add (Space);
            Singles.Controls.Add (Kana);
            Singles.Controls.Add (Up);
            Singles.Controls.Add (Left);
            Singles.Controls.Add (Down);
            Singles.Controls.Add (Right);
            Singles.Location = new Point (4, 24);
            Singles.Margin = new Padding (0);
            Singles.Name = "Singles";
            Singles.Padding = new Padding (3);
            Singles.Size = new Size (646, 117);
            Singles.TabIndex = 0;
            Singles.Text = "単独";
            Singles.UseVisualStyleBackColor = true;
            // 
            // F1
            // 
            F1.Appearance = Appearance.Button;
            // Disabled because GetSelectedAction has no ConfigData.Alone field for F1 to F12, Del,
            // Space or the arrows; these buttons can never be checked by the user.
            F1.Enabled = false;
            F1.Location = new Point (0, 0);
            F1.Margin = new Padding (0);
            F1.Name = "F1";
            F1.Size = new Size (45, 25);
            F1.TabIndex = 1;
            F1.Text = "F1";
            F1.TextAlign = ContentAlignment.MiddleCenter;
            F1.UseVisualStyleBackColor = true;
            F1.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F2
            // 
            F2.Appearance = Appearance.Button;
            F2.Enabled = false;
            // Key buttons are 45 pixels wide on a 50-pixel grid, leaving a 5-pixel gap; the rows
            // use y values 0, 30, 60 and 90 on the same kind of step.
            F2.Location = new Point (50, 0);
            F2.Margin = new Padding (0);
            F2.Name = "F2";
            F2.Size = new Size (45, 25);
            F2.TabIndex = 2;
            F2.Text = "F2";
            F2.TextAlign = ContentAlignment.MiddleCenter;
            F2.UseVisualStyleBackColor = true;
            F2.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F3
            // 
            F3.Appearance = Appearance.Button;
            F3.Enabled = false;
            F3.Location = new Point (100, 0);
            F3.Margin = new Padding (0);
            F3.Name = "F3";
            F3.Size = new Size (45, 25);
            F3.TabIndex = 3;
            F3.Text = "F3";
            F3.TextAlign = ContentAlignment.MiddleCenter;
            F3.UseVisualStyleBackColor = true;
            F3.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F4
            // 
            F4.Appearance = Appearance.Button;
            F4.Enabled = false;
            F4.Location = new Point (150, 0);
            F4.Margin = new Padding (0);
            F4.Name = "F4";
            F4.Size = new Size (45, 25);
            F4.TabIndex = 4;
            F4.Text = "F4";
            F4.TextAlign = ContentAlignment.MiddleCenter;
            F4.UseVisualStyleBackColor = true;
            F4.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F5
            // 
            F5.Appearance = Appearance.Button;
            F5.Enabled = false;
            F5.Location = new Point (200, 0);
            F5.Margin = new Padding (0);
            F5.Name = "F5";
            F5.Size = new Size (45, 25);
            F5.TabIndex = 5;
            F5.Text = "F5";
            F5.TextAlign = ContentAlignment.MiddleCenter;
            F5.UseVisualStyleBackColor = true;
            F5.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F6
            // 
            F6.Appearance = Appearance.Button;
            F6.Enabled = false;
            F6.Location = new Point (250, 0);
            F6.Margin = new Padding (0);
            F6.Name = "F6";
            F6.Size = new Size (45, 25);
            F6.TabIndex = 6;
            F6.Text = "F6";
            F6.TextAlign = ContentAlignment.MiddleCenter;
            F6.UseVisualStyleBackColor = true;
            F6.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F7
            // 
            F7.Appearance = Appearance.Button;
            F7.Enabled = false;
            F7.Location = new Point (300, 0);
            F7.Margin = new Padding (0);
            F7.Name = "F7";
            F7.Size = new Size (45, 25);
            F7.TabIndex = 7;
            F7.Text = "F7";
            F7.TextAlign = ContentAlignment.MiddleCenter;
            F7.UseVisualStyleBackColor = true;
            F7.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F8
            // 
            F8.Appearance = Appearance.Button;
            F8.Enabled = false;
            F8.Location = new Point (350, 0);
            F8.Margin = new Padding (0);
            F8.Name = "F8";
            F8.Size = new Size (45, 25);
            F8.TabIndex = 8;
            F8.Text = "F8";
            F8.TextAlign = ContentAlignment.MiddleCenter;
            F8.UseVisualStyleBackColor = true;
            F8.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F9
            // 
            F9.Appearance = Appearance.Button;
            F9.Enabled = false;
            F9.Location = new Point (400, 0);
            F9.Margin = new Padding (0);
            F9.Name = "F9";
            F9.Size = new Size (45, 25);
            F9.TabIndex = 9;
            F9.Text = "F9";
            F9.TextAlign = ContentAlignment.MiddleCenter;
            F9.UseVisualStyleBackColor = true;
            F9.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F10
            // 
            F10.Appearance = Appearance.Button;
            F10.Enabled = false;
            F10.Location = new Point (450, 0);
            F10.Margin = new Padding (0);
            F10.Name = "F10";
            F10.Size = new Size (45, 25);
            F10.TabIndex = 10;
            F10.Text = "F10";
            F10.TextAlign = ContentAlignment.MiddleCenter;
            F10.UseVisualStyleBackColor = true;
            F10.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F11
            // 
            F11.Appearance = Appearance.Button;
            F11.Enabled = false;
            F11.Location = new Point (500, 0);
            F11.Margin = new Padding (0);
            F11.Name = "F11";
            F11.Size = new Size (45, 25);
            F11.TabIndex = 11;
            F11.Text = "F11";
            F11.TextAlign = ContentAlignment.MiddleCenter;
            F11.UseVisualStyleBackColor = true;
            F11.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // F12
            // 
            F12.Appearance = Appearance.Button;
            F12.Enabled = false;
            F12.Location = new Point (550, 0);
            F12.Margin = new Padding (0);
            F12.Name = "F12";
            F12.Size = new Size (45, 25);
            F12.TabIndex = 12;
            F12.Text = "F12";
            F12.TextAlign = ContentAlignment.MiddleCenter;
            F12.UseVisualStyleBackColor = true;
            F12.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Eject
            // 
            Eject.Appearance = Appearance.Button;
            // Enabled on this page and mapped to ConfigData.Alone.Eject.
            Eject.Location = new Point (600, 0);
            Eject.Margin = new Padding (0);
            Eject.Name = "Eject";
            Eject.Size = new Size (45, 25);
            Eject.TabIndex = 13;
            Eject.Text = "▲";
            Eject.TextAlign = ContentAlignment.MiddleCenter;
            Eject.UseVisualStyleBackColor = true;
            Eject.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Del
            // 
            Del.Appearance = Appearance.Button;
            Del.Enabled = false;
            Del.Location = new Point (600, 30);
            Del.Margin = new Padding (0);
            Del.Name = "Del";
            Del.Size = new Size (45, 25);
            Del.TabIndex = 14;
            Del.Text = "delete";
            Del.TextAlign = ContentAlignment.MiddleCenter;
            Del.UseVisualStyleBackColor = true;
            Del.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Alnum
            // 
            Alnum.Appearance = Appearance.Button;
            Alnum.Location = new Point (150, 90);
            Alnum.Margin = new Padding (0);
            Alnum.Name = "Alnum";
            Alnum.Size = new Size (45, 25);
            Alnum.TabIndex = 15;
            Alnum.Text = "英数";
            Alnum.TextAlign = ContentAlignment.MiddleCenter;
            Alnum.UseVisualStyleBackColor = true;
            Alnum.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Space
            // 
            Space.Appearance = Appearance.Button;
            Space.Enabled = false;
            Space.Location = new Point (200, 90);
            Space.Margin = new Padding (0);
            Space.Name = "Space";
            // Three grid columns wide: from x 200 it reaches 345, just before Kana at 350.
            Space.Size = new Size (145, 25);
            Space.TabIndex = 16;
            Space.TextAlign = ContentAlignment.MiddleCenter;
            Space.UseVisualStyleBackColor = true;
            Space.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Kana
            // 
            Kana.Appearance = Appearance.Button;
            Kana.Location = new Point (350, 90);
            Kana.Margin = new Padding (0);
            Kana.Name = "Kana";
            Kana.Size = new Size (45, 25);
            Kana.TabIndex = 17;
            Kana.Text = "かな";
            Kana.TextAlign = ContentAlignment.MiddleCenter;
            Kana.UseVisualStyleBackColor = true;
            Kana.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Up
            // 
            Up.Appearance = Appearance.Button;
            Up.Enabled = false;
            Up.Location = new Point (550, 60);
            Up.Margin = new Padding (0);
            Up.Name = "Up";
            Up.Size = new Size (45, 25);
            Up.TabIndex = 18;
            Up.Text = "↑";
            Up.TextAlign = ContentAlignment.MiddleCenter;
            Up.UseVisualStyleBackColor = true;
            Up.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Left
            // 
            Left.Appearance = Appearance.Button;
            Left.Enabled = false;
            Left.Location = new Point (500, 90);
            Left.Margin = new Padding (0);
            Left.Name = "Left";
            Left.Size = new Size (45, 25);
            Left.TabIndex = 19;
            Left.Text = "←";
            Left.TextAlign = ContentAlignment.MiddleCenter;
            Left.UseVisualStyleBackColor = true;
            Left.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Down
            // 
            Down.Appearance = Appearance.Button;
            Down.Enabled = false;
            Down.Location = new Point (550, 90);
            Down.Margin = new Padding (0);
            Down.Name = "Down";
            Down.Size = new Size (45, 25);
            Down.TabIndex = 20;
            Down.Text = "↓";
            Down.TextAlign = ContentAlignment.MiddleCenter;
            Down.UseVisualStyleBackColor = true;
            Down.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Right
            // 
            Right.Appearance = Appearance.Button;
            Right.Enabled = false;
            Right.Location = new Point (600, 90);
            Right.Margin = new Padding (0);
            Right.Name = "Right";
            Right.Size = new Size (45, 25);
            Right.TabIndex = 21;
            Right.Text = "→";
            Right.TextAlign = ContentAlignment.MiddleCenter;
            Right.UseVisualStyleBackColor = true;
            Right.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Combinations
            // 
            Combinations.Controls.Add (FnF1);
            Combinations.Controls.Add (FnF2);
            Combinations.Controls.Add (FnF3);
            Combinations.Controls.Add (FnF4);
            Combinations.Controls.Add (FnF5);
            Combinations.Controls.Add (FnF6);
            Combinations.Controls.Add (FnF7);
            Combinations.Controls.Add (FnF8);
            Combinations.Controls.Add (FnF9);
            Combinations.Controls.Add (FnF10);
            Combinations.Controls.Add (FnF11);
            Combinations.Controls.Add (FnF12);
            Combinations.Controls.Add (FnEject);
            Combinations.Controls.Add (FnDel);
            Combinations.Controls.Add (FnAlnum);
            Combinations.Controls.Add (FnSpace);
            Combinations.Controls.Add (FnKana);
            Combinations.Controls.Add (FnUp);
            Combinations.Controls.Add (FnLeft);
            Combinations.Controls.Add (FnDown);
            Combinations.Controls.Add (FnRight);
            Combinations.Location = new Point (4, 24);
            Combinations.Name = "Combinations";
            Combinations.Padding = new Padding (3);
            Combinations.Size = new Size (646, 117);
            Combinations.TabIndex = 1;
            Combinations.Text = "Fn +";
            Combinations.UseVisualStyleBackColor = true;
            // 
            // FnF1
            // 
            FnF1.Appearance = Appearance.Button;
            // Unlike the Singles page, the function keys are enabled here, each mapped to its own
            // ConfigData.Fn field.
            FnF1.Location = new Point (0, 0);
            FnF1.Margin = new Padding (0);
            FnF1.Name = "FnF1";
            FnF1.Size = new Size (45, 25);
            FnF1.TabIndex = 1;
            FnF1.Text = "F1";
            FnF1.TextAlign = ContentAlignment.MiddleCenter;
            FnF1.UseVisualStyleBackColor = true;
            FnF1.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF2
            // 
            FnF2.Appearance = Appearance.Button;
            FnF2.Location = new Point (50, 0);
            FnF2.Margin = new Padding (0);
            FnF2.Name = "FnF2";
            FnF2.Size = new Size (45, 25);
            FnF2.TabIndex = 2;
            FnF2.Text = "F2";
            FnF2.TextAlign = ContentAlignment.MiddleCenter;
            FnF2.UseVisualStyleBackColor = true;
            FnF2.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF3
            // 
            FnF3.Appearance = Appearance.Button;
            FnF3.Location = new Point (100, 0);
            FnF3.Margin = new Padding (0);
            FnF3.Name = "FnF3";
            FnF3.Size = new Size (45, 25);
            FnF3.TabIndex = 3;
            FnF3.Text = "F3";
            FnF3.TextAlign = ContentAlignment.MiddleCenter;
            FnF3.UseVisualStyleBackColor = true;
            FnF3.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF4
            // 
            FnF4.Appearance = Appearance.Button;
            FnF4.Location = new Point (150, 0);
            FnF4.Margin = new Padding (0);
            FnF4.Name = "FnF4";
            FnF4.Size = new Size (45, 25);
            FnF4.TabIndex = 4;
            FnF4.Text = "F4";
            FnF4.TextAlign = ContentAlignment.MiddleCenter;
            FnF4.UseVisualStyleBackColor = true;
            FnF4.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF5
            // 
            FnF5.Appearance = Appearance.Button;
            FnF5.Location = new Point (200, 0);
            FnF5.Margin = new Padding (0);
            FnF5.Name = "FnF5";
            FnF5.Size = new Size (45, 25);
            FnF5.TabIndex = 5;
            FnF5.Text = "F5";
            FnF5.TextAlign = ContentAlignment.MiddleCenter;
            FnF5.UseVisualStyleBackColor = true;
            FnF5.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF6
            // 
            FnF6.Appearance = Appearance.Button;
            FnF6.Location = new Point (250, 0);
            FnF6.Margin = new Padding (0);
            FnF6.Name = "FnF6";
            FnF6.Size = new Size (45, 25);
            FnF6.TabIndex = 6;
            FnF6.Text = "F6";
            FnF6.TextAlign = ContentAlignment.MiddleCenter;
            FnF6.UseVisualStyleBackColor = true;
            FnF6.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF7
            // 
            FnF7.Appearance = Appearance.Button;
            FnF7.Location = new Point (300, 0);
            FnF7.Margin = new Padding (0);
            FnF7.Name = "FnF7";
            FnF7.Size = new Size (45, 25);
            FnF7.TabIndex = 7;
            FnF7.Text = "F7";
            FnF7.TextAlign = ContentAlignment.MiddleCenter;
            FnF7.UseVisualStyleBackColor = true;
            FnF7.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF8
            // 
            FnF8.Appearance = Appearance.Button;
            FnF8.Location = new Point (350, 0);
            FnF8.Margin = new Padding (0);
            FnF8.Name = "FnF8";
            FnF8.Size = new Size (45, 25);
            FnF8.TabIndex = 8;
            FnF8.Text = "F8";
            FnF8.TextAlign = ContentAlignment.MiddleCenter;
            FnF8.UseVisualStyleBackColor = true;
            FnF8.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF9
            // 
            FnF9.Appearance = Appearance.Button;
            FnF9.Location = new Point (400, 0);
            FnF9.Margin = new Padding (0);
            FnF9.Name = "FnF9";
            FnF9.Size = new Size (45, 25);
            FnF9.TabIndex = 9;
            FnF9.Text = "F9";
            FnF9.TextAlign = ContentAlignment.MiddleCenter;
            FnF9.UseVisualStyleBackColor = true;
            FnF9.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF10
            // 
            FnF10.Appearance = Appearance.Button;
            FnF10.Location = new Point (450, 0);
            FnF10.Margin = new Padding (0);
            FnF10.Name = "FnF10";
            FnF10.Size = new Size (45, 25);
            FnF10.TabIndex = 10;
            FnF10.Text = "F10";
            FnF10.TextAlign = ContentAlignment.MiddleCenter;
            FnF10.UseVisualStyleBackColor = true;
            FnF10.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF11
            // 
            FnF11.Appearance = Appearance.Button;
            FnF11.Location = new Point (500, 0);
            FnF11.Margin = new Padding (0);
            FnF11.Name = "FnF11";
            FnF11.Size = new Size (45, 25);
            FnF11.TabIndex = 11;
            FnF11.Text = "F11";
            FnF11.TextAlign = ContentAlignment.MiddleCenter;
            FnF11.UseVisualStyleBackColor = true;
            FnF11.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnF12
            // 
            FnF12.Appearance = Appearance.Button;
            FnF12.Location = new Point (550, 0);
            FnF12.Margin = new Padding (0);
            FnF12.Name = "FnF12";
            FnF12.Size = new Size (45, 25);
            FnF12.TabIndex = 12;
            FnF12.Text = "F12";
            FnF12.TextAlign = ContentAlignment.MiddleCenter;
            FnF12.UseVisualStyleBackColor = true;
            FnF12.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnEject
            // 
            FnEject.Appearance = Appearance.Button;
            FnEject.Location = new Point (600, 0);
            FnEject.Margin = new Padding (0);
            FnEject.Name = "FnEject";
            FnEject.Size = new Size (45, 25);
            FnEject.TabIndex = 13;
            FnEject.Text = "▲";
            FnEject.TextAlign = ContentAlignment.MiddleCenter;
            FnEject.UseVisualStyleBackColor = true;
            FnEject.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnDel
            // 
            FnDel.Appearance = Appearance.Button;
            FnDel.Location = new Point (600, 30);
            FnDel.Margin = new Padding (0);
            FnDel.Name = "FnDel";
            FnDel.Size = new Size (45, 25);
            FnDel.TabIndex = 14;
            FnDel.Text = "delete";
            FnDel.TextAlign = ContentAlignment.MiddleCenter;
            FnDel.UseVisualStyleBackColor = true;
            FnDel.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnAlnum
            // 
            FnAlnum.Appearance = Appearance.Button;
            // The bottom-row keys Alnum, Space and Kana are disabled on this page, since
            // GetSelectedAction maps no Fn field for them.
            FnAlnum.Enabled = false;
            FnAlnum.Location = new Point (150, 90);
            FnAlnum.Margin = new Padding (0);
            FnAlnum.Name = "FnAlnum";
            FnAlnum.Size = new Size (45, 25);
            FnAlnum.TabIndex = 15;
            FnAlnum.Text = "英数";
            FnAlnum.TextAlign = ContentAlignment.MiddleCenter;
            FnAlnum.UseVisualStyleBackColor = true;
            FnAlnum.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnSpace
            // 
            FnSpace.Appearance = Appearance.Button;
            FnSpace.Enabled = false;
            FnSpace.Location = new Point (200, 90);
            FnSpace.Margin = new Padding (0);
            FnSpace.Name = "FnSpace";
            FnSpace.Size = new Size (145, 25);
            FnSpace.TabIndex = 16;
            FnSpace.TextAlign = ContentAlignment.MiddleCenter;
            FnSpace.UseVisualStyleBackColor = true;
            FnSpace.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnKana
            // 
            FnKana.Appearance = Appearance.Button;
            FnKana.Enabled = false;
            FnKana.Location = new Point (350, 90);
            FnKana.Margin = new Padding (0);
            FnKana.Name = "FnKana";
            FnKana.Size = new Size (45, 25);
            FnKana.TabIndex = 17;
            FnKana.Text = "かな";
            FnKana.TextAlign = ContentAlignment.MiddleCenter;
            FnKana.UseVisualStyleBackColor = true;
            FnKana.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnUp
            // 
            FnUp.Appearance = Appearance.Button;
            FnUp.Location = new Point (550, 60);
            FnUp.Margin = new Padding (0);
            FnUp.Name = "FnUp";
            FnUp.Size = new Size (45, 25);
            FnUp.TabIndex = 18;
            FnUp.Text = "↑";
            FnUp.TextAlign = ContentAlignment.MiddleCenter;
            FnUp.UseVisualStyleBackColor = true;
            FnUp.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnLeft
            // 
            FnLeft.Appearance = Appearance.Button;
            FnLeft.Location = new Point (500, 90);
            FnLeft.Margin = new Padding (0);
            FnLeft.Name = "FnLeft";
            FnLeft.Size = new Size (45, 25);
            FnLeft.TabIndex = 19;
            FnLeft.Text = "←";
            FnLeft.TextAlign = ContentAlignment.MiddleCenter;
            FnLeft.UseVisualStyleBackColor = true;
            FnLeft.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnDown
            // 
            FnDown.Appearance = Appearance.Button;
            FnDown.Location = new Point (550, 90);
            FnDown.Margin = new Padding (0);
            FnDown.Name = "FnDown";
            FnDown.Size = new Size (45, 25);
            FnDown.TabIndex = 20;
            FnDown.Text = "↓";
            FnDown.TextAlign = ContentAlignment.MiddleCenter;
            FnDown.UseVisualStyleBackColor = true;
            FnDown.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // FnRight
            // 
            FnRight.Appearance = Appearance.Button;
            FnRight.Location = new Point (600, 90);
            FnRight.Margin = new Padding (0);
            FnRight.Name = "FnRight";
            FnRight.Size = new Size (45, 25);
            FnRight.TabIndex = 21;
            FnRight.Text = "→";
            FnRight.TextAlign = ContentAlignment.MiddleCenter;
            FnRight.UseVisualStyleBackColor = true;
            FnRight.CheckedChanged += new EventHandler (SelectedChanged);
            // 
            // Action
            // 
            Action.Controls.Add (DoNothing);
            Action.Controls.Add (InputKey);
            Action.Controls.Add (InputKeyList);
            Action.Controls.Add (Special);
            Action.Controls.Add (SpecialList);
            Action.Controls.Add (Exec);
            Action.Controls.Add (ExecCommand);
            Action.Controls.Add (ExecFind);
            Action.Location = new Point (5, 140);
            Action.Margin = new Padding (0);
            Action.Name = "Action";
            Action.Size = new Size (450, 70);
            Action.TabIndex = 1;
            Action.TabStop = false;
            Action.Text = "アクション";
            // 
            // DoNothing
            // 
            DoNothing.AutoSize = true;
            // Checked before its handler is attached below, so the starting state raises no
            // DoNothing_CheckedChanged and writes nothing into ConfigData.
            DoNothing.Checked = true;
            DoNothing.Location = new Point (10, 18);
            DoNothing.Name = "DoNothing";
            DoNothing.Size = new Size (73, 16);
            DoNothing.TabIndex = 0;
            DoNothing.TabStop = true;
            DoNothing.Text = "何もしない";
            DoNothing.UseVisualStyleBackColor = true;
            // DoNothing is the only action radio button with a handler; checking InputKey, Special
            // or Exec by hand changes nothing until a list entry is picked or a command is typed.
            DoNothing.CheckedChanged += new EventHandler (DoNothing_CheckedChanged);
            // 
            // InputKey
            // 
            InputKey.AutoSize = true;
            InputKey.Location = new Point (95, 18);
            InputKey.Name = "InputKey";
            InputKey.Size = new Size (43, 16);
            InputKey.TabIndex = 1;
            InputKey.TabStop = true;
            InputKey.Text = "キー";
            InputKey.UseVisualStyleBackColor = true;
            // 
            // InputKeyList
            // 
            InputKeyList.DropDownStyle = ComboBoxStyle.DropDownList;
            InputKeyList.FormattingEnabled = true;
            InputKeyList.Location = new Point (140, 16);
            InputKeyList.Name = "InputKeyList";
            InputKeyList.Size = new Size (150, 20);
            InputKeyList.TabIndex = 2;
            InputKeyList.SelectedIndexChanged += new EventHandler (InputKeyList_SelectedIndexChanged);
            // 
            // Special
            // 
            Special.AutoSize = true;
            Special.Location = new Point (310, 18);
            Special.Name = "Special";
            Special.Size = new Size (47, 16);
            Special.TabIndex = 3;
            Special.TabStop = true;
            Special.Text = "特殊";
            Special.UseVisualStyleBackColor = true;
            // 
            // SpecialList
            // 
            SpecialList.DropDownStyle = ComboBoxStyle.DropDownList;
            SpecialList.FormattingEnabled = true;
            SpecialList.Location = new Point (360, 16);
            SpecialList.Name = "SpecialList";
            SpecialList.Size = new Size (80, 20);
            SpecialList.TabIndex = 4;
            SpecialList.SelectedIndexChanged += new EventHandler (SpecialList_SelectedIndexChanged);
            // 
            // Exec
            // 
            Exec.AutoSize = true;
            Exec.Location = new Point (10, 45);
            Exec.Name = "Exec";
            Exec.Size = new Size (47, 16);
            Exec.TabIndex = 5;
            Exec.TabStop = true;
            Exec.Text = "実行";
            Exec.UseVisualStyleBackColor = true;
            // 
            // ExecCommand
            // 
            ExecCommand.Location = new Point (65, 43);
            ExecCommand.Name = "ExecCommand";
            ExecCommand.Size = new Size (350, 19);
            ExecCommand.TabIndex = 6;
            // Fires on every edit, including text set by ExecFind_Click, ShowAction and
            // ResetActionsExceptFor.
            ExecCommand.TextChanged += new EventHandler (ExecCommand_TextChanged);
            // 
            // ExecFind
            // 
            ExecFind.Location = new Point (420, 43);
            ExecFind.Name = "ExecFind";
            ExecFind.Size = new Size (20, 19);
            ExecFind.TabIndex = 7;
            ExecFind.Text = "...";
            ExecFind.UseVisualStyleBackColor = true;
            ExecFind.Click += new EventHandler (ExecFind_Click);
            // 
            // Cancel
            // 
            Cancel.DialogResult = DialogResult.Cancel;
            Cancel.Location = new Point (470, 180);
            Cancel.Name = "Cancel";
            Cancel.Size = new Size (80, 24);
            Cancel.TabIndex = 2;
            Cancel.Text = "キャンセル";
            Cancel.UseVisualStyleBackColor = true;
            Cancel.Click += new EventHandler (Cancel_Click);
            // 
            // Apply
            // 
            Apply.Location = new Point (560, 180);
            Apply.Name = "Apply";
            Apply.Size = new Size (80, 24);
            Apply.TabIndex = 3;
            Apply.Text = "OK";
            Apply.UseVisualStyleBackColor = true;
            Apply.Click += new EventHandler (Apply_Click);
            // 
            // FileDlg
            // 
            FileDlg.AddExtension = false;
            // 
            // EditForm
            // 
            this.AutoScaleDimensions = new SizeF (6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = Cancel;
            this.ClientSize = new Size (654, 216);
            this.Controls.Add (Action);
            this.Controls.Add (Tab);
            this.Controls.Add (Cancel);
            this.Controls.Add (Apply);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ImeMode = ImeMode.Off;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "Apple Keyboard Bridge - Configuration Editor";
            this.Load += new EventHandler (EditForm_Load);
            Tab.ResumeLayout (false);
            Singles.ResumeLayout (false);
            Combinations.ResumeLayout (false);
            Action.ResumeLayout (false);
            Action.PerformLayout ();
            this.ResumeLayout (false);
        }
        
        /// <summary>
        /// Fills the two lists with the names in LoadResources' order, since ShowAction selects
        /// their entries by text and the handlers read the code at the same index.
        /// </summary>
        private void EditForm_Load (Object sender, EventArgs e) {
            foreach (String name in InputKeys.Values) InputKeyList.Items.Add (name);
            foreach (String name in Specials.Values) SpecialList.Items.Add (name);
        }
        
        /// <summary>
        /// Closes without saving; changes already written into ConfigData and ConfigCmds exist only
        /// in memory and go away with the form.
        /// </summary>
        private void Cancel_Click (Object sender, EventArgs e) {
            Close ();
        }
        
        /// <summary>
        /// Saves, and only if the file was written posts message 0x8001 with zero parameters to the
        /// window found by App.Class and App.Title. A zero handle means no such window, so nothing
        /// is posted. The form closes whether or not the save succeeded.
        /// </summary>
        private void Apply_Click (Object sender, EventArgs e) {
            if (SaveConfig ()) {
                IntPtr window = Module1.FindWindow (App.Class, App.Title);
                if (window != IntPtr.Zero) {
                    Module1.PostMessage (window, 0x8001, IntPtr.Zero, IntPtr.Zero);
                }
            }
            
            Close ();
        }
        
        /// <summary>
        /// Starts the file dialog from the current text: an existing file becomes the preselected
        /// file, an existing folder becomes the start folder, and anything else leaves the dialog's
        /// defaults.
        /// </summary>
        private void ExecFind_Click (Object sender, EventArgs e) {
            if (File.Exists (ExecCommand.Text)) {
                FileDlg.FileName = ExecCommand.Text;
            }
            else if (Directory.Exists (ExecCommand.Text)) {
                FileDlg.InitialDirectory = ExecCommand.Text;
            }
            
            if (FileDlg.ShowDialog () == DialogResult.OK) {
                // Setting the text raises ExecCommand_TextChanged, which stores the chosen path in
                // a command slot for the selected key.
                ExecCommand.Text = FileDlg.FileName;
            }
        }
        
        /// <summary>
        /// Wired to the tab change and to every key button's CheckedChanged, so a click that moves
        /// the check from one key to another runs this for both buttons; each run shows the action
        /// of whichever key is checked at that moment.
        /// </summary>
        private void SelectedChanged (Object sender, EventArgs e) {
            ShowAction (GetSelectedAction ());
        }
        
        private void DoNothing_CheckedChanged (Object sender, EventArgs e) {
            // Acts only on a user check: an uncheck, or any change while IsSuspended is true, does
            // nothing. ResetActionsExceptFor runs first because it reads the key's old value to
            // free its command slot; writing 0xffff first would leave that slot filled.
            if (!IsSuspended && DoNothing.Checked) {
                ResetActionsExceptFor (null);
                GetSelectedAction () = 0xffff;
            }
        }
        
        private void InputKeyList_SelectedIndexChanged (Object sender, EventArgs e) {
            // Checking InputKey unchecks the other action radios, and DoNothing's handler ignores
            // that uncheck. ResetActionsExceptFor then clears the Specials list and the command
            // text and frees any slot the key held, before the new code overwrites the value.
            if (!IsSuspended && InputKeyList.SelectedIndex >= 0) {
                InputKey.Checked = true;
                ResetActionsExceptFor (InputKeyList);
                // Keys enumerate in the same order as the Values that filled the list, so the
                // index picks the matching code. Example: index 12 is Insert, the thirteenth entry
                // of InputKeys, so the key gets 45.
                GetSelectedAction () = new List<UInt16> (InputKeys.Keys)[InputKeyList.SelectedIndex];
            }
        }
        
        private void SpecialList_SelectedIndexChanged (Object sender, EventArgs e) {
            // Same steps as the key list, against Specials. Example: index 2 is 暗く, so the
            // selected key gets 0xfffa.
            if (!IsSuspended && SpecialList.SelectedIndex >= 0) {
                Special.Checked = true;
                ResetActionsExceptFor (SpecialList);
                GetSelectedAction () = new List<UInt16> (Specials.Keys)[SpecialList.SelectedIndex];
            }
        }
        
        /// <summary>
        /// Keeps the typed command in a slot of ConfigCmds for the selected key: the key's own slot
        /// if it already holds 0xff00 to 0xff07, otherwise the first empty one.
        /// </summary>
        private void ExecCommand_TextChanged (Object sender, EventArgs e) {
            if (IsSuspended) return;
            
            // param is a ref into ConfigData, or into Module1.Unmapped, so assigning it below
            // changes the key's action directly.
            ref UInt16 param = ref GetSelectedAction ();
            UInt16 value = param;
            
            // A zero value comes from the Module1.Unmapped fallback, meaning no mapped key is
            // checked, so typing is ignored.
            if (value != 0) {
                int i;
                
                // Example: a key holding 0xff03 keeps slot 3, and every edit rewrites
                // ConfigCmds[3] in place.
                if (0xff00 <= value && value < 0xff08) {
                    i = value - 0xff00;
                }
                else {
                    // The first empty slot wins. Example: with slots 0 and 1 filled and slot 2
                    // empty, i is 2 and the key becomes 0xff02; with all eight slots filled, i
                    // becomes -1 and the text cannot be kept.
                    for (i = 0; i < ConfigCmds.Length; i ++) {
                        if (ConfigCmds[i].Length <= 0) break;
                    }
                    if (i >= ConfigCmds.Length) i = -1;
                }
                
                // A slot is claimed only for non-empty text. ResetActionsExceptFor(ExecCommand)
                // clears both lists but returns before touching the text or the slot just filled.
                if (i >= 0 && ExecCommand.Text.Length > 0) {
                    ConfigCmds[i] = ExecCommand.Text;
                    Exec.Checked = true;
                    ResetActionsExceptFor (ExecCommand);
                    param = (UInt16) (i + 0xff00);
                }
                else {
                    // Empty text, or no free slot, while Exec is checked turns the key back to
                    // do-nothing. Checking DoNothing runs its handler, which frees the slot while
                    // param still holds the command value and sets 0xffff; the two lines after
                    // repeat that on a value already 0xffff.
                    if (Exec.Checked) {
                        DoNothing.Checked = true;
                        ResetActionsExceptFor (null);
                        param = 0xffff;
                    }
                    else {
                        // Exec is not checked, so nothing was stored; the text is dropped so the
                        // box never shows a command the key does not hold.
                        ExecCommand.Text = "";
                    }
                }
            }
        }
        
        private void LoadResources () {
            // Each entry pairs a code with its label, and this order is the list order. A saved
            // code from 1 to 0xff that is missing here still shows InputKey checked, with no list
            // entry selected.
            InputKeys = new Dictionary<UInt16, String>() {
                {124, "F13"},
                {125, "F14"},
                {126, "F15"},
                {127, "F16"},
                {128, "F17"},
                {129, "F18"},
                {130, "F19"},
                {131, "F20"},
                {132, "F21"},
                {133, "F22"},
                {134, "F23"},
                {135, "F24"},
                    
                {45, "Insert"},
                {46, "Delete"},
                {36, "Home"},
                {35, "End"},
                {33, "Page Up"},
                {34, "Page Down"},
                {25, "半角/全角"},
                {29, "無変換"},
                {28, "変換"},
                {44, "Print Screen"},
                    
                {166, "戻る"},
                {167, "進む"},
                {168, "更新"},
                {169, "中止"},
                {170, "検索"},
                {171, "お気に入り"},
                {172, "ホームページ"},
                {173, "ミュート"},
                {174, "音量を下げる"},
                {175, "音量を上げる"},
                {177, "前のトラックへ"},
                {176, "次のトラックへ"},
                {179, "再生/一時停止"},
                {178, "停止"},
                {180, "メール"},
            };
            
            // Listed in display order, not numeric order; the list index maps back through Keys,
            // so the pairing holds whatever the order.
            Specials = new Dictionary<UInt16, String>() {
                {0xfffd, "取り出し"},
                {0xfffc, "フリップ3D"},
                {0xfffa, "暗く"},
                {0xfffb, "明るく"},
                {0xfff8, "透明に"},
                {0xfff9, "不透明に"},
            };
        }
        
        /// <summary>
        /// akb.cf holds the key values as 16-bit numbers in Config's field order, Alone then Fn,
        /// then the eight command slots as strings. args[0], when given, names the file to edit.
        /// </summary>
        private void LoadConfig (String[] args) {
            // A given path replaces the default for both loading and saving.
            if (args.Length > 0) ConfigPath = args[0];
            
            // A missing, short or unreadable file leaves the defaults, so the editor still opens.
            try {
                // Each key value is two little-endian bytes and each command a length-prefixed
                // string, the same BinaryReader and BinaryWriter format SaveConfig produces.
                using (BinaryReader reader = new BinaryReader (File.OpenRead (ConfigPath))) {
                    Config data = new Config ();
                    String[] cmds = new String[ConfigCmds.Length];
                    // Fields are read in the order GetFields returns them, and each must be UInt16
                    // for SetValue to accept the value; SaveConfig walks the same fields the same
                    // way, so the two stay in step.
                    foreach (Object keys in new Object[] {data.Alone, data.Fn}) {
                        foreach (FieldInfo key in keys.GetType ().GetFields ()) {
                            key.SetValue (keys, reader.ReadUInt16 ());
                        }
                    }
                    // The strings follow the key values; any bytes after them are left unread.
                    for (int i = 0; i < cmds.Length; i ++) cmds[i] = reader.ReadString ();
                    
                    // ConfigData and ConfigCmds are replaced only after the whole file has been
                    // read, so a read that throws partway leaves the defaults intact.
                    ConfigData = data;
                    ConfigCmds = cmds;
                }
            }
            catch (IOException) {}
            catch (UnauthorizedAccessException) {}
            catch (FormatException) {}
        }
        
        /// <summary>
        /// Writes ConfigData and ConfigCmds to ConfigPath. Returns true only when the file was
        /// written.
        /// </summary>
        private bool SaveConfig () {
            try {
                // The Write right is granted first when the user lacks it. Where the system has no
                // ACLs, the file system's own permissions decide.
                try {
                    Acl.Principal user = Acl.Principal.Current;
                    if (!user.HasRight (ConfigPath, FileSystemRights.Write)) {
                        user.AddRight (ConfigPath, FileSystemRights.Write);
                    }
                }
                catch (PlatformNotSupportedException) {}
                
                // File.Create truncates an existing file, so the whole file is rewritten from
                // ConfigData and ConfigCmds on each save.
                using (BinaryWriter writer = new BinaryWriter (File.Create (ConfigPath))) {
                    foreach (Object keys in new Object[] {ConfigData.Alone, ConfigData.Fn}) {
                        foreach (FieldInfo key in keys.GetType ().GetFields ()) {
                            // The unboxing cast requires every field of Alone and Fn to be UInt16.
                            writer.Write ((UInt16) key.GetValue (keys));
                        }
                    }
                    // All slots are written, empty ones included, so LoadConfig finds as many
                    // strings as ConfigCmds has slots.
                    foreach (String cmd in ConfigCmds) writer.Write (cmd);
                }
                return true;
            }
            catch (IOException) {
                // Failed writes and denied access return false, so Apply_Click skips the
                // notification.
                return false;
            }
            catch (UnauthorizedAccessException) {
                return false;
            }
        }
        
        /// <summary>
        /// Sets every action control from one value. The ranges below do not overlap, so at most
        /// one radio button ends up checked; 0, the Unmapped fallback, and any value from 0x100 to
        /// 0xfeff leave all four unchecked.
        /// </summary>
        private void ShowAction (UInt16 action) {
            using (new ScopedFlag (IsSuspended, value => IsSuspended = value)) {
                DoNothing.Checked = action == 0xffff;
                
                // Example: 45 checks InputKey and selects Insert, while 80 is in range but missing
                // from InputKeys, so InputKey is checked with no entry selected.
                if (1 <= action && action <= 0xff) {
                    InputKey.Checked = true;
                    if (InputKeys.ContainsKey (action)) {
                        InputKeyList.SelectedItem = InputKeys[action];
                    }
                    else {
                        InputKeyList.SelectedIndex = -1;
                    }
                }
                else {
                    InputKey.Checked = false;
                    InputKeyList.SelectedIndex = -1;
                }
                
                // 0xffff is left out because it means do nothing. Example: 0xfffc checks Special
                // and selects フリップ3D.
                if (0xff08 <= action && action < 0xffff) {
                    Special.Checked = true;
                    if (Specials.ContainsKey (action)) {
                        SpecialList.SelectedItem = Specials[action];
                    }
                    else {
                        SpecialList.SelectedIndex = -1;
                    }
                }
                else {
                    Special.Checked = false;
                    SpecialList.SelectedIndex = -1;
                }
                
                // Example: 0xff02 checks Exec and shows ConfigCmds[2]; any other value empties the
                // text box.
                if (0xff00 <= action && action < 0xff08) {
                    Exec.Checked = true;
                    ExecCommand.Text = ConfigCmds[action - 0xff00];
                }
                else {
                    Exec.Checked = false;
                    ExecCommand.Text = "";
                }
            }
        }
        
        /// <summary>
        /// Returns a ref to the field of the key checked on the visible page, so callers both read
        /// and assign the action through it. Only one button per page can be checked, so the order
        /// of the tests does not change the result.
        /// </summary>
        private ref UInt16 GetSelectedAction () {
            // Index 0 is Singles and any other index the Fn page; each page keeps its own checked
            // key, so switching tabs swaps which field is edited.
            if (Tab.SelectedIndex == 0) {
                if (Eject.Checked) return ref ConfigData.Alone.Eject;
                if (Alnum.Checked) return ref ConfigData.Alone.Alnum;
                if (Kana.Checked) return ref ConfigData.Alone.Kana;
            }
            else {
                if (FnF1.Checked) return ref ConfigData.Fn.F1;
                if (FnF2.Checked) return ref ConfigData.Fn.F2;
                if (FnF3.Checked) return ref ConfigData.Fn.F3;
                if (FnF4.Checked) return ref ConfigData.Fn.F4;
                if (FnF5.Checked) return ref ConfigData.Fn.F5;
                if (FnF6.Checked) return ref ConfigData.Fn.F6;
                if (FnF7.Checked) return ref ConfigData.Fn.F7;
                if (FnF8.Checked) return ref ConfigData.Fn.F8;
                if (FnF9.Checked) return ref ConfigData.Fn.F9;
                if (FnF10.Checked) return ref ConfigData.Fn.F10;
                if (FnF11.Checked) return ref ConfigData.Fn.F11;
                if (FnF12.Checked) return ref ConfigData.Fn.F12;
                if (FnDel.Checked) return ref ConfigData.Fn.Del;
                if (FnUp.Checked) return ref ConfigData.Fn.Up;
                if (FnDown.Checked) return ref ConfigData.Fn.Down;
                if (FnLeft.Checked) return ref ConfigData.Fn.Left;
                if (FnRight.Checked) return ref ConfigData.Fn.Right;
                if (FnEject.Checked) return ref ConfigData.Fn.Eject;
            }
            
            // With no mapped key checked, callers get a ref to Module1.Unmapped, reset to 0 on
            // every call, so their writes land there and leave ConfigData unchanged.
            Module1.Unmapped = 0;
            return ref Module1.Unmapped;    // Invalid operation.
        }
        
        /// <summary>
        /// Clears every action input except the one named, so only the control just used keeps a
        /// value; passing null clears them all.
        /// </summary>
        private void ResetActionsExceptFor (Control control) {
            using (new ScopedFlag (IsSuspended, value => IsSuspended = value)) {
                if (control != InputKeyList) InputKeyList.SelectedIndex = -1;
                if (control != SpecialList) SpecialList.SelectedIndex = -1;
                
                // The command path keeps its text and slot; the early return still ends the using
                // block.
                if (control == ExecCommand) return;
                ExecCommand.Text = "";
                // Read after the lists are cleared but before the caller writes its new value, so
                // the old command slot is still known. Example: a key holding 0xff03 empties
                // ConfigCmds[3], and if slots 0 to 2 are filled, that slot is the next one taken.
                ref UInt16 param = ref GetSelectedAction ();
                if (0xff00 <= param && param < 0xff08) {
                    ConfigCmds[param - 0xff00] = "";
                }
            }
        }
    }
}
