/*
 * Startup and callback entry points for an application extension; they work out the SQL Server
 * connection, make sure the signed-in user exists in the user tables and pick the group database
 * the user works in. InitExtension must run first: it builds the shared m_DatastoreSpec, and the
 * users datastore and the other entry points depend on it. Users and their groups live in the
 * exnUsers catalog. Each group's Code is used as the name of a database on the same server. In
 * DevMode, users and the server name come from text files in the application folder instead of the
 * directory service.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using HostServices;
using ILVSLib;
using exnServerHost;
using ILVSLib.Datastores;
using Licensing;
using ILStandardLIB;
using System.Collections.Generic;

namespace dalvaFen
{
  //--------------------------------------------- dalvaFen ----------------------------
  public static class dalvaFen
  {
    // -------------------------------------------- InitExtension -------------------------------------
    static DatastoreSpec m_DatastoreSpec;
    /// <summary>
    /// Created on first use by UsersDatastore and then kept for the process; later changes to
    /// m_DatastoreSpec do not reach it.
    /// </summary>
    static Datastore m_UsersDatastore;

    /// <summary>
    /// The order matters: SetCurrentUser goes through UsersDatastore, which builds its connection
    /// string from m_DatastoreSpec, so GetDatastoreSpec has to run first.
    /// </summary>
    public static void InitExtension()
    {            
      SetAppFlags();

      // Get datastorespec
      GetDatastoreSpec();

      // The spec has no server name when the license gives none and DevMode is off.
      if ((m_DatastoreSpec == null) || (m_DatastoreSpec.ServerName == ""))
      {
        ilLIB.ThrowExceptionSNH("Server not defined");
      }
      
      // If the user cannot be found, or a non-admin user has no group memberships, this throws and
      // the AppSettings changes below are never made.
      SetCurrentUser();

      // Force Datastore
      ilAppSettings.AppSettings.Load();
      // The settings are loaded before this value is set and saved after it, so the other stored
      // settings are kept.
      ilAppSettings.AppSettings.Datastore = 1;
      ilAppSettings.AppSettings.Save();
    }

    // -------------------------------------------------------- SetAppFlags --------------------------
    public static void SetAppFlags()
    {
      // Settings go through the application management service, which is why SaveAppSettings and
      // LoadAppSettings exist, and users are maintained only through UpdateUsers.
      ilLIB.AppFlags.DisableUsersEdit = true;
      ilLIB.AppFlags.SettingsInRegistry = false;
      ilLIB.AppFlags.MeasurementSettingsInFile = false;
      ilLIB.AppFlags.AppSettingsInFile = false;
      ilLIB.AppFlags.ImportDrawingParamsInFile = false;
      ilLIB.AppFlags.MeasurementsLabellingPropertiesInFile = false;
    }

    // -------------------------------------------------------- UserLogin -----------------------------
    public static void UserLogin() // Called from dalvaFen.dll.config
    {
      // Log in to application management
      ApplicationManagementService exnApplicationManagement = new exnServerHost.exnServerApplicationManagementHostServices(m_DatastoreSpec);
      // The session runs under the GID that SetCurrentUser stored.
      exnApplicationManagement.UserLogin(ilLIB.AppFlags.UserGID, true);
    }

    //------------------------------------------------------------- GetDatastoreSpec ------------------------------
    static DatastoreSpec GetDatastoreSpec()
    {
      // The spec is built once; later calls return the cached instance unchanged.
      if (m_DatastoreSpec == null)
      {
        if (!LicenseController.IsActive)
        {
          LicenseController.Init();
          LicenseController.LicCtrl.CheckLicense(false);
        }

        m_DatastoreSpec = new DatastoreSpec();
        m_DatastoreSpec.AppMode = ApplicationMode.ScriptingMode;
        m_DatastoreSpec.ServerName = LicenseController.LicCtrl.PrdctInfo.GetDBServerName(); // Get server name from there
        m_DatastoreSpec.ServerUserId = ilLIB.ConfigAppSetting("zentetoSSUser").Trim();
        m_DatastoreSpec.ServerPassword = ilLIB.ConfigAppSetting("zentetoSSUserPassword").Trim();
        // With an empty user id from the config, the connection uses Windows integrated security
        // instead of SQL logins.
        if (m_DatastoreSpec.ServerUserId != "")
          m_DatastoreSpec.SQLServerAuthentication = SQLServerAuthenticationMode.UseSQLServerAuthentication;
        else
          m_DatastoreSpec.SQLServerAuthentication = SQLServerAuthenticationMode.UseIntegratedSecurity;

        if (m_DatastoreSpec.ServerName == "")
        {
          if (ilLIB.DevMode) // For test
          {
            m_DatastoreSpec.ServerName = GetParamForTest(0);
          }
        }
      }

      return m_DatastoreSpec;
    }

    // ------------------------------------------------------ QuoteSql --
    static string QuoteSql(string value)
    {
      // Doubles each single quote so the value can sit inside a '...' SQL literal, for example
      // O'Hara becomes O''Hara.
      return value == null ? null : value.Replace("'", "''");
    }

    // ------------------------------------------------------ LoadUserGroups --
    static DataTable LoadUserGroups()
    {
      string lcSQLStmt = "Select alcGroups.* From alcGroups";
      // The admin sees every group; any other user sees only the groups joined to them in
      // alcUserGroups.
      if (ilStandardLIB.AdminGID != ilLIB.AppFlags.UserGID)
      {
        lcSQLStmt += string.Format(" Inner Join alcUserGroups On (alcUserGroups.GroupId = alcGroups.Id) and (alcUserGroups.UserId = '{0}') ", QuoteSql(ilLIB.AppFlags.UserGID));
      }
      return UsersDatastore.CreateAndLoadDatatable("UserGroups", lcSQLStmt);
    }

    // --------------------------------------------------------- SelectGroup -------------
    static string SelectGroup()
    {
      DataTable dt = LoadUserGroups();

      // The lookup dialog lists Code and Description and returns the chosen Code in Res.
      using (ilSelFromDT loSel = new ilSelFromDT(Guid.Empty, dt, dt.TableName + "Sel", "Code,Description", "Code",
        "Select group", null, ""))
      {
        if (loSel.ShowDialog() == DialogResult.OK)
        {
          return loSel.Res;
        }
      }

      // An empty string means the dialog was cancelled.
      return "";
    }

    // ---------------------------------------------------------- SelectProjectDB --------------------
    public static DatastoreSpec SelectProjectDB() // Called from dalvaFen.dll.config
    {
      // A group's Code is used as the database name.
      string lcDB = SelectGroup();
      if (lcDB == "")
      {
        return null;
      }
      // This relies on InitExtension having set m_DatastoreSpec. The copy leaves the shared spec's
      // DBName untouched.
      DatastoreSpec loDsSpec = m_DatastoreSpec.Duplicate(null) as DatastoreSpec;
      loDsSpec.DBName = lcDB;
      return loDsSpec;
    }

    // ----------------------------------------------------------- GetDBSpec -----------------------------
    public static DatastoreSpec GetDBSpec() // Called from dalvaFen.dll.config
    {
      // Null until InitExtension has run.
      if (m_DatastoreSpec == null)
      {
        return null;
      }

      DatastoreSpec loDsSpec = m_DatastoreSpec.Duplicate(null) as DatastoreSpec;

      // A catalog already stored in the saved connection string is used as is, and the user is not
      // asked.
      loDsSpec.DBName = ilLIB.ReadToken("Initial catalog", ilAppSettings.AppSettings.ConnectionString, ";");
      if (loDsSpec.DBName == "")
      {
        // No catalog is stored yet, so one is chosen: none if the user has no groups (an error
        // unless the user is the admin), the only group if there is one, otherwise the user picks
        // one.
        DataTable dt = LoadUserGroups();
        if (dt.Rows.Count == 0)
        {
          if (ilStandardLIB.AdminGID != ilLIB.AppFlags.UserGID)
            ilLIB.ThrowExceptionSNH("No groups for user found");
        }
        else if (dt.Rows.Count == 1)
        {
          loDsSpec.DBName = dt.Rows[0]["Code"].ToString();
        }
        else
        {
          loDsSpec.DBName = SelectGroup();
        }

        // The chosen catalog is written back into the saved connection string in the form that
        // matches the authentication mode, so the next start uses it at the check above.
        if (loDsSpec.SQLServerAuthentication == SQLServerAuthenticationMode.UseSQLServerAuthentication)
          ilAppSettings.AppSettings.ConnectionString = string.Format("Data Source={0};Initial catalog={1};User Id={2};Password={3}",
              loDsSpec.ServerName, loDsSpec.DBName, loDsSpec.ServerUserId, loDsSpec.ServerPassword);
        else
          ilAppSettings.AppSettings.ConnectionString = string.Format("Data Source={0};Initial catalog={1};Trusted_Connection=True",
              loDsSpec.ServerName, loDsSpec.DBName);
        ilAppSettings.AppSettings.Save();
      }

      // Only for the admin, the stored catalog is test-queried, because the admin can pick a group
      // whose database may not hold alcDBStatus yet.
      if (!String.IsNullOrEmpty(loDsSpec.DBName) && (ilStandardLIB.AdminGID == ilLIB.AppFlags.UserGID))
      {
        try
        {
          Datastores.CreateDatastore(ilAppSettings.AppSettings.ConnectionString, ConnectionType.SqlServer).
            CreateAndLoadDatatable("t", "Select * From alcDBStatus");
        }
        catch
        {
          // On failure the catalog is cleared and saved, so the next start asks for a group again.
          loDsSpec.DBName = "";
          ilAppSettings.AppSettings.ConnectionString = ilLIB.WriteToken("Initial catalog",
            ilAppSettings.AppSettings.ConnectionString, loDsSpec.DBName, ";");
          ilAppSettings.AppSettings.Save();
        }
      }

      return loDsSpec;
    }

    //---------------------------------------------------------- AddUser-------------------------
    static void AddUser(AdUser user)
    {
      if (user == null)
      {
        return;
      }

      // Inserts only when no row has this UserId, so repeated calls do not add duplicates. Each
      // new user gets a fresh GUID and a random password made from the first 10 characters of
      // another GUID, stored through EncryptPassword.
      string lcSQLCmd = string.Format("IF NOT EXISTS (SELECT * FROM alcAMUsers WHERE UserId = '{1}') " +
        "Insert Into alcAMUsers (UserGID,UserId,Name,Password) Values ('{0}','{1}','{2}','{3}')",
        Guid.NewGuid().ToString(), QuoteSql(user.Code), QuoteSql(user.Name), ilLIB.EncryptPassword(Guid.NewGuid().ToString().Substring(0, 10)));
      UsersDatastore.ExecScript(lcSQLCmd);
    }

    //---------------------------------------------UpdateUsers------------------------------
    public static void UpdateUsers() // Called from dalvaFen.dll.config
    {
      // The finally block restores the cursor even if GetUsers or an insert throws.
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        List<AdUser> liste = GetUsers();
        if (liste != null)
        {
          for (int cnt = 0; cnt < liste.Count; cnt++)
          {
            // AddUser skips users who already exist, so running UpdateUsers again only adds new
            // users.
            AddUser(liste[cnt]);
          }
        }
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }
    }

    //------------------------------------------------------------ UsersDatastore ------------
    internal static Datastore UsersDatastore
    {
      get
      {
        if (m_UsersDatastore == null)
        {
          // Takes the main connection string and swaps its catalog for exnUsers.
          string lcConnectionString = SQLServerDatastore.PrepareConnectionString(m_DatastoreSpec);
          // Replace initial catalog with exnUsers
          m_UsersDatastore = Datastores.CreateDatastore(ilLIB.WriteToken("Initial catalog",
            lcConnectionString, "exnUsers", ";"), ConnectionType.SqlServer);
        }
        return m_UsersDatastore;
      }
    }

    // ----------------------------------------- SetCurrentUser -----------------------------
    static void SetCurrentUser()
    {
      // The user is added first, so the following query finds exactly one row for a user who is
      // new.
      AdUser adUser = GetCurrentUser();
      AddUser(adUser);

      DataTable dt = UsersDatastore.CreateAndLoadDatatable("Users",
        string.Format(@"SELECT * FROM alcAMUsers WHERE UserId = '{0}'", QuoteSql(adUser.Code)));
      if (dt.Rows.Count == 1)
      {
        ilLIB.AppFlags.UserGID = dt.Rows[0]["UserGID"].ToString();
        // AdminId holds a semicolon-separated list. Wrapping both sides in ';' makes only whole
        // entries match, ignoring case: with "bob;ann", the code "ANN" matches, but "an" does not.
        if ((";" + AdminId + ";").IndexOf(";" + adUser.Code + ";", StringComparison.InvariantCultureIgnoreCase) >= 0)
        {
          // The admin GID is set from this user's own GID, which turns on the admin-only paths in
          // LoadUserGroups and GetDBSpec.
          ilStandardLIB.AdminGID = ilLIB.AppFlags.UserGID;
        }
        else
        {
          dt = UsersDatastore.CreateAndLoadDatatable("User",
            string.Format("Select * From alcUserGroups Where UserId = '{0}'", QuoteSql(ilLIB.AppFlags.UserGID)));
          if (dt.Rows.Count == 0)
            ilLIB.ThrowException(string.Format("Current user has no access to groups ({0})", adUser.Code));
        }
      }
      else
      {
        // Should never happen
        ilLIB.ThrowException(string.Format("Current user not found in DB ({0})", adUser.Code));
      }
    }

    // ------------------------------------------------------------- GetCurrentUser ---------------
    static AdUser GetCurrentUser()
    {
      if (ilLIB.DevMode)
      {
        string lcParam = GetParamForTest(1);
        string lcCode = ilStandardLIB.StrUpToToken(ref lcParam, ";");

        return new AdUser() { Code = lcCode, Name = lcParam, Domain = Environment.UserDomainName };
      }
      else
      {
        return AD.CurrentUser;
      }
    }

    //--------------------------------GetParamForTest----------------------------------
    static string GetParamForTest(int lnNo)
    {
      string lcFileName = ilStandardLIB.ApplicationFolder + "\\AD_Params.txt";
      // File.ReadAllLines throws if the file is missing, and the index throws if the file has too
      // few lines.
      string[] lcLines = File.ReadAllLines(lcFileName);
      return lcLines[lnNo];
    }

    //--------------------------------------GetUsersForTest-------------------------
    static List<AdUser> GetUsersForTest()
    {
      string lcFileName = ilStandardLIB.ApplicationFolder + "\\AD_Users.txt";
      string[] lcLines = File.ReadAllLines(lcFileName);

      List<AdUser> loUsers = new List<AdUser>();
      for (int cnt = 0; cnt < lcLines.Length; cnt++)
      {
        string lcLine = lcLines[cnt].Trim();
        // Blank lines are skipped. Every other line is read as "code;name", in the same form as
        // GetCurrentUser.
        if (lcLine.Trim() != "")
        {
          string lcCode = ilStandardLIB.StrUpToToken(ref lcLine, ";");

          loUsers.Add(new AdUser() { Code = lcCode, Name = lcLine, Domain = Environment.UserDomainName });
        }
      }
      return loUsers;
    }

    // ----------------------------------------------- GetUsers ------------------------
    static List<AdUser> GetUsers()
    {
      List<AdUser> retList = null;
      if (ilLIB.DevMode)
      {
        retList = GetUsersForTest();
      }
      else
      {
        retList = AD.GetForestUsers();
      }
      return retList;
    }

    // ----------------------------------------- AdminId - property -------------------------------
    static string AdminId
    {
      get
      {
        // This is the raw config value: a semicolon-separated list of admin user codes that
        // SetCurrentUser matches against.
        return ilLIB.ConfigAppSetting("zentetoAdminId");
      }
    }


    //----------------------------------SaveAppSettings ---------------------------------------
    public static bool SaveAppSettings() // Called from dalvaFen.dll.config
    {
      ApplicationManagementService exnApplicationManagement = new exnServerHost.exnServerApplicationManagementHostServices(m_DatastoreSpec);
      // The whole AppSettings object is serialized and stored under AppSettingsCode. The method
      // returns true whenever the call does not throw.
      exnApplicationManagement.SaveSetting(ilAppSettings.AppSettingsCode, ilLIB.SerializeObject(ilAppSettings.AppSettings));
      return true;
    }

    // ------------------------------- LoadAppSettings --------------
    public static MemoryStream LoadAppSettings() // Dont change the name. Called from dalvaFen.dll.config
    {
      ApplicationManagementService exnApplicationManagement = new exnServerHost.exnServerApplicationManagementHostServices(m_DatastoreSpec);
      // The "as" cast yields null if the stored setting is not a MemoryStream.
      return exnApplicationManagement.ReadSetting(ilAppSettings.AppSettingsCode) as MemoryStream;
    }

    // ------------------------------------------------ GeneralOp -----------------------
    public static void GeneralOp(object flags) // Called from dalvaFen.dll.config
    {
      // The flags argument is not used. The groups editor receives the shared spec itself, not a
      // copy.
      zentetoGroupsFrm.SetupGroups(m_DatastoreSpec);
    }


  }
}
