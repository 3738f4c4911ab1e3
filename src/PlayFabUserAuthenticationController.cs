/*
 * Drives the login, sign-up and referral ("shared by") screens against PlayFab. The Enter key or a
 * UI button calls the Attempt method chosen by formType. Each Attempt method checks the fields,
 * sends an asynchronous PlayFab request and continues in callbacks. A login first tries the typed
 * name as a username and, if that fails, tries it again as an email. Success stores the id, loads
 * account data, stats, leaderboard and test-user status, then opens the menu. The referral check
 * expects a login failure: OnClientApiCallFailure reads otherUserCheck to tell that case from a
 * real error and records sharedBy, which registration later passes to cloud script.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine.Analytics;
using SimpleJSON;
using System.Net.Mail;

public class PlayFabUserAuthenticationController : MonoBehaviour
{

    /// <summary>
    /// Selects which Attempt method the Enter key runs in Update; SwitchBack, SkipToCreateAccount
    /// and DelayCreateAccountFields change it as the panels swap.
    /// </summary>
    public enum FormType { Login, Signup, Shared };
    public FormType formType;

    public GameObject sharedAccountUI;
    public GameObject createAccountUI;
    public GameObject verifyCheckMark;

    /// <summary>
    /// Name last typed into the referral field; it is copied into sharedBy only when the referral
    /// check ends in InvalidUsernameOrPassword.
    /// </summary>
    public string shareAttempt;
    /// <summary>
    /// Set just before the referral login so OnClientApiCallFailure treats that failure as a
    /// referral result; it is cleared after every failure handled there.
    /// </summary>
    private bool otherUserCheck = false;

    /// <summary>
    /// Verified referrer name; empty means no referral, and OnRegisterSuccess looks up the referrer
    /// only when this is non-empty.
    /// </summary>
    public string sharedBy = "";

    public TMP_InputField sharedUserFieldPro;
    public TMP_InputField usernameFieldPro;
    public TMP_InputField emailFieldPro;
    public TMP_InputField moodleUsernameFieldPro;
    public TMP_InputField passwordFieldPro;
    public TMP_InputField confirmpasswordFieldPro;
    [HideInInspector] public TMP_InputField firstNameFieldPro;
    [HideInInspector] public TMP_InputField lastNameFieldPro;

    public MenuNavigationController controller;
    public PlayerStats playerStats;
    public PlayerLeaderboard playerLeaderboard;
    public GameObject alertPopup;

    public TMP_InputField moodleUsernameInput;
    
    /// <summary>
    /// Inclusive password length bounds used by ValidateInput: 6 or 100 characters pass, while 5 or
    /// 101 fail.
    /// </summary>
    private const int minPassLength = 6;
    private const int maxPassLength = 100;

    /// <summary>
    /// Default key/value pairs; SetNewUserDataDefaults writes only the keys a player does not
    /// already have.
    /// </summary>
    Dictionary<string, string> defaultUserData = new Dictionary<string, string>();

    void Start ()
    {
        // Falls back to a MenuNavigationController on the same GameObject when none is assigned in
        // the Inspector.
        if (!controller) controller = GetComponent<MenuNavigationController>();
        if (!emailFieldPro) return;
        // EmailAddress validation only limits which characters can be typed; the address format
        // itself is checked by IsValidEmail at sign-up.
        emailFieldPro.characterValidation = TMP_InputField.CharacterValidation.EmailAddress;
    }

    void Update()
    {
        // GetKeyDown is true only on the frame the key goes down, so holding Enter sends a single
        // request.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            switch (formType)
            {
                case FormType.Login:
                    AttemptLogin();
                    break;
                case FormType.Signup:
                    AttemptCreateAccount();
                    break;
                case FormType.Shared:
                    AttemptVerifySharer();
                    break;
            }
        }
    }

    /// <summary>
    /// Username login; any failure, not only a wrong password, goes to OnFailedLoginUsername, which
    /// tries the same text again as an email.
    /// </summary>
    public void AttemptLogin ()
    {
        if (!usernameFieldPro || !passwordFieldPro) return;
        string username = usernameFieldPro.text;
        string pass = passwordFieldPro.text;
        if (!ValidateInput(username, pass)) return;

        PlayFabClientAPI.LoginWithPlayFab( new LoginWithPlayFabRequest() { Username = username, Password = pass, TitleId = PlayFabSettings.TitleId }, OnLoginSuccesUsername, OnFailedLoginUsername);
    }

    public void AttemptVerifySharer()
    {
        
        // An empty field means the player has no referrer, so the form moves straight to account
        // creation.
        shareAttempt = sharedUserFieldPro.text;
        if(shareAttempt.Length > 0)
        {
            // Logs in as the named referrer with a fixed password that is expected to fail. The
            // success callback only prints, and the outcome is decided in OnClientApiCallFailure:
            // InvalidUsernameOrPassword counts as a verified referrer, while codes such as
            // AccountNotFound show a popup.
            LoginWithPlayFabRequest SharedUserLogin = new LoginWithPlayFabRequest();
            SharedUserLogin.Username = shareAttempt;
            SharedUserLogin.Password = "IhVpPx8eCeQbUzTiWj";
            SharedUserLogin.TitleId = PlayFabSettings.TitleId;
            // Must be set before the request, because the failure callback reads it to route the
            // error.
            otherUserCheck = true;
            PlayFabClientAPI.LoginWithPlayFab(SharedUserLogin, loginResult =>
            {
                print("This should not have worked");
                return;
            }, OnClientApiCallFailure);
        }
        else
        {
            SkipToCreateAccount();
            return;
        }



    }

    /// <summary>
    /// Reached from OnRegisterSuccess through GetAccountInfo on sharedBy, so result holds the
    /// referrer's account, and the referrer's PlayFabId is what goes to cloud script.
    /// </summary>
    void OnSharedUserSuccess(GetAccountInfoResult result)
    {
            PlayfabCloudScriptAPI.AfterRegistration(result.AccountInfo.PlayFabId);
    }

    /// <summary>
    /// Returns to the referral panel; each object is null-checked, so any that is unassigned is
    /// skipped.
    /// </summary>
    public void SwitchBack()
    {
        
        if (verifyCheckMark) verifyCheckMark.SetActive(false);
        if (createAccountUI) createAccountUI.SetActive(false);
        if (sharedAccountUI) sharedAccountUI.SetActive(true);
        formType = FormType.Shared;
       
    }

    /// <summary>
    /// Uses sharedAccountUI and createAccountUI without checks, so both must be assigned.
    /// </summary>
    public void SkipToCreateAccount()
    {
       
    
        sharedAccountUI.SetActive(false);
        createAccountUI.SetActive(true);
        formType = FormType.Signup;
     
    }

    /// <summary>
    /// Runs as a coroutine after a referrer is verified: it shows the check mark, waits 2 seconds
    /// of real time (unaffected by Time.timeScale), then swaps panels. formType changes before the
    /// wait, so Enter pressed during it already tries account creation.
    /// </summary>
    IEnumerator DelayCreateAccountFields()
    {

        verifyCheckMark.SetActive(true);
        formType = FormType.Signup;
        yield return new WaitForSecondsRealtime(2.0f);
        sharedAccountUI.SetActive(false);
        createAccountUI.SetActive(true);
       
       

    }

    //System.Action<LoginResult> callback
    void OnLoginSuccesUsername (LoginResult result)
    {


        // Sets the title display name to the typed username; the callbacks are null, so neither
        // success nor error is reported, and login continues without waiting.
        var updateData = new UpdateUserTitleDisplayNameRequest
        {
            DisplayName = usernameFieldPro.text,
        };
        PlayFabClientAPI.UpdateUserTitleDisplayName(updateData, null, null);
        
            OnLoginSuccess(result);
          


    }


    void RunQueryParamsHandlers()
    {

       
       
       
    }



    //System.Action<LoginResult> callback
    void OnLoginSuccess(LoginResult result)
    {
        
        
      
        // These calls are asynchronous and none waits for another, so the menu opens before any of
        // them answers. The id is stored first, as the test-user check reads it.
        PersistentData.localPlayerData.playFabId = result.PlayFabId;
        RetrieveLocalPlayerInfo();
       
        RunQueryParamsHandlers();
      
        playerStats.GetPlayerStats();
        playerLeaderboard.GetLeaderboardAroundPlayer("Wins");

        DetermineIfTestUser();
       
        if(controller)
            controller.LoginToMenu();


        
    }

    /// <summary>
    /// The answer arrives later in SetupPlayerInfoInClient, or goes to OnClientApiCallFailure on
    /// error.
    /// </summary>
    void RetrieveLocalPlayerInfo()
    {
        //make request to get player info 
        //in this case we pass in info request parameters to request all of the available data for the player
        PlayFabClientAPI.GetPlayerCombinedInfo(
            new GetPlayerCombinedInfoRequest()
            {
                InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
                {
                    GetUserData = true,
                    GetUserAccountInfo = true
                }
            },
            SetupPlayerInfoInClient, //set uppdate the client with the retrieved playfab data in the method
            OnClientApiCallFailure //error handling
        );
    }

    private void SetupPlayerInfoInClient(GetPlayerCombinedInfoResult result)
    {
        // Defaults are checked against the user data from the combined request before the id and
        // username are copied into PersistentData.
        SetNewUserDataDefaults(result.InfoResultPayload.UserData);
        // After a login this rewrites the id already stored in OnLoginSuccess; after a
        // registration, which skips OnLoginSuccess, this is where the id is first stored.
        PersistentData.localPlayerData.playFabId = result.PlayFabId;
        PersistentData.localPlayerData.username = result.InfoResultPayload.AccountInfo.Username;

        //retrieving player data from the cloud for moodle-username
        PlayFabClientAPI.GetUserData(new GetUserDataRequest()
        {
            PlayFabId = result.PlayFabId,
            Keys = null
        }, getUserDataResult =>
        {
            // A missing key is logged and leaves moodleUsernameInput unchanged; a present key
            // fills the field with the stored value.
            if (getUserDataResult.Data == null || !getUserDataResult.Data.ContainsKey("moodleUsername"))
            {
                DebugChannelSO.OverrideRaise(this, "No moodleUsername", new Color(0.71875f, 0.52734375f, 0));
                return;
            }
            else
            {   
                moodleUsernameInput.text = getUserDataResult.Data["moodleUsername"].Value;
            }
        }, error =>
        {
            DebugChannelSO.OverrideRaise(this, new string[] { "Got error retrieving user data:", error.GenerateErrorReport() }, new Color(0.71875f, 0.52734375f, 0), DebugChannelSO.Severity.Error);
        });
    }

    void SetNewUserDataDefaults(Dictionary<string, UserDataRecord> userData)
    {
        // Example: defaults {a:1, b:2} with stored data holding only a give missingDefaults {b:2},
        // so only b is sent and stored values are never overwritten; with nothing missing, no
        // request is made.
        Dictionary<string, string> missingDefaults = new Dictionary<string, string>();
        //Does this player already have data set for any of the available stats
        foreach (var defaultValue in defaultUserData)
        {
            if (!userData.ContainsKey(defaultValue.Key)) { missingDefaults.Add(defaultValue.Key, defaultValue.Value); }
        }
        // if not, then add that data to an updateDataRequest payload, to be sent later this method
        if (missingDefaults.Count > 0)
        {
            // Each missing key is logged before the single update request.
            foreach (var userDatum in missingDefaults)
            {
                DebugChannelSO.OverrideRaise(this, userDatum.Key + ":" + userDatum.Value, new Color(0.71875f, 0.52734375f, 0), DebugChannelSO.Severity.Log);
            }
            //send a request to update the user's data to match any previously absent values
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest()
            {
                Data = missingDefaults,
            }, setDefaultResult =>
            {
                print("success setting new defaults");
            }, OnClientApiCallFailure);
        }

    }

    //System.Action<PlayFabError> errorCallback
    void OnFailedLoginUsername(PlayFabError error)
    {
        // Reads the fields again instead of reusing the values from AttemptLogin, so edits made
        // while the first request was pending are used.
        if (!usernameFieldPro || !passwordFieldPro) return;
        string username = usernameFieldPro.text;
        string pass = passwordFieldPro.text;


        if (!ValidateInput(username, pass)) return;



        // The username field doubles as an email field: an address typed there fails the username
        // login and can succeed here. Errors from this second attempt are the ones shown; the
        // first error is dropped.
        string email = username;
        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest()
        {
            Email = email,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        }, OnLoginSuccess, OnClientApiCallFailure);
    }

    //System.Action<PlayFabError> errorCallback
    void OnClientApiCallFailure(PlayFabError error)
    {
        // Shared failure handler for the requests in this class; each known code maps to one
        // popup, and unknown codes show PlayFab's error report.
        switch (error.Error)
        {
            case PlayFabErrorCode.InvalidEmailOrPassword:
                MakePopup("Invalid Email or Password. Please re-enter your information.");
                break;

            case PlayFabErrorCode.InvalidUsernameOrPassword:
                // During the referral check this error is the expected result, so it marks the
                // referrer as verified instead of showing an error.
                if (otherUserCheck)
                {
                    sharedBy = shareAttempt;
               
                    StartCoroutine(DelayCreateAccountFields());
                }
                else
                {
                    MakePopup("Invalid Username or Password. Please re-enter your information.");
                }

                break;
                
            case PlayFabErrorCode.AccountNotFound:
                MakePopup("Account Not Found");
                break;
            case PlayFabErrorCode.InvalidTitleId:
                MakePopup("Invalid Title ID");
                break;
            case PlayFabErrorCode.RequestViewConstraintParamsNotAllowed:
                MakePopup("Request View Constraint Params Not Allowed");
                break;
            case PlayFabErrorCode.EmailAddressNotAvailable:
                MakePopup("Email Address not available.  Please try a new one.");
                break;
            case PlayFabErrorCode.InvalidEmailAddress:
                MakePopup("Invalid Email Address.  Please re-enter your information.");
                break;
            case PlayFabErrorCode.InvalidPartnerResponse:
                MakePopup("Invalid Partner Response");
                break;
            case PlayFabErrorCode.InvalidPassword:
                MakePopup("Invalid Password.  Please re-enter your information.");
                break;
            case PlayFabErrorCode.InvalidUsername:
                MakePopup("Invalid Username.  Please re-enter your information.");
                break;
            case PlayFabErrorCode.NameNotAvailable:
                MakePopup("Name not available. Please choose another.");
                break;
            case PlayFabErrorCode.ProfaneDisplayName:
                MakePopup("Profane Name. Choose another");
                break;
            case PlayFabErrorCode.UsernameNotAvailable:
                MakePopup("Username not available. Please choose another.");
                break;
            case PlayFabErrorCode.InvalidParams:
                MakePopup("Invalid username or password. Please re-enter your information.");
                break;
            default:
                MakePopup("Something went wrong. Debug information:" + error.GenerateErrorReport());
                break;
        }
        // Cleared on every failure so that a later, unrelated InvalidUsernameOrPassword shows the
        // normal popup.
        otherUserCheck = false;
    }

    /// <summary>
    /// Checks run in this order: required fields, password length and match, username at least 3
    /// characters, at most 20, letters and digits only, then email format if one was typed. The
    /// first failure shows a popup and stops.
    /// </summary>
    public void AttemptCreateAccount ()
    {
        if (!emailFieldPro || !usernameFieldPro || !confirmpasswordFieldPro || !passwordFieldPro ) return;
        string username = usernameFieldPro.text;
        string email = emailFieldPro.text;
        string mUsername = moodleUsernameFieldPro.text;
        string pass = passwordFieldPro.text;
        string passConfirm = confirmpasswordFieldPro.text;

        if (!ValidateInput(username, pass, passConfirm)) return;

        if (username.Length > 20)
        {
           
            MakePopup("Username has a limit of 20 characters");
            return;
        }

        // The pattern matches any single character outside A-Z, a-z and 0-9, so "bob_1" or "bob 1"
        // is rejected while "Bob1" passes.
        if (Regex.IsMatch(username, @"[^A-Za-z0-9]+"))
        {
            MakePopup("Username must contain only letters and numbers");
            return;
        }

        // Email is optional; it is checked and included in the registration only when one was
        // typed.
        if (email.Length > 0)
        {
            if (!ValidateInput(username, pass, passConfirm, email)) return;
            PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest()
            {
                RequireBothUsernameAndEmail = false,
                Username = username,
                DisplayName = username,
                Email = email,
                Password = pass,
                TitleId = PlayFabSettings.TitleId
            }, OnRegisterSuccess, OnClientApiCallFailure);
        } else
        {
            // Without an email the account is registered by username alone, which
            // RequireBothUsernameAndEmail = false allows.
            PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest()
            {
                RequireBothUsernameAndEmail = false,
                Username = username,
                DisplayName = username,
                Password = pass,
                TitleId = PlayFabSettings.TitleId
            }, OnRegisterSuccess, OnClientApiCallFailure);
        }
        
    }

    //System.Action<RegisterPlayFabUserResult> callback
    void OnRegisterSuccess(RegisterPlayFabUserResult result)
    {
        //store moodle username separately after registering

        string mUserName = moodleUsernameFieldPro.text;
        RunQueryParamsHandlers();
        // The moodle name is sent to cloud script and shown in moodleUsernameInput only when one
        // was typed.
        if (mUserName.Length>0)
        {
            PlayfabCloudScriptAPI.UpdatePlayerMoodleData(mUserName);
            moodleUsernameInput.text = mUserName;
        }
      
        // Registration does not pass through OnLoginSuccess, so this call is what fills
        // PersistentData for a new account.
        RetrieveLocalPlayerInfo();
       // With a verified referrer, its account is looked up by username and OnSharedUserSuccess
       // passes its id on.
       if(sharedBy != "")
        {
            PlayFabClientAPI.GetAccountInfo(new GetAccountInfoRequest()
            {
                Username = sharedBy
            }, OnSharedUserSuccess, OnClientApiCallFailure);
        }
       
        // The menu opens right away while the requests above finish in the background.
        if (controller) controller.LoginToMenu();
    }

    /// <summary>
    /// email defaults to "!" as a marker for "no email to check", and a null passConfirm skips the
    /// match check, so login calls pass only two arguments.
    /// </summary>
    bool ValidateInput(string username , string pass, string passConfirm = null, string email = "!")
    {

        // Builds one message naming every empty field: both empty gives "Please enter your
        // username and password", and only an empty username gives "Please enter your username ".
        string message = "Please enter your ";
        bool fieldMissing = false;
        if(username.Length <= 0)
        {
            message += "username ";
            fieldMissing = true;
        }
        if (pass.Length <= 0)
        {
            if(fieldMissing)
            {
                message += "and ";
            }
            message += "password";
            fieldMissing = true;
        }
        if(fieldMissing)
        {
            MakePopup(message);
            return false;
        }
        // Reached only when both fields are filled; "abcde" (5) fails here, while "abcdef" (6)
        // goes on to the match and username checks.
        if (pass.Length < minPassLength || pass.Length > maxPassLength)
        {
            MakePopup("Password needs to be between 6 and 100 characters long");
            return false;
        }
        else if (passConfirm !=null && string.Compare(pass, passConfirm) != 0)
        {
            MakePopup("Passwords do not match");
            return false;
        }
        else if (username.Length < 3)
        {
            MakePopup("Username needs to be at least 3 characters");
            return false;
        }

        else if(email != "!" && !IsValidEmail(email))
        {
            MakePopup("Not a valid email address ");
            return false;
        }
        else
            return true;
    }

    /// <summary>
    /// The MailAddress constructor throws FormatException for a malformed address, which becomes
    /// false here. Only that exception is caught, and AttemptCreateAccount calls this only with a
    /// non-empty email.
    /// </summary>
    public bool IsValidEmail(string emailaddress)
    {
        try
        {
            MailAddress m = new MailAddress(emailaddress);

            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    public void WhatIsThis()
    {

        // Shows the referral explanation in the shared alert popup; alertPopup needs a Popup
        // component.
        alertPopup.SetActive(true);
        alertPopup.GetComponent<Popup>().SetMessageText("Each time a friend creates an account using your username, you and your friend will be entered in for a chance to win cool prizes! If a friend reffered you to our game, enter that username in the space provided.");
    }

    /// <summary>
    /// Every validation and error message goes through here; the popup is activated before its text
    /// is set.
    /// </summary>
    void MakePopup(string text)
    {
        alertPopup.SetActive(true);
        alertPopup.GetComponent<Popup>().SetMessageText(text);
    }

    void DetermineIfTestUser()
    {
        // Reads the "testUsers" title data (a JSON array of PlayFabIds) and reports whether this player is a test user or a live user to analytics.
        var request = new GetTitleDataRequest();
        request.Keys = new List<string> { "testUsers"};
        PlayFabClientAPI.GetTitleData(request, result =>
        {
            // If the title data has no such key, no analytics event is sent.
            if (result.Data.ContainsKey("testUsers"))
            {
    
                JSONNode testUsersObj = SimpleJSON.JSON.Parse(result.Data["testUsers"]);
                bool userFound = false;
                // Compares each array entry with the id stored by OnLoginSuccess; the first match
                // stops the loop and leads to a testUser event, and no match leads to liveUser.
                for (int i = 0; i < testUsersObj.AsArray.Count; i++)
                {
                    if (testUsersObj.AsArray[i] == PersistentData.localPlayerData.playFabId)
                    {
                        userFound = true;
                        break;
                    }
                }

                if (userFound) Analytics.CustomEvent("testUser"); else Analytics.CustomEvent("liveUser");
            }
        }, OnGetTitleDataFailure);
    }

    /// <summary>
    /// Only logs the error, so the player carries on with no testUser or liveUser event.
    /// </summary>
    void OnGetTitleDataFailure(PlayFabError error)
    {
        DebugChannelSO.OverrideRaise(this, new string[] { "Got error getting titleData:", error.GenerateErrorReport() }, new Color(0.71875f, 0.52734375f, 0), DebugChannelSO.Severity.Error);
    }


}
