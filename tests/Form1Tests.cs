using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Firmware_Update_Tool;
using Xunit;

public class Form1Tests
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

    static T Field<T>(Form1 form, string name)
    {
        return (T)typeof(Form1).GetField(name, Private).GetValue(form);
    }

    // Raises a control's event (OnClick, OnKeyPress, ...) as a user's action would
    static void Raise(Control control, string method, EventArgs e)
    {
        typeof(Control).GetMethod(method, Private, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
    }

    // Runs action; each file dialog it opens is answered with the next of files,
    // each message box is read and closed. Returns the messages.
    static List<string> WithDialogs(Action action, params string[] files)
    {
        List<string> messages = new List<string>();
        Queue<string> answers = new Queue<string>(files);
        using (Timer timer = new Timer { Interval = 100 })
        {
            timer.Tick += (s, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is Form1)).ToList())
                {
                    FieldInfo text = dialog.GetType().GetField("msgbox_text", Private);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(dialog));
                        dialog.Close();
                    }
                    else if (answers.Count > 0)
                    {
                        List<Control> controls = All(dialog).ToList();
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

    // A folder of test inputs whose path holds neither "ed" nor "debug"
    static string InputFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "fwtool-" + Guid.NewGuid().ToString("N").Replace("ed", "xx").Replace("d", "x"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void Start_ListsIPv4CardsAndFillsTheFirst()
    {
        IPAddress[] cards = NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(n => n.GetIPProperties().UnicastAddresses)
            .Select(u => u.Address)
            .Where(a => !IPAddress.IsLoopback(a) && a.AddressFamily == AddressFamily.InterNetwork).ToArray();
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
}
