/*
 * Starts the message loop on an STA thread with a SeriellPortTester window.
 */
using System;
using System.Windows.Forms;

namespace SeriellTestProgramm
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new SeriellPortTester());
        }
    }
}
