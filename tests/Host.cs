// Does the host's part for the tests: a new server folder of the SQLite stand-in, the config and
// the AD_*.txt files, and a start of the extension as in a new host process.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Datastores;
using Xunit;
using Ext = dalvaFen.dalvaFen;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dalvaFen.Tests
{
  static class Host
  {
    // The server's folder, also the host's folder.
    public static string Folder;

    public static Datastore Catalog(string name)
    {
      return Datastores.CreateDatastore("Data Source=" + Folder + ";Initial catalog=" + name, ConnectionType.SqlServer);
    }

    public static Datastore Users
    {
      get { return Catalog("exnUsers"); }
    }

    public static void NewServer(string adminId)
    {
      Folder = Path.Combine(Path.GetTempPath(), "dalvaFen-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Folder);
      ilStandardLIB.ApplicationFolder = Folder;
      File.WriteAllBytes(Path.Combine(Folder, "exnUsers.db"), new byte[0]);
      Users.ExecScript(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exnUsers.sql")));
      File.WriteAllText(typeof(Ext).Assembly.Location + ".config", "<configuration><appSettings><add key=\"zentetoAdminId\" value=\"" +
        adminId + "\" /></appSettings></configuration>");
    }

    // Starts the extension for the user "code;name" as in a new host process.
    public static void Start(string user, bool devMode = true)
    {
      File.WriteAllText(Path.Combine(Folder, "AD_Params.txt"), Folder + "\n" + user + "\n");
      foreach (string lcField in new[] { "m_DatastoreSpec", "m_UsersDatastore" })
      {
        typeof(Ext).GetField(lcField, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      }
      ilStandardLIB.AdminGID = ilLIB.AppFlags.UserGID = "";
      ilLIB.DevMode = devMode;
      Ext.InitExtension();
    }

    // ------------------------------------------ Answer --------
    // Runs job; each step runs on the newest open form once it is shown and of the step's type,
    // as a user would answer it. A step that opens a dialog posts that click. Forms still open
    // after 20 s are closed.
    public static void Answer(Action job, params Tuple<Type, Action<Form>>[] steps)
    {
      int lnStep = 0;
      Exception loError = null;
      DateTime ldEnd = DateTime.Now.AddSeconds(20);
      using (Timer loTimer = new Timer() { Interval = 100 })
      {
        loTimer.Tick += (object sender, EventArgs e) =>
        {
          Form loForm = Application.OpenForms.Count == 0 ? null : Application.OpenForms[Application.OpenForms.Count - 1];
          if ((loForm == null) || !loForm.Visible)
            return;
          if ((loError != null) || (DateTime.Now > ldEnd))
            loForm.Close();
          else if ((lnStep < steps.Length) && (steps[lnStep].Item1 == loForm.GetType()))
          {
            try
            {
              steps[lnStep++].Item2(loForm);
            }
            catch (Exception ex)
            {
              loError = ex;
            }
          }
        };
        loTimer.Start();
        job();
      }
      if (loError != null)
        throw new Exception("A step failed", loError);
      Assert.Equal(steps.Length, lnStep);
    }

    // Focuses the grid row of the group code, as a click on it does.
    public static void Focus(DataGridView grid, string code)
    {
      grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(r => ((System.Data.DataRowView)r.DataBoundItem)["Code"].Equals(code)).Cells[0];
    }

    public static Tuple<Type, Action<Form>> On<T>(Action<T> step) where T : Form
    {
      return Tuple.Create<Type, Action<Form>>(typeof(T), loForm => step((T)loForm));
    }
  }
}
