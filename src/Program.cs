/*
 * Runs the main window's message loop; the test assembly may reach the internal types.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("GoGearManager.Tests")]

namespace GoGearManager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
