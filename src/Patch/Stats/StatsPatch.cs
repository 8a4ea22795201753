/*
 * Before Stats.OnResponse handles a successful stats response, this patch requests extended match
 * data from the API endpoint's /fetchExtendedData path. When the data arrives, it replaces
 * MatchEntryData with one MatchEntryExtended per server entry, in server order, for
 * MatchEntryPatch to read by history index. FinishedLoading is false while the request is
 * outstanding and true once the new list is stored. The original method always runs, and a
 * non-success response leaves the previous data in place.
 */
using System.Collections.Generic;
using HarmonyLib;
using SimpleJSON;
using SparkleServices;
using SolleVel.Utils;
using UnityEngine;

namespace SolleVel.Patch.Stats
{
	[HarmonyPatch(typeof(SparkleServices.Stats))]
	public class StatsPatch
	{
		public static List<MatchEntryExtended> MatchEntryData = new();
		public static bool FinishedLoading = false;

		[HarmonyPrefix]
		[HarmonyPatch("OnResponse")]
		public static bool Prefix_OnResponse(SparkleServices.Stats.FetchStatsResponse response,
			System.Action completed)
		{
			if (response.resultCode == ResultCode.Success)
			{
				// Filled privately and swapped in whole, so readers see either the old list or the
				// complete new one.
				var matchEntryData = new List<MatchEntryExtended>();
				
				var basePath = ServicesManager.Instance.Endpoints.Get(Endpoints.EndpointType.API);
				var url = basePath + "/fetchExtendedData";
				
				FinishedLoading = false;
				HTTPRequest.Get(
					url, 
					data =>
					{
						for (int i = 0; i < data["entries"].Count; i++)
						{
							var entry = data["entries"][i];
							// A JSON null for either stats field becomes a null DeckStats.
							// DateTime.Parse throws on an unreadable playedAt, which ends the
							// callback before MatchEntryData is replaced.
							matchEntryData.Add(new MatchEntryExtended()
							{
								playedAt = System.DateTime.Parse(entry["playedAt"].Value),
								deckId = entry["deckId"].AsInt,
								deckName = entry["deckName"].Value,
								deckStats = entry["deckStats"].IsNull ? null : new Inventory.DeckStats()
								{
									wins = entry["deckStats"]["wins"].AsInt,
									losses = entry["deckStats"]["losses"].AsInt
								},
								opponentDeckName = entry["opponentDeckName"].Value,
								opponentDeckStats = entry["opponentDeckStats"].IsNull ? null : new Inventory.DeckStats()
								{
									wins = entry["opponentDeckStats"]["wins"].AsInt,
									losses = entry["opponentDeckStats"]["losses"].AsInt
								}
							});
						}

						MatchEntryData = matchEntryData;
						FinishedLoading = true;
					}
				);
			}
			return true;
		}

		/// <summary>
		/// Sets deckId to -1 on every entry whose deckId matches the given deck's id. A later
		/// UpdateUi then adds no deck-editor button for those rows, while their tooltips stay.
		/// </summary>
		public static void RemoveDeckFromMatchEntryData(SparkleServices.Inventory.Deck deck)
		{
			foreach (var matchEntry in MatchEntryData)
			{
				if (matchEntry.deckId != deck.id) continue;

				matchEntry.deckId = -1;
			}
		}
	}
}
