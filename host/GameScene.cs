// The Game scene: every object the game's code reaches through scene fields, with each field
// wired as the scene holds it. The views start hidden (ViewManager shows them); the prefabs are
// built once under an inactive holder. Objects have plain names, which the host's commands use.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the whole Game scene in static steps that Build calls in order. The steps share
/// mainCamera, the prefab holder and the two model lists, so MakeCamera and MakePrefabs must run
/// before any step that reads them. The object names given here are the names that Commands.Find
/// matches for tap and drag and that Commands.Show prints.
/// </summary>
public static class GameScene
{
    // The layer of the touch collider, which TouchScreen and Gem cast their rays into.
    private const int touchLayer = 13;
    /// <summary>
    /// Set only on the two meshes of each gem in MakeGems, the shape and the faded copy, and not on
    /// the gem's hit box or holder.
    /// </summary>
    private const int gemLayer = 11;

    /// <summary>
    /// Parallel to gemSpecials and gemProducts: index i of each describes the same gem. MakeTopBar
    /// reads all three with the same i, and MakeGems the first two, up to gemTypes.Length, so the
    /// arrays must keep equal lengths or those loops run out of range. MakePrefabs also makes one
    /// gem model per entry.
    /// </summary>
    private static readonly Gem.Type[] gemTypes = { Gem.Type.Purple, Gem.Type.Blue, Gem.Type.Pink, Gem.Type.Green, Gem.Type.Yellow };
    /// <summary>
    /// Entry i goes both to Gem.effect in MakeGems and to GemInfo.gemSpecial in MakeTopBar, so a
    /// gem in the row and its top bar entry carry the same special.
    /// </summary>
    private static readonly Special[] gemSpecials = { Special.ChangeToAsterisk, Special.ChangeConsonant, Special.ChangeVowel, Special.FindLongestWord, Special.RowBomb };
    // The product in IAPManager.IAPs that the top bar offers when the gem runs out (-1: none).
    private static readonly int[] gemProducts = { 1, 5, 5, -1, 2 };

    /// <summary>
    /// Set by MakeCamera and stays null until then. The builders pass it to TouchScreen, Gem,
    /// TouchMovable and to the canvases of the views and the lives display, so each of them gets
    /// the same camera.
    /// </summary>
    private static Camera mainCamera;
    /// <summary>
    /// The holder of every template. Because it is made inactive before anything is added, nothing
    /// under it is active, and Commands.Find, which searches only active objects, never returns a
    /// template even where a name repeats. The name PurpleGemModel, for one, is used both here and
    /// by the model container of the first gem in MakeGems.
    /// </summary>
    private static GameObject prefabs;
    /// <summary>
    /// A single list instance. Every GemModelChanger built here, and the gem block prefab, receives
    /// this same list, so all of them pick from the same five models.
    /// </summary>
    private static List<GemModelChanger.Model> gemModels;
    /// <summary>
    /// Holds one model per Level.Fruit value except None. The objective block's FruitModelChanger
    /// uses this list, and MakeGamePopup builds one description per entry, so both follow this
    /// list.
    /// </summary>
    private static List<FruitModelChanger.Model> fruitModels;

    /// <summary>
    /// Public and run first by Build. It sets the static mainCamera that later builders hand on, so
    /// any builder run before it would pass null.
    /// </summary>
    public static Camera MakeCamera()
    {
        GameObject go = Make.Root("Main Camera", 0, 0, -10);
        // Camera.main finds a camera by this tag. Commands uses Camera.main to turn touch and drag
        // points into screen points and to decide what is on screen. Without the tag, OnScreen
        // would count every object as on screen and ToScreen would have no camera to use.
        go.tag = "MainCamera";
        mainCamera = go.AddComponent<Camera>();
        // An orthographic size is half the view's height. Were sceneAspect 0.5 and sceneToViewport
        // 1, the size set next would be 12.5 / 0.5 / 2 = 12.5. That gives a view 25 units tall and
        // 12.5 wide, the same extent as the TouchArea collider in MakeGameView.
        mainCamera.orthographic = true;
        // The scene is the board's width across at the scene's aspect; the screen is narrower.
        mainCamera.orthographicSize = 12.5f / Constants.sceneAspect / 2f * Constants.sceneToViewport;
        return mainCamera;
    }

