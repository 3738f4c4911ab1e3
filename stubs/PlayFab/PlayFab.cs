// Stand-in for PlayFab's client SDK (PlayFab), written here: one in-memory title on this machine -- accounts, title
// data, player statistics and the title's cloud-script functions -- that answers each call at once.
// PlayFabStandIn is the host's side: it resets the title, adds players, sets data and reads results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using PlayFab.ClientModels;

namespace PlayFab
{
    public enum PlayFabErrorCode
    {
        AccountNotFound, InvalidTitleId, RequestViewConstraintParamsNotAllowed, EmailAddressNotAvailable,
        InvalidEmailAddress, InvalidPartnerResponse, InvalidPassword, InvalidUsername, NameNotAvailable,
        ProfaneDisplayName, UsernameNotAvailable, InvalidParams, InvalidUsernameOrPassword, InvalidEmailOrPassword,
        NotAuthenticated, CloudScriptNotFound
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;
        internal string Api;

        public string GenerateErrorReport() { return "/Client/" + Api + ": " + ErrorMessage; }
    }

    public static class PlayFabSettings
    {
        public static string TitleId;
    }

    public static class PlayFabStandIn
    {
        internal class Account
        {
            public string PlayFabId, Username, Email, Password, DisplayName, Referrer;
            public readonly Dictionary<string, int> Stats = new Dictionary<string, int>();
            public readonly Dictionary<string, string> Data = new Dictionary<string, string>();
        }

        internal static readonly List<Account> Accounts = new List<Account>();
        internal static readonly Dictionary<string, string> TitleData = new Dictionary<string, string>();
        internal static Account Current;

        /// <summary>Names of the cloud-script functions run, in order.</summary>
        public static List<string> CloudScriptCalls = new List<string>();
        /// <summary>What logError and setCurrentPlayerAsCreatorCorps recorded.</summary>
        public static List<string> LoggedErrors = new List<string>();

        public static string CurrentPlayFabId { get { return Current == null ? null : Current.PlayFabId; } }

        public static void Reset()
        {
            Accounts.Clear();
            TitleData.Clear();
            Current = null;
            PlayFabSettings.TitleId = null;
            CloudScriptCalls.Clear();
            LoggedErrors.Clear();
        }

        public static string AddPlayer(string username, string email, string password, string displayName = null)
        {
            var a = new Account
            {
                PlayFabId = (0x5EED0000L + Accounts.Count + 1).ToString("X16"),
                Username = username, Email = email, Password = password, DisplayName = displayName
            };
            Accounts.Add(a);
            return a.PlayFabId;
        }

        public static void SetTitleData(string key, string value) { TitleData[key] = value; }
        public static void SetStatistic(string playFabId, string name, int value) { ById(playFabId).Stats[name] = value; }

        public static int GetStatistic(string playFabId, string name)
        {
            int v;
            return ById(playFabId).Stats.TryGetValue(name, out v) ? v : 0;
        }

        public static string GetUserData(string playFabId, string key)
        {
            string v;
            return ById(playFabId).Data.TryGetValue(key, out v) ? v : null;
        }

        public static string ReferrerOf(string playFabId) { return ById(playFabId).Referrer; }

        internal static Account ById(string playFabId) { return Accounts.FirstOrDefault(a => a.PlayFabId == playFabId); }

