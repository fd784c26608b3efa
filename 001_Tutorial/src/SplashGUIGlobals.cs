/*
 * Drives the main menu, where each Page is a group of tagged GameObjects that slide sideways and
 * the visible page sits at x = 0. TransitionToPage sets pendingPage, pushes the current page onto
 * a back stack and collects the arriving and departing objects. Update then animates them each
 * frame and calls HandleArrived once the arriving group reaches x = 0, which makes pendingPage
 * current. TransitionBack pops the stack and runs the same path with the exit direction reversed.
 * Taps on the menu buttons, the Escape key, network errors and the static destinationPage are
 * ignored while isTransitioning is true, and LoadScene leaves the menu through a separate loading
 * scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Elbedor;
using System.IO.Compression;
using CombatMissionCommon;

public class SplashGUIGlobals : MonoBehaviour
{
    // When adding a new page:
    // -Add an entry to the page enumeration
    // -Add a descriptive page name to the list of page handlers
    public enum Page
    {
        /// <summary>
        /// Splash is value 0, so it is also the default of the static destinationPage, where it
        /// doubles as "no request".
        /// </summary>
        Splash,
        Solo,
        Online,
        Lan,
        Settings,
        NotImplemented,
        QuickBattle,
        Scenario,
        Register,
        Login,
        JoinOrCreate,
        FindGame,
        CreateGame,
        WaitForOpponent,
        /// <summary>
        /// Invalid means "no page": currentPage and pendingPage start here, and Awake pushes it as
        /// the bottom of the back stack.
        /// </summary>
        Invalid,
        ChooseForce,
        Leaderboard,
        /// <summary>
        /// Tutorial has no pageTags entry; TransitionToPage starts the tutorial scenario instead of
        /// sliding in a page.
        /// </summary>
        Tutorial,
        Replays,
        LoadingReplay,
        /// <summary>
        /// TransitionToPage rewrites this page to CreateGame before doing anything else.
        /// </summary>
        OnlineChooseNetwork,
        CreateGameDromedary,
        SoloOrOnline,
        PlayTutorial,
        Joining
    }

    /// <summary>
    /// Smooth time in seconds for the page slide and the back button fade. SmoothDamp only
    /// approaches its target, so the end test in Update uses a 0.01 tolerance instead of exact
    /// equality.
    /// </summary>
    const float transitionTime = 0.3f;

    /// <summary>
    /// Alpha starts at 0; during each transition Update drives it toward 0 and then back toward 1.
    /// </summary>
    private Color titleColor = new Color(1, 1, 1, 0);

    // These should be set to the names of the EMPTY gameobjects that contain
    // all the GUI elements that should be displayed on that page.  These
    // objects should have the specified tag in addition to the GameObject
    // tag (this is to prevent conflicts where one object has the same name
    // as another).
    //
    // For example, the LanPage object should have the tag "PageLan".
    Dictionary<Page, string> pageTags;

    /// <summary>
    /// Its UIAnchor children are disabled once, on the second Update, just before every page object
    /// is moved off-screen.
    /// </summary>
    public UIRoot uiRoot;
    public UIButtonAdapter soloButton;
    public UIButtonAdapter loadButton;
    public UIButtonAdapter replaysButton;
    public UIButtonAdapter adsButton;
    public PageButton leaderboardsButton;
    public UILabel pageSubtitle;
    public UIButtonAdapter backButton;
    /// <summary>
    /// Found under backButton in Start; Update fades this sprite and toggles the label together
    /// with the button.
    /// </summary>
    private UISprite backButtonSprite;
    private UILabel backButtonLabel;
    public AudioSource transitionSound;
    public Texture2D fadeTexture;
    public UISprite backgroundSprite;
    public UISprite loadProgressSprite;
    public UISprite loadProgressBkg;
	public UILabel downloadingLabel;
    public ErrorDialog errorDialog;
    public AdManager adManager;

    /// <summary>
    /// Both lists are filled by TransitionToPage and emptied by HandleArrived, so they are empty
    /// whenever no transition runs.
    /// </summary>
    private List<GameObject> objectsArriving = new List<GameObject>();
    private List<GameObject> objectsDeparting = new List<GameObject>();
    /// <summary>
    /// Target of the running transition and Invalid when idle; HandleArrived copies it into
    /// currentPage.
    /// </summary>
    private Page pendingPage = Page.Invalid;
    private Page currentPage = Page.Invalid;
    /// <summary>
    /// Route back through the menu; TransitionBack pops it and forward transitions push the page
    /// being left.
    /// </summary>
    private Stack<Page> previousPages = new Stack<Page>();
    private bool isTitleDirty = true;

    /// <summary>
    /// Set from outside to request a page. Update takes it only when idle and then resets it to
    /// Splash, which means "no request", so Splash itself can't be requested this way.
    /// </summary>
    static public Page destinationPage;

    /// <summary>
    /// World x of the off-screen resting spots. Departing pages slide left when going forward and
    /// right when going back; arriving pages always slide to 0.
    /// </summary>
    float fadeRightPosX = 4;
    float fadeLeftPosX = -4;

    bool isFirstUpdate = true;

    private static SplashGUIGlobals instance = null;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before the menu awakes and after it is
    /// destroyed.
    /// </summary>
    static public SplashGUIGlobals Instance
    {
        get { return instance; }
    }

    void OnDestroy()
    {
        // Pairs with the subscription in Start, so the network object stops calling
        // ShowNetworkError on a destroyed menu.
        NetworkManager.Instance.Network.OnNetworkError -= ShowNetworkError;
        instance = null;
    }

    void Awake()
    {
        // Battle state is shut down and saved globals are reloaded before anything else in the
        // menu reads them; a target frame rate of -1 uses the platform default.
        BattleGlobals.Shutdown();
        Globals.Instance.Load();
        Globals.Instance.SelectedScenarioId = ScenarioManager.ScenarioId.Any;
        Application.targetFrameRate = -1;

        Utility.Reset();

        Debug.Log("Screen is [" + Screen.width + "," + Screen.height + "]");
        Debug.Log("Orientation = [" + Input.deviceOrientation + "]");

        // Multiplayer fields are cleared on entering the menu, and a collection runs while nothing
        // is on screen yet.
        ResetMultiplayer();
        System.GC.Collect();

        useGUILayout = false;
        instance = this;

        // Define the GameObject tags for the various pages

        pageTags = new Dictionary<Page, string>();
        pageTags.Add(Page.Splash, "PageSplash");

        pageTags.Add(Page.Solo, "PageSolo");
        pageTags.Add(Page.Lan, "PageLan");
        pageTags.Add(Page.Settings, "PageSettings");
        pageTags.Add(Page.NotImplemented, "PageNotImplemented");
        pageTags.Add(Page.Scenario, "PageScenario");
        pageTags.Add(Page.QuickBattle, "PageQuickBattle");
        pageTags.Add(Page.Register, "PageRegister");
        pageTags.Add(Page.Login, "PageLogin");
        pageTags.Add(Page.Online, "PageOnlineGameCenter");
        pageTags.Add(Page.FindGame, "PageFindGameCenter");
        pageTags.Add(Page.CreateGame, "PageCreateGameCenter");
        pageTags.Add(Page.OnlineChooseNetwork, "PageOnlineChooseNetwork");
        pageTags.Add(Page.CreateGameDromedary, "PageCreateGame");
        pageTags.Add(Page.JoinOrCreate, "PageJoinOrCreate");
        pageTags.Add(Page.WaitForOpponent, "PageWaitForOpponent");
        pageTags.Add(Page.ChooseForce, "PageChooseForce");
        pageTags.Add(Page.Replays, "PageReplays");
        pageTags.Add(Page.LoadingReplay, "PageLoadingReplay");
        pageTags.Add(Page.SoloOrOnline, "PageChooseSoloOrOnline");
        pageTags.Add(Page.PlayTutorial, "PagePlayTutorial");
        pageTags.Add(Page.Joining, "PageJoining");

        // Sentinel bottom of the back stack; the back button hides whenever it is the top.
        previousPages.Push(Page.Invalid);
    }

    void ShowNetworkError(string title, string msg)
    {
        errorDialog.Show(title, msg);
        // Only the Joining page backs out on error, and the transition check keeps the stack from
        // being popped in the middle of another slide.
        if(this.CurrentPage == Page.Joining && !isTransitioning)
        {
            TransitionBack();
        }
    }

    // Use this for initialization
    void Start()
    {
        ScenarioManager.InitializePurchasing();

        // Unsubscribed in OnDestroy.
        NetworkManager.Instance.Network.OnNetworkError += ShowNetworkError;

        scenarioManager = GetComponent<ScenarioManager>();
        // -1 is Unity's NeverSleep value, so the screen doesn't dim while the menu is open.
        Screen.sleepTimeout = -1;

        soloButton.OnButtonTapped += delegate
        {
            // Taps during a slide are ignored so the stack and object lists aren't changed
            // mid-animation.
            if (!isTransitioning)
            {
                Globals.Instance.ClearPlayers();
                Globals.Instance.GameOnlineId = 0;
                Globals.Instance.ConnectionType = ConnectionType.None;
                Globals.Instance.ReplayFilename = null;
                // Stored before the transition starts, so it is already in place when ChooseForce
                // arrives.
                ChooseForceGUI.pendingPage = Page.Scenario;
                TransitionToPage(Page.ChooseForce);
            }
        };

        loadButton.OnButtonTapped += delegate
        {
            if (!isTransitioning)
            {
                // Load and Replays share one page; this flag picks its subtitle in UpdateTitle,
                // and TransitionBack resets it to false.
                ReplayGUI.IsLoadingGame = true;
                TransitionToPage(Page.Replays);
            }
        };

        replaysButton.OnButtonTapped += delegate
        {
            if (!isTransitioning)
            {
                ReplayGUI.IsLoadingGame = false;
                TransitionToPage(Page.Replays);
            }
        };

        backButton.OnButtonTapped += delegate
        {
            if (!IsTransitioning)
            {
                TransitionBack();
            }
        };

        backButtonSprite = backButton.GetComponentInChildren<UISprite>();
        backButtonLabel = backButton.GetComponentInChildren<UILabel>();

        // Playing an ad changes no page, so this handler has no transition check.
        adsButton.OnButtonTapped += delegate
        {
            adManager.PlayAd();
        };
    }

    public bool HasInitialized
    {
        get
        {
            return hasInitialized;
        }
    }

    void Update()
    {
        // First update seems to be too early for disabling the anchors, so wait one!
        if (isFirstUpdate)
        {
            isFirstUpdate = false;
        }
        else if (!haveDisabledAnchors)
        {
            // On the second frame the anchors are disabled and every page object is parked at
            // fadeRightPosX, then Splash slides in. At that point currentPage is Invalid, so
            // nothing departs and Invalid is pushed, giving the stack [Invalid, Invalid], and the
            // back button stays hidden.
            UIAnchor[] anchors = uiRoot.GetComponentsInChildren<UIAnchor>();

            foreach (UIAnchor anchor in anchors)
            {
                anchor.enabled = false;
            }

            foreach (string pageTag in pageTags.Values)
            {
                GameObject[] gameObjects = GameObject.FindGameObjectsWithTag(pageTag);
                foreach (GameObject gameObject in gameObjects)
                {
                    gameObject.transform.position = new Vector3(fadeRightPosX, gameObject.transform.position.y, gameObject.transform.position.z);
                }
            }

            TransitionToPage(Page.Splash);
            haveDisabledAnchors = true;
            hasInitialized = true;

        }

        // Throw away update on the first cycle to get the UI sizes right
        if (!haveDisabledAnchors)
        {
            return;
        }

        // Both enums are compared as integers. Only landscape device readings are copied onto the
        // screen, so portrait or face-up readings leave it unchanged.
        if ((int)Screen.orientation != (int)Input.deviceOrientation)
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight)
            {
                Screen.orientation = (ScreenOrientation)Input.deviceOrientation;
            }
        }

        if (Input.GetKeyUp(KeyCode.Escape) && !isTransitioning)
        {
            // Escape quits from Splash and acts as the back button on every other page.
            if (currentPage == Page.Splash)
            {
                Application.Quit();
            }
            else
            {
                TransitionBack();
            }
        }

        // A pending request waits until the running transition has finished.
        if (!isTransitioning && destinationPage != Page.Splash)
        {
            TransitionToPage(destinationPage);
            destinationPage = Page.Splash;
        }

        if (isTransitioning)
        {
            // For the first 0.15 s the title fades toward transparent; afterwards it fades back in
            // and the text is swapped once through isTitleDirty, so the new subtitle appears while
            // the title is nearly invisible.
            if (Time.time - transitionStartTime <= 0.15f)
            {
                titleColor.a = Mathf.SmoothDamp(titleColor.a, 0, ref titleColorSpeed, 0.15f);
            }
            else
            {
                titleColor.a = Mathf.SmoothDamp(titleColor.a, 1, ref titleColorSpeed, 0.15f);
                if (isTitleDirty)
                {
                    UpdateTitle();
                    isTitleDirty = false;
                }
            }

            // These pages don't have a back button
            if (pendingPage == Page.Splash
                || (pendingPage == Page.Scenario && previousPages.Peek() == Page.CreateGame)
                || previousPages.Peek() == Page.Invalid)
            {
                // Peek is the page a back step would return to; the button fades out and stops
                // taking taps while this holds.
                backButtonSprite.alpha = Mathf.SmoothDamp(backButtonSprite.alpha, 0, ref backButtonColorSpeed, transitionTime);
                backButton.enabled = false;
                backButton.collider.enabled = false;
                backButtonLabel.enabled = false;
            }
            else
            {
                backButtonSprite.alpha = Mathf.SmoothDamp(backButtonSprite.alpha, 1, ref backButtonColorSpeed, transitionTime);
                backButton.enabled = true;
                backButton.collider.enabled = true;
                backButtonLabel.enabled = true;
            }

            foreach (GameObject go in objectsDeparting)
            {
                Vector3 pos = go.transform.position;
                // A page left by a forward move rests at -4, so when the user goes back it
                // re-enters from the left. Example: from Splash to Solo, Splash moves to -4 and
                // Solo moves from 4 to 0; going back, Solo returns to 4 and Splash moves from -4
                // to 0.
                pos.x = Mathf.SmoothDamp(pos.x, (isHeadingBack ? fadeRightPosX : fadeLeftPosX), ref currentDepartureSpeed, transitionTime);
                go.transform.position = pos;
            }

            bool allDone = true;
            foreach (GameObject go in objectsArriving)
            {
                Vector3 pos = go.transform.position;
                pos.x = Mathf.SmoothDamp(pos.x, 0, ref currentArrivalSpeed, transitionTime);
                go.transform.position = pos;
                // The transition ends once every arriving object is within 0.01 of x = 0.
                if (Mathf.Abs(pos.x) >= 0.01f)
                {
                    allDone = false;
                }
            }


            if (allDone)
            {
                // Runs on the first frame where every arriving object is close enough to 0, which
                // ends the transition.
                HandleArrived();
            }
        }
    }

    public ScenarioManager ScenarioManager
    {
        get { return scenarioManager; }
    }

    private bool haveDisabledAnchors = false;
    private bool hasInitialized = false;

	private float currentArrivalSpeed;
	private float currentDepartureSpeed;
	private float titleColorSpeed;
    private float backButtonColorSpeed;

    /// <summary>
    /// True from TransitionToPage until HandleArrived, and from LoadScene onward for good.
    /// </summary>
    private bool isTransitioning = false;
    private float transitionStartTime = 0;
    /// <summary>
    /// Set by TransitionBack for one transition. It flips the exit direction, skips the stack push
    /// and skips the CreateGame login; HandleArrived clears it.
    /// </summary>
    private bool isHeadingBack = false;
    private string pendingSceneName = null;
    private float fadeSpeed;
    private ScenarioManager scenarioManager;

    /// <summary>
    /// Linear scan of the back stack, so other code can ask whether a page lies on the route back.
    /// </summary>
    public bool PageStackContains(Page page)
    {
        bool found = false;
        foreach (Page p in previousPages)
        {
            if(p == page)
            {
                found = true;
                break;
            }
        }

        return found;
    }

    public void LoadScenario(ScenarioManager.ScenarioId scenario)
    {
        Debug.Log("Loading scenario id [" + scenario + "]");
        // The scenario id is mapped to a base scene name, and LoadScene adds the quality suffix.
        LoadScene(ScenarioManager.GetScenarioSceneName(scenario));
    }

    /// <summary>
    /// Leaves the menu via the "Transition" scene, which loads sceneToLoad. isTransitioning stays
    /// true so no menu input is handled meanwhile. Clears the tutorial flag, so PlayTutorialScenario
    /// sets it after its call; other callers get a non-tutorial game.
    /// </summary>
    public void LoadScene(string name)
    {
        Globals.Instance.IsTutorial = false;
        Utility.Reset();
        Debug.Log("LoadScene called with [" + name + "]");
        isTransitioning = true;
        // isTablet is fixed to false, so every name gets the suffix; for example "Foo" loads as
        // "FooLowQuality".
        bool isTablet = false;
        if (!isTablet)
        {
            name += "LowQuality";
        }

        Debug.Log("Scene name to load = [" + name + "]");

        AnalyticsManager.Instance.TrackEvent("Preference:" + (Globals.Instance.PrefersRealtime ? "Realtime" : "Turns"));

        // The target name goes to SceneTransitioner through a static field, and the network is
        // told a scene load is starting before the Transition scene replaces the menu.
        SceneTransitioner.sceneToLoad = name;
        NetworkManager.Instance.Network.HandleSceneLoading(true);
        Application.LoadLevel("Transition");
    }

    public SplashGUIGlobals.Page CurrentPage
    {
        get
        {
            return currentPage;
        }
    }

    public bool IsTransitioning
    {
        get
        {
            return isTransitioning;
        }
    }

    public void TransitionBack()
    {
        ReplayGUI.IsLoadingGame = false;
        isHeadingBack = true;
        // isHeadingBack makes TransitionToPage skip the push, so each back step shortens the stack
        // by one. Example: Splash to Solo to ChooseForce gives [Invalid, Invalid, Splash, Solo];
        // back pops Solo.
        Page page = previousPages.Pop();
        Debug.Log("Transitioning back to " + page);
        SplashGUIGlobals.Instance.TransitionToPage(page);
    }

    public bool ImmediateLogin
    {
        get;
        set;
    }

    private void ResetMultiplayer()
    {
        Globals.Instance.ClearPlayers();
        Globals.Instance.GameOnlineId = 0;
        Globals.Instance.ConnectionType = ConnectionType.None;
        Globals.Instance.ReplayFilename = null;
    }

    public void PlayTutorialScenario()
    {
        // Force 0 becomes the local player's side and real-time play is forced before Bootcamp
        // loads.
        ForceManager.Instance.GetForce(0).IsPreferredByLocalPlayer = true;
        ForceManager.Instance.GetForce(1).IsPreferredByLocalPlayer = false;
        Globals.Instance.PrefersRealtime = true;

        LoadScenario(ScenarioManager.ScenarioId.Bootcamp);
        Globals.Instance.IsTutorial = true;
    }

    public void TransitionToPage(Page page)
    {
        if (page == Page.OnlineChooseNetwork)
        {
            Debug.Log("Redirecting to CreateGame");
            // The redirect comes before the CreateGame check, so a request for OnlineChooseNetwork
            // also goes through sign-in.
            page = Page.CreateGame;
        }

        if (page == Page.Tutorial)
        {
            PlayTutorialScenario();
            return;
        }

        // This is the authentication behavior for creating a game
        if (page == Page.CreateGame && !isHeadingBack)
        {
            // When not signed in, the transition is dropped and retried from the Authenticate
            // callback on success; on failure the menu stays where it is. The retry is a forward
            // move, so it pushes the stack as usual.
            if(!SocialManager.Instance.IsAuthenticated)
            {
                SocialManager.Instance.Authenticate(delegate(bool isAuthenticated)
                {
                    if (isAuthenticated)
                    {
                        TransitionToPage(Page.CreateGame);
                    }
                });

                return;
            }

            // Once signed in, multiplayer state is reset and a network login starts with the
            // social username.
            ResetMultiplayer();
            Globals.Instance.LocalNickname = SocialManager.Instance.LocalUsername;
            Globals.Instance.ConnectionType = ConnectionType.Internet;
            NetworkManager.Instance.Network.Login(Globals.Instance.LocalNickname, "none", null);
        }

        if (!isHeadingBack)
        {
            bool dontPush = false;

            if (currentPage == Page.Online)
            {
                // Online is never pushed, so a back step from the page after it skips Online and
                // returns to the page before it.
                dontPush = true;
            }

            Debug.Log("Transition to page " + page);
            if (!dontPush)
                previousPages.Push(currentPage);
        }

        objectsArriving.Clear();
        if (!pageTags.ContainsKey(page))
        {
            Debug.LogError("Attempt to transition to page that doesn't exist: " + page);
        }

        // Every object carrying the page's tag arrives, starting from wherever it currently sits.
        GameObject[] arrivingObjects = GameObject.FindGameObjectsWithTag(pageTags[page]);
        foreach (GameObject go in arrivingObjects)
        {
            objectsArriving.Add(go);
        }

        objectsDeparting.Clear();
        // On the very first transition currentPage is Invalid, which has no tag, so the departing
        // list stays empty.
        if (currentPage != Page.Invalid)
        {
            GameObject[] departingObjects = GameObject.FindGameObjectsWithTag(pageTags[currentPage]);
            foreach (GameObject go in departingObjects)
            {
                objectsDeparting.Add(go);
                // Cameras of the departing page are turned off at once, while cameras of the
                // arriving page are only turned on in HandleArrived, after the slide ends.
                RecurseActivateCameras(go, false);
            }
        }

        // transitionStartTime drives the title fade timing, and isTitleDirty makes Update swap the
        // subtitle once during this transition.
        isTransitioning = true;
        transitionStartTime = Time.time;
        pendingPage = page;
        isTitleDirty = true;

        if (transitionSound != null)
        {
            transitionSound.Play();
        }
    }

    private void HandleArrived()
    {
        // Turns on the arriving page's cameras and resets the transition state, which lets input
        // and destinationPage requests through again.
        foreach (GameObject go in objectsArriving)
        {
            RecurseActivateCameras(go, true);
        }

        objectsArriving.Clear();
        objectsDeparting.Clear();

        isTransitioning = false;
        currentPage = pendingPage;
        pendingPage = Page.Invalid;
        isHeadingBack = false;
    }

    private void RecurseActivateCameras(GameObject go, bool activate)
    {
        // Sets enabled on every Camera found on go and below, then visits each child as well.
        Camera[] cams = go.GetComponentsInChildren<Camera>();
        foreach (Camera cam in cams)
        {
            cam.enabled = activate;
        }

        for (int i = 0; i < go.transform.childCount; ++i)
        {
            RecurseActivateCameras(go.transform.GetChild(i).gameObject, activate);
        }
    }

    // Provide localization for title text
    private void UpdateTitle()
    {
        // Called once per transition, halfway through the title fade, so it reads pendingPage
        // instead of currentPage.
        switch (pendingPage)
        {
            case Page.Lan:
                pageSubtitle.text = LocalizationManager.Instance.GetString("LocalAreaNetwork");
                break;

            case Page.Online:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Online");
                break;

            case Page.Settings:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Settings");
                break;

            case Page.Solo:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Solo");
                break;

            case Page.QuickBattle:
                pageSubtitle.text = LocalizationManager.Instance.GetString("QuickBattle");
                break;

            case Page.Scenario:
                // Scenario shows no subtitle.
                pageSubtitle.text = string.Empty;
                break;

            case Page.Register:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Register");
                break;

            case Page.Login:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Login");
                break;

            case Page.JoinOrCreate:
                pageSubtitle.text = LocalizationManager.Instance.GetString("OnlineGame");
                break;

            case Page.FindGame:
                pageSubtitle.text = LocalizationManager.Instance.GetString("FindGame");
                break;

            case Page.CreateGame:
                pageSubtitle.text = LocalizationManager.Instance.GetString("CreateGame");
                break;

            case Page.NotImplemented:
                pageSubtitle.text = LocalizationManager.Instance.GetString("ComingSoon");
                break;

            case Page.WaitForOpponent:
                pageSubtitle.text = LocalizationManager.Instance.GetString("WaitingForPlayers");
                break;

            case Page.ChooseForce:
                pageSubtitle.text = LocalizationManager.Instance.GetString("ChooseForce");
                break;

            case Page.Splash:
                // The splash subtitle combines a localized string with the version from Globals.
                pageSubtitle.text = LocalizationManager.Instance.GetString("Normandy") + " v" + Globals.version;
                break;

            case Page.Replays:
                // Reads the flag set by the Load and Replays buttons to tell loading a saved game
                // apart from watching a recording.
                if (ReplayGUI.IsLoadingGame)
                {
                    pageSubtitle.text = LocalizationManager.Instance.GetString("LoadGame");
                }
                else
                {
                    pageSubtitle.text = LocalizationManager.Instance.GetString("WatchRecorded");
                }
                break;

            case Page.LoadingReplay:
                pageSubtitle.text = LocalizationManager.Instance.GetString("LoadingReplay");
                break;

            case Page.CreateGameDromedary:
                pageSubtitle.text = LocalizationManager.Instance.GetString("PlayOnline");
                break;

            case Page.OnlineChooseNetwork:
                pageSubtitle.text = LocalizationManager.Instance.GetString("ChooseNetwork");
                break;

            case Page.SoloOrOnline:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Play");
                break;

            case Page.PlayTutorial:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Tutorial");
                break;

            case Page.Joining:
                pageSubtitle.text = LocalizationManager.Instance.GetString("Joining");
                break;

            default:
                // Pages with no case, such as Invalid, only log a warning and keep the previous
                // subtitle text.
                Debug.LogWarning("Unknown page so no title assigned!");
                break;
        }
    }
}