    /// <summary>
    /// Works in dependency order: camera and prefabs first, then the managers, then the views and
    /// popups, then the game view. Next come the links between objects built in different steps,
    /// then the navigation and the listeners, and Make.Activate last. Several objects are made
    /// before what they point to exists, so their fields are filled later in this method, once both
    /// ends are there.
    /// </summary>
    public static void Build()
    {
        LayerMask.layerNames[9] = "DefaultBackWithDirectionalLight";
        MakeCamera();
        // Both extra cameras are children of the main camera. Nothing here sets them up beyond
        // that; they are handed to the game view as blockCamera and gemCamera.
        Camera blockCamera = Make.Object(mainCamera.gameObject, "BlockCamera").AddComponent<Camera>();
        Camera gemCamera = Make.Object(mainCamera.gameObject, "GemCamera").AddComponent<Camera>();
        // Must come before every builder below. GemModelChanger, Effect, the letter prefab, the
        // stat and achievement templates and the game popup all read prefabs, gemModels or
        // fruitModels.
        MakePrefabs();

        // The objects that stay up whatever is shown.
        GameObject managers = Make.Root("Managers");
        // Made before the views because MakeGameView hands it to the game view as audioManager.
        AudioManager audio = MakeAudio(managers);
        // One object carries both LifeManager and LifeReplenishment. The no-lives popup, the
        // special offer, the spawner, the game view, the end popup and the hearts get references
        // to one or both.
        GameObject livesObject = Make.Object(managers, "Lives");
        LifeManager lifeManager = livesObject.AddComponent<LifeManager>();
        LifeReplenishment lifeReplenishment = livesObject.AddComponent<LifeReplenishment>();
        // Gets the life manager right away. Its shop products are the ones the top bar's
        // gemProducts and the shop's product ids refer to.
        IAPManager iapManager = Make.Object(managers, "IAPManager").AddComponent<IAPManager>();
        iapManager.lifeManager = lifeManager;
        DailyGemManager dailyGemManager = Make.Object(managers, "DailyGemManager").AddComponent<DailyGemManager>();
        RankManager rankManager = Make.Object(managers, "RankManager").AddComponent<RankManager>();
        FBManager fbManager = Make.Object(managers, "FBManager").AddComponent<FBManager>();
        // The three multiplayer components share one object. Multiplayer is given the other two
        // directly below, while GameController gets its view, menu and spawner only once
        // MakeGameView has run.
        GameObject multiplayerObject = Make.Object(managers, "Multiplayer");
        RoomStateTracker roomStateTracker = multiplayerObject.AddComponent<RoomStateTracker>();
        GameController gameController = multiplayerObject.AddComponent<GameController>();
        Multiplayer multiplayer = multiplayerObject.AddComponent<Multiplayer>();
        multiplayer.gameController = gameController;
        multiplayer.roomStateTracker = roomStateTracker;
        // Its startup fields and navButtonContainer are filled near the end of Build, once the
        // views they name exist. Commands.Show prints its current base, side and popup views by
        // name.
        ViewManager viewManager = Make.Object(managers, "ViewManager").AddComponent<ViewManager>();

        // The views, on a canvas seen by the main camera.
        GameObject views = Make.Root("Views");
        // Every view and popup below is a child of this root, which has a canvas drawn with the
        // main camera.
        views.AddComponent<Canvas>().worldCamera = mainCamera;
        // Views start inactive, as each popup made by Popup does, and ViewManager shows them.
        // While inactive, none of their objects is found by Commands.Find or listed by Show.
        GameView gameView = Make.Inactive(Make.Object(views, "GameView")).AddComponent<GameView>();
        LevelMenu levelMenu = Make.Inactive(Make.Object(views, "LevelMenu")).AddComponent<LevelMenu>();
        // Its x is 6.25 - 4.3 = 1.95, while the other views sit at 0. The Multiplayer nav button
        // reveals it as the right side view.
        MultiplayerMenu multiplayerMenu = Make.Inactive(Make.Object(views, "MultiplayerMenu", 6.25f - 4.3f)).AddComponent<MultiplayerMenu>();
        // Built before the things that point to it: the daily gem manager, the top bar and each
        // gem take this shop reference.
        ShopMenu shopMenu = MakeShop(views);
        // Its levelMenu is filled only after MakeLevelMenu, in the wiring after the game view.
        NoLivesPopup noLivesPopup = Popup<NoLivesPopup>(views, "NoLivesPopup");
        noLivesPopup.lifeReplenishment = lifeReplenishment;
        noLivesPopup.timerText = Make.Label(noLivesPopup.gameObject, "NextLifeTimer", "", 0, 2);
        noLivesPopup.closeButton = Make.Button(noLivesPopup.gameObject, "NoLivesCloseButton", "OK", 0, -4);
        noLivesPopup.lifeManager = lifeManager;
        DailyGemPopup dailyGemPopup = Popup<DailyGemPopup>(views, "DailyGemPopup");
        // The gem display comes from the GemModelChanger helper. When its current gem is set and
        // it is on screen, Show prints it as "gem DailyGem: TYPE".
        dailyGemPopup.gemModelChanger = GemModelChanger(dailyGemPopup.gameObject, "DailyGem");
        dailyGemPopup.takeButton = Make.Button(dailyGemPopup.gameObject, "TakeGemButton", "OK", 0, -4);
        DailyTaskPopup dailyTaskPopup = Popup<DailyTaskPopup>(views, "DailyTaskPopup");
        dailyTaskPopup.taskText = Make.Label(dailyTaskPopup.gameObject, "TaskText", "", 0, 4);
        dailyTaskPopup.progressText = Make.Label(dailyTaskPopup.gameObject, "TaskProgress", "", 0, 2);
        dailyTaskPopup.timeLeftText = Make.Label(dailyTaskPopup.gameObject, "TaskTimeLeft", "", 0, 1);
        dailyTaskPopup.gemModelChanger = GemModelChanger(dailyTaskPopup.gameObject, "TaskGem");
        dailyTaskPopup.takeRewardButton = Make.Button(dailyTaskPopup.gameObject, "TakeRewardButton", "OK", -2, -4);
        dailyTaskPopup.closeButton = Make.Button(dailyTaskPopup.gameObject, "TaskCloseButton", "X", 2, -4);
        AchievementPopup achievementPopup = Popup<AchievementPopup>(views, "AchievementPopup");
        achievementPopup.taskTitle = Make.Label(achievementPopup.gameObject, "AchievementText", "", 0, 3);
        achievementPopup.gemModelChanger = GemModelChanger(achievementPopup.gameObject, "AchievementGem");
        // The OK button sits inside its own container object, which the popup keeps apart from the
        // button. The button itself is made as a GUIButton.
        achievementPopup.okButtonContainer = Make.Object(achievementPopup.gameObject, "AchievementOk", 0, -4);
        achievementPopup.okButton = Make.Button<GUIButton>(achievementPopup.okButtonContainer, "AchievementOkButton", "OK");
        AchievementMenu achievementMenu = MakeAchievementMenu(views);
        TheEndPopup theEndPopup = Popup<TheEndPopup>(views, "TheEndPopup");
        // Only the background is held by the popup. The label and the close button below are plain
        // children that it holds no reference to.
        theEndPopup.popupBackground = Make.Mesh(theEndPopup.gameObject, "TheEndBackground");
        Make.Label(theEndPopup.gameObject, "TheEndText", "The end", 0, 2);
        // A UI button whose click action closes the top popup through ViewManager. Commands.Tap
        // invokes such an onClick directly instead of sending the mouse messages. The position is
        // set after creation because UIButton takes no coordinates.
        Make.UIButton(theEndPopup.gameObject, "TheEndCloseButton", "OK", () => ViewManager.instance.ClosePopup()).transform.localPosition = new Vector3(0, -2, 0);
        CloseGamePopup closeGamePopup = Popup<CloseGamePopup>(views, "CloseGamePopup");
        Make.Label(closeGamePopup.gameObject, "CloseGameText", "Quit?", 0, 2);
        closeGamePopup.yesButton = Make.Button(closeGamePopup.gameObject, "QuitYesButton", "Yes", -2, -2);
        closeGamePopup.noButton = Make.Button(closeGamePopup.gameObject, "QuitNoButton", "No", 2, -2);
        // The object is named SpecialOfferPopup, so that is the name a tap uses and the name Show
        // prints as popup, though its component is a GemSpecialPopup.
        GemSpecialPopup specialOffer = Popup<GemSpecialPopup>(views, "SpecialOfferPopup");
        specialOffer.lifeManager = lifeManager;
        specialOffer.contentDescription = Make.Label(specialOffer.gameObject, "OfferContent", "", 0, 3);
        specialOffer.offerDescription = Make.Label(specialOffer.gameObject, "OfferText", "", 0, 1);
        specialOffer.buyButton = Make.Button(specialOffer.gameObject, "OfferBuyButton", "Buy", -2, -3);
        specialOffer.closeButton = Make.Button(specialOffer.gameObject, "OfferCloseButton", "X", 2, -3);
        // The "Ad" label is a child of the buy button, one unit below it, and the popup keeps its
        // GameObject.
        specialOffer.adText = Make.Label(specialOffer.buyButton.gameObject, "OfferAdText", "Ad", 0, -1).gameObject;
        // The connecting popup gets a label but no dismiss button. It is passed on to the friend
        // join listener and, through MakeSettings, to the analytics confirmation.
        GenericGlobalPopup connectingPopup = Popup<GenericGlobalPopup>(views, "ConnectingPopup");
        Make.Label(connectingPopup.gameObject, "ConnectingText", "%mp_connecting%");
        GenericGlobalPopup connectionLostPopup = Popup<GenericGlobalPopup>(views, "ConnectionLostPopup");
        Make.Label(connectionLostPopup.gameObject, "ConnectionLostText", "%mp_could_not_connect%", 0, 2);
        // Only the connection lost popup fills dismissButtonOrNull; the connecting popup above
        // leaves it unset.
        connectionLostPopup.dismissButtonOrNull = Make.Button(connectionLostPopup.gameObject, "ConnectionLostOkButton", "OK", 0, -2);
        // Builds the settings popup and the three analytics popups as siblings under the Views
        // root, and returns only the settings popup.
        GenericGlobalPopup settingsPopup = MakeSettings(views, connectingPopup);

        // The game view and the level map.
        LetterSpawner letterSpawner = MakeGameView(gameView, lifeManager, audio, noLivesPopup, dailyGemPopup, specialOffer, shopMenu, blockCamera, gemCamera);
        // The end popup is built inside MakeGameView, which is never given the level and
        // multiplayer menus or the achievement, daily task and end popups. Its links to them are
        // therefore set here, reached through the spawner that MakeGameView returned.
        GameEndPopup gameEndPopup = letterSpawner.gameEndPopup;
        gameEndPopup.gameView = gameView;
        gameEndPopup.multiplayerMenu = multiplayerMenu;
        gameEndPopup.levelMenu = levelMenu;
        gameEndPopup.lifeManager = lifeManager;
        gameEndPopup.noLivesPopup = noLivesPopup;
        gameEndPopup.achievementPopup = achievementPopup;
        gameEndPopup.dailyTaskPopup = dailyTaskPopup;
        gameEndPopup.theEndPopup = theEndPopup;
        // Needs livesCanvas, which MakeEndPopup creates inside MakeGameView, so this must follow
        // it.
        MakeLivesDisplay(gameEndPopup.livesCanvas, lifeManager, lifeReplenishment);
        // Also wires the level menu back to the game view and builds its pages, buttons and level
        // popup.
        MakeLevelMenu(levelMenu, gameView);
        noLivesPopup.levelMenu = levelMenu;
        // Fills fields of the Facebook and rank managers as well as the menu's own, since their
        // buttons and texts live inside the menu.
        MakeMultiplayerMenu(multiplayerMenu, fbManager, rankManager);

        // The links that could not be made earlier because one end did not exist yet.
        dailyGemManager.shopMenu = shopMenu;
        gameController.gameView = gameView;
        gameController.multiplayerMenu = multiplayerMenu;
        gameController.letterSpawner = letterSpawner;
        // The references ViewManager takes at startup, all set before Make.Activate at the end of
        // Build.
        viewManager.gameViewForStartup = gameView;
        viewManager.levelMenuForStartup = levelMenu;
        viewManager.noLivesPopupForStartup = noLivesPopup;
        viewManager.dailyGemPopupForStartup = dailyGemPopup;
        viewManager.dailyTaskPopupForStartup = dailyTaskPopup;
        viewManager.achievementPopupForStartup = achievementPopup;
        viewManager.lifeManagerForStartup = lifeManager;

        // The navigation buttons, wired to the views as the scene wires them.
        GameObject nav = Make.Root("NavButtons");
        // The container component goes on the nav root. The five buttons below are children of
        // that root, made by Nav.
        viewManager.navButtonContainer = nav.AddComponent<NavButtonContainer>();
        // The Levels button gets two actions, handed to Make.UIButton in this order: close the
        // side view, then set the level map as the base view.
        Nav(nav, "LevelMapButton", "Levels", -5, () => ViewManager.instance.CloseSideView(), () => ViewManager.instance.SetBaseView(levelMenu));
        Nav(nav, "ShopButton", "Shop", -2.5f, () => ViewManager.instance.ShowPopup(shopMenu));
        Nav(nav, "AchievementsButton", "Achievements", 0, () => ViewManager.instance.ShowPopup(achievementMenu));
        Nav(nav, "SettingsButton", "Settings", 2.5f, () => ViewManager.instance.ShowPopup(settingsPopup));
        // The Multiplayer button's object is kept so it can get a particle system and a highlight
        // component and also serve as the top bar's right menu button.
        GameObject mpButton = Nav(nav, "MultiplayerButton", "Multiplayer", 5, () => ViewManager.instance.RevealRightSideView(multiplayerMenu));
        mpButton.AddComponent<ParticleSystem>();
        mpButton.AddComponent<MultiplayerButtonHighlight>();
        // Found by name as a direct child of the nav root. This relies on Make.UIButton naming the
        // object as asked; otherwise Transform.Find returns null and reading .gameObject throws.
        letterSpawner.topBarUpdater.leftMenuButton = nav.transform.Find("LevelMapButton").gameObject;
        letterSpawner.topBarUpdater.rightMenuButton = mpButton;

        // The listener gets the quit popup. The escape key that Commands feeds through
        // Input.FeedKey is the back key.
        AndroidBackButtonListener backButton = Make.Root("BackButtonListener").AddComponent<AndroidBackButtonListener>();
        backButton.closeGamePopup = closeGamePopup;
        // Holds both connection popups and the multiplayer menu, all built above.
        FriendJoinListener friendJoin = Make.Root("FriendJoinListener").AddComponent<FriendJoinListener>();
        friendJoin.connectingPopup = connectingPopup;
        friendJoin.connectionLostPopup = connectionLostPopup;
        friendJoin.multiplayerMenu = multiplayerMenu;
        Make.Root("MemoryManager").AddComponent<MemoryManager>();
        Make.Root("LateLoader").AddComponent<LateLoader>();

        // Last, once every object exists and every field is wired.
        Make.Activate();
    }

