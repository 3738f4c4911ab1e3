/*
 * Fetches the player's PlayFab statistics and shows wins, completed matches and defeats in three
 * text fields. GetPlayerStats starts the asynchronous request. On success, UpdatePlayerStatSheet
 * copies the statistics it recognises by name and refreshes the texts. On failure, only an error
 * report is logged.
 */
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;

public class PlayerStats : MonoBehaviour
{
    public TMP_Text playerWins;
    public TMP_Text playerCompletedMatches;
    public TMP_Text playerDefeats;

    int wins;
    int completedMatches;
    int defeats;


    public void GetPlayerStats()
    {
        PlayFabClientAPI.GetPlayerStatistics(new GetPlayerStatisticsRequest(),
            UpdatePlayerStatSheet,
            error => Debug.LogError(error.GenerateErrorReport()));
    }

    void UpdatePlayerStatSheet(GetPlayerStatisticsResult obj)
    {
        // Statistics with other names are ignored; a stat missing from the response keeps its
        // previous value, which is zero before any load.
        foreach (StatisticValue statistic in obj.Statistics)
        {
            switch (statistic.StatisticName)
            {
                case "Wins":
                    wins = statistic.Value;
                    break;

                case "Completed Matches":
                    completedMatches = statistic.Value;
                    break;

                case "Defeats":
                    defeats = statistic.Value;
                    break;

                default:
                    break;
            }
        }

        playerWins.SetText(wins.ToString());
        playerCompletedMatches.SetText(completedMatches.ToString());
        playerDefeats.SetText(defeats.ToString());
    }
}
