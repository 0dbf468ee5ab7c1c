/*
 * Drives EditForm through its controls, looked up by name, and checks the akb.cf file it writes
 * when Apply is clicked. Each test opens the form on a path in a fresh temporary folder, picks a
 * tab and a key, sets an action, then reads the file back as 21 key values followed by eight
 * command strings. In that file a key value of 0xff00 plus n points at command slot n. One test
 * also starts akb-utility and checks that Apply makes it log a message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using akbcf;
using Xunit;

public class EditFormTests
{
    /// <summary>
    /// A new folder per call keeps tests from sharing a file; the file itself is not created here.
    /// </summary>
    private static string NewPath()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, "akb.cf");
    }

    private static EditForm Open(string path)
    {
        // The path is passed as the only argument, as Main would pass it from the command line.
        EditForm form = new EditForm(new[] { path });
        form.Show();
        return form;
    }

    private static T Find<T>(Form form, string name) where T : Control
    {
        // Searches nested controls too, so controls inside tab pages are found; an unknown name
        // throws because the result array is empty.
        return (T)form.Controls.Find(name, true)[0];
    }

    private static void Select(Form form, int tab, string key)
    {
        // The tab is chosen first so the key's button is on the visible page, since PerformClick
        // only raises Click on a control that can be selected.
        Find<TabControl>(form, "Tab").SelectedIndex = tab;
        Find<RadioButton>(form, key).PerformClick();
    }

    // The key values of akb.cf in Config's field order (Alone: Eject, Alnum, Kana; Fn: F1 ... F12,
    // Del, Up, Down, Left, Right, Eject), then its eight command slots.
    private static ushort[] ReadFile(string path, out string[] cmds)
    {
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
        {
            ushort[] keys = new ushort[21];
            // ReadUInt16 takes two bytes each, so the 21 key values fill the first 42 bytes.
            for (int i = 0; i < keys.Length; i++) keys[i] = reader.ReadUInt16();
            cmds = new string[8];
            // ReadString reads a length-prefixed string, so each slot is stored even when empty.
            for (int i = 0; i < cmds.Length; i++) cmds[i] = reader.ReadString();
            return keys;
        }
    }

    [Fact]
    public void ActionsOnBothTabsAreSavedAndShownAgain()
    {
        string path = NewPath();
        EditForm form = Open(path);
        Select(form, 0, "Eject");
        // A key on a new file starts as do nothing.
        Assert.True(Find<RadioButton>(form, "DoNothing").Checked);
        Find<ComboBox>(form, "InputKeyList").SelectedItem = "F13";
        Select(form, 0, "Kana");
        Find<TextBox>(form, "ExecCommand").Text = "notepad";
        Select(form, 1, "FnF2");
        Find<ComboBox>(form, "SpecialList").SelectedItem = "明るく";
        Select(form, 0, "Eject");
        // Switching away and back shows the stored key, not just what the controls last held.
        Assert.Equal("F13", Find<ComboBox>(form, "InputKeyList").SelectedItem);
        Find<Button>(form, "Apply").PerformClick();
        Assert.True(form.IsDisposed);

        string[] cmds;
        ushort[] keys = ReadFile(path, out cmds);
        // Alone Eject holds 124 for F13, Kana holds 0xff00 for slot 0 with notepad, and Fn F2
        // holds 0xfffb for the brightness action.
        Assert.Equal(new ushort[] { 124, 0xffff, 0xff00, 0xffff, 0xfffb }, new ArraySegment<ushort>(keys, 0, 5));
        Assert.Equal("notepad", cmds[0]);

        // Reopening the saved file must restore each key's radio button and its list or text.
        form = Open(path);
        Select(form, 0, "Eject");
        Assert.True(Find<RadioButton>(form, "InputKey").Checked);
        Assert.Equal("F13", Find<ComboBox>(form, "InputKeyList").SelectedItem);
        Select(form, 0, "Kana");
        Assert.True(Find<RadioButton>(form, "Exec").Checked);
        Assert.Equal("notepad", Find<TextBox>(form, "ExecCommand").Text);
        Select(form, 1, "FnF2");
        Assert.True(Find<RadioButton>(form, "Special").Checked);
        Assert.Equal("明るく", Find<ComboBox>(form, "SpecialList").SelectedItem);
        form.Close();
    }

    [Fact]
    public void CommandsTakeFreeSlotsAndGiveThemBack()
    {
        string path = NewPath();
        EditForm form = Open(path);
        TextBox command = Find<TextBox>(form, "ExecCommand");
        // F1 to F8 fill slots 0 to 7 in order, cmd1 to cmd8.
        for (int i = 1; i <= 8; i++)
        {
            Select(form, 1, "FnF" + i);
            command.Text = "cmd" + i;
        }
        // With all eight slots taken, a ninth command is not stored.
        Select(form, 1, "FnF9");
        command.Text = "cmd9";
        Assert.Equal("", command.Text);
        Assert.True(Find<RadioButton>(form, "DoNothing").Checked);

        // Do nothing, an input key and an erased command each free the key's slot.
        Select(form, 1, "FnF1");
        Find<RadioButton>(form, "DoNothing").PerformClick();
        Select(form, 1, "FnF2");
        Find<ComboBox>(form, "InputKeyList").SelectedItem = "F13";
        Select(form, 1, "FnF3");
        command.Text = "";
        Assert.True(Find<RadioButton>(form, "DoNothing").Checked);
        // Freed slots are reused lowest first: F9, F10 and F11 take slots 0, 1 and 2.
        for (int i = 9; i <= 11; i++)
        {
            Select(form, 1, "FnF" + i);
            command.Text = "cmd" + i;
        }
        Find<Button>(form, "Apply").PerformClick();

        string[] cmds;
        ushort[] keys = ReadFile(path, out cmds);
        // Indices 3 to 14 are Fn F1 to F12: F2 holds the input key, F4 to F8 keep slots 3 to 7,
        // and F9 to F11 point at the reused slots.
        Assert.Equal(new ushort[] { 0xffff, 124, 0xffff, 0xff03, 0xff04, 0xff05, 0xff06, 0xff07, 0xff00, 0xff01, 0xff02, 0xffff },
            new ArraySegment<ushort>(keys, 3, 12));
        Assert.Equal(new[] { "cmd9", "cmd10", "cmd11", "cmd4", "cmd5", "cmd6", "cmd7", "cmd8" }, cmds);
    }

    [Fact]
    public void AFileCutShortOpensWithTheDefaults()
    {
        // Every key value is there, but none of the command slots.
        string path = NewPath();
        // 42 zero bytes cover the 21 key values, so reading fails only at the first command slot.
        File.WriteAllBytes(path, new byte[42]);
        EditForm form = Open(path);
        Select(form, 0, "Eject");
        Assert.True(Find<RadioButton>(form, "DoNothing").Checked);
        form.Close();
    }

    [Fact]
    public void CancelAndAMissingFolderWriteNothing()
    {
        string path = NewPath();
        // Three bytes are too short for a key table; the form still opens on them.
        File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
        EditForm form = Open(path);
        Select(form, 0, "Eject");
        Find<ComboBox>(form, "InputKeyList").SelectedItem = "F13";
        Find<Button>(form, "Cancel").PerformClick();
        Assert.True(form.IsDisposed);
        // Cancel closes the form and leaves the file as it was.
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path));

        string missing = Path.Combine(Path.GetDirectoryName(path), "missing", "akb.cf");
        form = Open(missing);
        Find<Button>(form, "Apply").PerformClick();
        Assert.True(form.IsDisposed);
        // Apply on a path whose folder is absent closes the form without creating the folder.
        Assert.False(Directory.Exists(Path.GetDirectoryName(missing)));
    }

    [Fact]
    public void OkTellsTheRunningUtilityToReload()
    {
        // The utility is expected next to the test binaries; its output is redirected so the test
        // can read what it logs.
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "akb-utility"));
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        using (Process utility = Process.Start(start))
        {
            try
            {
                // Waiting for this first line means the utility is ready before Apply sends it
                // anything.
                Assert.Equal("waiting for messages", utility.StandardOutput.ReadLine());
                string path = NewPath();
                Find<Button>(Open(path), "Apply").PerformClick();
                Assert.True(File.Exists(path));
                // Waited for in place: an await would resume through the form's synchronization
                // context, which no message loop runs here.
                Task<string> line = utility.StandardOutput.ReadLineAsync();
#pragma warning disable xUnit1031
                // Gives the utility up to ten seconds to log the message.
                Assert.True(line.Wait(10000));
                Assert.StartsWith("message 0x8001", line.Result);
#pragma warning restore xUnit1031
            }
            finally
            {
                // Killed in finally so the utility does not outlive a failing test.
                utility.Kill();
            }
        }
    }
}
