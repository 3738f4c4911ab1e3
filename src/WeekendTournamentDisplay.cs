/*
 * Decides, from the current UTC time, whether a tournament is running and shows either a countdown
 * or the player's standing. On enable it picks a special July/August or Thanksgiving event when
 * the date falls in its window; otherwise it uses the weekly schedule from Saturday to Monday at
 * the hoursToAddToUTC hour. ShowCountdownToWeekend writes a days/hours/minutes text and slider,
 * and with under a day left it starts TickingCountdown, which redraws hh:mm:ss each frame and ends
 * in WeekendTournamentStarted. ShowTournamentData asks PlayFab for the player's leaderboard entry.
 * ClockInfoUTC is shared by all of them and is rewritten each frame while the ticking countdown
 * runs.
 */
using System; // <-- DateTime
using System.Collections;
using System.Collections.Generic;
using System.Linq; // <-- Enumerable.Range and Enumerable.Where
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class WeekendTournamentDisplay : MonoBehaviour {
    public GameObject countDownUI;
    public TextMeshProUGUI countDownStart;
    public TextMeshProUGUI tournamentText;
    public Slider countdownSlider; 

    public GameObject tournamentDataUI;
    public TextMeshProUGUI tournamentXP;
    public TextMeshProUGUI tournamentPosition;

    DateTime ClockInfoUTC;
    /// <summary>
    /// Hours added to a UTC midnight to get the start hour; with the default 4, the weekend runs
    /// from Saturday 04:00 UTC to Monday 04:00 UTC.
    /// </summary>
    public float hoursToAddToUTC = 4;

    /// <summary>
    /// In debug mode the clock is faked as the coming Saturday's midnight plus addDays days and
    /// addHours + hoursToAddToUTC hours; addDays -1 and addHours 2 give Friday 06:00 UTC with the
    /// default offset.
    /// </summary>
    public bool debugMode;
    public float addDays;
    public float addHours;

    private void OnEnable()
    {
        BeginWeekendTournamentDisplay();
    }

    private void BeginWeekendTournamentDisplay()
    {
        ClockInfoUTC = DateTime.UtcNow;
        if (debugMode)
        {
            Debug.Log("it is really: " + ClockInfoUTC + " UTC right now");
            // GetNextWeekday returns the same date when it already is Saturday, so on a Saturday
            // the faked clock stays on that day.
            ClockInfoUTC = GetNextWeekday(ClockInfoUTC.Date, DayOfWeek.Saturday);
            ClockInfoUTC = ClockInfoUTC.AddDays(addDays);
            ClockInfoUTC = ClockInfoUTC.AddHours(addHours + hoursToAddToUTC);
            Debug.Log("we're gonna behave like it's: " + ClockInfoUTC + " UTC");
            Debug.Log("which is " + ClockInfoUTC.AddHours(-4) + " EST");
        }

        bool isValidTournamentTime = false;
        bool hasTournamentStarted = false;
        string specialTournamentText = "";
        DateTime specialTournamentStartTime = DateTime.MinValue;

        DayOfWeek currentDayOfWeek = ClockInfoUTC.DayOfWeek;

        int currentMonth = ClockInfoUTC.Month;

        switch (currentMonth)
        {
            case 7:
            case 8:
                // The evening hour is hoursToAddToUTC + 19, which must stay below 24, so offsets
                // above 4 make this constructor throw; the window ends at the offset hour on the
                // following day.
                DateTime julyEvening = new DateTime(2019, 8, 1, (int)hoursToAddToUTC+19, 30, 00);
                DateTime julyMorning = new DateTime(2019, 8, 2, (int)hoursToAddToUTC, 00, 00);
                    
                // Active while the evening's day of year is less than four days ahead of today and
                // its morning end is still in the future; the comparison uses day of year only,
                // not the year.
                if (julyEvening.DayOfYear - ClockInfoUTC.DayOfYear < 4 && julyMorning.CompareTo(ClockInfoUTC) > 0)
                {
                        specialTournamentStartTime = julyEvening;
                        specialTournamentText = "Evening";
                        isValidTournamentTime = true;
                    
                        // Before the evening time the event is valid but not started, which leads
                        // to a countdown to specialTournamentStartTime.
                        if(julyEvening.CompareTo(ClockInfoUTC) <= 0)
                        {
                            hasTournamentStarted = true;
                        }
                }
                break;
            case 11:
                // Lists the November days that fall on a Thursday and takes the fourth, at index
                // 3.
                int thanksgivingDay = Enumerable.Range(1, 30).Where(day => new DateTime(ClockInfoUTC.Year, 11, day).DayOfWeek == DayOfWeek.Thursday).ElementAt(3);
                DateTime pseudoThursday = new DateTime(ClockInfoUTC.Year, 11, thanksgivingDay);
                pseudoThursday = pseudoThursday.AddHours(hoursToAddToUTC);
                // The Thanksgiving event starts on the Wednesday before, at the offset hour.
                DateTime TournamentStart = pseudoThursday.AddDays(-1);


                // With d as the start's day of year minus today's, the test keeps -4 < d <= 4:
                // from four days before the Wednesday to the Saturday after it. On the Sunday d is
                // -4 and the weekly schedule takes over.
                if (TournamentStart.DayOfYear - ClockInfoUTC.DayOfYear <= 4 && TournamentStart.DayOfYear - ClockInfoUTC.DayOfYear + 4 > 0)
                {
                    specialTournamentStartTime = TournamentStart;
                    specialTournamentText = "Thanksgiving";
                    isValidTournamentTime = true;


                    // Compares day of month only; the month is already known to be November.
                    if (ClockInfoUTC.Day >= TournamentStart.Day)
                    {
                        // Counts as started from Wednesday at the offset hour until Monday before
                        // the offset hour, but only from the start day on.
                        if ((ClockInfoUTC.DayOfWeek == DayOfWeek.Wednesday && ClockInfoUTC.Hour >= hoursToAddToUTC)
                            || (ClockInfoUTC.DayOfWeek == DayOfWeek.Thursday || ClockInfoUTC.DayOfWeek == DayOfWeek.Friday || ClockInfoUTC.DayOfWeek == DayOfWeek.Saturday || ClockInfoUTC.DayOfWeek == DayOfWeek.Sunday)
                            || (ClockInfoUTC.DayOfWeek == DayOfWeek.Monday && ClockInfoUTC.Hour < hoursToAddToUTC))
                        {
                            hasTournamentStarted = true;
                        }
                    }
                }
                break;
        }

        if (isValidTournamentTime)
        {
            tournamentText.text = specialTournamentText + " Tournament";

            if(hasTournamentStarted)
            {
                ShowTournamentData(specialTournamentText);
            }
            else
            {
                ShowCountdownToWeekend(specialTournamentText, specialTournamentStartTime);
            }
        }
        else
        {
            // Weekly schedule with the default offset 4: Saturday 03:00 UTC still counts down,
            // Saturday 04:00 through Monday 03:59 shows data, and the rest of Monday through
            // Friday counts down.
            switch (currentDayOfWeek)
            {
                case DayOfWeek.Monday:
                    if (ClockInfoUTC.Hour < hoursToAddToUTC)
                    {
                        ShowTournamentData();
                    }
                    else
                    {
                        ShowCountdownToWeekend();
                    }
                    return;
                case DayOfWeek.Tuesday:
                case DayOfWeek.Wednesday:
                case DayOfWeek.Thursday:
                case DayOfWeek.Friday:
                    ShowCountdownToWeekend();
                    return;
                case DayOfWeek.Saturday:
                    if (ClockInfoUTC.Hour < hoursToAddToUTC)
                    {
                        ShowCountdownToWeekend();
                    }
                    else
                    {
                        ShowTournamentData();
                    }
                    return;
                case DayOfWeek.Sunday:
                    ShowTournamentData();
                    return;
                default:
                    return;
            }
        }
    }
    
    /// <summary>
    /// Fallback when there is no data UI or its request fails. All children of countDownUI are
    /// hidden so only its own text shows.
    /// </summary>
    private void WeekendTournamentStarted(string specialTournamentText = "")
    {
        if(!countDownUI) { return; }

        // The countDownUI object itself must carry a TextMeshProUGUI, which receives the message.
        TextMeshProUGUI txtBox = countDownUI.GetComponent<TextMeshProUGUI>();
        if(specialTournamentText != "")
        {
            txtBox.text = specialTournamentText + " \nTournament\nStarted!";
        }
        else
        {
            txtBox.text = "Weekend \nTournament\nStarted!";
        }
        
        countDownUI.SetActive(true);

        foreach (Transform child in countDownUI.transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    public void ShowTournamentData(string specialTournamentText = "")
    {
        if (!tournamentDataUI)
        {
            WeekendTournamentStarted(specialTournamentText);
            return;
        }

        // MaxResultsCount 1 asks for a single entry around the player; the loop still checks the
        // id before showing it.
        var request = new GetLeaderboardAroundPlayerRequest { StatisticName = "WeekendTournamentWins", MaxResultsCount = 1};

        // A failed request leaves the data UI hidden and shows the started text instead.
        PlayFabClientAPI.GetLeaderboardAroundPlayer( 
            request, 
            results => 
            {
                // A missing leaderboard returns without showing either the data UI or the started
                // text.
                if (results == null || results.Leaderboard == null)
                    return;

                foreach (var item in results.Leaderboard ) 
                {
                    if (item.PlayFabId == PersistentData.localPlayerData.playFabId) 
                    {
                        // Positions are zero-based, so the top entry shows as #1.
                        tournamentPosition.text = "Position #" + (item.Position + 1);
                        tournamentXP.text = item.StatValue + " wins";
                        tournamentDataUI.SetActive(true);
                        break;
                    }
                }
            }, 
            error => WeekendTournamentStarted(specialTournamentText), null, null);
    }

    /// <summary>
    /// A default start is DateTime's minimum value; it is used only when specialTournamentText is
    /// non-empty, otherwise the next Saturday at the offset hour is computed.
    /// </summary>
    public void ShowCountdownToWeekend(string specialTournamentText = "", DateTime start = new DateTime())
    {        
        int timeLeftToStartDays = 0;
        DateTime startTime;

        if(specialTournamentText != "")
        {
            startTime = start;
        }
        else
        {
            DateTime pseudoSaturday = GetNextWeekday(ClockInfoUTC.Date, DayOfWeek.Saturday);
            startTime = pseudoSaturday.AddHours(hoursToAddToUTC); // 00:00:00am est
        }

        int timeLeftToStartHours;
        int timeLeftToStartMins = 0;

        string countDownString = "starts in\n";

        TimeSpan countDownTimeSpan;

        countDownTimeSpan = startTime - ClockInfoUTC;

        timeLeftToStartDays = countDownTimeSpan.Days;
       
        // With under one day left no day count is written, and TickingCountdown takes over,
        // overwriting this text each frame.
        if(timeLeftToStartDays > 0)
        {
            if (timeLeftToStartDays > 1)
            {
                countDownString += timeLeftToStartDays + " days ";
            }
            else
            {
                countDownString += timeLeftToStartDays + " day ";
            }
        }
        else
        {
            if (specialTournamentText != "")
            {
                StartCoroutine(TickingCountdown(specialTournamentText, startTime));
            }
            else
            {
                StartCoroutine(TickingCountdown());
            }
        }

        timeLeftToStartHours = countDownTimeSpan.Hours;
           

        if (timeLeftToStartHours > 0)
        {
            if (timeLeftToStartHours > 1)
            {
                countDownString += timeLeftToStartHours + " hours ";
            }
            else
            {
                countDownString += timeLeftToStartHours + " hour ";
            }
        }

        // Minutes show only in the last hour and never below 1, so 0 minutes 20 seconds reads as
        // "1 minute".
        if (timeLeftToStartDays <= 0 && timeLeftToStartHours <= 0)
        {
            timeLeftToStartMins = countDownTimeSpan.Minutes;
            if(timeLeftToStartMins <= 0)
            {
                timeLeftToStartMins = 1;
            }
            
            if (timeLeftToStartMins > 1)
            {
                countDownString += timeLeftToStartMins + " minutes ";
            }
            else
            {
                countDownString += timeLeftToStartMins + " minute";
            }
        }

        countDownStart.text = countDownString;

        // The slider fills as the start approaches. 7200 = 5·1440, Monday to Saturday at the offset
        // hour. For example, 2 days left gives 2880 minutes remaining and a value of
        // (7200 − 2880) / 7200 = 0.6.
        int totalMinutes = 7200; // 5 days
        // Minutes are counted only in the last hour; for 5 hours 30 minutes left the 30 is
        // dropped, giving 300.
        int minutesRemaining = ((timeLeftToStartDays * 24 * 60) + (timeLeftToStartHours * 60) + (timeLeftToStartMins));

        countdownSlider.value = (float)(totalMinutes - minutesRemaining) / (float)totalMinutes;

        countDownUI.SetActive(true);
    }

    IEnumerator TickingCountdown(string specialTournamentText = "", DateTime start = new DateTime())
    {
        countDownUI.SetActive(true);

        // The default start is compared against new DateTime() to fall back to the next Saturday
        // at the offset hour.
        DateTime startTime = (start == new DateTime()) ? GetNextWeekday(ClockInfoUTC.Date, DayOfWeek.Saturday).AddHours(hoursToAddToUTC) : start;

        TimeSpan timespan = startTime - ClockInfoUTC;

        // Real time at coroutine start, used in debug mode to advance the faked clock by the
        // seconds elapsed since then.
        DateTime CountStart = DateTime.UtcNow;

        // Stops when countDownUI is destroyed or time runs out; either way
        // WeekendTournamentStarted follows, which returns early on a missing countDownUI.
        while (countDownUI && timespan.TotalSeconds > 0)
        {
            if (debugMode)
            {
                ClockInfoUTC = DateTime.UtcNow;
                ClockInfoUTC = GetNextWeekday(ClockInfoUTC.Date, DayOfWeek.Saturday);
                ClockInfoUTC = ClockInfoUTC.AddDays(addDays);
                ClockInfoUTC = ClockInfoUTC.AddHours(addHours + hoursToAddToUTC);
                ClockInfoUTC = ClockInfoUTC.AddSeconds((DateTime.UtcNow - CountStart).TotalSeconds);
            }
            else
            {
                ClockInfoUTC = DateTime.UtcNow;
            }

            timespan = startTime - ClockInfoUTC;

            // Days are not shown, which holds because this coroutine is started only with under a
            // day left; 5 h 7 min 3 s prints 05:07:03.
            int hours = timespan.Hours;
            int mins = timespan.Minutes;
            int secs = timespan.Seconds;

            string countdown = "starts in\n" + (hours < 10 ? "0" + hours : hours.ToString()) + ":" + (mins < 10 ? "0" + mins : mins.ToString()) + ":" + (secs < 10 ? "0" + secs : secs.ToString());
            
            countDownStart.text = countdown;

            int totalMinutes = 7200; // 5 days
            int minutesRemaining = (hours * 60 + mins);

            countdownSlider.value = (float)(totalMinutes - minutesRemaining) / (float)totalMinutes;

            yield return null;
        }

        WeekendTournamentStarted(specialTournamentText);
    }


    public static DateTime GetNextWeekday(DateTime start, DayOfWeek day)
    {
        // The (... + 7) % 7 ensures we end up with a value in the range [0, 6]
        int daysToAdd = ((int)day - (int)start.DayOfWeek + 7) % 7;
        // For a Thursday start and Saturday target, (6 - 4 + 7) % 7 = 2 days; from Sunday it is 6,
        // and from Saturday itself 0.
        return start.AddDays(daysToAdd);
    }
}
