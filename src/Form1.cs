/*
 * Runs a hidden window that holds three global hot keys and four Form2 cloak windows, and arranges
 * those cloaks around a chosen screen rectangle so that everything else is covered. Each hot key
 * toggles the cloak. When cloaking is on, the cloaks are moved to 20000,20000 and
 * currentlyCloaking is cleared. Otherwise the rectangle comes from the window under the cursor
 * (HotKeyHit), from a pixel scan of a screenshot around the cursor (PhotoHotKeyHit), or is the
 * whole cursor screen or all screens (BlindHotKeyHit). WndProc routes the hot key messages by id.
 * In TaskbarMode, minimizing the form uncloaks, and activating it again rebuilds the last saved
 * layout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Clutter_Cloak.Properties;
using System.Diagnostics;
using Microsoft.Win32;

namespace Clutter_Cloak
{
    public class Form1 : Form
    {

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]

        private static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Passed to every SetWindowPos call, so each cloak that is placed is also made visible.
        /// </summary>
        private const uint SWP_SHOWWINDOW = 0x0040;

        /// <summary>
        /// The four cloaks cover the strips above, below, left of and right of the target
        /// rectangle; BlindHotKeyHit uses topCloak alone to cover the whole area.
        /// </summary>
        private Form2 topCloak = new Form2();
        private Form2 bottomCloak = new Form2();
        private Form2 leftCloak = new Form2();
        private Form2 rightCloak = new Form2();
        private IContainer components;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;
        private Label label1;
        /// <summary>
        /// Set to true only after the cloaks have been laid out, and cleared whenever they are
        /// parked; every hot key handler reads it to decide between hiding and cloaking.
        /// </summary>
        public bool currentlyCloaking;
        private AboutBox1 aboutBox = new AboutBox1();
        private AboutBox1 thisAbout = new AboutBox1();
        private IntPtr storedFocus = IntPtr.Zero;
        private IntPtr storedThread = IntPtr.Zero;
        private Settings thisSettings = new Settings();
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem homepageHelpToolStripMenuItem;
        /// <summary>
        /// The last target rectangle and screen union, saved only in TaskbarMode so that
        /// Form1_Activated can rebuild the same layout without detecting the target again.
        /// </summary>
        private Win32Class.RECT savedThisRect = new Win32Class.RECT();
        private Win32Class.RECT savedCloakRect = new Win32Class.RECT();
        /// <summary>
        /// Guards Form1_Activated, because before the first cloak the saved rectangles hold default
        /// values.
        /// </summary>
        private bool rectSaved = false;





        /// <summary>
        /// Every cloak receives the same shared list, so each one can reach all four, and
        /// SetParentForm links each cloak and the settings form back to this form.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            List<Form2> allForms = new List<Form2>();
            allForms.Add(topCloak);
            allForms.Add(bottomCloak);
            allForms.Add(leftCloak);
            allForms.Add(rightCloak);
            topCloak.allCloaks = allForms;
            bottomCloak.allCloaks = allForms;
            leftCloak.allCloaks = allForms;
            rightCloak.allCloaks = allForms;

            topCloak.SetParentForm(this);
            bottomCloak.SetParentForm(this);
            leftCloak.SetParentForm(this);
            rightCloak.SetParentForm(this);
            thisSettings.SetParentForm(this);

            if (Properties.Settings.Default.TaskbarMode)
            {
                this.TopMost = true;
                this.ShowInTaskbar = true; // Mono recreates the window for this in Load, from bounds that miss Load's move off-screen.
            }

        }

        /// <summary>
        /// Disposing the container releases the tray icon and menu that InitializeComponent
        /// registered in it.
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
        /// The form starts disabled and out of the taskbar. The Exit item has no Click handler, so
        /// exiting depends on contextMenuStrip1_ItemClicked matching its Text exactly.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.components.Add(this.notifyIcon1); // Mono's NotifyIcon(IContainer) does not add itself, so Dispose would miss it.
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.homepageHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Clutter Cloak";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            this.notifyIcon1.DoubleClick += new System.EventHandler(this.notifyIcon1_DoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.homepageHelpToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(162, 92);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.aboutToolStripMenuItem.Text = "About...";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // homepageHelpToolStripMenuItem
            // 
            this.homepageHelpToolStripMenuItem.Name = "homepageHelpToolStripMenuItem";
            this.homepageHelpToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.homepageHelpToolStripMenuItem.Text = "Homepage/Help";
            this.homepageHelpToolStripMenuItem.Click += new System.EventHandler(this.homepageHelpToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.settingsToolStripMenuItem.Text = "Settings...";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(161, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(38, 46);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "label1";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Controls.Add(this.label1);
            this.Enabled = false;
            this.Name = "Form1";
            this.ShowInTaskbar = false;
            this.Text = "Form1";
            this.Resize += new System.EventHandler(this.Form1_Resize);
            this.Activated += new System.EventHandler(this.Form1_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// In tray mode, minimizing hides the form so that only the tray icon remains. In
        /// TaskbarMode, minimizing the taskbar button acts as an uncloak: the cloaks are parked,
        /// but the saved rectangles are kept so that Form1_Activated can restore them.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            if (!(Properties.Settings.Default.TaskbarMode))
            {
                if (FormWindowState.Minimized == WindowState)
                {
                    this.Hide();
                }
            }
            else
            {
                if (FormWindowState.Minimized == WindowState)
                {
                    if (currentlyCloaking)
                    {
                        topCloak.SetDesktopLocation(20000, 20000);
                        bottomCloak.SetDesktopLocation(20000, 20000);
                        leftCloak.SetDesktopLocation(20000, 20000);
                        rightCloak.SetDesktopLocation(20000, 20000);
                        currentlyCloaking = false;
                    }
                }
            }
        }



        /// <summary>
        /// CloakOpacity is stored as a percentage. Dividing by 100d gives the 0 to 1 range that
        /// Opacity expects, for example 75 becomes 0.75; integer division would give 0 for every
        /// value below 100.
        /// </summary>
        public void ApplySettings()
        {
            topCloak.Opacity = bottomCloak.Opacity = leftCloak.Opacity = rightCloak.Opacity = Properties.Settings.Default.CloakOpacity / 100d;
            
        }

        /// <summary>
        /// When the settings form is not shown, ShowDialog opens it modally and blocks until it
        /// closes. If it is already visible, tray mode brings it to the front and TaskbarMode hides
        /// it.
        /// </summary>
        private void ShowSettingsDialog()
        {
             if (!(thisSettings.Visible))
             {
                 thisSettings.ShowDialog();
             }
             else
             {
                 if (!(Properties.Settings.Default.TaskbarMode))
                 {
                     thisSettings.Activate();
                 }
                 else
                 {
                     thisSettings.Hide();
                 }
             }
        }


        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            ShowSettingsDialog();
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {

            
        }

        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            
        }

        private List<IntPtr> GetParentHierarchy(IntPtr currentChild)
        {
            List<IntPtr> hierarchy = new List<IntPtr>();

            while (currentChild != IntPtr.Zero)
            {
                hierarchy.Add(currentChild);
                currentChild = Win32Class.GetParent(currentChild);
            }

            return hierarchy;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
        }



        /// <summary>
        /// The item is matched by its display text, so the Close below, and with it
        /// Form1_FormClosing, runs only while the text stays "Exit".
        /// </summary>
        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.Text == "Exit")
            {
                this.Enabled = true; // Mono's Windows Forms does not close a disabled form.
                this.Close();
            }
        }


        /// <summary>
        /// Releases the three ids that DoHotKey registers on this window's handle; the ids must
        /// match those in DoHotKey and WndProc.
        /// </summary>
        public void DoUnregisterHotKey()
        {
            Win32Class.UnregisterHotKey(this.Handle, 100);
            Win32Class.UnregisterHotKey(this.Handle, 200);
            Win32Class.UnregisterHotKey(this.Handle, 300);
        }

        /// <summary>
        /// For each of the ids 100, 200 and 300, the old binding is removed before the key and
        /// modifiers from the current settings are registered, so the id stays tied only to the
        /// latest choice. A failure for one key does not stop the others. The silent flag only
        /// suppresses the message boxes; a failed key simply never reaches WndProc.
        /// </summary>
        public void DoHotKey(bool silent)
        {
            Win32Class.UnregisterHotKey(this.Handle, 100);
            if (!(Win32Class.RegisterHotKey(this.Handle, 100, Properties.Settings.Default.HotKeyModifiers, Properties.Settings.Default.HotKeyCode)))
            {
                if (!(silent))
                {
                    MessageBox.Show("Clutter Cloak could not register its normal hot key.  You can change this in the program settings by right clicking on the taskbar icon.");
                }
            }
            Win32Class.UnregisterHotKey(this.Handle, 200);
            if (!(Win32Class.RegisterHotKey(this.Handle, 200, Properties.Settings.Default.PhotoHotKeyModifiers, Properties.Settings.Default.PhotoHotKeyCode)))
            {
                if (!(silent))
                {
                    MessageBox.Show("Clutter Cloak could not register its photo/video hot key.  You can change this in the program settings by right clicking on the taskbar icon.");
                }
            }
            Win32Class.UnregisterHotKey(this.Handle, 300);
            if (!(Win32Class.RegisterHotKey(this.Handle, 300, Properties.Settings.Default.BlindHotKeyModifiers, Properties.Settings.Default.BlindHotKeyCode)))
            {
                if (!(silent))
                {
                    MessageBox.Show("Clutter Cloak could not register its blind input mode hot key.  You can change this in the program settings by right clicking on the taskbar icon.");
                }
            }
        }

        

        /// <summary>
        /// Uses the same opacity formula as ApplySettings. Registering the hot keys here relies on
        /// the window handle existing by Load, and passing false makes any failure visible to the
        /// user.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.notifyIcon1.Icon = Resources.cloak_on_icon;
            topCloak.Opacity = bottomCloak.Opacity = leftCloak.Opacity = rightCloak.Opacity = Properties.Settings.Default.CloakOpacity / 100d;
            if (Properties.Settings.Default.TaskbarMode)
            {
                // Places the window at 20000,20000 with a size of 100 by 100 and shows it, so it
                // exists as a taskbar entry without appearing on any ordinary monitor layout.
                Win32Class.SetWindowPos(this.Handle.ToInt32(), -1, 20000, 20000, 100, 100, SWP_SHOWWINDOW);
                ShowInTaskbar = true;
                this.Text = "Clutter Cloak";
                
            }
            else
            {
                // In tray mode the form is turned into a non-top-level window, so nothing of it
                // appears on screen apart from the tray icon.
                this.TopLevel = false;
            }
            DoHotKey(false);

        }

        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            thisAbout.ShowDialog();
        }

        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowSettingsDialog();
        }

        /// <summary>
        /// Releases the normal hot key id as the window closes.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Win32Class.UnregisterHotKey(this.Handle, 100);
        }

        /// <summary>
        /// Guesses the region of a photo or video under the cursor from the pixels alone. It
        /// captures the cursor's monitor, then scans up, down, left and right from the cursor for
        /// the first line that is a long run of a single colour different from the colour under the
        /// cursor. It then cloaks everything outside the box those lines enclose.
        /// </summary>
        private void PhotoHotKeyHit()
        {
            if (currentlyCloaking)
            {
                topCloak.SetDesktopLocation(20000, 20000);
                bottomCloak.SetDesktopLocation(20000, 20000);
                leftCloak.SetDesktopLocation(20000, 20000);
                rightCloak.SetDesktopLocation(20000, 20000);
                currentlyCloaking = false;
            }
            else
            {
                // Find screen capture of current monitor.

                //Get the cursor position
                Win32Class.POINT screenPoint = new Win32Class.POINT();
                Win32Class.GetCursorPos(ref screenPoint);
                Point curPoint = new Point(screenPoint.X, screenPoint.Y);
                // Only the monitor that contains the cursor is captured and scanned, so a region
                // that spans two monitors is cut at that monitor's edge.
                Screen cursorScreen = Screen.FromPoint(curPoint);

                int screenWidth = cursorScreen.Bounds.Width;
                int screenHeight = cursorScreen.Bounds.Height;
                int screenLeft = cursorScreen.Bounds.Left;
                int screenTop = cursorScreen.Bounds.Top;

                // The length in pixels of a same-coloured run through the scan point that a row or
                // column needs before it counts as a border.
                int minBorderLength = Properties.Settings.Default.MinBorderLength;

                // Create a bitmap of the appropriate size to receive the screenshot.
                Bitmap bmp = new Bitmap(screenWidth, screenHeight);

                // Draw the screenshot into our bitmap.
                Graphics g = Graphics.FromImage(bmp);
                // The bitmap is drawn from the monitor's top-left corner, so bitmap coordinates
                // equal screen coordinates minus screenLeft and screenTop.
                g.CopyFromScreen(screenLeft, screenTop, 0, 0, new Size(screenWidth, screenHeight));
                g.Dispose();

                // Lock the bitmap's bits.  
                System.Drawing.Imaging.BitmapData bmpData =
                    bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

                // Get the address of the first line.
                IntPtr ptr = bmpData.Scan0;

                // These defaults describe the whole monitor and remain in place for any direction
                // in which no border is found.
                int top = 0;
                int left = 0;
                int bottom = screenHeight - 1;
                int right = screenWidth - 1;

                int bottomMost = screenHeight - 1;
                int rightMost = screenWidth - 1;

                unsafe
                {
                    // In the 32 bits per pixel format each pixel is one int and a row is
                    // screenWidth ints long, so pixel (x, y) sits at index screenWidth * y + x.
                    int* bmpArray = (int*)ptr;
                    int curX = screenPoint.X - screenLeft;
                    int curY = screenPoint.Y - screenTop;
                    // A border line must differ from this colour at the cursor's column; otherwise
                    // a uniform area around the cursor would stop the scan at once.
                    int curColor = bmpArray[screenWidth * curY + curX];
                    int targetColor;
                    int deviation;
                    bool boundsFound = false;
                    int curIndex;

                    // Search up for a significant change in the pixel color
                    while ((!(boundsFound)) && (curY >= 0))
                    {
                        // Each inner loop compares every second pixel with the one two steps away
                        // and adds 2 per match, first toward the right and then toward the left of
                        // the cursor column. Both runs add into one capped total. For example,
                        // with a MinBorderLength of 100, 50 equal sampled steps to the right
                        // already reach 100, and the left loop does not run.
                        targetColor = bmpArray[screenWidth * curY + curX];
                        deviation = 0;
                        curIndex = curX;
                        // Stopping at screenWidth - 3 keeps curIndex + 2 inside the current row.
                        while ((curIndex <= screenWidth - 3) && ((bmpArray[(screenWidth * curY) + curIndex] == bmpArray[(screenWidth * curY) + curIndex + 2]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex += 2;
                        }
                        curIndex = curX;
                        // Stopping at index 2 keeps curIndex - 2 from going below the row start.
                        while ((curIndex >= 2) && ((bmpArray[(screenWidth * curY) + curIndex] == bmpArray[(screenWidth * curY) + curIndex - 2]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex -= 2;
                        }
                        if ((deviation >= minBorderLength) && (targetColor != curColor))
                        {
                            boundsFound = true;
                            top = curY;
                        }
                        // If no row qualifies, the loop ends at row -1 and top keeps its default
                        // of 0.
                        curY -= 1;
                    }

                    // Search down for a significant change in the pixel color
                    curX = screenPoint.X - screenLeft;
                    curY = screenPoint.Y - screenTop;
                    boundsFound = false;
                    // Same test as the upward scan, moving toward the bottom edge; when nothing is
                    // found, bottom stays at the last row.
                    while ((!boundsFound) && (curY <= screenHeight - 1))
                    {
                        targetColor = bmpArray[screenWidth * curY + curX];
                        deviation = 0;
                        curIndex = curX;
                        while ((curIndex <= screenWidth - 3) && ((bmpArray[(screenWidth * curY) + curIndex] == bmpArray[(screenWidth * curY) + curIndex + 2]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex += 2;
                        }
                        curIndex = curX;
                        while ((curIndex >= 2) && ((bmpArray[(screenWidth * curY) + curIndex] == bmpArray[(screenWidth * curY) + curIndex - 2]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex -= 2;
                        }
                        if ((deviation >= minBorderLength) && (targetColor != curColor))
                        {
                            boundsFound = true;
                            bottom = curY;
                        }
                        curY += 1;
                    }

                    // Search left for a significant change in the pixel color
                    curX = screenPoint.X - screenLeft;
                    curY = screenPoint.Y - screenTop;
                    boundsFound = false;
                    // Here the runs are measured vertically along each column, and the column
                    // index moves left from the cursor.
                    while ((!boundsFound) && (curX >= 0))
                    {
                        targetColor = bmpArray[screenWidth * curY + curX];
                        deviation = 0;
                        curIndex = curY;
                        // Stopping at screenHeight - 3 keeps curIndex + 2 inside the column.
                        while ((curIndex <= screenHeight - 3) && ((bmpArray[screenWidth * curIndex + curX] == bmpArray[screenWidth * (curIndex + 2) + curX]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex += 2;
                        }
                        curIndex = curY;
                        while ((curIndex >= 2) && ((bmpArray[screenWidth * curIndex + curX] == bmpArray[screenWidth * (curIndex - 2) + curX]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex -= 2;
                        }
                        if ((deviation >= minBorderLength) && (targetColor != curColor))
                        {
                            boundsFound = true;
                            left = curX;
                        }
                        curX -= 1;
                    }

                    // Search right for a significant change in the pixel color
                    curX = screenPoint.X - screenLeft;
                    curY = screenPoint.Y - screenTop;
                    boundsFound = false;
                    // Same column test, moving right; when nothing is found, right stays at the
                    // last column.
                    while ((!boundsFound) && (curX <= screenWidth - 1))
                    {
                        targetColor = bmpArray[screenWidth * curY + curX];
                        deviation = 0;
                        curIndex = curY;
                        while ((curIndex <= screenHeight - 3) && ((bmpArray[screenWidth * curIndex + curX] == bmpArray[screenWidth * (curIndex + 2) + curX]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex += 2;
                        }
                        curIndex = curY;
                        while ((curIndex >= 2) && ((bmpArray[screenWidth * curIndex + curX] == bmpArray[screenWidth * (curIndex - 2) + curX]) && (deviation < minBorderLength)))
                        {
                            deviation += 2;
                            curIndex -= 2;
                        }
                        if ((deviation >= minBorderLength) && (targetColor != curColor))
                        {
                            boundsFound = true;
                            right = curX;
                        }
                        curX += 1;
                    }

                    

                    // Unlock the bits.
                    bmp.UnlockBits(bmpData);
                    // The pixel pointer is no longer valid after UnlockBits, so every read must
                    // happen above this point.
                    bmp.Dispose();

                    Win32Class.RECT sizeOfTooSmallForm;
                    sizeOfTooSmallForm.bottom = sizeOfTooSmallForm.top = sizeOfTooSmallForm.left = sizeOfTooSmallForm.right = 0;

                    Win32Class.RECT tempRect = new Win32Class.RECT();
                    // Adding 1 leaves the top and left border lines outside the target, while
                    // right and bottom are used as they are, which puts those border lines just
                    // outside as well. If no top border is found, top is 0 and the target starts
                    // one row below the monitor's top, so a one-pixel top cloak is still placed.
                    tempRect.left = Math.Max(left + 1,0) + screenLeft;
                    tempRect.right = Math.Min(right,rightMost) + screenLeft;
                    tempRect.top = Math.Max(top + 1,0) + screenTop;
                    tempRect.bottom = Math.Min(bottom,bottomMost) + screenTop;

                    // The cloaks are laid out only when the computed rectangle is not all zeros.
                    if (!(tempRect.Equals(sizeOfTooSmallForm)))
                    {
                        Win32Class.RECT minRect = new Win32Class.RECT();

                        bool haveOne = false;
                        // Get the total bounding box of the selected region.
                        foreach (Screen scrn in Screen.AllScreens)
                        {
                            if (!(Properties.Settings.Default.CoverAllScreens))
                            {
                                if (tempRect.left > scrn.Bounds.Right) { continue; }
                                if (tempRect.right <= scrn.Bounds.Left) { continue; }
                                if (tempRect.top > scrn.Bounds.Bottom) { continue; }
                                if (tempRect.bottom < scrn.Bounds.Top) { continue; }
                            }

                            if (haveOne)
                            {
                                minRect.left = Math.Min(scrn.Bounds.Left, minRect.left);
                                minRect.right = Math.Max(scrn.Bounds.Right, minRect.right);
                                minRect.top = Math.Min(scrn.Bounds.Top, minRect.top);
                                minRect.bottom = Math.Max(scrn.Bounds.Bottom, minRect.bottom);
                            }
                            else
                            {
                                haveOne = true;
                                minRect.left = scrn.Bounds.Left;
                                minRect.right = scrn.Bounds.Right;
                                minRect.top = scrn.Bounds.Top;
                                minRect.bottom = scrn.Bounds.Bottom;
                            }

                        }





                        // The top and bottom strips span the whole union width, while the left and
                        // right strips span only the target's height, so the strips never overlap.
                        // For example, a union of 0,0,1920,1080 and a target of 100,200,800,600
                        // give a top strip of 1920x200 at 0,0, a bottom strip of 1920x480 at
                        // 0,600, a left strip of 100x400 at 0,200 and a right strip of 1120x400 at
                        // 800,200. A strip with no room is parked off-screen instead.
                        if (tempRect.top > minRect.top)
                        {
                            Win32Class.SetWindowPos(topCloak.Handle.ToInt32(), -1, minRect.left, minRect.top, minRect.right - minRect.left, tempRect.top - minRect.top, SWP_SHOWWINDOW);
                        }
                        else
                        {
                            topCloak.SetBounds(20000, 20000, 100, 100);
                        }
                        if (tempRect.bottom < minRect.bottom)
                        {
                            Win32Class.SetWindowPos(bottomCloak.Handle.ToInt32(), -1, minRect.left, tempRect.bottom, minRect.right - minRect.left, minRect.bottom - tempRect.bottom, SWP_SHOWWINDOW);
                        }
                        else
                        {
                            bottomCloak.SetBounds(20000, 20000, 100, 100);
                        }
                        if (tempRect.left > minRect.left)
                        {
                            Win32Class.SetWindowPos(leftCloak.Handle.ToInt32(), -1, minRect.left, tempRect.top, tempRect.left - minRect.left, tempRect.bottom - tempRect.top, SWP_SHOWWINDOW);
                        }
                        else
                        {
                            leftCloak.SetBounds(20000, 20000, 100, 100);
                        }
                        if (tempRect.right < minRect.right)
                        {
                            Win32Class.SetWindowPos(rightCloak.Handle.ToInt32(), -1, tempRect.right, tempRect.top, minRect.right - tempRect.right, tempRect.bottom - tempRect.top, SWP_SHOWWINDOW);
                        }
                        else
                        {
                            rightCloak.SetBounds(20000, 20000, 100, 100);
                        }

                        // A restore callback
                        if (Properties.Settings.Default.TaskbarMode)
                        {
                            savedThisRect = tempRect;
                            savedCloakRect = minRect;
                            rectSaved = true;
                            this.WindowState = FormWindowState.Normal;
                        }

                        currentlyCloaking = true;

                    }

                }
            }
        }



        /// <summary>
        /// Cloaks everything outside the client area of the innermost window under the cursor,
        /// clipped to the client areas of all its ancestors. It uses the same strip layout as
        /// PhotoHotKeyHit.
        /// </summary>
        private void HotKeyHit()
        {
            if (currentlyCloaking)
            {
                topCloak.SetDesktopLocation(20000, 20000);
                bottomCloak.SetDesktopLocation(20000, 20000);
                leftCloak.SetDesktopLocation(20000, 20000);
                rightCloak.SetDesktopLocation(20000, 20000);
                currentlyCloaking = false;
            }
            else
            {
                Win32Class.POINT screenPoint = new Win32Class.POINT();
                Win32Class.GetCursorPos(ref screenPoint);
                IntPtr currentHandle = Win32Class.WindowFromPoint(screenPoint);
                IntPtr currentParent = currentHandle;

               

                // Descends from the window under the cursor into the child that contains the
                // point, until the lookup returns the same window or zero; currentHandle ends as
                // the deepest window found.
                do
                {
                    if (currentParent != IntPtr.Zero)
                    {
                        currentHandle = currentParent;
                    }
                    //get current position relative to new handle
                   
                    Win32Class.POINT screenPointInClient = screenPoint;
                    // The child lookup takes client coordinates, so the screen point is converted
                    // again for each window visited.
                    Win32Class.ScreenToClient(currentParent, ref screenPointInClient);
                    currentParent = Win32Class.ChildWindowFromPointEx(currentParent, screenPointInClient, uint.MaxValue);
                } while ((currentParent != currentHandle) && (currentParent != IntPtr.Zero));



                if (currentHandle != IntPtr.Zero)
                {
                    Win32Class.WINDOWINFO wInfo = new Win32Class.WINDOWINFO();
                    wInfo.cbSize = (uint)Marshal.SizeOf(wInfo);
                    // Nothing is cloaked if the window information cannot be read.
                    if (Win32Class.GetWindowInfo(currentHandle, ref wInfo))
                    {
                       

                        Win32Class.GetWindowInfo(currentHandle, ref wInfo);
                        Win32Class.RECT thisRect = new Win32Class.RECT();
                        Win32Class.RECT sizeOfTooSmallForm = new Win32Class.RECT();

                        IntPtr parent = Win32Class.GetParent(currentHandle);
                        Win32Class.WINDOWINFO wInfoParent = new Win32Class.WINDOWINFO();
                        wInfoParent.cbSize = (uint)Marshal.SizeOf(wInfoParent);

                        // This is an attempt to detect the clientarea as well as visible frame extent in the case of multiple controls nested together.
                        while (parent != IntPtr.Zero)
                        {
                            Win32Class.GetWindowInfo(parent, ref wInfoParent);
                            wInfo.rcClient.left = Math.Max(wInfoParent.rcClient.left, wInfo.rcClient.left);
                            wInfo.rcClient.right = Math.Min(wInfoParent.rcClient.right, wInfo.rcClient.right);
                            wInfo.rcClient.bottom = Math.Min(wInfoParent.rcClient.bottom, wInfo.rcClient.bottom);
                            wInfo.rcClient.top = Math.Max(wInfoParent.rcClient.top, wInfo.rcClient.top);
                            parent = Win32Class.GetParent(parent);
                        }
                        thisRect.top = wInfo.rcClient.top;
                        thisRect.bottom = wInfo.rcClient.bottom;
                        thisRect.left = wInfo.rcClient.left;
                        thisRect.right = wInfo.rcClient.right;

                        // The layout is skipped when the clipped rectangle is all zeros.
                        if (!(thisRect.Equals(sizeOfTooSmallForm)))
                        {
                            Win32Class.RECT minRect = new Win32Class.RECT();

                            bool haveOne = false;
                            // Get the total bounding box of the selected region.
                            foreach (Screen scrn in Screen.AllScreens)
                            {
                                if (!(Properties.Settings.Default.CoverAllScreens))
                                {
                                    if (thisRect.left > scrn.Bounds.Right) { continue; }
                                    if (thisRect.right <= scrn.Bounds.Left) { continue; }
                                    if (thisRect.top > scrn.Bounds.Bottom) { continue; }
                                    if (thisRect.bottom < scrn.Bounds.Top) { continue; }
                                }

                                if (haveOne)
                                {
                                    minRect.left = Math.Min(scrn.Bounds.Left, minRect.left);
                                    minRect.right = Math.Max(scrn.Bounds.Right, minRect.right);
                                    minRect.top = Math.Min(scrn.Bounds.Top, minRect.top);
                                    minRect.bottom = Math.Max(scrn.Bounds.Bottom, minRect.bottom);
                                }
                                else
                                {
                                    haveOne = true;
                                    minRect.left = scrn.Bounds.Left;
                                    minRect.right = scrn.Bounds.Right;
                                    minRect.top = scrn.Bounds.Top;
                                    minRect.bottom = scrn.Bounds.Bottom;
                                }

                            }



                            // The strip layout matches PhotoHotKeyHit: full-width top and bottom
                            // strips, target-height left and right strips, and off-screen parking
                            // for any strip with no room.
                            if (thisRect.top > minRect.top)
                            {
                                Win32Class.SetWindowPos(topCloak.Handle.ToInt32(), -1, minRect.left, minRect.top, minRect.right - minRect.left, thisRect.top - minRect.top, SWP_SHOWWINDOW);
                            }
                            else
                            {
                                topCloak.SetBounds(20000, 20000, 100, 100);
                            }
                            if (thisRect.bottom < minRect.bottom)
                            {
                                Win32Class.SetWindowPos(bottomCloak.Handle.ToInt32(), -1, minRect.left, thisRect.bottom, minRect.right - minRect.left, minRect.bottom - thisRect.bottom, SWP_SHOWWINDOW);
                            }
                            else
                            {
                                bottomCloak.SetBounds(20000, 20000, 100, 100);
                            }
                            if (thisRect.left > minRect.left)
                            {
                                Win32Class.SetWindowPos(leftCloak.Handle.ToInt32(), -1, minRect.left, thisRect.top, thisRect.left - minRect.left, thisRect.bottom - thisRect.top, SWP_SHOWWINDOW);
                            }
                            else
                            {
                                leftCloak.SetBounds(20000, 20000, 100, 100);
                            }
                            if (thisRect.right < minRect.right)
                            {
                                Win32Class.SetWindowPos(rightCloak.Handle.ToInt32(), -1, thisRect.right, thisRect.top, minRect.right - thisRect.right, thisRect.bottom - thisRect.top, SWP_SHOWWINDOW);
                            }
                            else
                            {
                                rightCloak.SetBounds(20000, 20000, 100, 100);
                            }


                            // A restore callback
                            if (Properties.Settings.Default.TaskbarMode)
                            {
                                savedThisRect = thisRect;
                                savedCloakRect = minRect;
                                rectSaved = true;
                                this.WindowState = FormWindowState.Normal;
                            }

                            currentlyCloaking = true;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Covers the whole area with topCloak alone, leaving no hole. The area is the union of all
        /// screens with CoverAllScreens, otherwise the screen under the cursor. The saved
        /// rectangles are not updated here, so a later activation in TaskbarMode restores the last
        /// layout from HotKeyHit or PhotoHotKeyHit.
        /// </summary>
        private void BlindHotKeyHit()
        {
            if (currentlyCloaking)
            {
                topCloak.SetDesktopLocation(20000, 20000);
                bottomCloak.SetDesktopLocation(20000, 20000);
                leftCloak.SetDesktopLocation(20000, 20000);
                rightCloak.SetDesktopLocation(20000, 20000);
                currentlyCloaking = false;
            }
            else
            {
                Win32Class.POINT screenPoint = new Win32Class.POINT();
                Win32Class.GetCursorPos(ref screenPoint);


                Win32Class.RECT minRect = new Win32Class.RECT();
                minRect.bottom = minRect.top = minRect.left = minRect.right = 0;

                bool haveOne = false;
                // Get the total bounding box of the selected region.
                if (Properties.Settings.Default.CoverAllScreens)
                {
                    foreach (Screen scrn in Screen.AllScreens)
                    {
                        if (haveOne)
                        {
                            minRect.left = Math.Min(scrn.Bounds.Left, minRect.left);
                            minRect.right = Math.Max(scrn.Bounds.Right, minRect.right);
                            minRect.top = Math.Min(scrn.Bounds.Top, minRect.top);
                            minRect.bottom = Math.Max(scrn.Bounds.Bottom, minRect.bottom);
                        }
                        else
                        {
                            haveOne = true;
                            minRect.left = scrn.Bounds.Left;
                            minRect.right = scrn.Bounds.Right;
                            minRect.top = scrn.Bounds.Top;
                            minRect.bottom = scrn.Bounds.Bottom;
                        }
                    }
                }
                else
                {
                    Screen scrn = Screen.FromPoint(new Point(screenPoint.X, screenPoint.Y));
                    minRect.left = scrn.Bounds.Left;
                    minRect.right = scrn.Bounds.Right;
                    minRect.top = scrn.Bounds.Top;
                    minRect.bottom = scrn.Bounds.Bottom;
                }

                Win32Class.SetWindowPos(topCloak.Handle.ToInt32(), -1, minRect.left, minRect.top, minRect.right - minRect.left, minRect.bottom - minRect.top, SWP_SHOWWINDOW);

                currentlyCloaking = true;
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Only messages of this type whose WParam carries one of the ids registered in
            // DoHotKey start a handler; any other id falls through. base.WndProc still runs for
            // every message, including these.
            if (m.Msg == 786)
            {
                if (m.WParam == new IntPtr(100))
                {
                    HotKeyHit();
                }
                else if (m.WParam == new IntPtr(200))
                {
                    PhotoHotKeyHit();
                }
                else if (m.WParam == new IntPtr(300))
                {
                    BlindHotKeyHit();
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Opens the project's help page through the shell's default handler.
        /// </summary>
        private void homepageHelpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Process.Start("http://homepage.example/clutter-cloak/");
        }

        /// <summary>
        /// In TaskbarMode, clicking the taskbar button after a minimize activates the form. If the
        /// form has focus, is not cloaking and has a saved layout, the four strips are rebuilt from
        /// the saved rectangles without detecting the target again. A target window that has moved
        /// since then is therefore not followed.
        /// </summary>
        private void Form1_Activated(object sender, EventArgs e)
        {
            if ((this.Focused) && Properties.Settings.Default.TaskbarMode)
            {
                if (!(currentlyCloaking) && (rectSaved))
                {
                    Win32Class.RECT thisRect = savedThisRect;
                    Win32Class.RECT minRect = savedCloakRect;

                    if (thisRect.top > minRect.top)
                    {
                        Win32Class.SetWindowPos(topCloak.Handle.ToInt32(), -1, minRect.left, minRect.top, minRect.right - minRect.left, thisRect.top - minRect.top, SWP_SHOWWINDOW);
                    }
                    else
                    {
                        topCloak.SetBounds(20000, 20000, 100, 100);
                    }
                    if (thisRect.bottom < minRect.bottom)
                    {
                        Win32Class.SetWindowPos(bottomCloak.Handle.ToInt32(), -1, minRect.left, thisRect.bottom, minRect.right - minRect.left, minRect.bottom - thisRect.bottom, SWP_SHOWWINDOW);
                    }
                    else
                    {
                        bottomCloak.SetBounds(20000, 20000, 100, 100);
                    }
                    if (thisRect.left > minRect.left)
                    {
                        Win32Class.SetWindowPos(leftCloak.Handle.ToInt32(), -1, minRect.left, thisRect.top, thisRect.left - minRect.left, thisRect.bottom - thisRect.top, SWP_SHOWWINDOW);
                    }
                    else
                    {
                        leftCloak.SetBounds(20000, 20000, 100, 100);
                    }
                    if (thisRect.right < minRect.right)
                    {
                        Win32Class.SetWindowPos(rightCloak.Handle.ToInt32(), -1, thisRect.right, thisRect.top, minRect.right - thisRect.right, thisRect.bottom - thisRect.top, SWP_SHOWWINDOW);
                    }
                    else
                    {
                        rightCloak.SetBounds(20000, 20000, 100, 100);
                    }

                    currentlyCloaking = true;
                }
            }
            
        }

    }
}
