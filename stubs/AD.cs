// Stand-in for Active Directory: it knows only the user this process runs as.
using System;
using System.Collections.Generic;

namespace ILVSLib
{
  public class AdUser
  {
    public string Code { get; set; }
    public string Name { get; set; }
    public string Domain { get; set; }
  }

  public static class AD
  {
    public static AdUser CurrentUser
    {
      get { return new AdUser() { Code = Environment.UserName, Name = Environment.UserName, Domain = Environment.UserDomainName }; }
    }

    public static List<AdUser> GetForestUsers()
    {
      return new List<AdUser>() { CurrentUser };
    }
  }
}
