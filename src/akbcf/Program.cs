/*
 * Enables visual styles, then runs an EditForm built from the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace akbcf {
    static class Program {
        [STAThread]
        static void Main (String[] args) {
            Application.EnableVisualStyles ();
            Application.Run (new EditForm (args));
        }
    }
}
