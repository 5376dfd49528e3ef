// Stand-in for the native utility plug-in (NBUnity); no device here: the machine's language and OS.
using System;
using System.Globalization;

public static class NBUnity
{
    // Answers one of the language names the game's localization uses.
    public static string GetPreferredLanguage()
    {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        switch (culture.TwoLetterISOLanguageName)
        {
            case "ja":
                return "Japanese";
            case "ko":
                return "Korean";
            case "zh":
                string name = culture.Name;
                if (name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO"))
                {
                    return "Chinese_t";
                }
                return "Chinese_s";
            default:
                return "English";
        }
    }

    public static string ExpandedToIso2(string language)
    {
        switch (language)
        {
            case "Japanese":
                return "ja";
            case "Korean":
                return "ko";
            case "Chinese":
            case "Chinese_s":
            case "Chinese_t":
                return "zh";
            default:
                return "en";
        }
    }

    public static string GetDeviceOsVersion()
    {
        return Environment.OSVersion.VersionString;
    }
}
