// Stand-in for Word's executable: starts Word with the add-in loaded, opens the .docx named on the command
// line (or a new blank document) and runs the window. Not Word itself.
using System;
using System.IO;
using System.Windows.Forms;

namespace WordStandIn
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            var form = (MainForm)null;
            AddInHost host = AddInHost.Start();
            if (args.Length > 0 && File.Exists(args[0])) host.Application.Documents.Open(Path.GetFullPath(args[0]));
            else host.Application.Documents.Add();
            form = new MainForm(host);
            form.RefreshView();
            Application.Run(form);
            return 0;
        }
    }
}
