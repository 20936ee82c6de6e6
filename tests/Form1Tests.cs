/*
 * Tests Form1 through reflection: each test works in a fresh temp folder made current by the
 * constructor, reaches the form's private controls and fields with Field, and fires their events
 * with Raise or Click. WithDialogs runs an action while a UI timer answers the file dialogs and
 * closes the message boxes that the action opens, collecting their text. The tests cover the
 * network card list, the IP boxes' input rules, firmware selection and the controls it reveals,
 * packing and unpacking the tools through Data.bin and C:\fwtemp, and the start of an update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Firmware_Update_Tool;
using Ionic.Zip;
using Xunit;

// Each test works in a folder of its own inputs, whose path holds neither "ed" nor "debug"
public class Form1Tests : IDisposable
{
    /// <summary>
    /// Non-public instance members: Form1's control fields and Control's protected On... event
    /// methods.
    /// </summary>
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
    /// <summary>
    /// The order matters, since the Data.bin test expects the zip entries in exactly this order.
    /// </summary>
    static readonly string[] Tools = { "FM.EXE", "irazl.exe", "FlashMagicARMCortexEthernet.dll" };

    readonly string startFolder = Environment.CurrentDirectory;
    /// <summary>
    /// Named by the tick count when the class is built; relative paths such as Data.bin and the
    /// copied tools resolve here once the constructor makes it current.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "fwtool-" + Environment.TickCount);

    public Form1Tests()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
    }

    public void Dispose()
    {
        // Set back first so the folder is no longer the working directory when it is removed with
        // all its files.
        Environment.CurrentDirectory = startFolder;
        Directory.Delete(folder, true);
    }

    static Form1 ShownForm()
    {
        Form1 form = new Form1();
        form.Show();
        return form;
    }

    static void Click(Form1 form, string button)
    {
        // Calling OnClick directly raises Click even on a form that was never shown.
        Raise(Field<Button>(form, button), "OnClick", EventArgs.Empty);
    }

    static T Field<T>(Form1 form, string name)
    {
        return (T)typeof(Form1).GetField(name, Private).GetValue(form);
    }

    // Raises a control's event (OnClick, OnKeyPress, ...) as a user's action would
    static void Raise(Control control, string method, EventArgs e)
    {
        // The method is picked by the exact type of e, so KeyPressEventArgs selects OnKeyPress and
        // EventArgs.Empty selects OnClick; Invoke wraps anything the handler throws in a
        // TargetInvocationException.
        typeof(Control).GetMethod(method, Private, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
    }

    // Runs action; each file dialog it opens is answered with the next of files,
    // each message box is read and closed. Returns the messages.
    static List<string> WithDialogs(Action action, params string[] files)
    {
        List<string> messages = new List<string>();
        Queue<string> answers = new Queue<string>(files);
        // A Windows Forms timer ticks only while messages are pumped, which happens inside the
        // modal loop of each dialog the action opens; the using block stops it once the action
        // returns.
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms, since closing one changes Application.OpenForms
                // during the loop.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                {
                    // A form with a private msgbox_text field counts as a message box; any other
                    // form is taken for a file dialog.
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", Private);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(dialog));
                        dialog.Close();
                    }
                    else if (answers.Count > 0)
                    {
                        List<Control> controls = All(dialog).ToList();
                        // The file name goes into the first empty combo box and Open is pressed,
                        // ignoring its & mnemonic; once the answers run out, further dialogs stay
                        // open.
                        controls.OfType<ComboBox>().First(c => c.Text == "").Text = answers.Dequeue();
                        controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
                    }
                }
            };
            timer.Start();
            action();
        }
        return messages;
    }

    static IEnumerable<Control> All(Control parent)
    {
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }

    [Fact]
    public void Start_ListsIPv4CardsAndFillsTheFirst()
    {
        // The expected cards are all non-loopback IPv4 unicast addresses, in the order the system
        // lists them; the test needs at least one.
        IPAddress[] cards = NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(u => u.Address)
            .Where(a => !IPAddress.IsLoopback(a) && a.AddressFamily == AddressFamily.InterNetwork).ToArray();
        // The form is never shown, so the constructor alone must fill the list and the IP boxes.
        using (Form1 form = new Form1())
        {
            ComboBox interfaces = Field<ComboBox>(form, "EthInterface_CB");
            Assert.Equal(cards.Length, interfaces.Items.Count);
            Assert.True(interfaces.Items.Cast<string>().Zip(cards, (item, ip) => item.EndsWith("IP:" + ip)).All(x => x));
            Assert.Equal(0, interfaces.SelectedIndex);
            byte[] first = cards[0].GetAddressBytes();
            Assert.Equal(first[0].ToString(), Field<TextBox>(form, "IP1_TB").Text);
            Assert.Equal(first[1].ToString(), Field<TextBox>(form, "IP2_TB").Text);
            Assert.Equal(first[2].ToString(), Field<TextBox>(form, "IP3_TB").Text);
            Assert.EndsWith("firmware.fw", Field<TextBox>(form, "FilePath_TB").Text);
        }
    }

    [Fact]
    public void EnterDeviceIP_TakesDigitsUpTo255()
    {
        using (Form1 form = new Form1())
        {
            foreach (string name in new[] { "IP1_TB", "IP2_TB", "IP3_TB", "IP4_TB" })
            {
                TextBox box = Field<TextBox>(form, name);
                // Of 'a', '5' and backspace, only the letter is marked handled, that is, refused.
                foreach (char key in "a5\b")
                {
                    KeyPressEventArgs press = new KeyPressEventArgs(key);
                    Raise(box, "OnKeyPress", press);
                    Assert.Equal(key == 'a', press.Handled);
                }
                // Setting Text skips KeyPress but still triggers the range check, whose message
                // box WithDialogs closes; the box is then reset to 0.
                Assert.Equal(new[] { "Range: 0~255" }, WithDialogs(() => box.Text = "300"));
                Assert.Equal("0", box.Text);
                // pasted text gets past the key filter
                Assert.Equal(new[] { "Range: 0~255" }, WithDialogs(() => box.Text = "1a"));
                Assert.Equal("0", box.Text);
            }
        }
    }

    [Fact]
    public void Browse_SetsTheFirmwareOrOpensAMode()
    {
        string firmware = Path.Combine(folder, "new.fw");
        File.WriteAllText(firmware, "");
        // Shown, because a control reports Visible as true only while its form is visible too.
        using (Form1 form = ShownForm())
        {
            Assert.Empty(WithDialogs(() => Click(form, "Browser_BTN"), firmware));
            Assert.Equal(firmware, Field<TextBox>(form, "FilePath_TB").Text);
            Assert.Equal(firmware, Field<string>(form, "UpdateFileName"));

            // A missing file and an unsupported extension each give one message and leave the
            // earlier choice in place.
            Assert.Equal(new[] { "檔案不存在!!" }, WithDialogs(() => Click(form, "Browser_BTN"), Path.Combine(folder, "gone.fw")));
            Assert.Equal(new[] { "不支援的檔案類型!!" }, WithDialogs(() => Click(form, "Browser_BTN"), Path.Combine(folder, "notes.txt")));
            Assert.Equal(firmware, Field<TextBox>(form, "FilePath_TB").Text);

            Assert.False(Field<Button>(form, "Pack_BTN").Visible);
            // unlocked.fw need not exist: its name alone reveals the three packing buttons, and
            // any message it brings is closed unread.
            WithDialogs(() => Click(form, "Browser_BTN"), Path.Combine(folder, "unlocked.fw"));
            Assert.True(new[] { "Compress_BTN", "UnPack_BTN", "Pack_BTN" }.All(b => Field<Button>(form, b).Visible));

            Assert.False(Field<TextBox>(form, "UDPTXDELAY_TB").Visible);
            // debug.fw likewise reveals the UDP delay box and the error count; the folder's path
            // avoids "ed" and "debug" so that only these names do so.
            WithDialogs(() => Click(form, "Browser_BTN"), Path.Combine(folder, "debug.fw"));
            Assert.True(Field<TextBox>(form, "UDPTXDELAY_TB").Visible);
            Assert.True(Field<Label>(form, "errcnt_LB").Visible);
        }
    }

    static void PackTools(Form1 form)
    {
        foreach (string tool in Tools)
        {
            // File.Copy refuses an existing target, so each test copies the tools once into its
            // own folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, tool), tool);
        }
        Click(form, "Pack_BTN");
    }

    [Fact]
    public void PackAndUnpack_DataBinHoldsTheToolsBehindThePassword()
    {
        using (Form1 form = new Form1())
        {
            PackTools(form);
            using (ZipFile zip = ZipFile.Read("Data.bin"))
            {
                // Data.bin is written into the current folder, and each of its entries needs a
                // password to extract.
                Assert.Equal(Tools, zip.Select(entry => entry.FileName));
                Assert.Throws<BadPasswordException>(() => zip[0].Extract(new MemoryStream()));
            }

            // UnPack must bring back each tool byte for byte in C:\fwtemp.
            Click(form, "UnPack_BTN");
            foreach (string tool in Tools)
            {
                Assert.Equal(File.ReadAllBytes(tool), File.ReadAllBytes(Path.Combine(@"C:\fwtemp", tool)));
            }
        }
    }

    [Fact]
    public void Update_WithNoFirmware_SaysSoAndEnablesTheForm()
    {
        using (Form1 form = new Form1())
        {
            // With no file at the start path, Update reports it missing and must leave every
            // listed control enabled.
            Assert.Equal(new[] { "檔案不存在!!" }, WithDialogs(() => Click(form, "Update_BTN")));
            Assert.True(new[] { "IP1_TB", "IP2_TB", "IP3_TB", "IP4_TB", "Browser_BTN", "Update_BTN", "EthInterface_CB" }
                .All(name => Field<Control>(form, name).Enabled));
        }
    }

    [Fact]
    public void Update_TakesTheFirmwareShownAtStart()
    {
        using (Form1 form = new Form1())
        {
            string firmware = Field<TextBox>(form, "FilePath_TB").Text;
            File.WriteAllText(firmware, "");
            try
            {
                Exception stop = null;
                // Any exception from the click is kept in stop instead of failing here; Raise's
                // reflective call wraps it, so its inner exception is the one thrown further on.
                Assert.Empty(WithDialogs(() => stop = Record.Exception(() => Click(form, "Update_BTN"))));
                // it goes on to the ARP entry (netsh on Vista to 8), which Mono cannot start
                Assert.IsType<Win32Exception>(stop.InnerException);
            }
            finally
            {
                // Removed here since the start path need not lie in the test folder that Dispose
                // deletes.
                File.Delete(firmware);
            }
        }
    }

    [Fact]
    public void Close_DeletesTheUnpackedTools()
    {
        // Not in a using block: Close on a shown form disposes it, and that closing must delete
        // C:\fwtemp.
        Form1 form = ShownForm();
        PackTools(form);
        Click(form, "UnPack_BTN");
        Assert.True(Directory.Exists(@"C:\fwtemp"));
        form.Close();
        Assert.False(Directory.Exists(@"C:\fwtemp"));
    }
}
