/*
 * Fetches the PlayFab leaderboard entries around the local player for a chosen statistic and
 * writes ranks, names and values into three text columns. GetLeaderboardAroundPlayer combines the
 * yearly or all-time prefix with the statistic name. It skips the request if that full key is
 * already shown, and otherwise hands the result to UpdateLeaderboardAroundPlayer. The two switch
 * methods change the prefix and the button colours, then request the last statistic again, so the
 * changed key lets the fetch run.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;

// Shows the leaderboard entries around the player
public class PlayerLeaderboard : MonoBehaviour
{
    /// <summary>
    /// Sent as MaxResultsCount, so the request returns up to this many entries around the player.
    /// </summary>
    public int maxResults = 6;

    // 3 lists that make up the leaderboard
    public TMP_Text rankList;
    public TMP_Text playerList;
    public TMP_Text statList;
    public TMP_Text statName;

    /// <summary>
    /// The bare name lets the toggles rebuild the key, while the full name is the key sent to
    /// PlayFab, for example "Yearly " + "Completed Matches" gives "Yearly Completed Matches".
    /// </summary>
    private string currentStatisticShown;
    private string currentStatisticFullShown;
    private string statisticPrefix = "";

    public Color activeLeaderboardColor;
    public Color inactiveLeaderboardColor;

    public Image allTimeButtonImage;
    public Image yearlyButtonImage;

    // fetches the leaderboard and sets menu properties
    public void GetLeaderboardAroundPlayer(string statisticName)
    {
        // prevents refreshing the board infinitely
        if ((statisticPrefix + statisticName) == currentStatisticFullShown)
        {
            return;
        }
        currentStatisticShown = statisticName;
        // This is set before the request returns, so a repeat call for the same key while the
        // fetch is pending also returns early.
        currentStatisticFullShown = statisticPrefix + statisticName;
        statName.SetText(statisticName);

        // Only the label is shortened, and the request still uses the full statistic name.
        if (statisticName == "Completed Matches")
        {
            statName.SetText("Matches");
        }

        // fetches the leaderboard
        PlayFabClientAPI.GetLeaderboardAroundPlayer(new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = currentStatisticFullShown,
            MaxResultsCount = maxResults,
            ProfileConstraints = new PlayerProfileViewConstraints
            {
                ShowDisplayName = true,
                ShowStatistics = true
            }
        }, UpdateLeaderboardAroundPlayer, (PlayFabError error) =>
        {
            // Cleared so that choosing the same statistic again retries the fetch.
            currentStatisticFullShown = null;
            Debug.LogError(error.GenerateErrorReport());
        }, null);
    }
    
    // on response, displays leaderboard
    private void UpdateLeaderboardAroundPlayer(GetLeaderboardAroundPlayerResult obj)
    {
        List<PlayerLeaderboardEntry> entries = obj.Leaderboard;
        string rankings = ""; string players = ""; string stats = "";

        // adds the stats to the leaderboard
        foreach(PlayerLeaderboardEntry entry in entries)
        {
            // Position is zero-based, so the entry at Position 0 shows as rank 1.
            rankings += (1 + entry.Position) + "\n";
            players += entry.Profile.DisplayName + "\n";

            // finds the relevant stat
            foreach (StatisticModel stat in entry.Profile.Statistics)
            {
                // Matching the prefixed key makes the yearly board show yearly values; if no
                // statistic matches, no line is added and this column ends up shorter than the
                // other two.
                if(stat.Name == currentStatisticFullShown)
                {
                    stats += stat.Value + "\n";
                    break;
                }
            }
        }
        // displays the info
        rankList.SetText(rankings);
        playerList.SetText(players);
        statList.SetText(stats);
    }

    // toggle buttons
    public void SwitchToYearly()
    {
        statisticPrefix = "Yearly ";
        allTimeButtonImage.color = inactiveLeaderboardColor;
        yearlyButtonImage.color = activeLeaderboardColor;
        // The new prefix makes the full key differ from the one shown, so the early-return check
        // lets the fetch through.
        GetLeaderboardAroundPlayer(currentStatisticShown);
    }
    public void SwitchToAllTime()
    {
        statisticPrefix = "";
        allTimeButtonImage.color = activeLeaderboardColor;
        yearlyButtonImage.color = inactiveLeaderboardColor;
        GetLeaderboardAroundPlayer(currentStatisticShown);
    }
}
