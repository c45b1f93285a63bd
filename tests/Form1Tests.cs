using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Clutter_Cloak;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs Form1 as Program joins it, on the X display, with the user32 stand-in,
// and presses its hot keys and clicks with xdotool as a user would.
public class Form1Tests : IDisposable
{
    private static readonly string[] cloakNames = { "topCloak", "bottomCloak", "leftCloak", "rightCloak" };
    private static readonly string[] dialogNames = { "aboutBox", "thisAbout", "thisSettings" };
    private readonly List<Form> forms = new List<Form>();
    private Form1 form;

    public Form1Tests()
    {
        foreach (System.Configuration.SettingsProperty setting in Clutter_Cloak.Properties.Settings.Default.Properties)
        {
            Clutter_Cloak.Properties.Settings.Default[setting.Name] = System.ComponentModel.TypeDescriptor.GetConverter(setting.PropertyType).ConvertFromInvariantString((string)setting.DefaultValue);
        }
        Clutter_Cloak.Properties.Settings.Default.Save();
    }

    public void Dispose()
    {
        if (form != null)
        {
            forms.AddRange(Cloaks());
            forms.AddRange(dialogNames.Select(name => Field<Form>(form, name)));
            forms.Add(form);
        }
        foreach (Form f in forms)
        {
            f.Dispose();
        }
        Pump();
    }

