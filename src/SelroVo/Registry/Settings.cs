/*
 * Typed reads and writes of per-user settings: two global flags that are true when nonzero, two
 * integer settings that default to 0, and a read date stored as yyyy-MM-dd text.
 */
using System;

namespace SelroVo.Registry
{
  public static class Settings
  {
    public static bool GetInternalStatus()
    {
      return Convert.ToInt32(Functions.GetZenneliaCuGlobals("ZenneliaInternal")) != 0;
    }

    public static bool GetDeveloperStatus()
    {
      return Convert.ToInt32(Functions.GetZenneliaCuGlobals("ZenneliaDevelopment")) != 0;
    }

    public static int GetInternetCheckStatus()
    {
      return Functions.GetZenneliaCuSettingsInt("InternetCheckStatus", 0);
    }

    public static bool UpdateNotificationsDisabled()
    {
      // Only exactly 1 disables notifications; any other value leaves them on.
      return Functions.GetZenneliaCuSettingsInt("UpdateNotifications", 0) == 1;
    }

    public static void SetZenneliaAktuellRead()
    {
      Functions.SetZenneliaCuSettings(Constants.RegItemZenneliaAktuellRead, DateTime.Now.ToString("yyyy-MM-dd"));
    }

    public static DateTime? GetZenneliaAktuellRead()
    {
      DateTime? ret = null;
      // An empty or unparsable value yields null instead of an exception.
      if (DateTime.TryParse(Functions.GetZenneliaCuSettings(Constants.RegItemZenneliaAktuellRead), out var date))
        ret = date;

      return ret;
    }
  }
}
