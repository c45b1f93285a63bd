/*
 * Lets the user edit the stored settings on behalf of a Form1. Each time the dialog becomes
 * visible, it reloads every control from Properties.Settings.Default. Each hot key box keeps its
 * choice as a modifiers/code pair in its Tag. OK writes all values back, saves them and calls
 * Form1, while any other close only restores Form1's hot keys.
 */
using System;
using System.Windows.Forms;

namespace Clutter_Cloak
{
    // The settings dialog: edits the stored Properties.Settings and hands them to Form1.
    public class Settings : Form
    {
        /// <summary>
        /// Must be set through SetParentForm before the dialog is shown, since focusing a hot key
        /// box and closing both call into it.
        /// </summary>
        private Form1 parentForm;
        private Label labelOpacity;
        private NumericUpDown opacityUpDown;
        private Label labelHotKey;
        private TextBox hotKeyBox;
        private Label labelPhotoHotKey;
        private TextBox photoHotKeyBox;
        private Label labelBlindHotKey;
        private TextBox blindHotKeyBox;
        private Label labelBorderLength;
        private NumericUpDown borderLengthUpDown;
        private CheckBox coverAllScreensCheckBox;
        private CheckBox taskbarModeCheckBox;
        private Label labelTaskbarMode;
        private Button okButton;
        private Button cancelButton;

        public Settings()
        {
            InitializeComponent();
        }

        public void SetParentForm(Form1 parent)
        {
            parentForm = parent;
        }

