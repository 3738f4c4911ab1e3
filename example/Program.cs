// The host's part, as the engine and the first scene file would do it: registers the assets the scripts load,
// builds the Launcher scene's objects from the game's classes and plays it frame by frame.
// Usage: dotnet run --project example -- <username> <password>
using System;
using System.Net;
using System.Text;
using Photon.Pun;
using PlayFab;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    /// <summary>
    /// BuildLauncher fills these in when the Launcher scene loads, and Main reads them afterwards.
    /// Play's first check reads loader, so the scene must already be built when LoadScene returns.
    /// </summary>
    static GameObject scene;
    static LoginLoader loader;
    static PlayFabUserAuthenticationController auth;
    static PlayerStats stats;
    static PlayerLeaderboard board;
    static Launcher launcher;
    static LobbyUI lobby;

    static int Main(string[] args)
    {
        // With fewer than two arguments it exits with code 2 before starting a listener or loading
        // a scene.
        if (args.Length < 2) { Console.WriteLine("usage: dotnet run --project example -- <username> <password>"); return 2; }
        // The version file is served here, unless UNITY_WEB_HOST already points the request elsewhere.
        HttpListener web = null;
        if (Environment.GetEnvironmentVariable("UNITY_WEB_HOST") == null)
        {
            // The port comes from the process id and always lies between 5000 and 5999. For
            // example, process 12345 gives 5000 + 345 = 5345.
            int port = 5000 + Environment.ProcessId % 1000;
            web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.Start();
            // Serve answers each request and then arms the next wait, so the listener keeps
            // answering until Stop.
            web.BeginGetContext(Serve, web);
            Environment.SetEnvironmentVariable("UNITY_WEB_HOST", "http://127.0.0.1:" + port);
        }

        PlayFabSettings.TitleId = "BR01";
        EngineHost.RegisterResource("PhotonServerSettings", ScriptableObject.CreateInstance<ServerSettings>());
        // This prefab has a PhotonView, is tagged Player and is registered as "player", so
        // PhotonNetwork.Instantiate under that name can load it from Resources.
        var player = new GameObject("player", typeof(PhotonView));
        player.tag = "Player";
        EngineHost.RegisterResource("player", EngineHost.MakePrefab(player));
        EngineHost.SetBuildScenes("Launcher", "GameIsland");
        EngineHost.RegisterScene("Launcher", BuildLauncher);
        // GameIsland's builder only prints a line. The countdown phase stops once this scene
        // becomes the active one.
        EngineHost.RegisterScene("GameIsland", () => Console.WriteLine("[scene] GameIsland loaded"));

        SceneManager.LoadScene("Launcher");
        // Runs at most 0.5 s of 20 ms frames, about 25, and stops as soon as the loading canvas is
        // hidden.
        Play("version check", 0.5f, () => !loader.loadingCanvas.activeSelf);
        Console.WriteLine("login canvas: " + loader.loginCanvas.activeSelf + ", old-version canvas: " + loader.oldVersionCanvas.activeSelf);

        auth.formType = PlayFabUserAuthenticationController.FormType.Shared;
        auth.SkipToCreateAccount();
        auth.usernameFieldPro.text = args[0];
        // The same password goes into both fields so that the confirmation matches.
        auth.passwordFieldPro.text = auth.confirmpasswordFieldPro.text = args[1];
        auth.AttemptCreateAccount();
        Report("sign-up");
        PlayfabCloudScriptAPI.SetWins(1);
        PlayfabCloudScriptAPI.SetCompletedMatch(1);

        auth.AttemptLogin();
        Report("log-in");

        launcher.QuickplaySubmit();
        // One frame after Quickplay, the next line reads CurrentRoom.Name, which throws if no room
        // has been joined by then.
        Frames(1);
        Console.WriteLine("room: " + PhotonNetwork.CurrentRoom.Name + ", master: " + PhotonNetwork.IsMasterClient
            + ", players " + lobby.playerCountText.text + ", spectators " + lobby.spectatorCountText.text);
        // The start time is set 3 s ahead of the network time and buffered to all. Up to 5 s (250
        // frames) then play, stopping once GameIsland is active.
        launcher.photonView.RPC("SetMatchStartTime", RpcTarget.AllBuffered, (float)PhotonNetwork.Time + 3f);
        Play("countdown", 5f, () => SceneManager.GetActiveScene().name == "GameIsland");
        Console.WriteLine("active scene: " + SceneManager.GetActiveScene().name);
        // web is null when UNITY_WEB_HOST was already set, so only a listener started here gets
        // stopped.
        web?.Stop();
        return 0;
    }

    /// <summary>
    /// Answers every request, whatever its path, with the same JSON body and then waits again.
    /// After Stop, EndGetContext throws and the empty catch ends the chain of waits.
    /// </summary>
    static void Serve(IAsyncResult ar)
    {
        var web = (HttpListener)ar.AsyncState;
        try
        {
            var ctx = web.EndGetContext(ar);
            byte[] body = Encoding.UTF8.GetBytes("{\"version\":\"2022_06_18\"}");
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
            web.BeginGetContext(Serve, web);
        }
        catch (Exception) { }
    }

    static void Play(string what, float seconds, Func<bool> done)
    {
        // Runs seconds / 0.02 frames and checks done before each one. So 5 s allows 250 frames,
        // and a done that is already true runs none.
        for (int i = 0; i < seconds / 0.02f && !done(); i++)
        {
            EngineHost.RunFrame(0.02f);
            // Only the version check also sleeps 10 ms of real time per frame. The countdown
            // instead prints its text on frames 0, 50, 100 and so on, once per simulated second.
            if (what == "version check") System.Threading.Thread.Sleep(10);
            else if (i % 50 == 0) Console.WriteLine("  countdown text: " + lobby.countdownText.text);
        }
        Console.WriteLine("[" + what + "] done after " + Time.time.ToString("0.00") + " s of frames");
    }

    static void Frames(int n) { for (int i = 0; i < n; i++) EngineHost.RunFrame(0.02f); }

    /// <summary>
    /// Advances two frames and prints the state. It then hides the popup, so the next report shows
    /// only a message raised after this one.
    /// </summary>
    static void Report(string what)
    {
        Frames(2);
        var popup = auth.alertPopup.activeSelf ? auth.alertPopup.GetComponent<Popup>().messageMesh.text : "(none)";
        Console.WriteLine("[" + what + "] popup: " + popup + "; menu open: " + auth.controller.menuCanvas.activeSelf
            + "; player: " + PersistentData.localPlayerData.username + " (" + PersistentData.localPlayerData.playFabId + ")");
        Console.WriteLine("  stats: wins " + stats.playerWins.text + ", matches " + stats.playerCompletedMatches.text + ", defeats " + stats.playerDefeats.text);
        // The leaderboard columns are multi-line texts, and each newline becomes " | " so that
        // every column prints on one line.
        Console.WriteLine("  leaderboard [" + board.statName.text + "]: " + board.rankList.text.Replace("\n", " | ") + " / "
            + board.playerList.text.Replace("\n", " | ") + " / " + board.statList.text.Replace("\n", " | "));
        auth.alertPopup.SetActive(false);
    }

    /// <summary>
    /// With the scene root inactive, objects made here and their components stay inactive until the
    /// root is activated.
    /// </summary>
    static GameObject Make(string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.parent = scene.transform;
        foreach (var t in components) go.AddComponent(t);
        return go;
    }

    static TMP_Text Text(string name) { return Make(name, typeof(TextMeshProUGUI)).GetComponent<TMP_Text>(); }
    static TMP_InputField Field(string name) { return Make(name, typeof(TMP_InputField)).GetComponent<TMP_InputField>(); }

    // The Launcher scene: everything under one root that stays inactive until its fields are set, as a loaded scene.
    static void BuildLauncher()
    {
        scene = new GameObject("Launcher scene");
        scene.SetActive(false);
        var menu = Make("Menu", typeof(MenuNavigationController)).GetComponent<MenuNavigationController>();
        menu.loginCanvas = Make("Login Canvas");
        menu.menuCanvas = Make("Menu Canvas");
        menu.menuCanvas.SetActive(false);

        stats = Make("Stats", typeof(PlayerStats)).GetComponent<PlayerStats>();
        stats.playerWins = Text("Wins");
        stats.playerCompletedMatches = Text("Matches");
        stats.playerDefeats = Text("Defeats");
        board = Make("Leaderboard", typeof(PlayerLeaderboard)).GetComponent<PlayerLeaderboard>();
        board.rankList = Text("Ranks");
        board.playerList = Text("Names");
        board.statList = Text("Values");
        board.statName = Text("Statistic");
        board.allTimeButtonImage = Make("All Time", typeof(Image)).GetComponent<Image>();
        board.yearlyButtonImage = Make("Yearly", typeof(Image)).GetComponent<Image>();

        loader = Make("Login Loader", typeof(LoginLoader)).GetComponent<LoginLoader>();
        loader.loadingCanvas = Make("Loading Canvas");
        // The loader and the menu share one login canvas object, so either of them sees a change
        // made by the other.
        loader.loginCanvas = menu.loginCanvas;
        loader.oldVersionCanvas = Make("Old Version Canvas");
        loader.oldVersionCanvas.SetActive(false);
        loader.playerStats = stats;

        var popup = Make("Popup", typeof(Popup));
        popup.GetComponent<Popup>().messageMesh = Make("Message", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        // Starts hidden. Report treats an active popup as an alert and reads its message.
        popup.SetActive(false);
        auth = Make("Authentication", typeof(PlayFabUserAuthenticationController)).GetComponent<PlayFabUserAuthenticationController>();
        auth.sharedAccountUI = Make("Referral");
        auth.createAccountUI = Make("Sign-up");
        auth.verifyCheckMark = Make("Check Mark");
        auth.sharedUserFieldPro = Field("Referrer");
        auth.usernameFieldPro = Field("Username");
        auth.emailFieldPro = Field("Email");
        auth.moodleUsernameFieldPro = Field("Moodle Username");
        auth.passwordFieldPro = Field("Password");
        auth.confirmpasswordFieldPro = Field("Confirm Password");
        auth.moodleUsernameInput = Field("Moodle Username Shown");
        auth.controller = menu;
        auth.playerStats = stats;
        auth.playerLeaderboard = board;
        auth.alertPopup = popup;

        var panels = Make("Panels", typeof(LobbyPanelHandler)).GetComponent<LobbyPanelHandler>();
        panels.joinPanelHolder = Make("Join");
        panels.gameplayHolder = Make("Gameplay");
        panels.lobbyHolder = Make("Lobby");
        panels.esportsLobby = Make("Esports");
        panels.spectatorHolder = Make("Spectating");
        // This one object carries the view, grid script, grid handler and generator. The lines
        // after the asset lists link the handler to the generator and the grid to the handler.
        var generator = Make("Game Generator", typeof(PhotonView), typeof(GridScript), typeof(GridHandler), typeof(GameGenerator)).GetComponent<GameGenerator>();
        for (int i = 0; i < 9; i++) generator.generator.levels.Add(EngineHost.MakePrefab(new GameObject("Level " + i)));
        generator.generator.wands.Add(EngineHost.MakePrefab(new GameObject("Wand")));
        generator.generator.hairStyles.Add(EngineHost.MakePrefab(new GameObject("Hair")));
        generator.generator.hairColors.Add(new Material(Shader.Find("Standard")));
        generator.generator.playerTextures.Add(new Texture());
        generator.gridHandler = generator.GetComponent<GridHandler>();
        generator.gridHandler.grid = generator.GetComponent<GridScript>();
        launcher = Make("Launcher", typeof(PhotonView), typeof(Launcher)).GetComponent<Launcher>();
        launcher.classIDField = Field("Class ID");
        launcher.joinErrorMessage = Text("Join Error");
        launcher.handler = panels;
        launcher.gameGenerator = generator;
        // One LobbyUI is stored both in lobby and in launcher.lobbyUI, and it points back at the
        // launcher.
        lobby = launcher.lobbyUI = Make("Lobby UI", typeof(LobbyUI)).GetComponent<LobbyUI>();
        lobby.launcher = launcher;
        lobby.playerCountText = Text("Player Count");
        lobby.spectatorCountText = Text("Spectator Count");
        lobby.countdownText = Text("Countdown");
        scene.SetActive(true);
    }
}
