// Stand-in for the licence server: it always refuses, so no licence is active and the product
// info names no database server.
namespace Licensing
{
  public static class LicenseController
  {
    public static bool IsActive { get; private set; }
    public static LicenseControl LicCtrl { get; private set; } = new LicenseControl();

    public static void Init()
    {
      LicCtrl = new LicenseControl();
    }
  }

  public class LicenseControl
  {
    public ProductInfo PrdctInfo { get; } = new ProductInfo();

    public bool CheckLicense(bool showDialog)
    {
      return false;
    }
  }

  public class ProductInfo
  {
    public string GetDBServerName()
    {
      return "";
    }
  }
}
