/*
 * Adds the mod team's credit lines to the credits screen through a Harmony prefix that runs before
 * CreditsLoader.LoadCreditsForDisplay. The prefix appends a section title, then groups that each
 * hold one role line followed by the person lines listed under it, into the list the original
 * method fills. It then lets the original method run.
 */
using System.Collections.Generic;
using HarmonyLib;
using SPTESL;
using SolleVel.Utils;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(CreditsLoader), nameof(CreditsLoader.LoadCreditsForDisplay))]
internal class CreditsLoaderPatch
{
    /// <summary>
    /// Harmony binds outCreditsDisplayData by matching the original method's parameter name, so
    /// renaming it breaks the injection; the entries go into the same list object the caller passed
    /// in.
    /// </summary>
    private static bool Prefix(List<CreditsWin.LineDisplayData> outCreditsDisplayData)
    {
        // Written only once per process, however often the credits load, because LogInfoOnce skips
        // text it has already logged.
        Plugin.Logger.LogInfoOnce($"[{nameof(CreditsLoaderPatch)}]: Patch Loaded!");
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.SectionTitle, "ObbeRex Team"));
        
        // A Role line heads the Person lines that follow it, up to the next Role.
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Role, "Project Lead"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Person, "Jorvik Almend"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Role, "Game Server Developer"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Person, "Tomas Velquin (devel42)"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Person, "Jorvik Almend"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Role, "Game Client Patches & Mods"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Person, "Tomas Velquin (devel42)"));
        
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Role, "Tester/Contributor"));
        outCreditsDisplayData.Add(new CreditsWin.LineDisplayData(CreditsWin.CreditType.Person, "Quendry_Falk"));

        // Returning true lets the original LoadCreditsForDisplay still run after these entries
        // have been added.
        return true;
    }
}
