using System.Collections.Generic;

namespace PlatformUtilsMgd
{
    /// <summary>
    /// Texts of the dialogs by key. No caller hands over a language, so the texts are the German ones
    /// of the dialogs' designers; an unknown key is returned as it is.
    /// </summary>
    public static class UILanguageStrings
    {
        private static readonly Dictionary<string, string> sm_German = new Dictionary<string, string>()
        {
            { "UIIA_ParameterAttribute", "Parameter / Attribut:" },
            { "UIIA_AVFVisualisation", "mit AVF visualisieren" },
            { "UIIA_CategoryClass", "Kategorie / Klasse:" },
            { "UIIA_Label", "Label:" },
            { "UIIA_OnlyPitClassAtts", "nur pit Klassen / Attribute" },
            { "UIIA_AnalyseVisualise", "Analysieren & Visualisieren" },
            { "UICAP_GroupBy", "Gruppieren nach:" },
            { "UICAP_Level", "Ebene:" },
            { "UICAP_RefValue", "Vergleichswert:" },
            { "UICAP_AreaSchedule", "Flächenschema:" },
            { "UICAP_AreaRestrict", "Nur bestimmte Flächen ausweisen:" },
            { "UICAP_ParamRestrict", "nur pit Parameter / Attribute" },
            { "UICAP_AnalyseSelect", "Analysieren & Selektieren" },
            { "UIMD_MetaData", "solroFen Metadaten" }
        };

        public static string GetUiString(string pi_cKey)
        {
            string cText;
            return sm_German.TryGetValue(pi_cKey, out cText) ? cText : pi_cKey;
        }
    }
}
