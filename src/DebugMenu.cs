/*
 * Holds the debug menu's page name and a translation hook that leaves the dictionary unchanged.
 */
using System.Collections.Generic;

namespace solitaire
{
    static class DebugMenu
    {
        public static string pageName = "TestMenu";

        public static void AddTranslations(Dictionary<string, string> translations)
        {
        }
    }
}
