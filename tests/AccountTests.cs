using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Sign-up, referral, login, the legacy form, the version check, statistics, leaderboard,
// weekend tournament and cloud script, through the login scene's own components on the PlayFab stand-in.
public class AccountTests : World
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each one starts with title id "5EED" and an
    /// empty PlayerData; tests that need no title id overwrite it afterwards.
    /// </summary>
    public AccountTests()
    {
        PlayFabSettings.TitleId = "5EED";
        PersistentData.localPlayerData = new PersistentData.PlayerData();
    }

    /// <summary>
    /// Creates the component on a new GameObject and, when text is given, sets its public "text"
    /// property by reflection, so one helper serves TMP_InputField, TextMeshProUGUI and InputField;
    /// for a T without a "text" property GetProperty returns null and the call throws.
    /// </summary>
    static T Ui<T>(string name, string text = null) where T : Component
    {
        var c = Make(name, typeof(T)).GetComponent<T>();
        if (text != null) typeof(T).GetProperty("text").SetValue(c, text);
        return c;
    }

    /// <summary>
    /// GetField with NonPublic and Instance looks only at the object's own class, so a private
    /// field declared in a base class is not found and the SetValue call throws.
    /// </summary>
    static void SetPrivate(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
    }

    // The login scene: canvases, the alert popup, the form controller with its menu controller, stats and board.
    class LoginScene
    {
        /// <summary>
        /// shared is the referral panel, create the account-creation panel and check the mark shown
        /// once a referrer is verified.
        /// </summary>
        public GameObject login, menu, popup, shared, create, check;
        public TextMeshProUGUI popupText;
        public PlayFabUserAuthenticationController auth;
        public PlayerStats stats;
        public PlayerLeaderboard board;
        /// <summary>
        /// Null whenever the popup is hidden, so a null expectation in an assertion means that no
        /// alert was shown.
        /// </summary>
        public string PopupText { get { return popup.activeSelf ? popupText.text : null; } }
    }

    /// <summary>
    /// The three texts are where the stats component writes its numbers; tests read them back as
    /// strings.
    /// </summary>
    static PlayerStats MakeStats()
    {
        var s = Make("Stats", typeof(PlayerStats)).GetComponent<PlayerStats>();
        s.playerWins = Ui<TextMeshProUGUI>("Wins");
        s.playerCompletedMatches = Ui<TextMeshProUGUI>("Matches");
        s.playerDefeats = Ui<TextMeshProUGUI>("Defeats");
        return s;
    }

    /// <summary>
    /// The three lists receive newline-ended columns (for example "1\n2\n"), and the two button
    /// images take the active or inactive color that the switching tests compare as green and grey.
    /// </summary>
    static PlayerLeaderboard MakeBoard()
    {
        var b = Make("Leaderboard", typeof(PlayerLeaderboard)).GetComponent<PlayerLeaderboard>();
        b.rankList = Ui<TextMeshProUGUI>("Ranks");
        b.playerList = Ui<TextMeshProUGUI>("Players");
        b.statList = Ui<TextMeshProUGUI>("Stats");
        b.statName = Ui<TextMeshProUGUI>("Stat Name");
        b.allTimeButtonImage = Ui<Image>("All Time");
        b.yearlyButtonImage = Ui<Image>("Yearly");
        b.activeLeaderboardColor = Color.green;
        b.inactiveLeaderboardColor = Color.grey;
        return b;
    }

    /// <summary>
    /// The popup starts inactive, so PopupText stays null until something opens it; the message
    /// text is handed out for the scene to read.
    /// </summary>
    static GameObject MakePopup(out TextMeshProUGUI text)
    {
        var popup = Make("Alert Popup", typeof(Popup));
        popup.GetComponent<Popup>().messageMesh = text = Ui<TextMeshProUGUI>("Message");
        popup.SetActive(false);
        return popup;
    }

    /// <summary>
    /// Menu, create panel and check mark start hidden while the login canvas and referral panel are
    /// shown; the navigation and auth controllers share one GameObject.
    /// </summary>
    static LoginScene BuildLogin()
    {
        var s = new LoginScene { login = Make("Login Canvas"), menu = Make("Menu Canvas"), shared = Make("Shared UI"), create = Make("Create UI"), check = Make("Check Mark") };
        s.menu.SetActive(false);
        s.create.SetActive(false);
        s.check.SetActive(false);
        s.popup = MakePopup(out s.popupText);
        var go = Make("Login", typeof(MenuNavigationController), typeof(PlayFabUserAuthenticationController));
        var nav = go.GetComponent<MenuNavigationController>();
        nav.loginCanvas = s.login;
        nav.menuCanvas = s.menu;
        var a = s.auth = go.GetComponent<PlayFabUserAuthenticationController>();
        a.sharedAccountUI = s.shared;
        a.createAccountUI = s.create;
        a.verifyCheckMark = s.check;
        a.alertPopup = s.popup;
        a.sharedUserFieldPro = Ui<TMP_InputField>("Shared By");
        a.usernameFieldPro = Ui<TMP_InputField>("Username");
        a.emailFieldPro = Ui<TMP_InputField>("Email");
        a.moodleUsernameFieldPro = Ui<TMP_InputField>("Moodle Username");
        a.passwordFieldPro = Ui<TMP_InputField>("Password");
        a.confirmpasswordFieldPro = Ui<TMP_InputField>("Confirm Password");
        a.moodleUsernameInput = Ui<TMP_InputField>("Moodle Username Shown");
        a.playerStats = s.stats = MakeStats();
        a.playerLeaderboard = s.board = MakeBoard();
        // One frame is run before the scene is returned, so every test begins after the
        // components' first frame.
        Frames(1);
        return s;
    }

    /// <summary>
    /// The confirmation defaults to the password, so only the mismatch rows have to pass one; email
    /// and Moodle name default to empty.
    /// </summary>
    static void Fill(LoginScene s, string user, string pass, string confirm = null, string email = "", string moodle = "")
    {
        s.auth.usernameFieldPro.text = user;
        s.auth.passwordFieldPro.text = pass;
        s.auth.confirmpasswordFieldPro.text = confirm ?? pass;
        s.auth.emailFieldPro.text = email;
        s.auth.moodleUsernameFieldPro.text = moodle;
    }

    /// <summary>
    /// The key is held for one frame and released for the next, so the controller reads Return in
    /// its frame update and acts on its current formType; without the release the key would stay
    /// down in later frames.
    /// </summary>
    static void PressReturn()
    {
        EngineHost.HoldKey(KeyCode.Return);
        Frames(1);
        EngineHost.ReleaseKey(KeyCode.Return);
        Frames(1);
    }

    /// <summary>
    /// With sharedBy set and the form in Signup, Return creates the account; merlin is added with a
    /// Moodle name as well, so the new id must differ from his and the referral must point back to
    /// him.
    /// </summary>
    [Fact]
    public void SignUp_registers_stores_moodle_name_credits_referrer_and_opens_menu()
    {
        string merlin = PlayFabStandIn.AddPlayer("merlin", "merlin@example.org", "wizard1", "merlin");
        var s = BuildLogin();
        s.auth.sharedBy = "merlin";
        s.auth.formType = PlayFabUserAuthenticationController.FormType.Signup;
        Fill(s, "Kim42", "secret1", email: "kim@example.org", moodle: "kim.m");

        PressReturn();

        string kim = PlayFabStandIn.CurrentPlayFabId;
        Assert.NotNull(kim);
        Assert.NotEqual(merlin, kim);
        Assert.Equal("kim.m", PlayFabStandIn.GetUserData(kim, "moodleUsername"));
        Assert.Equal("kim.m", s.auth.moodleUsernameInput.text);
        Assert.Equal(merlin, PlayFabStandIn.ReferrerOf(kim));
        // Both cloud scripts must run, in this order.
        Assert.Equal(new[] { "updatePlayerMoodleData", "afterRegistration" }, PlayFabStandIn.CloudScriptCalls);
        Assert.Equal("Kim42", PersistentData.localPlayerData.username);
        Assert.Equal(kim, PersistentData.localPlayerData.playFabId);
        Assert.False(s.login.activeSelf);
        Assert.True(s.menu.activeSelf);
        Assert.Null(s.PopupText);
    }

    /// <summary>
    /// merlin exists, so the rows with his username or email collide; "Ki" is 2 characters, one
    /// under the minimum of 3, the 21-letter name is one over the limit of 20, and "short" is 5
    /// characters, under 6; the last row clears the title id.
    /// </summary>
    [Theory]
    [InlineData("", "", null, "", "Please enter your username and password", "5EED")]
    [InlineData("Kim42", "", null, "", "Please enter your password", "5EED")]
    [InlineData("Kim42", "short", null, "", "Password needs to be between 6 and 100 characters long", "5EED")]
    [InlineData("Kim42", "secret1", "secret2", "", "Passwords do not match", "5EED")]
    [InlineData("Ki", "secret1", null, "", "Username needs to be at least 3 characters", "5EED")]
    [InlineData("ABCDEFGHIJKLMNOPQRSTU", "secret1", null, "", "Username has a limit of 20 characters", "5EED")]
    [InlineData("Kim_42", "secret1", null, "", "Username must contain only letters and numbers", "5EED")]
    [InlineData("Kim42", "secret1", null, "kim at example", "Not a valid email address ", "5EED")]
    [InlineData("merlin", "secret1", null, "", "Username not available. Please choose another.", "5EED")]
    [InlineData("Kim42", "secret1", null, "merlin@example.org", "Email Address not available.  Please try a new one.", "5EED")]
    [InlineData("Kim42", "secret1", null, "", "Invalid Title ID", null)]
    public void SignUp_refusals_show_their_popup_and_register_nobody(string user, string pass, string confirm, string email, string popup, string titleId)
    {
        PlayFabStandIn.AddPlayer("merlin", "merlin@example.org", "wizard1");
        PlayFabSettings.TitleId = titleId;
        var s = BuildLogin();
        Fill(s, user, pass, confirm, email);

        // Called directly, bypassing the Return-key path.
        s.auth.AttemptCreateAccount();

        // Compared exactly, including the trailing space and the double space in two of the
        // messages.
        Assert.Equal(popup, s.PopupText);
        Assert.Null(PlayFabStandIn.CurrentPlayFabId);
        Assert.False(s.menu.activeSelf);
    }

    /// <summary>
    /// Return on the Shared form verifies the referrer: sharedBy, the check mark and the Signup
    /// form type are all set at once, while the create panel opens only after the wait.
    /// </summary>
    [Fact]
    public void Referral_known_name_becomes_sharedBy_and_opens_signup_after_two_seconds()
    {
        PlayFabStandIn.AddPlayer("merlin", "merlin@example.org", "wizard1");
        var s = BuildLogin();
        s.auth.formType = PlayFabUserAuthenticationController.FormType.Shared;
        s.auth.sharedUserFieldPro.text = "merlin";

        PressReturn();

        Assert.Equal("merlin", s.auth.sharedBy);
        Assert.True(s.check.activeSelf);
        Assert.Equal(PlayFabUserAuthenticationController.FormType.Signup, s.auth.formType);
        Assert.False(s.create.activeSelf);
        // The time scale is zeroed, yet the create panel is expected after 2.1 seconds, so the
        // two-second wait must not depend on scaled game time.
        Time.timeScale = 0f;
        EngineHost.RunSeconds(2.1f);
        Assert.True(s.create.activeSelf);
        Assert.False(s.shared.activeSelf);
        Assert.Null(s.PopupText);

        // Undoes the referral: the mark is hidden, the referral panel returns and the form goes
        // back to Shared.
        s.auth.SwitchBack();
        Assert.False(s.check.activeSelf);
        Assert.True(s.shared.activeSelf);
        Assert.Equal(PlayFabUserAuthenticationController.FormType.Shared, s.auth.formType);
    }

    /// <summary>
    /// An unknown name keeps the player on the referral panel with a popup, and an empty one opens
    /// sign-up with no popup; in both cases sharedBy keeps its empty value.
    /// </summary>
    [Theory]
    [InlineData("nobody", "Account Not Found", false)]
    [InlineData("", null, true)]
    public void Referral_unknown_name_pops_up_and_empty_goes_straight_to_signup(string typed, string popup, bool signup)
    {
        var s = BuildLogin();
        s.auth.formType = PlayFabUserAuthenticationController.FormType.Shared;
        s.auth.sharedUserFieldPro.text = typed;

        s.auth.AttemptVerifySharer();

        Assert.Equal(popup, s.PopupText);
        Assert.Equal(signup, s.create.activeSelf);
        Assert.Equal("", s.auth.sharedBy);
    }

    [Fact]
    public void WhatIsThis_explains_the_referral()
    {
        var s = BuildLogin();
        s.auth.WhatIsThis();
        Assert.StartsWith("Each time a friend creates an account using your username", s.PopupText);
    }

    /// <summary>
    /// kim is added without a display name, so the "kim" in the board's player column must come
    /// from the login; Ann's 9 wins rank her first and kim's 3 wins second.
    /// </summary>
    [Fact]
    public void Login_sets_display_name_fills_data_loads_stats_and_board_reports_test_user_and_opens_menu()
    {
        string kim = PlayFabStandIn.AddPlayer("kim", "kim@example.org", "secret1");
        PlayFabStandIn.SetStatistic(kim, "Wins", 3);
        PlayFabStandIn.SetStatistic(kim, "Defeats", 7);
        PlayFabStandIn.SetStatistic(kim, "Completed Matches", 5);
        PlayFabStandIn.SetStatistic(PlayFabStandIn.AddPlayer("ann", null, "secret1", "Ann"), "Wins", 9);
        // testUsers lists kim's id, so exactly one analytics event, "testUser", is expected.
        PlayFabStandIn.SetTitleData("testUsers", "[\"0000\", \"" + kim + "\"]");
        var s = BuildLogin();
        Fill(s, "kim", "secret1");

        PressReturn();

        Assert.Equal(kim, PersistentData.localPlayerData.playFabId);
        Assert.Equal("kim", PersistentData.localPlayerData.username);
        // Read in the order wins, completed matches, defeats, which is 3, 5 and 7.
        Assert.Equal(new[] { "3", "5", "7" }, new[] { s.stats.playerWins.text, s.stats.playerCompletedMatches.text, s.stats.playerDefeats.text });
        Assert.Equal("1\n2\n", s.board.rankList.text);
        Assert.Equal("Ann\nkim\n", s.board.playerList.text);
        Assert.Equal("9\n3\n", s.board.statList.text);
        Assert.Equal("testUser", EngineHost.AnalyticsEvents.Single().Key);
        Assert.True(s.menu.activeSelf);
        Assert.False(s.login.activeSelf);
    }

    /// <summary>
    /// The first row types an email into the username field and still logs in; with an empty
    /// testUsers list it reports "liveUser". Failed rows show a popup, leave the menu hidden and
    /// send no analytics event.
    /// </summary>
    [Theory]
    [InlineData("kim@example.org", "secret1", null, "liveUser")]
    [InlineData("kim", "wrong12", "Invalid Email or Password. Please re-enter your information.", null)]
    [InlineData("kim", "short", "Password needs to be between 6 and 100 characters long", null)]
    public void Login_falls_back_to_email_and_refuses_wrong_entries(string typed, string pass, string popup, string analytics)
    {
        PlayFabStandIn.AddPlayer("kim", "kim@example.org", "secret1");
        PlayFabStandIn.SetTitleData("testUsers", "[]");
        var s = BuildLogin();
        Fill(s, typed, pass);

        s.auth.AttemptLogin();

        Assert.Equal(popup, s.PopupText);
        Assert.Equal(popup == null, s.menu.activeSelf);
        // SingleOrDefault gives null when no event was sent and throws if more than one was.
        Assert.Equal(analytics, EngineHost.AnalyticsEvents.Select(e => e.Key).SingleOrDefault());
    }

    // The legacy email form: fields, popup and menu controller.
    class LegacyScene
    {
        public PlayfabLogin form;
        public GameObject menu, popup;
        public TextMeshProUGUI popupText;
    }

    /// <summary>
    /// This form uses UnityEngine.UI InputField, filled through Ui by reflection; its login canvas
    /// is made in place and not kept.
    /// </summary>
    static LegacyScene BuildLegacy(string email, string pass, string confirm)
    {
        var s = new LegacyScene { menu = Make("Menu Canvas") };
        s.menu.SetActive(false);
        s.popup = MakePopup(out s.popupText);
        var go = Make("Legacy Login", typeof(MenuNavigationController), typeof(PlayfabLogin));
        go.GetComponent<MenuNavigationController>().loginCanvas = Make("Login Canvas");
        go.GetComponent<MenuNavigationController>().menuCanvas = s.menu;
        s.form = go.GetComponent<PlayfabLogin>();
        s.form.emailField = Ui<InputField>("Email", email);
        s.form.passwordField = Ui<InputField>("Password", pass);
        s.form.passwordConfirmField = Ui<InputField>("Confirm", confirm);
        s.form.alertPopup = s.popup;
        Frames(1);
        return s;
    }

    /// <summary>
    /// The second and third builds each make a new scene with a new menu, so every assertion looks
    /// at that build's own menu; the third registers a different, mixed-case email.
    /// </summary>
    [Fact]
    public void Legacy_form_registers_by_email_then_logs_in()
    {
        var s = BuildLegacy("kim@example.org", "secret1", "secret1");
        s.form.AttemptCreateAccount();
        Assert.True(s.menu.activeSelf);
        Assert.NotNull(PlayFabStandIn.CurrentPlayFabId);

        s = BuildLegacy("kim@example.org", "secret1", "");
        s.form.AttemptLogin();
        Assert.True(s.menu.activeSelf);
        Assert.False(s.popup.activeSelf);

        s = BuildLegacy("Ann@Example.org", "secret1", "secret1");
        s.form.AttemptCreateAccount();
        Assert.True(s.menu.activeSelf);
    }

    /// <summary>
    /// The player added here has no username, only kim's email. The printed reason must appear
    /// among the logged messages, only the wrong-login row opens a popup, and only the
    /// duplicate-email row turns the email field red; an empty confirmation counts as a mismatch.
    /// </summary>
    [Theory]
    [InlineData("login", "kim@example.org", "wrong12", "", "Invalid Email or Password", "Invalid Email or Password")]
    [InlineData("create", "kim@example.org", "secret1", "secret1", null, "Email Address not available")]
    [InlineData("create", "new@example.org", "secret1", "secret2", null, "Passwords do not match")]
    [InlineData("create", "new@example.org", "secret1", "", null, "Passwords do not match")]
    [InlineData("create", "new@example.org", "short", "short", null, "Password needs to be between 6 and 100 characters long")]
    [InlineData("login", "not an email", "secret1", "", null, "Invalid Email address")]
    public void Legacy_form_prints_reasons_pops_up_and_tints_email(string action, string email, string pass, string confirm, string popup, string printed)
    {
        PlayFabStandIn.AddPlayer(null, "kim@example.org", "secret1");
        var logs = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (m, st, t) => logs.Add(m);
        var s = BuildLegacy(email, pass, confirm);

        if (action == "login") s.form.AttemptLogin(); else s.form.AttemptCreateAccount();

        Assert.Contains(printed, logs);
        Assert.Equal(popup, s.popup.activeSelf ? s.popupText.text : null);
        Assert.Equal(printed == "Email Address not available", s.form.emailField.colors.normalColor == Color.red);
        Assert.False(s.menu.activeSelf);
    }

    // The loading scene's LoginLoader against a version server on this machine.
    sealed class VersionServer : IDisposable
    {
        /// <summary>
        /// Serves a single JSON body at a fixed path on a free loopback port and publishes its base
        /// address in UNITY_WEB_HOST.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        public VersionServer(string body, int status = 200)
        {
            // Binding to port 0 makes the system assign a free port; it is read and released, and
            // the HttpListener then takes it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "http://127.0.0.1:" + port);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Only the version file path gets the given body and status; any other
                        // path gets an empty 404.
                        var ctx = listener.GetContext();
                        byte[] bytes = Encoding.UTF8.GetBytes(ctx.Request.Url.AbsolutePath == "/files/battle-royale-version.json" ? body : "");
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == "/files/battle-royale-version.json" ? status : 404;
                        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }
        public void Dispose()
        {
            // Stops the serving thread and clears the variable, so later tests do not reach a
            // closed port.
            listener.Close();
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", null);
        }
    }

    class LoaderScene { public GameObject loading, login, old; public LoginLoader loader; public PlayerStats stats; public DebugChannelSO channel; }

    /// <summary>
    /// The loading canvas starts shown and the other two hidden; the debug channel is created with
    /// messages switched on through its private field.
    /// </summary>
    static LoaderScene BuildLoader()
    {
        var s = new LoaderScene { loading = Make("Loading Canvas"), login = Make("Login Canvas"), old = Make("Old Version Canvas"), stats = MakeStats() };
        s.login.SetActive(false);
        s.old.SetActive(false);
        s.channel = ScriptableObject.CreateInstance<DebugChannelSO>();
        SetPrivate(s.channel, "m_enableDebugMessages", true);
        var go = new GameObject("Login Loader");
        // The loader is added to an inactive object and its fields are wired before activation, so
        // its start-up on SetActive(true) already sees its canvases and channel.
        go.SetActive(false);
        s.loader = go.AddComponent<LoginLoader>();
        s.loader.loadingCanvas = s.loading;
        s.loader.loginCanvas = s.login;
        s.loader.oldVersionCanvas = s.old;
        s.loader.playerStats = s.stats;
        SetPrivate(s.loader, "m_debugChannel", s.channel);
        go.SetActive(true);
        return s;
    }

    /// <summary>
    /// Runs up to 1000 frames with a 5 ms pause each, at least five seconds in all, because the
    /// HTTP reply arrives on another thread; it returns early once done, and a timeout fails only
    /// through the assertions that follow.
    /// </summary>
    static void FramesUntil(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++) { Frames(1); Thread.Sleep(5); }
    }

    /// <summary>
    /// A newer server version ends loading on the old-version canvas; the server is gone before the
    /// download page opens, and exactly one URL must be opened.
    /// </summary>
    [Fact]
    public void Newer_server_version_shows_old_version_canvas_and_download_page_opens()
    {
        LoaderScene s;
        using (new VersionServer("{\"version\":\"2023_01_02\"}"))
        {
            s = BuildLoader();
            FramesUntil(() => !s.loading.activeSelf);
        }
        Assert.True(s.old.activeSelf);
        Assert.False(s.login.activeSelf);
        s.loader.GoToDownloadPage();
        Assert.Equal("https://www.game-studio.example/esports", EngineHost.OpenedUrls.Single());
    }

    /// <summary>
    /// Server versions no later than the client's validate and open login, while a later one opens
    /// the old-version canvas. An old dotted version still opens login, a shortened underscore form
    /// does not, and a failed request or a non-JSON page falls back to login with an error.
    /// </summary>
    [Theory]
    [InlineData("{\"version\":\"2022_06_18\"}", 200, "login", "Log:Client version validated!")]
    [InlineData("{\"version\":\"2022_05_30\"}", 200, "login", "Log:Client version validated!")]
    [InlineData("{\"version\":\"2022_07_01\"}", 200, "old", "Error:Client version failed to validate!")]
    [InlineData("{\"version\":\"1.4.2\"}", 200, "login", "Log:Server version still using old naming conventions.")]
    [InlineData("{\"version\":\"2022_06\"}", 200, "old", "Log:Client and Server versions do not use the same naming conventions.")]
    [InlineData("{\"error\":\"Internal Server Error\"}", 500, "login", "Error:Web request failed!")]
    [InlineData("<html>Sign in to the network</html>", 200, "login", "Error:Web request failed!")]
    public void Version_check_picks_the_canvas_and_reports_on_the_debug_channel(string body, int status, string canvas, string message)
    {
        var logs = new System.Collections.Generic.List<string>();
        // Each entry is the log type, a colon and the message, for example "Error:Web request
        // failed!".
        Application.logMessageReceived += (m, st, t) => logs.Add(t + ":" + m);
        using (new VersionServer(body, status))
        {
            var s = BuildLoader();
            FramesUntil(() => !s.loading.activeSelf);
            Assert.Equal(canvas == "login", s.login.activeSelf);
            Assert.Equal(canvas == "old", s.old.activeSelf);
            // The expectation is split at its first colon: the type must start the entry and the
            // text must appear in it, which only works because none of the expected texts contains
            // a further colon.
            Assert.Contains(logs, l => l.StartsWith(message.Split(':')[0]) && l.Contains(message.Split(':')[1]));
        }
    }

    /// <summary>
    /// kim is logged in before the loader starts and no version server runs: after five frames his
    /// 4 wins are shown and the loading canvas is still up, since no check ended it.
    /// </summary>
    [Fact]
    public void Already_logged_in_fetches_stats_instead_of_checking()
    {
        string kim = PlayFabStandIn.AddPlayer("kim", null, "secret1");
        PlayFabStandIn.SetStatistic(kim, "Wins", 4);
        PlayFab.PlayFabClientAPI.LoginWithPlayFab(new PlayFab.ClientModels.LoginWithPlayFabRequest { Username = "kim", Password = "secret1" }, null, null);
        var s = BuildLoader();
        Frames(5);
        Assert.Equal("4", s.stats.playerWins.text);
        Assert.True(s.loading.activeSelf);
    }

    /// <summary>
    /// The player gets the same display name, is logged in through the client API with no
    /// callbacks, and has the id stored in PersistentData, as a login through the controller would
    /// leave it.
    /// </summary>
    static string SignIn(string name)
    {
        string id = PlayFabStandIn.AddPlayer(name, null, "secret1", name);
        PlayFab.PlayFabClientAPI.LoginWithPlayFab(new PlayFab.ClientModels.LoginWithPlayFabRequest { Username = name, Password = "secret1" }, null, null);
        PersistentData.localPlayerData.playFabId = id;
        return id;
    }

    /// <summary>
    /// The yearly statistic is set too and must not show on the sheet.
    /// </summary>
    [Fact]
    public void Stats_sheet_shows_the_players_statistics()
    {
        string kim = SignIn("kim");
        PlayFabStandIn.SetStatistic(kim, "Wins", 2);
        PlayFabStandIn.SetStatistic(kim, "Completed Matches", 11);
        PlayFabStandIn.SetStatistic(kim, "Defeats", 6);
        PlayFabStandIn.SetStatistic(kim, "Yearly Wins", 1);
        var stats = MakeStats();

        stats.GetPlayerStats();

        Assert.Equal(new[] { "2", "11", "6" }, new[] { stats.playerWins.text, stats.playerCompletedMatches.text, stats.playerDefeats.text });
    }

    /// <summary>
    /// All-time wins are 100 - i, from 99 down to 92, and kim has 95, so he is sixth; the six rows
    /// shown run from rank 3 to 8, with P5's equal 95 listed ahead of him. In yearly wins kim's 50
    /// tops P8..P1 (8 down to 1), so the window starts at rank 1.
    /// </summary>
    [Fact]
    public void Leaderboard_around_player_switches_yearly_and_all_time()
    {
        for (int i = 1; i <= 8; i++)
        {
            string id = PlayFabStandIn.AddPlayer("p" + i, null, "secret1", "P" + i);
            PlayFabStandIn.SetStatistic(id, "Wins", 100 - i);
            PlayFabStandIn.SetStatistic(id, "Yearly Wins", i);
        }
        string kim = SignIn("kim");
        PlayFabStandIn.SetStatistic(kim, "Wins", 95);
        PlayFabStandIn.SetStatistic(kim, "Yearly Wins", 50);
        var b = MakeBoard();

        b.GetLeaderboardAroundPlayer("Wins");
        Assert.Equal("Wins", b.statName.text);
        Assert.Equal("3\n4\n5\n6\n7\n8\n", b.rankList.text);
        Assert.Equal("P3\nP4\nP5\nkim\nP6\nP7\n", b.playerList.text);
        Assert.Equal("97\n96\n95\n95\n94\n93\n", b.statList.text);

        b.SwitchToYearly();
        Assert.Equal("1\n2\n3\n4\n5\n6\n", b.rankList.text);
        Assert.Equal("kim\nP8\nP7\nP6\nP5\nP4\n", b.playerList.text);
        Assert.Equal("50\n8\n7\n6\n5\n4\n", b.statList.text);
        Assert.Equal((Color.grey, Color.green), (b.allTimeButtonImage.color, b.yearlyButtonImage.color));

        b.SwitchToAllTime();
        Assert.Equal("P3\nP4\nP5\nkim\nP6\nP7\n", b.playerList.text);
        Assert.Equal((Color.green, Color.grey), (b.allTimeButtonImage.color, b.yearlyButtonImage.color));
    }

    /// <summary>
    /// The label maps "Completed Matches" to "Matches"; asking again for the board already shown
    /// keeps the old value of 4 even though the statistic is now 5.
    /// </summary>
    [Fact]
    public void Leaderboard_labels_matches_and_does_not_refetch_the_board_shown()
    {
        string kim = SignIn("kim");
        PlayFabStandIn.SetStatistic(kim, "Completed Matches", 4);
        var b = MakeBoard();
        b.GetLeaderboardAroundPlayer("Completed Matches");
        Assert.Equal("Matches", b.statName.text);
        Assert.Equal("4\n", b.statList.text);

        PlayFabStandIn.SetStatistic(kim, "Completed Matches", 5);
        b.GetLeaderboardAroundPlayer("Completed Matches");
        Assert.Equal("4\n", b.statList.text);
    }

    // The menu's tournament panel, its clock faked to a given UTC time through its debug settings.
    static WeekendTournamentDisplay BuildTournament(DateTime utc, bool withDataUi = true)
    {
        // The display is added to an inactive object, so its start-up runs only at
        // SetActive(true), after every field and the debug clock are set; the countdown UI starts
        // hidden and holds the start text as a child.
        var go = new GameObject("Tournament");
        go.SetActive(false);
        var t = go.AddComponent<WeekendTournamentDisplay>();
        t.countDownUI = Make("Countdown", typeof(TextMeshProUGUI));
        t.countDownStart = Ui<TextMeshProUGUI>("Starts");
        t.countDownStart.transform.SetParent(t.countDownUI.transform);
        t.countDownUI.SetActive(false);
        t.tournamentText = Ui<TextMeshProUGUI>("Title");
        t.countdownSlider = Ui<Slider>("Slider");
        if (withDataUi)
        {
            t.tournamentDataUI = Make("Data");
            t.tournamentDataUI.SetActive(false);
        }
        t.tournamentXP = Ui<TextMeshProUGUI>("XP");
        t.tournamentPosition = Ui<TextMeshProUGUI>("Position");
        t.debugMode = true;
        // addDays counts from the coming Saturday, using the display's own GetNextWeekday, to the
        // target date, and addHours is the target hour net of hoursToAddToUTC; a target three days
        // before that Saturday gives addDays = -3.
        DateTime saturday = WeekendTournamentDisplay.GetNextWeekday(DateTime.UtcNow.Date, DayOfWeek.Saturday);
        t.addDays = (float)(utc.Date - saturday).TotalDays;
        t.addHours = utc.Hour - t.hoursToAddToUTC;
        go.SetActive(true);
        return t;
    }

    /// <summary>
    /// Wednesday at 10:00 is 66 hours, or 3960 minutes, before the start, which puts the start at
    /// Saturday 04:00; the slider shows the elapsed part of a 7200-minute span, (7200 - 3960) /
    /// 7200 = 0.45, compared to 4 decimals.
    /// </summary>
    [Fact]
    public void Weekday_counts_down_and_weekend_shows_standings()
    {
        string kim = SignIn("kim");
        PlayFabStandIn.SetStatistic(PlayFabStandIn.AddPlayer("ann", null, "secret1"), "WeekendTournamentWins", 9);
        PlayFabStandIn.SetStatistic(kim, "WeekendTournamentWins", 4);

        var t = BuildTournament(new DateTime(2026, 12, 9, 10, 0, 0)); // Wednesday
        Assert.Equal("starts in\n2 days 18 hours ", t.countDownStart.text);
        Assert.Equal((7200f - 3960f) / 7200f, t.countdownSlider.value, 4);
        Assert.True(t.countDownUI.activeSelf);

        t = BuildTournament(new DateTime(2026, 12, 13, 10, 0, 0)); // Sunday
        Assert.True(t.tournamentDataUI.activeSelf);
        // ann's 9 wins place kim's 4 second.
        Assert.Equal("Position #2", t.tournamentPosition.text);
        Assert.Equal("4 wins", t.tournamentXP.text);

        t = BuildTournament(new DateTime(2026, 11, 26, 10, 0, 0)); // Thanksgiving Thursday; the event began Wednesday the 25th
        Assert.True(t.tournamentDataUI.activeSelf);
    }

    /// <summary>
    /// Every row builds the panel without a data UI, so the display has to cope with a missing
    /// tournamentDataUI. Countdowns are read from the start text and "Started" messages from the
    /// countdown object's own text; each countdown row ends at 04:00 on the start day, for example
    /// Friday 10:00 plus 18 hours.
    /// </summary>
    [Theory]
    [InlineData(2026, 12, 12, 2, "starts in\n2 hours ", false)]            // Saturday before the offset hour
    [InlineData(2026, 12, 14, 2, "Weekend \nTournament\nStarted!", false)] // Monday before the offset hour, no data UI
    [InlineData(2026, 11, 23, 10, "starts in\n1 day 18 hours ", true)]     // Monday before Thanksgiving week's Wednesday
    [InlineData(2026, 11, 28, 10, "Thanksgiving \nTournament\nStarted!", true)]
    [InlineData(2027, 7, 30, 10, "starts in\n18 hours ", false)]          // the 2019 summer event never opens again
    public void Tournament_windows(int y, int m, int d, int hour, string shown, bool thanksgiving)
    {
        var t = BuildTournament(new DateTime(y, m, d, hour, 0, 0), withDataUi: false);
        string text = t.countDownStart.text;
        if (shown.Contains("Started")) text = t.countDownUI.GetComponent<TextMeshProUGUI>().text;
        Assert.Equal(shown, text);
        Assert.Equal(thanksgiving ? "Thanksgiving Tournament" : "", t.tournamentText.text);
    }

    /// <summary>
    /// Each Set call adds to both the all-time and the yearly statistic, so two SetWins(1) give 2
    /// and 2. "boom" is the first logged error, so the second one comes from the creator call.
    /// </summary>
    [Fact]
    public void Cloud_script_results_reach_the_statistics_and_errors_reach_log_txt()
    {
        string kim = SignIn("kim");
        PlayfabCloudScriptAPI.SetWins(1);
        PlayfabCloudScriptAPI.SetWins(1);
        PlayfabCloudScriptAPI.SetDefeats(3);
        PlayfabCloudScriptAPI.SetCompletedMatch(1);
        PlayfabCloudScriptAPI.LogErrorToServer("boom");
        PlayfabCloudScriptAPI.SetCurrentPlayerAsCreatorCorps();
        Assert.Equal(new[] { 2, 2, 3, 3, 1, 1 }, new[] { "Wins", "Yearly Wins", "Defeats", "Yearly Defeats", "Completed Matches", "Yearly Completed Matches" }
            .Select(n => PlayFabStandIn.GetStatistic(kim, n)));
        Assert.Equal("boom", PlayFabStandIn.LoggedErrors[0]);
        Assert.Equal(2, PlayFabStandIn.LoggedErrors.Count);
        var stats = MakeStats();
        stats.GetPlayerStats();
        Assert.Equal("2", stats.playerWins.text);

        // The current directory is process-wide, so it is restored and the temporary folder
        // deleted even when an assertion fails.
        string dir = Directory.CreateTempSubdirectory().FullName, was = Environment.CurrentDirectory;
        Environment.CurrentDirectory = dir;
        try
        {
            // With no title id the cloud call fails, the failure is written to log.txt in the
            // current directory, and the win count stays at 2.
            PlayFabSettings.TitleId = null;
            PlayfabCloudScriptAPI.SetWins(1);
            string log = File.ReadAllText(Path.Combine(dir, "log.txt"));
            Assert.StartsWith("Welcome to the error log!", log);
            Assert.Contains("/Client/ExecuteCloudScript: Invalid title id", log);
            Assert.Equal(2, PlayFabStandIn.GetStatistic(kim, "Wins"));
        }
        finally { Environment.CurrentDirectory = was; Directory.Delete(dir, true); }
    }
}
