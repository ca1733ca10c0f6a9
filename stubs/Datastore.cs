// Stand-in for the maker's SQL Server datastore. SQL Server can't be had here, so it hands on to
// SQLite: "Data Source" names a folder, and each catalog is the file <folder>/<catalog>.db.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ILVSLib.Datastores
{
  public enum ApplicationMode { ScriptingMode }

  public enum SQLServerAuthenticationMode { UseIntegratedSecurity, UseSQLServerAuthentication }

  public enum ConnectionType { SqlServer }

  //--------------------------------------------- DatastoreSpec ----------------------------
  public class DatastoreSpec
  {
    public ApplicationMode AppMode { get; set; }
    public string ServerName { get; set; } = "";
    public string DBName { get; set; } = "";
    public string ServerUserId { get; set; } = "";
    public string ServerPassword { get; set; } = "";
    public SQLServerAuthenticationMode SQLServerAuthentication { get; set; }

    public object Duplicate(object context)
    {
      return MemberwiseClone();
    }
  }

  public static class SQLServerDatastore
  {
    public static string PrepareConnectionString(DatastoreSpec spec)
    {
      if (spec.SQLServerAuthentication == SQLServerAuthenticationMode.UseSQLServerAuthentication)
        return string.Format("Data Source={0};Initial catalog={1};User Id={2};Password={3}",
          spec.ServerName, spec.DBName, spec.ServerUserId, spec.ServerPassword);
      return string.Format("Data Source={0};Initial catalog={1};Trusted_Connection=True", spec.ServerName, spec.DBName);
    }
  }

  public static class Datastores
  {
    public static Datastore CreateDatastore(string connectionString, ConnectionType type)
    {
      return new Datastore(connectionString);
    }
  }

  //--------------------------------------------- Datastore ----------------------------
  public class Datastore
  {
    // IF [NOT] EXISTS (query) statement; the query may hold quoted text and parentheses.
    static readonly Regex m_IfExists = new Regex(@"^\s*IF\s+(NOT\s+)?EXISTS\s*\(((?>'[^']*'|[^'()]+|\((?<d>)|\)(?<-d>))*(?(d)(?!)))\)(.*)$",
      RegexOptions.IgnoreCase | RegexOptions.Singleline);
    string m_Catalog;

    public Datastore(string connectionString)
    {
      m_Catalog = ilLIB.ReadToken("Initial catalog", connectionString, ";");
      FileName = Path.Combine(ilLIB.ReadToken("Data Source", connectionString, ";"), m_Catalog + ".db");
    }

    public string FileName { get; }

    // As on SQL Server, a catalog that does not exist can't be opened.
    SqliteConnection Connect()
    {
      if (!File.Exists(FileName))
        throw new Exception(string.Format("Cannot open database \"{0}\" requested by the login", m_Catalog));
      SqliteConnection loConnection = new SqliteConnection("Data Source=" + FileName);
      loConnection.Open();
      return loConnection;
    }

    public DataTable CreateAndLoadDatatable(string tableName, string sql)
    {
      DataTable dt = new DataTable(tableName);
      using (SqliteConnection loConnection = Connect())
        new SqliteDataAdapter(sql, loConnection).Fill(dt);
      return dt;
    }

    public void ExecScript(string sql)
    {
      using (SqliteConnection loConnection = Connect())
      {
        // Only an IF [NOT] EXISTS at the start of the script is handled, and the whole rest of the
        // script is its statement; SQL Server evaluates IF anywhere in a batch and puts only the
        // next statement under it.
        Match loIf = m_IfExists.Match(sql);
        if (loIf.Success)
        {
          using (SqliteDataReader loReader = new SqliteCommand(loIf.Groups[2].Value, loConnection).ExecuteReader())
          {
            // Nothing runs when the query's result is not what IF asks for.
            if (loReader.Read() == loIf.Groups[1].Success)
              return;
          }
          sql = loIf.Groups[3].Value;
        }
        new SqliteCommand(sql, loConnection).ExecuteNonQuery();
      }
    }

    // ------------------------------------------ GetCommands --------
    // Commands that write a table's added, changed and deleted rows to tableName, keyed on keyColumn.
    // The last two arguments are not used by this stand-in.
    public DbDataAdapter GetCommands(DataTable dt, string tableName, string keyColumn, string option1, string option2)
    {
      string lcColumns = "", lcValues = "", lcSets = "";
      foreach (DataColumn loColumn in dt.Columns)
      {
        lcColumns += "," + loColumn.ColumnName;
        lcValues += ",@" + loColumn.ColumnName;
        lcSets += "," + loColumn.ColumnName + "=@" + loColumn.ColumnName;
      }
      string lcWhere = string.Format(" WHERE {0}=@Original_{0}", keyColumn);
      SqliteDataAdapter loAdapter = new SqliteDataAdapter();
      loAdapter.InsertCommand = Command(dt, keyColumn, string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, lcColumns.Substring(1), lcValues.Substring(1)));
      loAdapter.UpdateCommand = Command(dt, keyColumn, string.Format("UPDATE {0} SET {1}", tableName, lcSets.Substring(1)) + lcWhere);
      loAdapter.DeleteCommand = Command(dt, keyColumn, string.Format("DELETE FROM {0}", tableName) + lcWhere);
      return loAdapter;
    }

    static SqliteCommand Command(DataTable dt, string keyColumn, string sql)
    {
      SqliteCommand loCommand = new SqliteCommand(sql);
      foreach (DataColumn loColumn in dt.Columns)
      {
        loCommand.Parameters.Add(new SqliteParameter("@" + loColumn.ColumnName) { SourceColumn = loColumn.ColumnName });
      }
      loCommand.Parameters.Add(new SqliteParameter("@Original_" + keyColumn) { SourceColumn = keyColumn, SourceVersion = DataRowVersion.Original });
      return loCommand;
    }

    public void UpdateDB(DataTable dt, string tableName, DbDataAdapter commands)
    {
      using (SqliteConnection loConnection = Connect())
      {
        commands.InsertCommand.Connection = commands.UpdateCommand.Connection = commands.DeleteCommand.Connection = loConnection;
        commands.Update(dt);
      }
    }
  }
}
