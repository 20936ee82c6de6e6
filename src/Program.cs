/*
 * Runs Form1 on a single-threaded apartment thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Firmware_Update_Tool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new Form1());
        }
    }
}
