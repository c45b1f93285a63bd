/*
 * Defines a borderless, black, topmost cloak window that shows itself as soon as it is built,
 * parked at 20000,20000. A click on any cloak moves every cloak in allCloaks back to that spot and
 * clears Form1's currentlyCloaking flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Clutter_Cloak
{
    // A cloak: a black window that Form1 places over what the user does not want to see.
    public class Form2 : Form
    {
        public List<Form2> allCloaks;
        private Form1 parentForm;

        public Form2()
        {
            InitializeComponent();
            Show();
        }

        public void SetParentForm(Form1 parent)
        {
            parentForm = parent;
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(100, 100);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(20000, 20000);
            this.Name = "Form2";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Form2";
            this.TopMost = true;
            this.Click += new System.EventHandler(this.Form2_Click);
            this.ResumeLayout(false);
        }

        // A click on any cloak lifts the whole cloak.
        private void Form2_Click(object sender, EventArgs e)
        {
            // allCloaks must be assigned, and SetParentForm called, before the first click.
            foreach (Form2 cloak in allCloaks)
            {
                cloak.SetDesktopLocation(20000, 20000);
            }
            parentForm.currentlyCloaking = false;
        }
    }
}
