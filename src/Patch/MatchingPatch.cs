/*
 * Declares an empty static method that nothing here applies as a patch.
 */
using HarmonyLib;

namespace SolleVel.Patch;

public class MatchingPatch
{
    public static void Prefix_MatchRequestAdd()
    {
    }
}
