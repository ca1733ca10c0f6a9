// Example host: loads dalvaFen as the host application does, then runs one command.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ILVSLib;
using Ext = dalvaFen.dalvaFen;

namespace example
{
  static class Program
  {
    [STAThread]
    static int Main(string[] args)
    {
      // Inside the forms, an exception's message is shown in a message box.
      Application.ThreadException += (object sender, ThreadExceptionEventArgs e) => MessageBox.Show(e.Exception.Message);
      // "-dev" turns on dev mode wherever it stands among the arguments.
      ilLIB.DevMode = Array.IndexOf(args, "-dev") >= 0;
      // The last argument is the command, so "example.exe -dev dbspec" runs dbspec. "example.exe
      // -dev" alone takes "-dev" as the command and prints the usage.
      string lcCommand = args.Length > 0 ? args[args.Length - 1] : "";
      try
      {
        // Any exception from start-up, login or a command ends up in the catch below.
        Ext.InitExtension();
        Ext.UserLogin();
        switch (lcCommand)
        {
          case "dbspec":
            Console.WriteLine("catalog: " + Ext.GetDBSpec().DBName);
            break;
          case "selectdb":
            // SelectProjectDB gives null when the choice is cancelled; that prints "(none)".
            Console.WriteLine("catalog: " + (Ext.SelectProjectDB()?.DBName ?? "(none)"));
            break;
          case "updateusers":
            Ext.UpdateUsers();
            Console.WriteLine("users updated");
            break;
          case "savesettings":
            Console.WriteLine("saved: " + Ext.SaveAppSettings());
            break;
          case "loadsettings":
            MemoryStream loStream = Ext.LoadAppSettings();
            // LoadAppSettings gives null when nothing was saved.
            Console.WriteLine(loStream == null ? "(no settings)" : new StreamReader(loStream).ReadToEnd());
            break;
          case "groups":
            // Opens the groups form.
            Ext.GeneralOp(null);
            break;
          default:
            Console.WriteLine("usage: example.exe [-dev] dbspec|selectdb|updateusers|savesettings|loadsettings|groups");
            // Exit codes are 0 when a command succeeds, 1 when it throws and 2 for an unknown
            // command.
            return 2;
        }
        return 0;
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
        return 1;
      }
    }
  }
}
