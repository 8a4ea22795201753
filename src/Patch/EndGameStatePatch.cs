/*
 * Runs a Harmony prefix each time EndGameState is enabled. The prefix builds a match-rewards
 * notice for the current match id, marks it as received and pushes it as a local "matchrewards"
 * notification, then lets the original OnEnable run.
 */
using HarmonyLib;
using SPTESL;
using SparkleServices;
using SparkleServices.Rewards;
using UnityEngine;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(EndGameState), nameof(EndGameState.OnEnable))]
internal class EndGameStatePatch
{
    private static bool Prefix()
    {
        Plugin.Logger.LogInfo($"[{nameof(EndGameState)}.OnEnable]: Forcing rewards refresh");
        var matchRewardsNotice = new MatchRewardsNotice
        {
            matchId = GameNetworkManager.Instance.MatchId, 
            receivedRewards = true
        };
        
        // The notice goes out as JsonUtility JSON under the "matchrewards" key, while
        // GameNetworkManager still holds the id of the match that just ended.
        PubSub.CreatePushNotification("matchrewards", JsonUtility.ToJson(matchRewardsNotice));

        // Returning true keeps the original OnEnable running after the push.
        return true;
    }
}
