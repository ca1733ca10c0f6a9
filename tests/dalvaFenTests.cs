/*
 * Tests the extension end to end against a fresh server folder. Each test calls Host.NewServer
 * with the configured admin, then Host.Start to start the extension as a given user, as a new
 * process would. The results are checked either by reading the users catalog directly through
 * Query or by driving the forms with Host.Answer steps. Answer with no steps means any form that
 * opens is left alone until its 20 s timeout, so such calls also expect that no dialog is needed.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Datastores;
using Xunit;
using Ext = dalvaFen.dalvaFen;

namespace dalvaFen.Tests
{
  public class dalvaFenTests
  {
    /// <summary>
    /// Two groups, so the catalog can't be taken without asking.
    /// </summary>
    const string TwoGroups = "Insert Into alcGroups (Id,Code,Description) Values ('1','p1','One'); " +
      "Insert Into alcGroups (Id,Code,Description) Values ('2','p2','Two')";

    /// <summary>
    /// Reads exnUsers directly, without going through the extension.
    /// </summary>
    static DataTable Query(string sql)
    {
      return Host.Users.CreateAndLoadDatatable("t", sql);
    }

    // ------------------------------------------ Start --------
    [Fact]
    public void StartGivesAdminGIDToConfiguredAdminOnlyAndNeedsServer()
    {
      // The configured value "boss;ANN" is expected to make "ann" the admin, so a list of ids and
      // a difference in case are both accepted.
      Host.NewServer("boss;ANN");
      Host.Start("ann;Ann");
      Assert.NotEqual("", ilLIB.AppFlags.UserGID);
      Assert.Equal(ilLIB.AppFlags.UserGID, ilStandardLIB.AdminGID);

      // "an" is not in the configured list, so Start is expected to throw with the user's code in
      // the message.
      Exception loEx = Assert.ThrowsAny<Exception>(() => Host.Start("an;An"));
      Assert.Equal("Current user has no access to groups (an)", loEx.Message);

      // Without dev mode, Start is expected to fail with "Server not defined" even though the
      // folder exists.
      Assert.Equal("Server not defined", Assert.ThrowsAny<Exception>(() => Host.Start("ann;Ann", false)).Message);
    }

    [Fact]
    public void UserLoginTakesTheStartedUser()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      // There is no assertion: the test passes when UserLogin does not throw for the user just
      // started.
      Ext.UserLogin();
    }

    // ------------------------------------------ GetDBSpec --------
    [Fact]
    public void GetDBSpecTakesTheOnlyGroupRemembersItAndClearsACatalogWithoutStatus()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      Host.Users.ExecScript("Insert Into alcGroups (Id,Code,Description) Values ('1','p1','One')");
      // Creates catalog p1 with its alcDBStatus table; the DROP below removes that table.
      new exnServerHost.exnServerProjectsHostServices(new DatastoreSpec() { ServerName = Host.Folder, DBName = "p1" });
      Host.Answer(() => Assert.Equal("p1", Ext.GetDBSpec().DBName));

      // A second group would ask, but the saved catalog is taken.
      Host.Users.ExecScript("Insert Into alcGroups (Id,Code,Description) Values ('2','p2','Two')");
      Host.Start("ann;Ann");
      Host.Answer(() => Assert.Equal("p1", Ext.GetDBSpec().DBName));

      Host.Catalog("p1").ExecScript("DROP TABLE alcDBStatus");
      // Without alcDBStatus the saved catalog is rejected, and DBName is expected to be empty.
      Host.Answer(() => Assert.Equal("", Ext.GetDBSpec().DBName));
      // Reloads from the file so the check sees what was saved, not only what is in memory.
      ilAppSettings.AppSettings.Load();
      Assert.Equal("", ilLIB.ReadToken("Initial catalog", ilAppSettings.AppSettings.ConnectionString, ";"));
    }

    // ------------------------------------------ SelectProjectDB --------
    [Fact]
    public void SelectProjectDBReturnsTheChosenGroupOrNullWhenCancelled()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      Host.Users.ExecScript(TwoGroups);
      DatastoreSpec loSpec = null;
      Host.Answer(() => loSpec = Ext.SelectProjectDB(), Host.On<ilSelFromDT>(loSel =>
      {
        // Focusing p2 sets the row whose Code becomes the result when OK is clicked.
        Host.Focus(loSel.Controls.OfType<DataGridView>().Single(), "p2");
        loSel.btnOk.PerformClick();
      }));
      Assert.Equal("p2", loSpec.DBName);
      Assert.Equal(Host.Folder, loSpec.ServerName);

      // Cancel is expected to make SelectProjectDB return null.
      Host.Answer(() => loSpec = Ext.SelectProjectDB(), Host.On<ilSelFromDT>(loSel => loSel.btnCancel.PerformClick()));
      Assert.Null(loSpec);
    }

    // ------------------------------------------ UpdateUsers --------
    [Fact]
    public void UpdateUsersAddsNewUsersOnceAndKeepsTheirUserGID()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      // The file holds a blank line and a name with a quote; the expected three users show that
      // the blank line is skipped and the quote kept.
      File.WriteAllText(Path.Combine(Host.Folder, "AD_Users.txt"), "ann;Ann\n\nbob;Bob Smith\no'neil;O'Neil\n");
      Ext.UpdateUsers();
      DataTable dt = Query("Select * From alcAMUsers Order By UserId");
      Assert.Equal(new[] { "ann", "bob", "o'neil" }, dt.Rows.Cast<DataRow>().Select(r => r["UserId"].ToString()));
      Assert.Equal("O'Neil", dt.Rows[2]["Name"]);

      Ext.UpdateUsers();
      DataTable dtAgain = Query("Select * From alcAMUsers Order By UserId");
      // Comparing the UserGIDs as sequences also compares their counts, so the second run must
      // neither add duplicates nor change existing ids.
      Assert.Equal(dt.Rows.Cast<DataRow>().Select(r => r["UserGID"]), dtAgain.Rows.Cast<DataRow>().Select(r => r["UserGID"]));
    }

    // ------------------------------------------ Settings --------
    [Fact]
    public void LoadAppSettingsReturnsWhatSaveAppSettingsKept()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      // Nothing is saved yet, so the result is null.
      Assert.Null(Ext.LoadAppSettings());
      ilAppSettings.AppSettings.ConnectionString = "Data Source=x;Initial catalog=kept";
      Assert.True(Ext.SaveAppSettings());
      // Cleared so the value checked below must come from the saved data.
      ilAppSettings.AppSettings.ConnectionString = "";

      using (MemoryStream loStream = Ext.LoadAppSettings())
      {
        ilAppSettings loSettings = (ilAppSettings)new System.Xml.Serialization.XmlSerializer(typeof(ilAppSettings)).Deserialize(loStream);
        Assert.Equal("Data Source=x;Initial catalog=kept", loSettings.ConnectionString);
        // The test expects Datastore to be 1, a value it never sets itself.
        Assert.Equal(1, loSettings.Datastore);
      }
    }

    // ------------------------------------------ Groups --------
    static void SaveGroup(zentetoGroupFrm loFrm, string code, string expectedError)
    {
      // A null expectedError means OK is accepted. Otherwise the click must throw that message and
      // the form stays open, so the next call can use the same form.
      loFrm.Code = code;
      loFrm.Description = "Group " + code;
      if (expectedError == null)
        loFrm.btnOk.PerformClick();
      else
        Assert.Equal(expectedError, Assert.ThrowsAny<Exception>(() => loFrm.btnOk.PerformClick()).Message);
    }

    static void ClickAdd(zentetoGroupsFrm loFrm)
    {
      // The click is posted so this step returns before the Add dialog starts its modal loop. The
      // button is found by its text because the field is private.
      loFrm.BeginInvoke(new Action(() => loFrm.pcDialog.Controls.OfType<Button>().Single(b => b.Text == "Add").PerformClick()));
    }

    [Fact]
    public void GroupFormAddsGroupWithCatalogAndRefusesBadCodes()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      Host.Answer(() => Ext.GeneralOp(null),
        Host.On<zentetoGroupsFrm>(ClickAdd),
        Host.On<zentetoGroupFrm>(loFrm =>
        {
          // A blank code fails the values check first; "p 1" has values but contains a space.
          SaveGroup(loFrm, " ", "Group code/description should have values");
          SaveGroup(loFrm, "p 1", "No spaces allowed in code");
          SaveGroup(loFrm, "p1", null);
        }),
        Host.On<zentetoGroupsFrm>(ClickAdd),
        Host.On<zentetoGroupFrm>(loFrm =>
        {
          // The second dialog refuses p1 as a duplicate and is then cancelled.
          SaveGroup(loFrm, "p1", "Group code should be unique");
          loFrm.btnCancel.PerformClick();
        }),
        Host.On<zentetoGroupsFrm>(loFrm => loFrm.Close()));

      // Single fails unless exactly one group was saved.
      Assert.Equal("p1", Query("Select Code From alcGroups").Rows.Cast<DataRow>().Single()["Code"]);
      // Reading alcDBStatus throws if catalog p1 or its table is missing, which fails the test.
      Host.Catalog("p1").CreateAndLoadDatatable("t", "Select * From alcDBStatus");
    }

    [Fact]
    public void GroupFormLinksUsersToTheFocusedGroup()
    {
      Host.NewServer("ann");
      Host.Start("ann;Ann");
      File.WriteAllText(Path.Combine(Host.Folder, "AD_Users.txt"), "bob;Bob\n");
      Ext.UpdateUsers();
      Host.Users.ExecScript(TwoGroups);
      Host.Answer(() => Ext.GeneralOp(null), Host.On<zentetoGroupsFrm>(loFrm =>
      {
        DataGridView loGrid = loFrm.Controls.OfType<DataGridView>().Single();
        CheckedListBox loUsers = loFrm.Controls.OfType<CheckedListBox>().Single();
        // Items read "code (name)", as the groups form formats them.
        int lnBob = loUsers.Items.IndexOf("bob (Bob)");
        Host.Focus(loGrid, "p1");
        // Bob is checked for p1. Moving to p2 must show him unchecked, since links are per group.
        // He is then checked for p2, is still checked back on p1 and is finally cleared there,
        // leaving only the p2 link.
        loUsers.SetItemChecked(lnBob, true);
        Host.Focus(loGrid, "p2");
        Assert.False(loUsers.GetItemChecked(lnBob));
        loUsers.SetItemChecked(lnBob, true);
        Host.Focus(loGrid, "p1");
        Assert.True(loUsers.GetItemChecked(lnBob));
        loUsers.SetItemChecked(lnBob, false);
        loFrm.Close();
      }));

      // Only the link to p2 is left, so bob starts and gets p2 without a dialog.
      Host.Start("bob;Bob");
      // With only p2 linked to bob, GetDBSpec is expected to take it without a dialog.
      Host.Answer(() => Assert.Equal("p2", Ext.GetDBSpec().DBName));
    }
  }
}
