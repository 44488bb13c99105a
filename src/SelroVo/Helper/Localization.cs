using SelroVo.Registry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelroVo.Helper
{
    /// <summary>
    /// Language ids are compared as LCID numbers, and the stored LanguageAdmin value is compared as
    /// their decimal string form.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Checks whether the current Operating System UI is German or not.
        /// </summary>
        /// <returns>True, if the Operating System is german, otherwise false.</returns>
        public static bool IsGermanSystemUI()
        {
            CultureInfo userLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture;
            // 5127 appears twice; the duplicate does not change the Contains result.
            List<int> germanIds = new List<int>() { 3079, 1031, 5127, 5127, 4103, 2055 };
            return germanIds.Contains(userLanguage.LCID);
        }
        /// <summary>
        /// Checks whether the current Operating System UI is French or not.
        /// </summary>
        /// <returns>True, if the Operating System is french, otherwise false.</returns>
        public static bool IsFrenchSystemUI()
        {
            CultureInfo userLanguage = System.Threading.Thread.CurrentThread.CurrentUICulture;
            List<int> frenchIds = new List<int>() { 2060, 11276, 3084, 9228, 12300, 1036, 5132, 13324, 6156, 14348, 10252, 4108, 7180 };
            return frenchIds.Contains(userLanguage.LCID);
        }
        /// <summary>
        /// Checks whether the current UI is English or not.
        /// </summary>
        /// <returns>True, if the LanguageAdmin setting is English, or without such a setting, if the Operating System is not German; otherwise false.</returns>
        public static bool IsEnglishUI()
        {
            // Without a stored setting, a French OS also counts as English here, since only German
            // is checked.
            Boolean result = !IsGermanSystemUI();
            if (SelroVo.Registry.Functions.RegValueExists("LanguageAdmin", Microsoft.Win32.RegistryHive.CurrentUser))
            {
                string languageAdmin = SelroVo.Registry.Functions.GetRegValueCU(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "LanguageAdmin");
                    // Any stored value other than 1033, including German or French, makes this
                    // false.
                    result = languageAdmin == Constants.LcidEnglish.ToString();
                }
            return result;
        }
        /// <summary>
        /// Returns True, when there is no LanguageAdmin setting or the LanguageAdmin setting id is German. The issue is, when the system language is German but the admin UI has never been opened, so there is no LanguageSetting for Admin
        /// </summary>
        /// <returns></returns>
        public static bool IsGermanAdminUI()
        {
            if (SelroVo.Registry.Functions.RegValueExists("LanguageAdmin", Microsoft.Win32.RegistryHive.CurrentUser))
            {
                string languageAdmin = SelroVo.Registry.Functions.GetRegValueCU(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "LanguageAdmin");
                return languageAdmin == Constants.LcidGerman.ToString();
            }
            // A missing setting yields true here and in IsFrenchAdminUI, so both can be true at
            // once for the same user.
            return true;
        }
        /// <summary>
        /// returns true, if no LanguageAdmin reg value or LanguageAdmin value = 1036, which is french
        /// </summary>
        /// <returns></returns>
        public static bool IsFrenchAdminUI()
        {
            if (SelroVo.Registry.Functions.RegValueExists("LanguageAdmin", Microsoft.Win32.RegistryHive.CurrentUser))
            {
                string languageAdmin = SelroVo.Registry.Functions.GetRegValueCU(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "LanguageAdmin");
                return languageAdmin == Constants.LcidFrench.ToString();
            }
            return true;
        }

        public static void SetUILanguage()
        {
            int lcid;
             // English (1033) is the fallback when the OS UI language is neither German nor
             // French.
             lcid = Constants.LcidEnglish;
            // German is checked first, so it wins if both checks were ever true.
            if (Localization.IsGermanSystemUI())
            {
                lcid = Constants.LcidGerman;
            }
            else if (Localization.IsFrenchSystemUI())
            {
                lcid = Constants.LcidFrench;
            }
           
            
            // First run only: the detected LCID is saved for the shell, admin and output settings,
            // so later OS language changes no longer affect these values.
            if (!SelroVo.Registry.Functions.RegValueExists("LanguageAdmin", Microsoft.Win32.RegistryHive.CurrentUser))
            {
                SelroVo.Registry.Functions.SetZenneliaCuSettings("LanguageShell",lcid);
                SelroVo.Registry.Functions.SetZenneliaCuSettings("LanguageAdmin", lcid);
                SelroVo.Registry.Functions.SetZenneliaCuSettings("LanguageOut", lcid);
                System.Globalization.CultureInfo newCI = new System.Globalization.CultureInfo(lcid); 
                System.Threading.Thread.CurrentThread.CurrentUICulture = newCI;
                return;
            }
            // Only reached once LanguageAdmin exists; the stored value decides the culture
            // regardless of the current OS language.
            string strLCID = SelroVo.Registry.Functions.GetRegValueCU(@"Software\Valsatec + Beldevan GmbH\Globals\Settings", "LanguageAdmin");
            // An empty or non-numeric stored value leaves CurrentUICulture unchanged rather than
            // falling back to the detected language.
            if (!string.IsNullOrEmpty(strLCID))
            {
                if (int.TryParse(strLCID, out int LCID))
                {
                    CultureInfo ci = new CultureInfo(LCID);
                    System.Threading.Thread.CurrentThread.CurrentUICulture = ci;
                }
                
            }
        }
    }
}
