/*
 * Sends requests to named PlayFab CloudScript functions, each with an anonymous parameter object
 * and a PlayStream event, and sends the replies to shared static callbacks. Successes are reported
 * on DebugChannelSO. Every failure goes through OnErrorShared, which raises an error there and
 * appends the report to a local text file via WriteToLog. Each call returns at once and its
 * callback runs later, when PlayFab answers, so callers never learn the outcome directly.
 */
using System;
using System.IO;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

public static class PlayfabCloudScriptAPI
{
    public static void LogErrorToServer(string _message)
    {
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "logError",
            FunctionParameter = new { message = _message },
            GeneratePlayStreamEvent = true
        };

        PlayFabClientAPI.ExecuteCloudScript(request, OnSuccessCallback, OnErrorShared);
    }

    public static void AfterRegistration(string referredBy)
    {
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "afterRegistration",
            FunctionParameter = new { referredBy },
            GeneratePlayStreamEvent = true
        };
        // On success this logs a fixed referral message instead of the function's returned result.
        PlayFabClientAPI.ExecuteCloudScript(request, OnSuccessfulShare, OnErrorShared);
    }

    static void OnSuccessfulShare(ExecuteCloudScriptResult result)
    {
        DebugChannelSO.OverrideRaise(nameof(PlayfabCloudScriptAPI), "You were referred!", new Color(1f, 0.5f, 0.1f), DebugChannelSO.Severity.Log);
    }

    public static void SetCurrentPlayerAsCreatorCorps()
    {
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "setCurrentPlayerAsCreatorCorps",
            FunctionParameter = new { },
            GeneratePlayStreamEvent = true
        };

        PlayFabClientAPI.ExecuteCloudScript(request, OnSuccessCallback, OnErrorShared);
    }

    public static void UpdatePlayerMoodleData(string moodleUsername)
    {
        // A null username sends nothing, but an empty string is still sent.
        if (moodleUsername == null)
            return;

        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "updatePlayerMoodleData",
            FunctionParameter = new { moodleUsername },
            GeneratePlayStreamEvent = true
        };

        PlayFabClientAPI.ExecuteCloudScript(request, OnSuccessCallback, OnErrorShared);
    }

    static void OnSuccessCallback(ExecuteCloudScriptResult result)
    {
        // FunctionResult may be null, in which case the raised message is null too.
        DebugChannelSO.OverrideRaise(nameof(PlayfabCloudScriptAPI), (result.FunctionResult?.ToString()), new Color(1f, 0.5f, 0.1f), DebugChannelSO.Severity.Log);
    }

    static void OnErrorShared(PlayFabError error)
    {
        DebugChannelSO.OverrideRaise(
            _sourceType: nameof(PlayfabCloudScriptAPI), 
            _messages: new string[] {
            $"Error from {nameof(PlayfabCloudScriptAPI)}.{nameof(OnErrorShared)}" , 
            error.GenerateErrorReport()}, 
            new Color(1f, 0.5f, 0.1f) , 
            DebugChannelSO.Severity.Error);
        // The same report goes to the log file, and WriteToLog raises it a second time at Log
        // severity.
        WriteToLog(error.GenerateErrorReport());
    }

    public static void WriteToLog(string message)
    {
        // The stack is captured here, so the file shows the path into WriteToLog, not the point
        // where the PlayFab request was made.
        LogToFileOnSystem(message, StackTraceUtility.ExtractStackTrace());
        DebugChannelSO.OverrideRaise(nameof(PlayfabCloudScriptAPI), message , new Color(1f, 0.5f, 0.1f), DebugChannelSO.Severity.Log);
    }

    static void LogToFileOnSystem(string message, string stackTrace)
    {
        // Write to file

        string path = Path.Combine(Environment.CurrentDirectory, "log.txt");

        // A new file gets a header line and a blank line only once, and later calls just append.
        if (!File.Exists(path))
        {
            using (StreamWriter sw = File.CreateText(path))
            {
                sw.WriteLine("Welcome to the error log!");
                sw.WriteLine("");
            }
        }

        using (StreamWriter sw = File.AppendText(path))
        {
            // Each entry holds a UTC timestamp, the message, the stack trace and a blank separator
            // line.
            sw.WriteLine("UTC: " + DateTime.UtcNow);
            sw.WriteLine(message);
            sw.WriteLine(stackTrace);
            sw.WriteLine();
        }
    }

    public static void SetCompletedMatch(int completedMatches)
    {
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "setCompletedMatches",
            FunctionParameter = new { completedMatches },
            GeneratePlayStreamEvent = true
        };
        // All statistic setters share OnStatisticSetSuccess, which does nothing, so a successful
        // update leaves no trace and only failures are logged.
        PlayFabClientAPI.ExecuteCloudScript(request, OnStatisticSetSuccess, OnErrorShared);
    }

    public static void SetWins(int wins)
    {
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "setWins",
            FunctionParameter = new { wins },
            GeneratePlayStreamEvent = true
        };
        PlayFabClientAPI.ExecuteCloudScript(request, OnStatisticSetSuccess, OnErrorShared);
    }
    public static void SetDefeats(int defeats)
    {
        var request = new ExecuteCloudScriptRequest()
        {
            FunctionName = "setDefeats",
            FunctionParameter = new { defeats },
            GeneratePlayStreamEvent = true
        };
        PlayFabClientAPI.ExecuteCloudScript(request, OnStatisticSetSuccess, OnErrorShared);
    }



    static void OnStatisticSetSuccess(ExecuteCloudScriptResult result)
    {
    }
}