        private void InitializeComponent()
        {
            this.labelOpacity = new System.Windows.Forms.Label();
            this.opacityUpDown = new System.Windows.Forms.NumericUpDown();
            this.labelHotKey = new System.Windows.Forms.Label();
            this.hotKeyBox = new System.Windows.Forms.TextBox();
            this.labelPhotoHotKey = new System.Windows.Forms.Label();
            this.photoHotKeyBox = new System.Windows.Forms.TextBox();
            this.labelBlindHotKey = new System.Windows.Forms.Label();
            this.blindHotKeyBox = new System.Windows.Forms.TextBox();
            this.labelBorderLength = new System.Windows.Forms.Label();
            this.borderLengthUpDown = new System.Windows.Forms.NumericUpDown();
            this.coverAllScreensCheckBox = new System.Windows.Forms.CheckBox();
            this.taskbarModeCheckBox = new System.Windows.Forms.CheckBox();
            this.labelTaskbarMode = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.opacityUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.borderLengthUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // labelOpacity
            // 
            this.labelOpacity.Location = new System.Drawing.Point(12, 14);
            this.labelOpacity.Name = "labelOpacity";
            this.labelOpacity.Size = new System.Drawing.Size(150, 17);
            this.labelOpacity.Text = "Cloak opacity (%):";
            // 
            // opacityUpDown
            // 
            this.opacityUpDown.Location = new System.Drawing.Point(170, 12);
            this.opacityUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.opacityUpDown.Name = "opacityUpDown";
            this.opacityUpDown.Size = new System.Drawing.Size(150, 20);
            this.opacityUpDown.TabIndex = 0;
            this.opacityUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // labelHotKey
            // 
            this.labelHotKey.Location = new System.Drawing.Point(12, 42);
            this.labelHotKey.Name = "labelHotKey";
            this.labelHotKey.Size = new System.Drawing.Size(150, 17);
            this.labelHotKey.Text = "Normal hot key:";
            // 
            // hotKeyBox
            // 
            this.hotKeyBox.Location = new System.Drawing.Point(170, 40);
            this.hotKeyBox.Name = "hotKeyBox";
            this.hotKeyBox.ReadOnly = true;
            this.hotKeyBox.Size = new System.Drawing.Size(150, 20);
            this.hotKeyBox.TabIndex = 1;
            this.hotKeyBox.Enter += new System.EventHandler(this.hotKeyBox_Enter);
            this.hotKeyBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.hotKeyBox_KeyDown);
            // 
            // labelPhotoHotKey
            // 
            this.labelPhotoHotKey.Location = new System.Drawing.Point(12, 70);
            this.labelPhotoHotKey.Name = "labelPhotoHotKey";
            this.labelPhotoHotKey.Size = new System.Drawing.Size(150, 17);
            this.labelPhotoHotKey.Text = "Photo/video hot key:";
            // 
            // photoHotKeyBox
            // 
            this.photoHotKeyBox.Location = new System.Drawing.Point(170, 68);
            this.photoHotKeyBox.Name = "photoHotKeyBox";
            this.photoHotKeyBox.ReadOnly = true;
            this.photoHotKeyBox.Size = new System.Drawing.Size(150, 20);
            this.photoHotKeyBox.TabIndex = 2;
            this.photoHotKeyBox.Enter += new System.EventHandler(this.hotKeyBox_Enter);
            this.photoHotKeyBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.hotKeyBox_KeyDown);
            // 
            // labelBlindHotKey
            // 
            this.labelBlindHotKey.Location = new System.Drawing.Point(12, 98);
            this.labelBlindHotKey.Name = "labelBlindHotKey";
            this.labelBlindHotKey.Size = new System.Drawing.Size(150, 17);
            this.labelBlindHotKey.Text = "Blind input hot key:";
            // 
            // blindHotKeyBox
            // 
            this.blindHotKeyBox.Location = new System.Drawing.Point(170, 96);
            this.blindHotKeyBox.Name = "blindHotKeyBox";
            this.blindHotKeyBox.ReadOnly = true;
            this.blindHotKeyBox.Size = new System.Drawing.Size(150, 20);
            this.blindHotKeyBox.TabIndex = 3;
            this.blindHotKeyBox.Enter += new System.EventHandler(this.hotKeyBox_Enter);
            this.blindHotKeyBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.hotKeyBox_KeyDown);
            // 
            // labelBorderLength
            // 
            this.labelBorderLength.Location = new System.Drawing.Point(12, 126);
            this.labelBorderLength.Name = "labelBorderLength";
            this.labelBorderLength.Size = new System.Drawing.Size(150, 17);
            this.labelBorderLength.Text = "Minimum border length:";
            // 
            // borderLengthUpDown
            // 
            this.borderLengthUpDown.Location = new System.Drawing.Point(170, 124);
            this.borderLengthUpDown.Maximum = new decimal(new int[] { 10000, 0, 0, 0 });
            this.borderLengthUpDown.Minimum = new decimal(new int[] { 2, 0, 0, 0 });
            this.borderLengthUpDown.Name = "borderLengthUpDown";
            this.borderLengthUpDown.Size = new System.Drawing.Size(150, 20);
            this.borderLengthUpDown.TabIndex = 4;
            this.borderLengthUpDown.Value = new decimal(new int[] { 2, 0, 0, 0 });
            // 
            // coverAllScreensCheckBox
            // 
            this.coverAllScreensCheckBox.Location = new System.Drawing.Point(12, 152);
            this.coverAllScreensCheckBox.Name = "coverAllScreensCheckBox";
            this.coverAllScreensCheckBox.Size = new System.Drawing.Size(308, 20);
            this.coverAllScreensCheckBox.TabIndex = 5;
            this.coverAllScreensCheckBox.Text = "Cover all screens";
            // 
            // taskbarModeCheckBox
            // 
            this.taskbarModeCheckBox.Location = new System.Drawing.Point(12, 178);
            this.taskbarModeCheckBox.Name = "taskbarModeCheckBox";
            this.taskbarModeCheckBox.Size = new System.Drawing.Size(120, 20);
            this.taskbarModeCheckBox.TabIndex = 6;
            this.taskbarModeCheckBox.Text = "Taskbar mode";
            // 
            // labelTaskbarMode
            // 
            this.labelTaskbarMode.Location = new System.Drawing.Point(132, 181);
            this.labelTaskbarMode.Name = "labelTaskbarMode";
            this.labelTaskbarMode.Size = new System.Drawing.Size(188, 17);
            this.labelTaskbarMode.Text = "(takes effect at the next start)";
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(164, 210);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 7;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(245, 210);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 8;
            this.cancelButton.Text = "Cancel";
            // 
            // Settings
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 245);
            this.Controls.Add(this.labelOpacity);
            this.Controls.Add(this.opacityUpDown);
            this.Controls.Add(this.labelHotKey);
            this.Controls.Add(this.hotKeyBox);
            this.Controls.Add(this.labelPhotoHotKey);
            this.Controls.Add(this.photoHotKeyBox);
            this.Controls.Add(this.labelBlindHotKey);
            this.Controls.Add(this.blindHotKeyBox);
            this.Controls.Add(this.labelBorderLength);
            this.Controls.Add(this.borderLengthUpDown);
            this.Controls.Add(this.coverAllScreensCheckBox);
            this.Controls.Add(this.taskbarModeCheckBox);
            this.Controls.Add(this.labelTaskbarMode);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Settings";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Clutter Cloak Settings";
            this.VisibleChanged += new System.EventHandler(this.Settings_VisibleChanged);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Settings_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.opacityUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.borderLengthUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // Fills the controls from the stored values each time the dialog opens.
        private void Settings_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the dialog hides. Only showing it reloads the values,
            // which discards edits left over from a cancelled opening.
            if (this.Visible)
            {
                // Setting an up-down Value outside its range (1–100 here, 2–10000 for the border
                // length) throws ArgumentOutOfRangeException.
                opacityUpDown.Value = Properties.Settings.Default.CloakOpacity;
                SetHotKeyBox(hotKeyBox, Properties.Settings.Default.HotKeyModifiers, Properties.Settings.Default.HotKeyCode);
                SetHotKeyBox(photoHotKeyBox, Properties.Settings.Default.PhotoHotKeyModifiers, Properties.Settings.Default.PhotoHotKeyCode);
                SetHotKeyBox(blindHotKeyBox, Properties.Settings.Default.BlindHotKeyModifiers, Properties.Settings.Default.BlindHotKeyCode);
                borderLengthUpDown.Value = Properties.Settings.Default.MinBorderLength;
                coverAllScreensCheckBox.Checked = Properties.Settings.Default.CoverAllScreens;
                taskbarModeCheckBox.Checked = Properties.Settings.Default.TaskbarMode;
            }
        }

        // Keeps the MOD_ flags and virtual-key code in the box's Tag and shows them, e.g. "Ctrl+Alt+C".
        private static void SetHotKeyBox(TextBox box, uint modifiers, uint code)
        {
            // Ctrl is tested before Alt, so modifiers 3 (Alt|Ctrl) print as Ctrl+Alt.
            // okButton_Click reads the Tag back as {modifiers, code}.
            box.Tag = new uint[] { modifiers, code };
            box.Text = ((modifiers & 2) != 0 ? "Ctrl+" : "") + ((modifiers & 1) != 0 ? "Alt+" : "")
                + ((modifiers & 4) != 0 ? "Shift+" : "") + ((modifiers & 8) != 0 ? "Win+" : "") + (Keys)code;
        }

        // While a hot key box has the focus, the hot keys are let go so that their keys reach it.
        private void hotKeyBox_Enter(object sender, EventArgs e)
        {
            parentForm.DoUnregisterHotKey();
        }

        private void hotKeyBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Suppressing the key press keeps the typed character out of the box.
            e.SuppressKeyPress = true;
            // A lone Ctrl, Alt or Shift press is ignored, so the box keeps waiting for the main
            // key.
            if ((e.KeyCode == Keys.ControlKey) || (e.KeyCode == Keys.Menu) || (e.KeyCode == Keys.ShiftKey))
            {
                return;
            }
            // Flags follow the MOD_ values: Ctrl+Shift+X gives 2|4 = 6 with code 88. The Win flag
            // is never set from here.
            SetHotKeyBox((TextBox)sender, (e.Alt ? 1u : 0u) | (e.Control ? 2u : 0u) | (e.Shift ? 4u : 0u), (uint)e.KeyCode);
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The Tag casts rely on Settings_VisibleChanged having filled every hot key box. Every
            // value is written and saved before either Form1 call.
            Properties.Settings.Default.CloakOpacity = (int)opacityUpDown.Value;
            Properties.Settings.Default.HotKeyModifiers = ((uint[])hotKeyBox.Tag)[0];
            Properties.Settings.Default.HotKeyCode = ((uint[])hotKeyBox.Tag)[1];
            Properties.Settings.Default.PhotoHotKeyModifiers = ((uint[])photoHotKeyBox.Tag)[0];
            Properties.Settings.Default.PhotoHotKeyCode = ((uint[])photoHotKeyBox.Tag)[1];
            Properties.Settings.Default.BlindHotKeyModifiers = ((uint[])blindHotKeyBox.Tag)[0];
            Properties.Settings.Default.BlindHotKeyCode = ((uint[])blindHotKeyBox.Tag)[1];
            Properties.Settings.Default.MinBorderLength = (int)borderLengthUpDown.Value;
            Properties.Settings.Default.CoverAllScreens = coverAllScreensCheckBox.Checked;
            Properties.Settings.Default.TaskbarMode = taskbarModeCheckBox.Checked;
            Properties.Settings.Default.Save();
            parentForm.ApplySettings();
            parentForm.DoHotKey(false);
        }

        // Cancel, or closing the dialog any other way, stores nothing and puts the hot keys back.
        private void Settings_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The OK button's DialogResult is OK, so after an OK click this skips DoHotKey(true),
            // and okButton_Click's DoHotKey(false) stands alone.
            if (this.DialogResult != DialogResult.OK)
            {
                parentForm.DoHotKey(true);
            }
        }
    }
}
