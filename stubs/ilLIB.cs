// Stand-in for the maker's ilLIB, ilStandardLIB and ilAppSettings, written from what dalvaFen calls.
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using ILStandardLIB;

namespace ILVSLib
{
  public static class ilLIB
  {
    // Set by the host; the extension reads its test files only in this mode.
    public static bool DevMode;

    public static class AppFlags
    {
      public static bool DisableUsersEdit;
      public static bool SettingsInRegistry;
      public static bool MeasurementSettingsInFile;
      public static bool AppSettingsInFile;
      public static bool ImportDrawingParamsInFile;
      public static bool MeasurementsLabellingPropertiesInFile;
      public static string UserGID = "";
    }

    // ------------------------------------------ ConfigAppSetting --------
    // Reads key from the appSettings of the calling assembly's config (e.g. dalvaFen.dll.config);
    // "" when the key is missing.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ConfigAppSetting(string key)
    {
      Configuration loConfig = ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location);
      KeyValueConfigurationElement loSetting = loConfig.AppSettings.Settings[key];
      return loSetting == null ? "" : loSetting.Value;
    }

    // ------------------------------------------ FindToken --------
    // Index of the "key=value" pair for key, -1 when it is missing.
    static int FindToken(string[] pairs, string key)
    {
      for (int lnI = 0; lnI < pairs.Length; lnI++)
      {
        int lnPos = pairs[lnI].IndexOf('=');
        if ((lnPos >= 0) && string.Equals(pairs[lnI].Substring(0, lnPos).Trim(), key, StringComparison.OrdinalIgnoreCase))
          return lnI;
      }
      return -1;
    }

    // ------------------------------------------ ReadToken --------
    // The value of key in a "key=value;key=value" string, "" when the key is missing.
    public static string ReadToken(string key, string text, string separator)
    {
      string[] lcPairs = (text ?? "").Split(new[] { separator }, StringSplitOptions.None);
      int lnI = FindToken(lcPairs, key);
      return lnI < 0 ? "" : lcPairs[lnI].Substring(lcPairs[lnI].IndexOf('=') + 1).Trim();
    }

    // ------------------------------------------ WriteToken --------
    // Sets key to value in a "key=value;key=value" string, adding the key when it is missing.
    public static string WriteToken(string key, string text, string value, string separator)
    {
      string[] lcPairs = (text ?? "").Split(new[] { separator }, StringSplitOptions.None);
      int lnI = FindToken(lcPairs, key);
      if (lnI < 0)
        return (text ?? "") == "" ? key + "=" + value : text + separator + key + "=" + value;
      lcPairs[lnI] = lcPairs[lnI].Substring(0, lcPairs[lnI].IndexOf('=') + 1) + value;
      return string.Join(separator, lcPairs);
    }

    public static string EncryptPassword(string password)
    {
      using (SHA256 loSha = SHA256.Create())
        return Convert.ToBase64String(loSha.ComputeHash(Encoding.UTF8.GetBytes(password)));
    }

    public static MemoryStream SerializeObject(object value)
    {
      MemoryStream loStream = new MemoryStream();
      new XmlSerializer(value.GetType()).Serialize(loStream, value);
      loStream.Position = 0;
      return loStream;
    }

    public static void ThrowException(string message)
    {
      throw new Exception(message);
    }

    // For what should not happen.
    public static void ThrowExceptionSNH(string message)
    {
      throw new Exception(message);
    }

    // Stops the current action; the host shows message to the user.
    public static void MessageException(string message)
    {
      throw new Exception(message);
    }
  }

  //--------------------------------------------- ilAppSettings ----------------------------
  // The application settings, kept as XML in the host's folder.
  public class ilAppSettings
  {
    public const string AppSettingsCode = "AppSettings";
    public static ilAppSettings AppSettings = new ilAppSettings();

    public int Datastore;
    public string ConnectionString = "";

    static string FileName
    {
      get { return Path.Combine(ilStandardLIB.ApplicationFolder, AppSettingsCode + ".xml"); }
    }

    public void Load()
    {
      ilAppSettings loSaved = new ilAppSettings();
      if (File.Exists(FileName))
      {
        using (FileStream loFile = File.OpenRead(FileName))
          loSaved = (ilAppSettings)new XmlSerializer(typeof(ilAppSettings)).Deserialize(loFile);
      }
      Datastore = loSaved.Datastore;
      ConnectionString = loSaved.ConnectionString;
    }

    public void Save()
    {
      using (MemoryStream loStream = ilLIB.SerializeObject(this))
        File.WriteAllBytes(FileName, loStream.ToArray());
    }
  }
}

namespace ILStandardLIB
{
  public static class ilStandardLIB
  {
    // UserGID of the administrator, set by the extension at start.
    public static string AdminGID = "";

    // The host's folder.
    public static string ApplicationFolder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);

    // ------------------------------------------ StrUpToToken --------
    // Returns the part of text before the first token and leaves the rest, after the token, in text.
    public static string StrUpToToken(ref string text, string token)
    {
      int lnPos = text.IndexOf(token, StringComparison.Ordinal);
      string lcPart = lnPos < 0 ? text : text.Substring(0, lnPos);
      text = lnPos < 0 ? "" : text.Substring(lnPos + token.Length);
      return lcPart;
    }
  }
}