        // Usernames and emails are matched without regard to case.
        internal static Account Find(Func<Account, string> key, string value)
        {
            return string.IsNullOrEmpty(value) ? null
                : Accounts.FirstOrDefault(a => string.Equals(key(a), value, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class PlayFabClientAPI
    {
        class Failure : Exception
        {
            public readonly PlayFabErrorCode Code;
            public Failure(PlayFabErrorCode code, string message) : base(message) { Code = code; }
        }

        static PlayFabStandIn.Account Me { get { return PlayFabStandIn.Current; } }

        /// <summary>
        /// Every call needs the title id; all but login and registration need a signed-in player. The
        /// answer comes at once: the result callback, or the error callback with the failure.
        /// </summary>
        static void Call<T>(string api, bool signedIn, Func<T> work, Action<T> onResult, Action<PlayFabError> onError)
        {
            T result;
            try
            {
                if (string.IsNullOrEmpty(PlayFabSettings.TitleId)) throw new Failure(PlayFabErrorCode.InvalidTitleId, "Invalid title id");
                if (signedIn && Me == null) throw new Failure(PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
                result = work();
            }
            catch (Failure f)
            {
                if (onError != null) onError(new PlayFabError { Error = f.Code, ErrorMessage = f.Message, Api = api });
                return;
            }
            if (onResult != null) onResult(result);
        }

        public static bool IsClientLoggedIn() { return Me != null; }

        static LoginResult SignIn(PlayFabStandIn.Account a)
        {
            PlayFabStandIn.Current = a;
            return new LoginResult { PlayFabId = a.PlayFabId };
        }

        public static void LoginWithPlayFab(LoginWithPlayFabRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("LoginWithPlayFab", false, () =>
            {
                var a = PlayFabStandIn.Find(x => x.Username, request.Username);
                if (a == null) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                if (a.Password != request.Password) throw new Failure(PlayFabErrorCode.InvalidUsernameOrPassword, "Invalid username or password");
                return SignIn(a);
            }, resultCallback, errorCallback);
        }

        public static void LoginWithEmailAddress(LoginWithEmailAddressRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("LoginWithEmailAddress", false, () =>
            {
                var a = PlayFabStandIn.Find(x => x.Email, request.Email);
                if (a == null || a.Password != request.Password) throw new Failure(PlayFabErrorCode.InvalidEmailOrPassword, "Invalid email address or password");
                return SignIn(a);
            }, resultCallback, errorCallback);
        }

        /// <summary>Creates the account and signs the new player in.</summary>
        public static void RegisterPlayFabUser(RegisterPlayFabUserRequest request, Action<RegisterPlayFabUserResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("RegisterPlayFabUser", false, () =>
            {
                // PlayFab also rejects usernames outside 3 to 20 characters and malformed email
                // addresses. This stub checks only the password length and duplicate names and
                // emails.
                if (request.Password == null || request.Password.Length < 6 || request.Password.Length > 100)
                    throw new Failure(PlayFabErrorCode.InvalidParams, "Password must be between 6 and 100 characters");
                if (PlayFabStandIn.Find(x => x.Username, request.Username) != null)
                    throw new Failure(PlayFabErrorCode.UsernameNotAvailable, "Username not available");
                if (PlayFabStandIn.Find(x => x.Email, request.Email) != null)
                    throw new Failure(PlayFabErrorCode.EmailAddressNotAvailable, "Email address not available");
                var a = PlayFabStandIn.ById(PlayFabStandIn.AddPlayer(request.Username, request.Email, request.Password, request.DisplayName));
                SignIn(a);
                return new RegisterPlayFabUserResult { Username = a.Username };
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UpdateUserTitleDisplayName", true, () =>
            {
                // PlayFab enforces length and uniqueness rules on display names. This stub stores
                // any value, including null.
                Me.DisplayName = request.DisplayName;
                return new UpdateUserTitleDisplayNameResult();
            }, resultCallback, errorCallback);
        }

        static UserAccountInfo Info(PlayFabStandIn.Account a) { return new UserAccountInfo { PlayFabId = a.PlayFabId, Username = a.Username }; }

        static Dictionary<string, UserDataRecord> Records(PlayFabStandIn.Account a, List<string> keys)
        {
            return a.Data.Where(d => keys == null || keys.Contains(d.Key)).ToDictionary(d => d.Key, d => new UserDataRecord { Value = d.Value });
        }

        /// <summary>The account with that username, or the signed-in player's when none is named.</summary>
        public static void GetAccountInfo(GetAccountInfoRequest request, Action<GetAccountInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetAccountInfo", true, () =>
            {
                var a = request.Username == null ? Me : PlayFabStandIn.Find(x => x.Username, request.Username);
                if (a == null) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                return new GetAccountInfoResult { AccountInfo = Info(a) };
            }, resultCallback, errorCallback);
        }

        /// <summary>The signed-in player's id, with user data and account info where asked for.</summary>
        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetPlayerCombinedInfo", true, () =>
            {
                var p = request.InfoRequestParameters ?? new GetPlayerCombinedInfoRequestParams();
                return new GetPlayerCombinedInfoResult
                {
                    PlayFabId = Me.PlayFabId,
                    InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                    {
                        UserData = p.GetUserData ? Records(Me, null) : null,
                        AccountInfo = p.GetUserAccountInfo ? Info(Me) : null
                    }
                };
            }, resultCallback, errorCallback);
        }

        /// <summary>A player's user data (the signed-in player's when no id is given), all keys when none are named.</summary>
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetUserData", true, () =>
            {
                var a = request.PlayFabId == null ? Me : PlayFabStandIn.ById(request.PlayFabId);
                if (a == null) throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                return new GetUserDataResult { Data = Records(a, request.Keys) };
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("UpdateUserData", true, () =>
            {
                foreach (var d in request.Data) Me.Data[d.Key] = d.Value;
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetTitleData", true, () => new GetTitleDataResult
            {
                Data = PlayFabStandIn.TitleData.Where(d => request.Keys == null || request.Keys.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value)
            }, resultCallback, errorCallback);
        }

        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetPlayerStatistics", true, () => new GetPlayerStatisticsResult
            {
                Statistics = Me.Stats.Select(s => new StatisticValue { StatisticName = s.Key, Value = s.Value }).ToList()
            }, resultCallback, errorCallback);
        }

        /// <summary>
        /// The players holding the statistic (and the signed-in player, at 0 without it), highest value
        /// first with earlier accounts first on ties; MaxResultsCount of them (10 by default) with the
        /// signed-in player in the middle where the board allows. Positions count from 0.
        /// </summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("GetLeaderboardAroundPlayer", true, () =>
            {
                string name = request.StatisticName;
                var show = request.ProfileConstraints ?? new PlayerProfileViewConstraints();
                var board = PlayFabStandIn.Accounts.Where(a => a == Me || a.Stats.ContainsKey(name))
                    .OrderByDescending(a => PlayFabStandIn.GetStatistic(a.PlayFabId, name)).ToList();
                int max = request.MaxResultsCount ?? 10;
                int start = Math.Max(0, Math.Min(board.IndexOf(Me) - max / 2, board.Count - max));
                return new GetLeaderboardAroundPlayerResult
                {
                    Leaderboard = board.Skip(start).Take(max).Select((a, i) => new PlayerLeaderboardEntry
                    {
                        Position = start + i,
                        StatValue = PlayFabStandIn.GetStatistic(a.PlayFabId, name),
                        PlayFabId = a.PlayFabId,
                        DisplayName = a.DisplayName,
                        Profile = new PlayerProfileModel
                        {
                            DisplayName = show.ShowDisplayName ? a.DisplayName : null,
                            Statistics = show.ShowStatistics ? a.Stats.Select(s => new StatisticModel { Name = s.Key, Value = s.Value }).ToList() : null
                        }
                    }).ToList()
                };
            }, resultCallback, errorCallback);
        }

