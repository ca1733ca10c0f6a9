// Stand-in for the host's application management and projects services on the server, kept in
// the server's folder (see Datastore.cs).
using System;
using System.Data;
using System.IO;
using ILVSLib;
using ILVSLib.Datastores;

namespace HostServices
{
  public interface ApplicationManagementService
  {
    void UserLogin(string userGID, bool interactive);
    void SaveSetting(string code, MemoryStream value);
    Stream ReadSetting(string code);
  }
}

namespace exnServerHost
{
  //--------------------------------------------- exnServerApplicationManagementHostServices -----------
  public class exnServerApplicationManagementHostServices : HostServices.ApplicationManagementService
  {
    DatastoreSpec m_Spec;

    public exnServerApplicationManagementHostServices(DatastoreSpec spec)
    {
      m_Spec = spec;
    }

    // Refuses a UserGID that is not in alcAMUsers of exnUsers.
    public void UserLogin(string userGID, bool interactive)
    {
      DataTable dt = Datastores.CreateDatastore(ilLIB.WriteToken("Initial catalog", SQLServerDatastore.PrepareConnectionString(m_Spec),
        "exnUsers", ";"), ConnectionType.SqlServer).CreateAndLoadDatatable("Users", "Select UserGID From alcAMUsers");
      foreach (DataRow dr in dt.Rows)
      {
        if (dr["UserGID"].ToString() == userGID)
          return;
      }
      throw new Exception("Login refused: unknown user");
    }

    string SettingFile(string code)
    {
      return Path.Combine(m_Spec.ServerName, code + ".setting");
    }

    public void SaveSetting(string code, MemoryStream value)
    {
      File.WriteAllBytes(SettingFile(code), value.ToArray());
    }

    // The setting kept under code, null when none is kept.
    public Stream ReadSetting(string code)
    {
      return File.Exists(SettingFile(code)) ? new MemoryStream(File.ReadAllBytes(SettingFile(code))) : null;
    }
  }

  //--------------------------------------------- exnServerProjectsHostServices -----------
  public class exnServerProjectsHostServices
  {
    // Creates the project catalog spec.DBName, with its status table, when it does not exist.
    public exnServerProjectsHostServices(DatastoreSpec spec)
    {
      Datastore loDatastore = Datastores.CreateDatastore(SQLServerDatastore.PrepareConnectionString(spec), ConnectionType.SqlServer);
      if (!File.Exists(loDatastore.FileName))
      {
        File.WriteAllBytes(loDatastore.FileName, new byte[0]);
        loDatastore.ExecScript("CREATE TABLE alcDBStatus (Status int)");
      }
    }
  }
}