    private static void Pump(int milliseconds = 300)
    {
        for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); DateTime.Now < end; Thread.Sleep(10))
        {
            Application.DoEvents();
        }
    }

    private static void Xdotool(string arguments)
    {
        Process.Start("xdotool", arguments).WaitForExit();
        Pump();
    }

    private static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
    }

    // Runs the action in the modal loop of the dialog of type T once it shows.
    private static void WhenShown(Func<Form, bool> isDialog, Action<Form> action)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && isDialog(f));
            if (dialog != null)
            {
                timer.Stop();
                Pump();
                action(dialog);
            }
        };
        timer.Start();
    }

    private void Start()
    {
        form = new Form1();
        form.Show();
        Pump();
    }

    private Form Show(Form f)
    {
        forms.Add(f);
        f.Show();
        Pump();
        return f;
    }

    // Opens the tray icon's menu and clicks its item as a user would.
    private void ClickMenu(string text)
    {
        ContextMenuStrip menu = Field<ContextMenuStrip>(form, "contextMenuStrip1");
        menu.Show(100, 100);
        Pump();
        Rectangle item = menu.RectangleToScreen(menu.Items.Cast<ToolStripItem>().Single(i => i.Text == text).Bounds);
        Xdotool("mousemove " + (item.X + 10) + " " + (item.Y + 5) + " click 1");
    }

    private IEnumerable<Form2> Cloaks()
    {
        return cloakNames.Select(name => Field<Form2>(form, name));
    }

    private void AssertLifted()
    {
        Assert.False(form.currentlyCloaking);
        Assert.All(Cloaks(), c => Assert.Equal(new Point(20000, 20000), c.Location));
    }

    // Asserts that the four cloaks border the uncovered rectangle and that the same key lifts them.
    private void AssertCloakedAround(Rectangle uncovered, string key)
    {
        Assert.True(form.currentlyCloaking);
        Assert.Equal(uncovered.Top, Field<Form2>(form, "topCloak").Bounds.Bottom);
        Assert.Equal(uncovered.Bottom, Field<Form2>(form, "bottomCloak").Bounds.Top);
        Assert.Equal(uncovered.Left, Field<Form2>(form, "leftCloak").Bounds.Right);
        Assert.Equal(uncovered.Right, Field<Form2>(form, "rightCloak").Bounds.Left);
        Xdotool("key " + key);
        AssertLifted();
    }

    [Fact]
    public void StartShowsTheTrayIconAndRegistersTheThreeHotKeys()
    {
        form = new Form1();
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 500 };
        string shown = null;
        bool[] free = null;
        timer.Tick += (s, e) =>
        {
            timer.Stop();
            NotifyIcon icon = Field<NotifyIcon>(form, "notifyIcon1");
            shown = icon.Visible + " " + icon.Text + " " + (icon.Icon != null);
            free = new[] { 'C', 'P', 'B' }.Select(key => Win32Class.RegisterHotKey(IntPtr.Zero, 1, 3, key)).ToArray();
            Application.ExitThread();
        };
        timer.Start();
        Application.Run(form);

        Assert.Equal("True Clutter Cloak True", shown);
        Assert.Equal(new[] { false, false, false }, free);
    }

    [Fact]
    public void MenuAboutShowsTheAboutBoxAndExitEndsTheProgramAndReleasesItsHotKey()
    {
        Start();
        string shown = null;
        WhenShown(f => f is AboutBox1, box =>
        {
            shown = string.Join("|", box.Controls.Cast<Control>().Select(c => c.Text));
            ((Button)box.AcceptButton).PerformClick();
        });
        ClickMenu("About...");
        Assert.Contains("Clutter Cloak|Version 1.0.0.0|Copyright", shown);
        Assert.False(Field<AboutBox1>(form, "thisAbout").Visible);

        ClickMenu("Exit");
        Assert.True(form.IsDisposed);
        Assert.True(Win32Class.RegisterHotKey(new IntPtr(1), 1, 3, 'C'));
        Win32Class.UnregisterHotKey(new IntPtr(1), 1);
    }

    [Fact]
    public void NormalHotKeyCloaksAroundTheControlUnderThePointer()
    {
        Start();
        Form target = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(200, 150, 400, 300) };
        Button button = new Button { Bounds = new Rectangle(50, 40, 120, 60) };
        target.Controls.Add(button);
        Show(target);
        Rectangle uncovered = button.RectangleToScreen(button.ClientRectangle);

        Xdotool("mousemove " + (uncovered.X + 10) + " " + (uncovered.Y + 10) + " key ctrl+alt+c");
        AssertCloakedAround(uncovered, "ctrl+alt+c");

        // At the screen's top left corner the top and left cloaks are not needed and stay off-screen.
        target.Location = new Point(-50, -40);
        Xdotool("mousemove 10 10 key ctrl+alt+c");
        Assert.True(form.currentlyCloaking);
        Assert.Equal(new Point(20000, 20000), Field<Form2>(form, "topCloak").Location);
        Assert.Equal(new Point(20000, 20000), Field<Form2>(form, "leftCloak").Location);
    }

    [Fact]
    public void PhotoHotKeyCloaksAroundThePictureFoundInTheScreensPixels()
    {
        Start();
        Bitmap checkers = new Bitmap(240, 160);
        for (int x = 0; x < 240; x++)
        {
            for (int y = 0; y < 160; y++)
            {
                checkers.SetPixel(x, y, ((x / 8 + y / 8) % 2 == 0) ? Color.Black : Color.Gray);
            }
        }
        Form background = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(100, 100, 600, 500), BackColor = Color.White };
        PictureBox picture = new PictureBox { Bounds = new Rectangle(150, 100, 240, 160), Image = checkers };
        background.Controls.Add(picture);
        Show(background);
        Rectangle uncovered = picture.RectangleToScreen(picture.ClientRectangle);

        Xdotool("mousemove " + (uncovered.X + 100) + " " + (uncovered.Y + 70) + " key ctrl+alt+p");
        AssertCloakedAround(uncovered, "ctrl+alt+p");
    }

    [Fact]
    public void BlindHotKeyCoversTheWholeScreenAndLiftsAgain()
    {
        Start();
        Xdotool("mousemove 700 600 key ctrl+alt+b");
        Assert.True(form.currentlyCloaking);
        Assert.Equal(Screen.PrimaryScreen.Bounds, Field<Form2>(form, "topCloak").Bounds);
        Xdotool("key ctrl+alt+b");
        AssertLifted();
    }

    [Fact]
    public void ClickOnACloakLiftsAllAndTheNextPressCloaksAgain()
    {
        Start();
        Xdotool("mousemove 700 600 key ctrl+alt+b");
        Xdotool("click 1");
        AssertLifted();
        Xdotool("key ctrl+alt+b");
        Assert.True(form.currentlyCloaking);
    }

    [Fact]
    public void AHotKeyThatCannotBeRegisteredIsNamedAndTheOthersStillWork()
    {
        Clutter_Cloak.Properties.Settings.Default.PhotoHotKeyCode = Clutter_Cloak.Properties.Settings.Default.HotKeyCode;
        List<string> messages = new List<string>();
        WhenShown(f => f.GetType().Name == "MessageBoxForm", box =>
        {
            messages.Add(Field<string>(box, "msgbox_text"));
            box.Close();
        });
        Start();
        Assert.Equal(new[] { "Clutter Cloak could not register its photo/video hot key.  You can change this in the program settings by right clicking on the taskbar icon." }, messages);
        Xdotool("mousemove 700 600 key ctrl+alt+b");
        Assert.True(form.currentlyCloaking);
    }

    [Fact]
    public void TaskbarModeShowsATaskbarButtonAndMinimizingLiftsTheCloak()
    {
        Clutter_Cloak.Properties.Settings.Default.TaskbarMode = true;
        Start();
        Assert.True(form.ShowInTaskbar);
        Assert.Equal("Clutter Cloak", form.Text);
        Assert.Equal(new Point(20000, 20000), form.Location);
        Xdotool("mousemove 700 600 key ctrl+alt+b");
        Assert.True(form.currentlyCloaking);
        // Minimized, as a window manager marks it on the form's frame window.
        Process.Start("xprop", "-id " + Win32Class.GetParent(form.Handle) + " -f _NET_WM_STATE 32a -set _NET_WM_STATE _NET_WM_STATE_HIDDEN").WaitForExit();
        Pump();
        Assert.Equal(FormWindowState.Minimized, form.WindowState);
        AssertLifted();
    }

    // Opens the settings from the tray menu, presses keys into the normal hot key box, then clicks the button.
    private void EditNormalHotKey(string keys, string button)
    {
        WhenShown(f => f is Settings, dialog =>
        {
            Control box = dialog.Controls.Find("hotKeyBox", false)[0];
            Rectangle r = box.RectangleToScreen(box.ClientRectangle);
            Xdotool("mousemove " + (r.X + 10) + " " + (r.Y + 5) + " click 1 key " + keys);
            ((NumericUpDown)dialog.Controls.Find("opacityUpDown", false)[0]).Value = 50;
            ((Button)dialog.Controls.Find(button, false)[0]).PerformClick();
        });
        ClickMenu("Settings...");
    }

    [Fact]
    public void SettingsOkSavesAndAppliesTheOpacityAndTheNewHotKey()
    {
        Start();
        EditNormalHotKey("ctrl+alt+n", "okButton");

        Clutter_Cloak.Properties.Settings.Default.Reload();
        Assert.Equal((uint)'N', Clutter_Cloak.Properties.Settings.Default.HotKeyCode);
        Assert.Equal(50, Clutter_Cloak.Properties.Settings.Default.CloakOpacity);
        Assert.All(Cloaks(), c => Assert.Equal(0.5, c.Opacity));
        Xdotool("mousemove 300 300 key ctrl+alt+c");
        Assert.False(form.currentlyCloaking);
        Xdotool("key ctrl+alt+n");
        Assert.True(form.currentlyCloaking);
    }

    [Fact]
    public void SettingsCancelKeepsTheStoredValuesAndTheOldHotKey()
    {
        Start();
        EditNormalHotKey("ctrl+alt+n", "cancelButton");

        Clutter_Cloak.Properties.Settings.Default.Reload();
        Assert.Equal((uint)'C', Clutter_Cloak.Properties.Settings.Default.HotKeyCode);
        Assert.Equal(90, Clutter_Cloak.Properties.Settings.Default.CloakOpacity);
        Xdotool("mousemove 300 300 key ctrl+alt+n");
        Assert.False(form.currentlyCloaking);
        Xdotool("key ctrl+alt+c");
        Assert.True(form.currentlyCloaking);
    }
}