        /// <summary>
        /// Runs one of the title's cloud-script functions for the signed-in player, with the
        /// FunctionParameter's members as its arguments (sent as JSON, as the real call does).
        /// </summary>
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
        {
            Call("ExecuteCloudScript", true, () =>
            {
                JsonElement args = JsonSerializer.SerializeToElement(request.FunctionParameter ?? new object());
                Func<string, JsonElement> arg = n =>
                {
                    JsonElement v;
                    if (args.ValueKind != JsonValueKind.Object || !args.TryGetProperty(n, out v))
                        throw new Failure(PlayFabErrorCode.InvalidParams, request.FunctionName + ": missing argument " + n);
                    return v;
                };
                // The results and their "Yearly " twins add up the values a match sends.
                Func<string, string, string> add = (stat, n) =>
                {
                    int by = arg(n).GetInt32();
                    foreach (var s in new[] { stat, "Yearly " + stat })
                        Me.Stats[s] = PlayFabStandIn.GetStatistic(Me.PlayFabId, s) + by;
                    return stat + ": " + Me.Stats[stat];
                };
                string result;
                // PlayFab runs the title's uploaded CloudScript. This stub knows only these fixed
                // names, and each one is reduced to a direct change of the in-memory account.
                switch (request.FunctionName)
                {
                    case "setWins": result = add("Wins", "wins"); break;
                    case "setDefeats": result = add("Defeats", "defeats"); break;
                    case "setCompletedMatches": result = add("Completed Matches", "completedMatches"); break;
                    case "updatePlayerMoodleData":
                        result = Me.Data["moodleUsername"] = arg("moodleUsername").GetString();
                        break;
                    case "afterRegistration":
                        result = "referred by " + (Me.Referrer = arg("referredBy").GetString());
                        break;
                    case "logError":
                        PlayFabStandIn.LoggedErrors.Add(result = arg("message").GetString());
                        break;
                    case "setCurrentPlayerAsCreatorCorps":
                        PlayFabStandIn.LoggedErrors.Add(result = "creator corps: " + Me.PlayFabId);
                        break;
                    default:
                        throw new Failure(PlayFabErrorCode.CloudScriptNotFound, "No cloud-script function named " + request.FunctionName);
                }
                PlayFabStandIn.CloudScriptCalls.Add(request.FunctionName);
                return new ExecuteCloudScriptResult { FunctionResult = result };
            }, resultCallback, errorCallback);
        }
    }
}