    /// <summary>
    /// Places each navigation button at its x on a shared y of -10.3. The five calls in Build put
    /// them at x -5, -2.5, 0, 2.5 and 5.
    /// </summary>
    private static GameObject Nav(GameObject nav, string name, string label, float x, params UnityEngine.Events.UnityAction[] onClick)
    {
        GameObject button = Make.UIButton(nav, name, label, onClick).gameObject;
        button.transform.localPosition = new Vector3(x, -10.3f, 0);
        return button;
    }

    /// <summary>
    /// Each popup is an inactive child of Views with a mesh named NAME + " background", and the
    /// component T is added last. Unity runs Awake for a component on an inactive object only when
    /// that object becomes active, so fields that callers set after this returns are in place
    /// before Awake.
    /// </summary>
    private static T Popup<T>(GameObject views, string name) where T : View
    {
        GameObject go = Make.Inactive(Make.Object(views, name));
        Make.Mesh(go, name + " background");
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The audio manager gets two sources, one for effects and one for music, each on its own child
    /// object, plus its clips by name. boxSelect and wordAccepted each hold four variants.
    /// </summary>
    private static AudioManager MakeAudio(GameObject managers)
    {
        GameObject go = Make.Object(managers, "AudioManager");
        AudioManager audio = go.AddComponent<AudioManager>();
        audio.effectSource = Make.Object(go, "EffectSource").AddComponent<AudioSource>();
        audio.musicSource = Make.Object(go, "MusicSource").AddComponent<AudioSource>();
        audio.menuChange = Make.Clip("menuChange");
        audio.gemDropped = Make.Clip("gemDropped");
        audio.gemSelect = Make.Clip("gemSelect");
        audio.gemUse = Make.Clip("gemUse");
        audio.boxSelect = new[] { Make.Clip("boxSelect1"), Make.Clip("boxSelect2"), Make.Clip("boxSelect3"), Make.Clip("boxSelect4") };
        audio.boxSpawn = Make.Clip("boxSpawn");
        audio.levelWin = Make.Clip("levelWin");
        audio.levelFail = Make.Clip("levelFail");
        audio.wordAccepted = new[] { Make.Clip("wordAccepted2"), Make.Clip("wordAccepted3"), Make.Clip("wordAccepted4"), Make.Clip("wordAccepted5") };
        audio.wordRejected = Make.Clip("wordRejected");
        audio.multiplayerGameFound = Make.Clip("multiplayerGameFound");
        // Both music clip names end in "Music", the suffix that Commands.Show drops from its
        // sounds line along with "click".
        audio.intenseMusic = Make.Clip("intenseMusic");
        audio.calmMusic = Make.Clip("calmMusic");
        return audio;
    }

    // The prefabs: the board's blocks, the models that the model changers copy, the stat entry and
    // the achievement entry, and the effects that effect spawners copy.
    private static void MakePrefabs()
    {
        // Made inactive right away, before any template is added, so no prefab under it is ever
        // active.
        prefabs = Make.Root("Prefabs");
        Make.Inactive(prefabs);
        gemModels = new List<GemModelChanger.Model>();
        foreach (Gem.Type type in gemTypes)
        {
            // One model per gem type, named TYPE + "GemModel", for example PurpleGemModel, in the
            // order of gemTypes.
            gemModels.Add(new GemModelChanger.Model { gem = type, model = Make.Mesh(prefabs, type + "GemModel").gameObject });
        }
        fruitModels = new List<FruitModelChanger.Model>();
        // Runs over every fruit value except None, so a fruit added to Level.Fruit gets a model
        // here and a description in MakeGamePopup without changes to this code.
        foreach (Level.Fruit fruit in Enum.GetValues(typeof(Level.Fruit)))
        {
            if (fruit != Level.Fruit.None)
            {
                fruitModels.Add(new FruitModelChanger.Model { fruit = fruit, model = Make.Mesh(prefabs, fruit + "Model").gameObject });
            }
        }
    }

    /// <summary>
    /// Pairs a spawner on the parent, named NAME + "Spawner", with its particle template under the
    /// prefab holder, named NAME. With the name LetterHitEffect they become LetterHitEffectSpawner
    /// and LetterHitEffect.
    /// </summary>
    private static EffectSpawner Effect(GameObject parent, string name)
    {
        EffectSpawner spawner = Make.Object(parent, name + "Spawner").AddComponent<EffectSpawner>();
        spawner.effect = Make.Particles(prefabs, name);
        return spawner;
    }

    /// <summary>
    /// Builds a gem display one unit above its parent, with an Animator. Its parent field is its
    /// own transform and its models come from the shared list. The daily gem popup, the daily task
    /// popup, the achievement popup, the shop's daily offer and the achievement entry template all
    /// use this helper.
    /// </summary>
    private static GemModelChanger GemModelChanger(GameObject parent, string name)
    {
        GameObject go = Make.Object(parent, name, 0, 1);
        go.AddComponent<Animator>();
        GemModelChanger changer = go.AddComponent<GemModelChanger>();
        changer.parent = go.transform;
        changer.models = gemModels;
        return changer;
    }

    /// <summary>
    /// The template of a board letter, kept under the prefab holder. It has a 1 by 1 collider, a
    /// TouchableButton, a cube, a text and a joker mesh. Commands.Symbol reads the text's Renderer
    /// and colour (alpha below 0.5 prints lower case) and the joker icon's enabled flag.
    /// </summary>
    private static LetterButton MakeLetterButtonPrefab(LetterSpawner letterSpawner)
    {
        GameObject go = Make.Object(prefabs, "LetterButton");
        Make.Collider(go, 1, 1);
        LetterButton letter = go.AddComponent<LetterButton>();
        letter.button = go.AddComponent<TouchableButton>();
        // The pressed material is a new material made from the Unlit/Texture shader and named
        // LetterPressed.
        letter.pressedMaterial = new Material(Shader.Find("Unlit/Texture")) { name = "LetterPressed" };
        letter.backgroundCube = Make.Mesh(go, "Cube").transform;
        letter.letterText = Make.Text(go, "Letter", "", 0, 0);
        letter.jokerIcon = Make.Mesh(go, "Joker");
        letter.letterSpawner = letterSpawner;
        letter.selectedTexture = Make.Texture("LetterSelected");
        letter.templateTexture = Make.Texture("LetterTemplate");
        letter.flashTexture = Make.Texture("LetterFlash");
        letter.reusableBlockTexture = Make.Texture("LetterReusable");
        // Each of the four effect spawners is a child of the template, with its particle template
        // under the holder, made by Effect.
        letter.destroyedEffectSpawner = Effect(go, "LetterDestroyedEffect");
        letter.hitEffectSpawner = Effect(go, "LetterHitEffect");
        letter.gemUseEffectSpawner = Effect(go, "GemUseEffect");
        letter.gemUseRowEffectSpawner = Effect(go, "GemUseRowEffect");
        return letter;
    }

    /// <summary>
    /// Builds the game view's children and wires the spawner and the game view to them. The
    /// returned spawner holds the word, the score manager, the popups, the next block indicator,
    /// the top bar and the finger. Build then reaches the end popup through its gameEndPopup.
    /// </summary>
    private static LetterSpawner MakeGameView(GameView gameView, LifeManager lifeManager, AudioManager audio, NoLivesPopup noLivesPopup,
        DailyGemPopup dailyGemPopup, GemSpecialPopup specialOffer, ShopMenu shopMenu, Camera blockCamera, Camera gemCamera)
    {
        GameObject view = gameView.gameObject;
        GameObject area = Make.Object(view, "GameArea");
        area.AddComponent<MeshRenderer>();
        // A mesh with only bounds, 12.5 by 20 and flat in z, and no vertices. The game view keeps
        // its transform as gameArea.
        area.AddComponent<MeshFilter>().mesh = new Mesh { name = "GameArea", bounds = new Bounds(Vector3.zero, new Vector3(12.5f, 20f, 0f)) };

        GameObject board = Make.Object(view, "Board");
        // The Board object carries both spawners. Commands.Show treats everything under this
        // transform as the board: it prints the board as a grid and leaves the texts, taps and
        // gems under it out of the other lists.
        LetterSpawner spawner = board.AddComponent<LetterSpawner>();
        OpponentBoardSpawner opponentSpawner = board.AddComponent<OpponentBoardSpawner>();
        spawner.nextLetterPos = new Point(0, 0);
        spawner.nextGemDropProbabilityMultiplier = 0.5f;

        GameObject touchArea = Make.Object(view, "TouchArea");
        // Covers 12.5 by 25 units on touchLayer. TouchScreen is then given the camera and the
        // spawner.
        Make.Collider(touchArea, 12.5f, 25f, touchLayer);
        TouchScreen touchScreen = touchArea.AddComponent<TouchScreen>();
        touchScreen.mainCamera = mainCamera;
        touchScreen.letterSpawner = spawner;

        // The prefabs of the board.
        spawner.letterButtonPrefab = MakeLetterButtonPrefab(spawner);
        // An objective block. isObjective makes Commands.Symbol print it as "@", and its
        // FruitModelChanger draws from the fruit models.
        GameObject objective = Make.Object(prefabs, "ObjectiveBlock");
        Block objectiveBlock = objective.AddComponent<Block>();
        objectiveBlock.isObjective = true;
        FruitModelChanger fruitChanger = objective.AddComponent<FruitModelChanger>();
        fruitChanger.parent = objective.transform;
        fruitChanger.models = fruitModels;
        spawner.objectiveBlockPrefab = objectiveBlock;
        // A gem block. isGem makes Symbol print it as "$"; unlike the other gem displays, its
        // GemModelChanger is also given the block.
        GameObject gemBlockObject = Make.Object(prefabs, "GemBlock");
        Block gemBlock = gemBlockObject.AddComponent<Block>();
        gemBlock.isGem = true;
        GemModelChanger gemChanger = gemBlockObject.AddComponent<GemModelChanger>();
        gemChanger.parent = gemBlockObject.transform;
        gemChanger.block = gemBlock;
        gemChanger.models = gemModels;
        spawner.gemBlockPrefab = gemBlock;
        // Commands.ShowBoard marks a place "#" on the opponent grid when a live OpponentBlock's
        // targetPosition lies within 0.1 of that place in both x and y.
        GameObject opponentObject = Make.Object(prefabs, "OpponentBlock");
        OpponentBlock opponentBlock = opponentObject.AddComponent<OpponentBlock>();
        opponentBlock.backgroundCube = Make.Mesh(opponentObject, "Cube").transform;
        opponentBlock.blockSpawner = opponentSpawner;
        opponentBlock.templateTexture = Make.Texture("OpponentTemplate");
        opponentBlock.reusableBlockTexture = Make.Texture("OpponentReusable");
        opponentSpawner.opponentBlockPrefab = opponentBlock;

        // What the board's words and scores go through.
        GameObject scoreObject = Make.Object(view, "ScoreManager");
        ScoreManager scoreManager = scoreObject.AddComponent<ScoreManager>();
        // The score popup is an inactive text object that carries ScorePopup, TextOutline and an
        // Animator together.
        GameObject popupObject = Make.Inactive(Make.Text(view, "ScorePopup", "", 0, 0).gameObject);
        scoreManager.popup = popupObject.AddComponent<ScorePopup>();
        scoreManager.popup.outline = popupObject.AddComponent<TextOutline>();
        // An empty array, so the outline has no copies.
        scoreManager.popup.outline.outlineCopies = new TextMesh[0];
        scoreManager.popup.animator = popupObject.AddComponent<Animator>();
        WordToTry word = Make.Object(view, "WordToTry").AddComponent<WordToTry>();
        word.scoreManager = scoreManager;
        // The try button sits at (4.5, 5.5), the same height as the next block indicator.
        word.tryButton = Make.Button(view, "TryButton", "OK", 4.5f, 5.5f, 2.5f, 1f);

        // Each helper gets what it links to: the top bar needs the shop, and the end popup needs
        // the spawner and the score manager.
        TopBarUpdater topBar = MakeTopBar(view, scoreManager, spawner, shopMenu);
        NextBlockIndicator next = MakeNextBlock(view, spawner);
        GamePopup gamePopup = MakeGamePopup(view);
        GameEndPopup endPopup = MakeEndPopup(view, spawner, scoreManager);

        // Two inactive popups of the game view, each with OK and X buttons; only the connection
        // lost one has a label.
        GenericPopup connectionLost = Make.Inactive(Make.Object(view, "GameConnectionLostPopup")).AddComponent<GenericPopup>();
        Make.Label(connectionLost.gameObject, "GameConnectionLostText", "%mp_could_not_connect%", 0, 2);
        connectionLost.okButton = Make.Button(connectionLost.gameObject, "GameConnectionLostOkButton", "OK", -2, -2);
        connectionLost.closeButton = Make.Button(connectionLost.gameObject, "GameConnectionLostCloseButton", "X", 2, -2);
        GenericPopup reminder = Make.Inactive(Make.Object(view, "ReminderPopup")).AddComponent<GenericPopup>();
        reminder.okButton = Make.Button(reminder.gameObject, "ReminderOkButton", "OK", -2, -2);
        reminder.closeButton = Make.Button(reminder.gameObject, "ReminderCloseButton", "X", 2, -2);

        GameObject vibrations = Make.Object(view, "Vibrations");
        vibrations.AddComponent<iOSHapticFeedback>();
        // The tutorial finger is drawn at z -2. Commands.ShowBoard prints it only while this
        // MeshRenderer is enabled and its material's alpha is above 0.
        GameObject fingerObject = Make.Object(view, "TutorialFinger", 0, 0, -2);
        fingerObject.AddComponent<MeshRenderer>();

        spawner.word = word;
        spawner.lifeManager = lifeManager;
        spawner.scoreManager = scoreManager;
        spawner.gamePopup = gamePopup;
        spawner.gameEndPopup = endPopup;
        spawner.connectionLostPopup = connectionLost;
        spawner.specialOfferPopup = specialOffer;
        spawner.reminderPopup = reminder;
        spawner.blockIndicator = next;
        spawner.gameView = gameView;
        // The tutorial text is a label at y 6.5, and the spawner keeps its GameObject.
        spawner.tutorialDescription = Make.Label(view, "TutorialText", "", 0, 6.5f).gameObject;
        spawner.vibrations = vibrations.AddComponent<PaperFruitsVibrationManager>();
        spawner.topBarUpdater = topBar;
        spawner.finger = fingerObject.AddComponent<TutorialFinger>();

        // Must follow the topBarUpdater assignment above. MakeGems writes gemPrefab through
        // spawner.topBarUpdater, which would still be null before it.
        MakeGems(view, spawner, shopMenu);

        // The wait screen of a match, with its countdown; the end of its reveal starts the game.
        GameObject waitScreen = Make.Inactive(Make.Object(view, "MPWaitScreen"));
        // The wait screen is inactive and carries both the reveal Animator and MPCountdown. The
        // countdown's own Animator sits on its text object.
        Animator waitAnimator = waitScreen.AddComponent<Animator>();
        waitAnimator.DeclareClip("waitScreenReveal", 3.2f, "StartGame");
        MPCountdown countdown = waitScreen.AddComponent<MPCountdown>();
        countdown.waitingText = Make.Label(waitScreen, "WaitingText", "%mp_connecting%", 0, 2).gameObject;
        GameObject countdownText = Make.Text(waitScreen, "Countdown", "", 0, 0).gameObject;
        countdown.countdownAnimator = countdownText.AddComponent<Animator>();

        gameView.letterSpawner = spawner;
        gameView.lifeManager = lifeManager;
        gameView.audioManager = audio;
        // The game view's end OK button is the OK button of the match result screen from
        // MakeEndPopup.
        gameView.gameEndOkButton = endPopup.gameEndOkButton;
        gameView.gameArea = area.transform;
        gameView.blockCamera = blockCamera;
        gameView.gemCamera = gemCamera;
        gameView.gameStartPopup = gamePopup;
        gameView.MPWaitScreen = waitScreen;
        gameView.noLivesPopup = noLivesPopup;
        gameView.dailyGemPopup = dailyGemPopup;
        return spawner;
    }

    private static TopBarUpdater MakeTopBar(GameObject view, ScoreManager scoreManager, LetterSpawner spawner, ShopMenu shopMenu)
    {
        // The bar at y 9.5 holds moves at x -4, score at 0 and time at 4, a combo text one unit
        // lower, and the gem description panel with its buy menu.
        GameObject bar = Make.Object(view, "TopBar", 0, 9.5f);
        TopBarUpdater topBar = bar.AddComponent<TopBarUpdater>();
        topBar.movesTextObject = Make.Object(bar, "Moves", -4, 0);
        topBar.wordsLeft = Make.Text(topBar.movesTextObject, "WordsLeft", "");
        topBar.scoreTextObject = Make.Object(bar, "ScoreBox", 0, 0);
        topBar.score = Make.Text(topBar.scoreTextObject, "Score", "");
        topBar.timeTextObject = Make.Object(bar, "Time", 4, 0);
        topBar.timeLeft = Make.Text(topBar.timeTextObject, "TimeLeft", "");
        topBar.currentCombo = Make.Text(bar, "Combo", "", 0, -1);
        topBar.scoreManager = scoreManager;
        topBar.wordWarningEffect = Make.Particles(topBar.movesTextObject, "WordWarningEffect");
        GameObject description = Make.Object(bar, "GemDescription", 0, 3.4f, -3.3f);
        topBar.gemDescriptionObject = description.transform;
        topBar.gemDescriptionText = Make.Label(description, "GemDescriptionText", "", 0, 0);
        // The buy menu starts inactive inside the description panel.
        topBar.gemBuyMenu = Make.Inactive(Make.Object(description, "GemBuyMenu"));
        topBar.gemBuyText = Make.Label(topBar.gemBuyMenu, "GemBuyText", "", 0, 0);
        topBar.gemBuyButton = Make.Button(topBar.gemBuyMenu, "GemBuyButton", "Buy", 0, -1);
        topBar.gemCount = Make.Label(description, "GemDescriptionCount", "", 3, 0);
        topBar.gemImage = Make.Mesh(description, "GemImage", -3, 0).gameObject;
        topBar.gemCenterPosition = Make.Object(bar, "GemCenter", 0, -2).transform;
        topBar.friendsIcon = Make.Mesh(bar, "FriendsIcon", 5.5f, 0);
        // gemList must already exist, because this adds to it without creating it. Entry i takes
        // gemTypes[i], gemSpecials[i] and gemProducts[i]; for i 3 that is Green, FindLongestWord
        // and -1, no product.
        for (int i = 0; i < gemTypes.Length; i++)
        {
            topBar.gemList.Add(new TopBarUpdater.GemInfo { gemType = gemTypes[i], gemSpecial = gemSpecials[i], IAPIndex = gemProducts[i], image = Make.Texture(gemTypes[i] + "Gem") });
        }
        return topBar;
    }

    // The five gems under the top bar: each is pressed on its button and dragged onto a letter.
    private static void MakeGems(GameObject view, LetterSpawner spawner, ShopMenu shopMenu)
    {
        // The row sits at y 7. Holder i is at x -5 + 2.5i, so the five holders are at -5, -2.5, 0,
        // 2.5 and 5.
        GameObject row = Make.Object(view, "Gems", 0, 7f);
        Gem prefab = null;
        for (int i = 0; i < gemTypes.Length; i++)
        {
            string name = gemTypes[i] + "Gem";
            GameObject holder = Make.Object(row, name + "Holder", -5 + 2.5f * i, 0);
            Gem gem = holder.AddComponent<Gem>();
            gem.gemType = gemTypes[i];
            gem.effect = gemSpecials[i];
            // The shape and the faded mesh share one model container, and only the shape gets a
            // Rotater.
            gem.modelContainer = Make.Object(holder, name + "Model");
            gem.gemModel = Make.Mesh(gem.modelContainer, name + "Shape");
            gem.gemModel.gameObject.AddComponent<Rotater>();
            gem.gemModelFaded = Make.Mesh(gem.modelContainer, name + "Faded");
            gem.gemModel.gameObject.layer = gemLayer;
            gem.gemModelFaded.gameObject.layer = gemLayer;
            // The hit box carries the gem's plain name, such as PurpleGem, with no label, at the
            // holder's origin.
            gem.hitBox = Make.Button(holder, name, null, 0, 0, 2, 2);
            gem.mainCamera = mainCamera;
            gem.letterSpawner = spawner;
            gem.shopMenu = shopMenu;
            // The count and the price labels sit at the same offset, (0.8, -0.8).
            gem.countText = Make.Label(holder, name + "Count", "", 0.8f, -0.8f);
            gem.dollarIconText = Make.Label(holder, name + "Price", "$", 0.8f, -0.8f);
            gem.gemClickEffectSpawner = Effect(holder, name + "ClickEffect");
            gem.gemDragEffectSpawner = Effect(holder, name + "DragEffect");
            // Keeps the first gem made, Purple, and hands it to the top bar as gemPrefab.
            prefab = prefab ?? gem;
        }
        spawner.topBarUpdater.gemPrefab = prefab;
    }

    private static NextBlockIndicator MakeNextBlock(GameObject view, LetterSpawner spawner)
    {
        // The indicator at (0, 5.5) has a 2 by 2 collider and a TouchMovable that holds the
        // indicator and the camera. ShowBoard prints the next block's x from this object's
        // position while the arrows' Renderer is enabled.
        GameObject go = Make.Object(view, "NextBlock", 0, 5.5f);
        Make.Collider(go, 2, 2);
        NextBlockIndicator next = go.AddComponent<NextBlockIndicator>();
        next.letterSpawner = spawner;
        next.nextLetter = Make.Text(go, "NextLetter", "");
        next.timer = Make.Mesh(go, "NextTimer").gameObject;
        next.arrows = Make.Mesh(go, "NextArrows").gameObject;
        TouchMovable movable = go.AddComponent<TouchMovable>();
        movable.nextBlockIndicator = next;
        movable.mainCamera = mainCamera;
        return next;
    }

    private static GamePopup MakeGamePopup(GameObject view)
    {
        // The popup is inactive at z -4, in front of the board, like the end popup.
        GameObject go = Make.Inactive(Make.Object(view, "GamePopup", 0, 0, -4));
        GamePopup popup = go.AddComponent<GamePopup>();
        popup.popupBackground = Make.Mesh(go, "GamePopupBackground");
        popup.description = Make.Label(go, "GamePopupText", "", 0, 2);
        popup.lowerText = Make.Label(go, "GamePopupNumber", "", 0, 0);
        popup.tutorialDescription = Make.Label(go, "GamePopupTutorialText", "", 0, -1);
        popup.fruitTex = Make.Mesh(go, "GamePopupFruit", 0, 4);
        popup.okButton = Make.Button(go, "GamePopupOkButton", "OK", 0, -4);
        // One FruitDescription per fruit model, each with a texture named FRUIT + "Picture" and
        // the fruit's enum name as its text. fruitModels holds no None, so neither does this list.
        foreach (FruitModelChanger.Model model in fruitModels)
        {
            popup.descriptions.Add(new GamePopup.FruitDescription { fruit = model.fruit, fruitTex = Make.Texture(model.fruit + "Picture"), fruitDesc = model.fruit.ToString() });
        }
        return popup;
    }

    /// <summary>
    /// A rank display: a SpriteRenderer child for the picture and a name label one unit below. It
    /// is used for both players' ranks in a match result and for the new rank in the rank-up.
    /// </summary>
    private static RankIcon RankIcon(GameObject parent, string name, float x, float y)
    {
        GameObject go = Make.Object(parent, name, x, y);
        RankIcon icon = go.AddComponent<RankIcon>();
        icon.rankSprite = Make.Object(go, name + "Picture").AddComponent<SpriteRenderer>();
        icon.rankName = Make.Label(go, name + "Name", "", 0, -1);
        return icon;
    }

    private static GameEndPopup MakeEndPopup(GameObject view, LetterSpawner spawner, ScoreManager scoreManager)
    {
        // Inactive at z -4, with an Animator on the popup object itself.
        GameObject go = Make.Inactive(Make.Object(view, "GameEndPopup", 0, 0, -4));
        go.AddComponent<Animator>();
        GameEndPopup end = go.AddComponent<GameEndPopup>();
        end.letterSpawner = spawner;
        end.scoreManager = scoreManager;
        end.winBackground = Make.Mesh(go, "WinBackground").gameObject;
        end.loseBackground = Make.Mesh(go, "LoseBackground").gameObject;

        // The name prompt, shown to a player who has not chosen a name.
        GameObject nameScreen = Make.Inactive(Make.Object(go, "NameScreen"));
        // The name prompt starts inactive and is kept by the popup as nameScreen.
        NameChanger nameChanger = nameScreen.AddComponent<NameChanger>();
        Make.Label(nameScreen, "NamePrompt", "Name", 0, 4);
        nameChanger.nameText = Make.Label(nameScreen, "NameText", "", 0, 2);
        // The name label carries the collider and the TextInput itself.
        Make.Collider(nameChanger.nameText.gameObject, 8, 1.5f);
        nameChanger.textInput = nameChanger.nameText.gameObject.AddComponent<TextInput>();
        nameChanger.statusText = Make.Label(nameScreen, "NameStatus", "", 0, 0);
        nameChanger.nameOKButton = Make.Button(nameScreen, "NameOkButton", "OK", 0, -3);
        end.nameScreen = nameChanger;

        // The result of a level.
        GameObject scoreScreen = Make.Object(go, "ScoreScreen");
        end.scoreScreen = scoreScreen;
        end.resultTextsContainer = Make.Object(scoreScreen, "ResultTexts", 0, 5);
        end.winLoseText = Make.Label(end.resultTextsContainer, "WinLoseText", "", 0, 0);
        end.resultText = Make.Label(end.resultTextsContainer, "ResultText", "", 0, -1);
        end.recordText = Make.Label(end.resultTextsContainer, "RecordText", "", 0, -2);
        // Each button object serves two fields. LevelsButton is also loseChaptersButton,
        // NextButton is both winNextButton and winChaptersButton, RetryButton is loseRetryButton,
        // and PlayAgainButton is winRetryButton. Levels and Next share the place (-3, -7), and
        // Retry and PlayAgain share (3, -7).
        end.backToLevelMenuButton1 = Make.Button(scoreScreen, "LevelsButton", "Levels", -3, -7);
        end.loseChaptersButton = end.backToLevelMenuButton1.gameObject;
        end.backToLevelMenuButton2 = Make.Button(scoreScreen, "NextButton", "Next", -3, -7);
        end.winNextButton = end.backToLevelMenuButton2.gameObject;
        end.winChaptersButton = end.winNextButton;
        end.retryButton1 = Make.Button(scoreScreen, "RetryButton", "Retry", 3, -7);
        end.loseRetryButton = end.retryButton1.gameObject;
        end.retryButton2 = Make.Button(scoreScreen, "PlayAgainButton", "Retry", 3, -7);
        end.winRetryButton = end.retryButton2.gameObject;

        // The result of a match.
        GameObject mpScreen = Make.Inactive(Make.Object(go, "MPScoreScreen"));
        // The match result screen starts inactive, while the level result screen above does not.
        end.MPScoreScreen = mpScreen;
        end.mpWinLoseText = Make.Label(mpScreen, "MPWinLoseText", "", 0, 7);
        end.mpScoresText = Make.Label(mpScreen, "MPScores", "", 0, 6);
        end.mpPlayerNameText = Make.Label(mpScreen, "MPPlayerName", "", -3, 5);
        end.mpOpponentNameText = Make.Label(mpScreen, "MPOpponentName", "", 3, 5);
        end.mpPlayerAvatar = Make.Mesh(mpScreen, "MPPlayerAvatar", -3, 4);
        end.mpOpponentAvatar = Make.Mesh(mpScreen, "MPOpponentAvatar", 3, 4);
        end.mpPlayerRatingChange = Make.Label(mpScreen, "MPPlayerRatingChange", "", -3, 3);
        end.mpOpponentRatingChange = Make.Label(mpScreen, "MPOpponentRatingChange", "", 3, 3);
        end.mpMyRankIcon = RankIcon(mpScreen, "MPPlayerRank", -3, 2);
        end.mpMyRankText = Make.Label(mpScreen, "MPPlayerRankName", "", -3, 0.5f);
        end.mpOpponentRankIcon = RankIcon(mpScreen, "MPOpponentRank", 3, 2);
        end.mpOpponentRankText = Make.Label(mpScreen, "MPOpponentRankName", "", 3, 0.5f);
        end.rematchObject = Make.Object(mpScreen, "Rematch", 3, -7);
        // The rematch button is made as a GUIButton. The next line finds its label child as
        // "RematchButton label", which relies on that naming; Transform.Find returns null when no
        // such child exists.
        end.rematchButton = Make.Button<GUIButton>(end.rematchObject, "RematchButton", "Rematch");
        ((GUIButton)end.rematchButton).objToMoveWithButton = end.rematchButton.transform.Find("RematchButton label");
        // The "Opponent left" text starts inactive at the rematch place, (3, -7).
        end.opponentLeftText = Make.Inactive(Make.Label(mpScreen, "OpponentLeftText", "Opponent left", 3, -7).gameObject);
        end.gameEndOkButton = Make.Button(mpScreen, "MPOkButton", "OK", -3, -7);

        // The statistics, the celebrations and the lives.
        GameObject statsObject = Make.Object(go, "Stats", 0, -1);
        // The statistics sit one unit down, with single player stats turned on and a scroller that
        // takes touches.
        end.stats = statsObject.AddComponent<EndGameStats>();
        end.stats.singlePlayerStatsEnabled = true;
        GameObject scroller = Make.Object(statsObject, "StatsScroller");
        end.stats.statsScroller = scroller.AddComponent<EndStatsScroller>();
        // The stat template is a label under the prefab holder, so it is never active itself.
        end.stats.statsScroller.statPrefab = Make.Label(prefabs, "Stat", "");
        end.stats.statsScroller.touchEnabled = true;
        scroller.AddComponent<StatsFadeHandler>();
        end.confetti = Make.Particles(go, "Confetti");
        // The rank-up container starts inactive and holds its own confetti and the new rank icon.
        end.rankUpContainer = Make.Inactive(Make.Object(go, "RankUp"));
        RankAnimationHandler rankUp = end.rankUpContainer.AddComponent<RankAnimationHandler>();
        rankUp.confetti = Make.Particles(end.rankUpContainer, "RankUpConfetti");
        rankUp.newRankIcon = RankIcon(end.rankUpContainer, "NewRank", 0, 2);
        // The progress popup is inactive at z -1, with a text and an OK button.
        GameObject progress = Make.Inactive(Make.Object(go, "ProgressPopup", 0, 0, -1));
        end.progressPopup = progress.AddComponent<ProgressPopup>();
        end.progressPopup.progressText = Make.Label(progress, "ProgressText", "", 0, 1);
        end.progressPopup.closeButton = Make.Button(progress, "ProgressCloseButton", "OK", 0, -2);
        // The lives canvas at y 8 gets its own Canvas on the main camera. Build later adds the
        // hearts to it through MakeLivesDisplay.
        end.livesCanvas = Make.Object(go, "LivesCanvas", 0, 8);
        end.livesCanvas.AddComponent<Canvas>().worldCamera = mainCamera;
        return end;
    }

    /// <summary>
    /// Builds one heart per life up to LifeManager.maxLives, named "Heart 1" upward, each with a
    /// grey image and a red image on top. heartList is created here, and Commands.Show prints each
    /// heart's red fillAmount.
    /// </summary>
    private static void MakeLivesDisplay(GameObject canvas, LifeManager lifeManager, LifeReplenishment lifeReplenishment)
    {
        HeartAnimationManager hearts = canvas.AddComponent<HeartAnimationManager>();
        hearts.lifeManager = lifeManager;
        hearts.lifeReplenishment = lifeReplenishment;
        hearts.heartList = new List<HeartGUI>();
        for (int i = 0; i < LifeManager.maxLives; i++)
        {
            RectTransform heart = Make.Rect(canvas, "Heart " + (i + 1), 100, 100);
            HeartGUI gui = heart.gameObject.AddComponent<HeartGUI>();
            gui.heartGrey = Make.Rect(heart.gameObject, "Grey", 100, 100).gameObject.AddComponent<UnityEngine.UI.Image>();
            gui.heartRed = Make.Rect(heart.gameObject, "Red", 100, 100).gameObject.AddComponent<UnityEngine.UI.Image>();
            hearts.heartList.Add(gui);
        }
    }

    // The level map: pages of ten level buttons, the first levels on the last page of the scroll
    // content, and the popup of a level.
    private static void MakeLevelMenu(LevelMenu levelMenu, GameView gameView)
    {
        // 15 pages of 10 buttons give levels 1 to 150, and the content is 1920 × 15 = 28800 tall.
        const int pageCount = 15;
        const int buttonsPerPage = 10;
        GameObject menu = levelMenu.gameObject;
        levelMenu.gameView = gameView;
        RectTransform scroll = Make.Rect(menu, "LevelMap", 1080, 1920);
        UnityEngine.UI.ScrollRect scrollRect = scroll.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
        scrollRect.viewport = Make.Rect(scroll.gameObject, "LevelMapViewport", 1080, 1920);
        scrollRect.content = Make.Rect(scrollRect.viewport.gameObject, "LevelMapContent", 1080, 1920 * pageCount);
        levelMenu.scrollView = scroll.gameObject.AddComponent<LevelMenuScrollView>();
        // Pages are made from the last to the first, Chapter 15 first, so the first levels are
        // made last among the content's children.
        for (int page = pageCount - 1; page >= 0; page--)
        {
            RectTransform pageRect = Make.Rect(scrollRect.content.gameObject, "Chapter " + (page + 1), 1080, 1920);
            ChapterPage chapter = pageRect.gameObject.AddComponent<ChapterPage>();
            chapter.content = Make.Object(pageRect.gameObject, "Chapter " + (page + 1) + " levels");
            for (int i = 0; i < buttonsPerPage; i++)
            {
                // For page 2 and i 3 the number is 2 × 10 + 3 + 1 = 24. The x is (i % 2) × 4 - 2,
                // so -2 for even i and 2 for odd i. The y is i × 1.8 - 8, from -8 at i 0 up to 8.2
                // at i 9.
                int number = page * buttonsPerPage + i + 1;
                // Hidden until the map shows the levels up to the unlocked one.
                Button button = Make.Button(chapter.content, "Level " + number, null, (i % 2) * 4 - 2, i * 1.8f - 8);
                Make.Inactive(button.gameObject);
                LevelButton levelButton = button.gameObject.AddComponent<LevelButton>();
                levelButton.label = Make.UIText(button.gameObject, "Level " + number + " number");
            }
            // Only the first chapter gets the tutorial hand, made inactive.
            if (page == 0)
            {
                chapter.tutorialHand = Make.Inactive(Make.Mesh(pageRect.gameObject, "TutorialHand").gameObject);
            }
        }
        levelMenu.beginTutorialButton = Make.Button(menu, "TutorialButton", "Tutorial", 4, 9.5f);

        // The level popup is an inactive 900 by 1200 rect with an Image and a CanvasGroup. It
        // holds the play and close buttons and the score texts, and the level menu keeps it.
        GameObject popupObject = Make.Inactive(Make.Rect(menu, "LevelPopup", 900, 1200).gameObject);
        popupObject.AddComponent<UnityEngine.UI.Image>();
        popupObject.AddComponent<CanvasGroup>();
        LevelButtonPopup popup = popupObject.AddComponent<LevelButtonPopup>();
        popup.chapterMenu = levelMenu;
        popup.playButton = Make.Button(popupObject, "PlayButton", "Play", 0, -4);
        popup.closeButton = Make.Button(popupObject, "LevelPopupCloseButton", "X", 4, 5);
        popup.title = Make.UIText(popupObject, "LevelTitle");
        popup.yourScore = Make.UIText(popupObject, "YourScore");
        popup.worldScore1 = Make.UIText(popupObject, "WorldScore1");
        popup.worldScore2 = Make.UIText(popupObject, "WorldScore2");
        popup.worldScore3 = Make.UIText(popupObject, "WorldScore3");
        popup.friendScore1 = Make.UIText(popupObject, "FriendScore1");
        popup.friendScore2 = Make.UIText(popupObject, "FriendScore2");
        popup.friendScore3 = Make.UIText(popupObject, "FriendScore3");
        levelMenu.levelButtonPopup = popup;
    }

    private static void MakeMultiplayerMenu(MultiplayerMenu menu, FBManager fbManager, RankManager rankManager)
    {
        // Fills the menu and also the Facebook and rank managers, whose buttons and texts live in
        // the menu. The arena part starts active; the friend list and the match dialog start
        // inactive.
        GameObject go = menu.gameObject;
        menu.arenaButton = Make.Button(go, "ArenaButton", "Arena", -2, 8);
        menu.friendListButton = Make.Button(go, "FriendsButton", "Friends", 2, 8);

        menu.arenaMenu = Make.Object(go, "ArenaMenu");
        menu.randomButtonObject = Make.Object(menu.arenaMenu, "RandomMatch", 0, -2);
        // The random match button has no label of its own; its text is a child label.
        menu.randomButton = Make.Button(menu.randomButtonObject, "PlayRandomButton", null);
        menu.randomText = Make.Label(menu.randomButton.gameObject, "PlayRandomText", "%mp_arena_play%");
        menu.searchIndicator = Make.Mesh(menu.arenaMenu, "SearchIndicator", 0, -3.5f).gameObject;
        menu.matchingAnim = Make.Inactive(Make.Object(menu.arenaMenu, "Matching", 0, 1));
        // The searching animation loops, its events passing a made-up name from one side to the other.
        Animator matchingAnimator = menu.matchingAnim.AddComponent<Animator>();
        matchingAnimator.DeclareClip("matching", 2f, "NameUpdateEventOne", 1f, true);
        matchingAnimator.DeclareClip("matching", 2f, "NameUpdateEventTwo", 2f, true);
        MatchingAnimationHandler matching = menu.matchingAnim.AddComponent<MatchingAnimationHandler>();
        matching.dummyOne = Make.Label(menu.matchingAnim, "MatchingName1", "", -2, 0);
        matching.dummyTwo = Make.Label(menu.matchingAnim, "MatchingName2", "", 2, 0);
        matching.desc = Make.Label(menu.matchingAnim, "MatchingText", "", 0, 1);
        GameObject rank = Make.Object(menu.arenaMenu, "Rank", 0, 4);
        menu.rankHandler = rank.AddComponent<MPMenuRankHandler>();
        menu.rankHandler.rankSprite = Make.Object(rank, "RankPicture").AddComponent<SpriteRenderer>();
        menu.rankHandler.skillName = Make.Label(rank, "RankName", "", 0, -1);
        menu.rankHandler.playButton = menu.randomButton.transform;
        menu.rankHandler.matchingContainer = menu.matchingAnim.transform;
        // The rank manager reaches the arena's rank display through this handler.
        rankManager.mpMenuRankHandler = menu.rankHandler;

        menu.friendListMenu = Make.Inactive(Make.Object(go, "FriendListMenu"));
        menu.facebookButtonObject = Make.Object(menu.friendListMenu, "Facebook", 0, 5);
        // The Facebook and invite buttons have no labels; their texts are separate siblings, and
        // the Facebook manager holds both.
        fbManager.fbConnectButton = Make.Button(menu.facebookButtonObject, "FacebookButton", null);
        fbManager.fbConnectText = Make.Text(menu.facebookButtonObject, "FacebookText", "Facebook");
        menu.playerListRoot = Make.Object(menu.friendListMenu, "PlayerList", 0, 1);
        fbManager.PlayerList = menu.playerListRoot.AddComponent<MPPlayerListScroller>();
        fbManager.playerListRoot = menu.playerListRoot;
        menu.inviteMoreFriendsButton = Make.Object(menu.friendListMenu, "InviteMoreFriends", 0, -3);
        fbManager.inviteButton = Make.Button(menu.inviteMoreFriendsButton, "InviteButton", null);
        fbManager.inviteText = Make.Text(menu.inviteMoreFriendsButton, "InviteText", "Invite");
        menu.waitingForResponseText = Make.Label(menu.friendListMenu, "WaitingForFriendText", "Waiting", 0, 3).gameObject;
        menu.cancelWaitingForFriendResponseButtonContainer = Make.Object(menu.friendListMenu, "CancelWaiting", 0, 2);
        menu.cancelWaitingForFriendResponseButton = Make.Button(menu.cancelWaitingForFriendResponseButtonContainer, "CancelWaitingButton", "Cancel");
        GameObject share = Make.Object(menu.friendListMenu, "Share", 0, -5);
        ShareURL shareUrl = share.AddComponent<ShareURL>();
        shareUrl.shareButton = Make.Button(share, "ShareButton", "Share");
        shareUrl.image = Make.Texture("ShareImage");
        // The share object also serves as the Facebook manager's invite button shown before login.
        fbManager.preLoginInviteButton = share;
        fbManager.fbDialog = Make.Inactive(Make.Object(menu.friendListMenu, "FacebookDialog"));
        fbManager.fbDialogText = Make.Text(fbManager.fbDialog, "FacebookDialogText", "");
        menu.hintText = Make.Text(menu.friendListMenu, "MPHintText", "", 0, -1);
        // The hint text is held by the menu as text and by the Facebook manager through a MenuText
        // on the same object.
        fbManager.mpHintText = menu.hintText.gameObject.AddComponent<MenuText>();

        menu.matchDialog = Make.Inactive(Make.Object(go, "MatchDialog", 0, 0, -1));
        menu.dialogText = Make.Label(menu.matchDialog, "MatchText", "", 0, 3);
        menu.opponentName = Make.Label(menu.matchDialog, "OpponentName", "", 0, 2);
        menu.acceptObject = Make.Object(menu.matchDialog, "Accept", -2, -1);
        menu.acceptButton = Make.Button(menu.acceptObject, "AcceptButton", "OK");
        menu.rejectObject = Make.Object(menu.matchDialog, "Reject", 2, -1);
        menu.rejectButton = Make.Button(menu.rejectObject, "RejectButton", "X");
        menu.waitIndicator = Make.Mesh(menu.matchDialog, "MatchWaitIndicator", 0, -1).gameObject;
        // The no-name hint is a label at the menu's centre, outside the arena and friend list
        // parts.
        menu.noNameHint = Make.Label(go, "NoNameHint", "Name", 0, 0);
    }

    private static ShopMenu MakeShop(GameObject views)
    {
        // The shop popup holds one daily gem offer and then one package per product id, all under
        // ShopEntries at y 9.
        ShopMenu shop = Popup<ShopMenu>(views, "ShopMenu");
        shop.closeButton = Make.Button(shop.gameObject, "ShopCloseButton", "X", 5, 9);
        GameObject list = Make.Object(shop.gameObject, "ShopEntries", 0, 9);
        shop.entryList = list.transform;
        GameObject daily = Make.Object(list, "DailyGemOffer");
        JewelryPackageForDailyGem dailyGem = daily.AddComponent<JewelryPackageForDailyGem>();
        dailyGem.gemModelChanger = GemModelChanger(daily, "DailyOfferGem");
        dailyGem.acquireButtonParent = Make.Object(daily, "DailyGemAcquire", 3, 0);
        dailyGem.acquireButton = Make.Button(dailyGem.acquireButtonParent, "DailyGemButton", "Free");
        dailyGem.timerText = Make.Label(daily, "DailyGemTimer", "", 3, 0);
        // products and contents are parallel: entry i's label shows contents[i], so both arrays
        // must keep the same length, seven each.
        string[] products = { IAPManager.iap_gems_3r5j, IAPManager.iap_gems_10r, IAPManager.gempackage_5r14j15v21c, IAPManager.iap_30r40j50v60c,
            IAPManager.iap_30r40j50v60c_il, IAPManager.iap_24hlives, IAPManager.iap_infinitelives };
        string[] contents = { "%iap_gems_3r5j_descr%", "%iap_gems_10r_descr%", "%iap_5r14j15v21c_descr%", "%iap_monsterpack_no_inflives_desc%",
            "%iap_monsterpack_inflives_desc%", "%iap_24hlives_descr%", "%iap_infinitelives_descr%" };
        for (int i = 0; i < products.Length; i++)
        {
            string product = products[i];
            // Entry objects are named from the product id, so each buy button is named "Buy " plus
            // the id, with its price label as a child.
            GameObject entry = Make.Object(list, "Package " + product);
            JewelryPackage package = entry.AddComponent<JewelryPackage>();
            package.packageId = product;
            package.height = 2.5f;
            package.contentWrapper = Make.Object(entry, "Package " + product + " content");
            Make.Label(package.contentWrapper, "Package " + product + " text", contents[i], -2, 0);
            package.buyButton = Make.Button(package.contentWrapper, "Buy " + product, null, 3, 0);
            package.buyButtonText = Make.Label(package.buyButton.gameObject, "Buy " + product + " price", "");
        }
        return shop;
    }

    private static AchievementMenu MakeAchievementMenu(GameObject views)
    {
        // The achievement popup gets a close button and a scroll list. Its entry template is a
        // 1000 by 200 rect under the prefab holder, kept as achievementProgressViewPrefab.
        AchievementMenu menu = Popup<AchievementMenu>(views, "AchievementMenu");
        menu.closeButton = Make.Button(menu.gameObject, "AchievementsCloseButton", "X", 5, 9);
        menu.achievementList = Make.Object(menu.gameObject, "AchievementList", 0, 6);
        menu.scrollerContent = Make.Rect(menu.achievementList, "AchievementScroll", 1080, 1920);

        RectTransform entry = Make.Rect(prefabs, "Achievement", 1000, 200);
        AchievementProgressView view = entry.gameObject.AddComponent<AchievementProgressView>();
        view.gemChanger = GemModelChanger(entry.gameObject, "AchievementRewardGem");
        view.descriptionText = Make.Label(entry.gameObject, "AchievementDescription", "", -1, 0);
        view.progressText = Make.Label(entry.gameObject, "AchievementProgress", "", 4, 0);
        GameObject bar = Make.Object(entry.gameObject, "AchievementBar", 0, -0.5f);
        view.progressBar = bar.AddComponent<ProgressBar>();
        view.progressBar.fill = Make.Mesh(bar, "AchievementBarFill").transform;
        // The reward button is a UI button with an empty label and no click action given here.
        view.getRewardButton = Make.UIButton(entry.gameObject, "AchievementRewardButton", "");
        view.gemVanishEffect = Make.Particles(entry.gameObject, "AchievementGemVanish");
        menu.achievementProgressViewPrefab = view;
        return menu;
    }

    // The settings popup: the analytics opt-out (asked, then done or failed) and the advertiser id.
    private static GenericGlobalPopup MakeSettings(GameObject views, View connectingPopup)
    {
        // Only the settings popup is returned. The confirmation, done and error popups are reached
        // through the confirmation's fields.
        GenericGlobalPopup settings = Popup<GenericGlobalPopup>(views, "SettingsPopup");
        settings.dismissButtonOrNull = Make.Button(settings.gameObject, "SettingsCloseButton", "X", 5, 9);
        AnalyticsOptOutConfirmationPopup confirm = Popup<AnalyticsOptOutConfirmationPopup>(views, "AnalyticsOptOutPopup");
        // The opt-out button opens the confirmation through ViewManager; confirm is built on the
        // line before.
        Make.UIButton(settings.gameObject, "AnalyticsOptOutButton", "Analytics", () => ViewManager.instance.ShowPopup(confirm));
        GameObject idObject = Make.Text(settings.gameObject, "AdvertiserID", "", 0, -2).gameObject;
        // The advertiser id text carries a collider and AdvertiserIDButton. That component gets
        // the TextMesh that Make.Text put on the object and an inactive "Copied" notification.
        Make.Collider(idObject, 8, 1);
        AdvertiserIDButton idButton = idObject.AddComponent<AdvertiserIDButton>();
        idButton.text = idObject.GetComponent<TextMesh>();
        GameObject copied = Make.Inactive(Make.Label(settings.gameObject, "CopiedNotification", "Copied", 0, -3).gameObject);
        idButton.copiedNotification = copied.AddComponent<CopiedNotification>();

        Make.Label(confirm.gameObject, "AnalyticsOptOutText", "Opt out?", 0, 2);
        confirm.yesButton = Make.Button(confirm.gameObject, "OptOutYesButton", "Yes", -2, -2);
        confirm.noButton = Make.Button(confirm.gameObject, "OptOutNoButton", "No", 2, -2);
        // The confirmation holds the connecting popup and both outcomes, the done and the error
        // popups, built next to it.
        confirm.connectingPopup = connectingPopup;
        AnalyticsOptOutDonePopup done = Popup<AnalyticsOptOutDonePopup>(views, "AnalyticsOptOutDonePopup");
        Make.Label(done.gameObject, "AnalyticsOptOutDoneText", "Done", 0, 2);
        done.okButton = Make.Button(done.gameObject, "OptOutDoneButton", "OK", 0, -2);
        confirm.analyticsOptOutDonePopup = done;
        GenericGlobalPopup error = Popup<GenericGlobalPopup>(views, "AnalyticsOptOutErrorPopup");
        Make.Label(error.gameObject, "AnalyticsOptOutErrorText", "%mp_could_not_connect%", 0, 2);
        error.dismissButtonOrNull = Make.Button(error.gameObject, "OptOutErrorOkButton", "OK", 0, -2);
        confirm.analyticsOptOutConnectionErrorPopup = error;
        return settings;
    }
}
