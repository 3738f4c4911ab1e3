// Stand-in for PlayFab's client models (PlayFab.ClientModels), written here: the requests and results the game's
// PlayFab calls send and read, with only the members the game uses.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public class LoginWithPlayFabRequest { public string Username; public string Password; public string TitleId; }
    public class LoginWithEmailAddressRequest { public string Email; public string Password; public string TitleId; }
    /// <summary>
    /// PlayFab's LoginResult also carries a session ticket and more. This stub keeps only the
    /// PlayFab id.
    /// </summary>
    public class LoginResult { public string PlayFabId; }

    public class RegisterPlayFabUserRequest
    {
        public bool? RequireBothUsernameAndEmail;
        public string Username;
        public string DisplayName;
        public string Email;
        public string Password;
        public string TitleId;
    }
    public class RegisterPlayFabUserResult { public string Username; }

    public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult { }

    public class UserAccountInfo { public string PlayFabId; public string Username; }
    public class GetAccountInfoRequest { public string Username; }
    public class GetAccountInfoResult { public UserAccountInfo AccountInfo; }

    public class GetPlayerCombinedInfoRequestParams { public bool GetUserData; public bool GetUserAccountInfo; }
    public class GetPlayerCombinedInfoRequest { public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, UserDataRecord> UserData;
        public UserAccountInfo AccountInfo;
    }
    public class GetPlayerCombinedInfoResult { public string PlayFabId; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }

    public class UserDataRecord { public string Value; }
    public class GetUserDataRequest { public string PlayFabId; public List<string> Keys; }
    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }
    public class UpdateUserDataRequest { public Dictionary<string, string> Data; }
    public class UpdateUserDataResult { }

    public class GetTitleDataRequest { public List<string> Keys; }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }

    public class StatisticValue { public string StatisticName; public int Value; }
    public class GetPlayerStatisticsRequest { }
    public class GetPlayerStatisticsResult { public List<StatisticValue> Statistics; }

    public class PlayerProfileViewConstraints { public bool ShowDisplayName; public bool ShowStatistics; }
    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
        public PlayerProfileViewConstraints ProfileConstraints;
    }
    public class StatisticModel { public string Name; public int Value; }
    public class PlayerProfileModel { public string DisplayName; public List<StatisticModel> Statistics; }
    public class PlayerLeaderboardEntry
    {
        public int Position;
        public int StatValue;
        public string PlayFabId;
        public string DisplayName;
        public PlayerProfileModel Profile;
    }
    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }

    public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent; }
    public class ExecuteCloudScriptResult { public object FunctionResult; }
}
