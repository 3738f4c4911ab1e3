/*
 * Handles email-and-password login and registration against PlayFab for a form built from
 * UnityEngine.UI InputFields. Each Attempt method checks the fields with ValidateInput, sends one
 * asynchronous request and, on success, opens the menu through the controller. Failures go to
 * OnClientApiCallFailure, which mostly prints the error code. Only a wrong email or password shows
 * a popup, and email or password errors tint the matching field red.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;

public class PlayfabLogin : MonoBehaviour
{
    public InputField emailField;
    public InputField passwordField;
    public InputField passwordConfirmField;
    public MenuNavigationController controller;
    public GameObject alertPopup;

    private const int minPassLength = 6;
    private const int maxPassLength = 100;
    /// <summary>
    /// Case-insensitive pattern anchored at both ends, so the whole field must match; ValidateInput
    /// applies it to login and registration alike.
    /// </summary>
    private Regex mailValidator = new Regex (@"^((([a-z]|\d|[!#\$%&'\*\+\-\/=\?\^_`{\|}~]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])+(\.([a-z]|\d|[!#\$%&'\*\+\-\/=\?\^_`{\|}~]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])+)*)|
        ((\x22)((((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(([\x01-\x08\x0b\x0c\x0e-\x1f\x7f]|\x21|[\x23-\x5b]|[\x5d-\x7e]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(\\([\x01-\x09\x0b\x0c\x0d-\x7f]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF]))))*
        (((\x20|\x09)*(\x0d\x0a))?(\x20|\x09)+)?(\x22)))@((([a-z]|\d|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(([a-z]|\d|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])([a-z]|\d|-|\.|_|~|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])*([a-z]|\d|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])))\.)+(([a-z]|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])|(([a-z]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])([a-z]|\d|-|\.|_|~|[\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])*([a-z]|
        [\u00A0-\uD7FF\uF900-\uFDCF\uFDF0-\uFFEF])))\.?$", RegexOptions.IgnoreCase);



    void Start()
    {
        // Falls back to a MenuNavigationController on the same GameObject when none is assigned.
        if (!controller) controller = GetComponent<MenuNavigationController>();
        if (!emailField) return;
        // Restricts the characters that can be typed; the full format check is the regex in
        // ValidateInput.
        emailField.characterValidation = InputField.CharacterValidation.EmailAddress;
    }

    /// <summary>
    /// Logs in by email only; on success the menu opens, and on failure OnClientApiCallFailure
    /// reports the code.
    /// </summary>
    public void AttemptLogin ()
    {
        if (!emailField || !passwordField) return;
        string email = emailField.text;
        string pass = passwordField.text;
        if (!ValidateInput(email, pass)) return;

        PlayFabClientAPI.LoginWithEmailAddress(new LoginWithEmailAddressRequest()
        {
            Email = email,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        }, OnLoginSuccess, OnClientApiCallFailure);
    }

    //System.Action<LoginResult> callback
    private void OnLoginSuccess (LoginResult result)
    {
        print("You made your API call!");
        if (controller) controller.LoginToMenu();
    }

    //System.Action<PlayFabError> errorCallback
    private void OnClientApiCallFailure (PlayFabError error)
    {
        // Most codes are only printed to the console, and InvalidEmailOrPassword is the only one
        // shown to the player in a popup. Unknown codes log PlayFab's error report.
        switch (error.Error)   
        {
            case PlayFabErrorCode.InvalidEmailOrPassword:
                print("Invalid Email or Password");
                MakePopup("Invalid Email or Password");
                break;
            case PlayFabErrorCode.AccountNotFound:
                print("Account Not Found");
                break;
            case PlayFabErrorCode.InvalidTitleId:
                print("Invalid Title ID");
                break;
            case PlayFabErrorCode.RequestViewConstraintParamsNotAllowed:
                print("Request View Constraint Params Not Allowed");
                break;
            case PlayFabErrorCode.EmailAddressNotAvailable:
                print("Email Address not available");
                // ColorBlock is a struct, so it is copied, changed and assigned back. The red
                // normal colour stays, as nothing in this class resets it.
                ColorBlock colorBlock = emailField.colors;
                colorBlock.normalColor = Color.red;
                emailField.colors = colorBlock;
                break;
            case PlayFabErrorCode.InvalidEmailAddress:
                print("Invalid Email Address");
                colorBlock = emailField.colors;
                colorBlock.normalColor = Color.red;
                emailField.colors = colorBlock;
                break;
            case PlayFabErrorCode.InvalidPartnerResponse:
                print("Invalid Partner Response");
                break;
            case PlayFabErrorCode.InvalidPassword:
                print("Invalid Password");
                colorBlock = passwordField.colors;
                colorBlock.normalColor = Color.red;
                passwordField.colors = colorBlock;
                break;
            case PlayFabErrorCode.InvalidUsername:
                print("Invalid Username");
                break;
            case PlayFabErrorCode.NameNotAvailable:
                print("Name not available");
                break;
            case PlayFabErrorCode.ProfaneDisplayName:
                print("Profane Name");
                break;
            case PlayFabErrorCode.UsernameNotAvailable:
                print("Username not available");
                break;
            default:
                Debug.LogWarning("Something went wrong with your API call.");
                Debug.LogError("Here's some debug information:");
                Debug.LogError(error.GenerateErrorReport());
            break;
        }
    }

    /// <summary>
    /// Registers with email and password only; RequireBothUsernameAndEmail = false allows an
    /// account without a username.
    /// </summary>
    public void AttemptCreateAccount ()
    {
        if (!emailField || !passwordConfirmField || !passwordField) return;
        string email = emailField.text;
        string pass = passwordField.text;
        string passConfirm = passwordConfirmField.text;

        if (!ValidateInput(email,pass,passConfirm)) return;

        PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest()
        {
            RequireBothUsernameAndEmail = false,
            Email = email,
            Password = pass,
            TitleId = PlayFabSettings.TitleId
        }, OnRegisterSuccess, OnClientApiCallFailure);
    }

    //System.Action<RegisterPlayFabUserResult> callback
    void OnRegisterSuccess (RegisterPlayFabUserResult result)
    {
        print("You your API call!");
        print("You also registered a new user: " + result.Username);
        if (controller) controller.LoginToMenu();
    }

    /// <summary>
    /// Checks run in this order: confirm match (skipped when passConfirm is null, as in login),
    /// password length 6 to 100 inclusive, then the email regex. Failures are only printed, so the
    /// player sees no message.
    /// </summary>
    bool ValidateInput(string email, string pass, string passConfirm = null)
    {
        if (passConfirm != null && string.Compare(pass, passConfirm) != 0)
        {
            print("Passwords do not match");
            return false;
        }
        else if (pass.Length < minPassLength || pass.Length > maxPassLength)
        {
            print("Password needs to be between 6 and 100 characters long");
            return false;
        }
        else if (!mailValidator.IsMatch(email))
        {
            print("Invalid Email address");
            return false;
        }
        else
            return true;
    }

    /// <summary>
    /// Needs alertPopup to carry a Popup component; the popup is activated before its text is set.
    /// </summary>
    void MakePopup(string text)
    {
        alertPopup.SetActive(true);
        alertPopup.GetComponent<Popup>().SetMessageText(text);
    }
}
