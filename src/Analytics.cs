/*
 * Collects the game's analytics events behind one singleton that forwards them to whichever
 * AnalyticsBackend is current. The instance starts with a debug-log backend, so nothing is sent
 * until EnableUnlessOptedOut swaps in the real backends; OptOutPermanently swaps the debug-log one
 * back in and records the choice in PlayerPrefs. Each event method builds a fresh parameter
 * dictionary from CreateEventParams and adds its own values, raw or bucketed. It then either logs
 * a single event or starts or ends a timed event held in a field, so level and multiplayer calls
 * must come in start-then-end pairs. The event methods run their work inside
 * Exceptions.LogAndSwallowExceptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Ralbevel;

/// The single entry point for all analytics (user behavior logging) in the game.
/// The general idea is to have our own API on top of analytics backends like
/// Flurry or Google Analytics. This way we don't have to know or care
/// about the idiosyncratic details of particular backends ---
/// We can just call method like Analytics.instance.LogLevelComplete
/// and the backend will give it all the right/different treatment.
/// Another advantage is that this way can rip out a backend without
/// disturbing the rest of the code.
/// Except for setting it up, the rest of the game should not directly call
/// any methods of backends. Instead, add to the backend method to Analytics.
public class Analytics
{
    /// Identifiers for our analytics events (Flurry: event id).
    public const string eventLevel = "level";
    public const string eventStartup = "startup";
    public const string eventAchievementUnlocked = "achievement_unlocked";
    public const string eventDailyTaskDone = "daily_task_done";
    public const string eventSession = "last_session_stats";
    public const string eventIAPBought = "iap_bought";
    public const string eventMultiplayerStateChange = "mp_state_change";
    public const string eventMultiplayerGame = "mp_game";
    public const string eventInviteShareStarted = "invite_share_started";
    public const string eventFriendListLoaded = "friend_list_loaded";

    /// Parameter names for when we need to send values along with analytics events.
    public static readonly AnalyticsParameter paramLanguage = "lang";
    public static readonly AnalyticsParameter paramPlatform = "plat";
    public static readonly AnalyticsParameter paramAppVersion = "ver";
    public static readonly AnalyticsParameter paramScreenWidth = "screen_width";
    public static readonly AnalyticsParameter paramScreenHeight = "screen_height";
    public static readonly AnalyticsParameter paramScreenDpi = "screen_dpi";

    public static readonly AnalyticsParameter paramIAPName = "iap_id";
    public static readonly AnalyticsParameter paramIAPPrice = "iap_price";
    /// <summary>
    /// Receipts and transaction ids differ on every purchase, so these two are built with
    /// ofHighCardinality. Every other parameter here comes from the implicit string conversion,
    /// which leaves the flag off.
    /// </summary>
    public static readonly AnalyticsParameter paramIAPReceipt =
            AnalyticsParameter.ofHighCardinality("iap_receipt");
    public static readonly AnalyticsParameter paramIAPTransactionId =
            AnalyticsParameter.ofHighCardinality("iap_transaction_id");

    public static readonly AnalyticsParameter paramLevelNumber = "level_number";
    public static readonly AnalyticsParameter paramLevelScore = "level_score";
    public static readonly AnalyticsParameter paramAvailJokers = "available_jokers";
    public static readonly AnalyticsParameter paramAvailConsonants = "available_consonants";
    public static readonly AnalyticsParameter paramAvailVowels = "available_vowels";
    public static readonly AnalyticsParameter paramAvailRowbombs = "available_rowbombs";
    public static readonly AnalyticsParameter paramAvailWordFinders = "available_word_finders";
    public static readonly AnalyticsParameter paramUsedJokers = "used_jokers";
    public static readonly AnalyticsParameter paramUsedConsonants = "used_consonants";
    public static readonly AnalyticsParameter paramUsedVowels = "used_vowels";
    public static readonly AnalyticsParameter paramUsedRowbombs = "used_rowbombs";
    public static readonly AnalyticsParameter paramUsedWordFinders = "used_word_finders";
    public static readonly AnalyticsParameter paramLevelWords = "level_words";
    public static readonly AnalyticsParameter paramLevelLongestWord = "level_longest_word";
    public static readonly AnalyticsParameter paramEndReason = "level_end_reason";
    
    public static readonly AnalyticsParameter paramAchievementId = "achievement_id";
    public static readonly AnalyticsParameter paramAchievementRewardId = "achievement_reward_id";
    /// Try to avoid creating many different achievement events (use the Id parameter instead),
    /// but create one whenever interesting/different metrics are needed
    public static readonly AnalyticsParameter paramAchievementMetricThreshold =
            AnalyticsParameter.ofHighCardinality("achievement_metric_threshold");
    
    public static readonly AnalyticsParameter paramDailyTaskId = "daily_task_id";
    public static readonly AnalyticsParameter paramDailyTaskRewardId = "daily_task_reward_id";
    public static readonly AnalyticsParameter paramDailyTaskMetricThreshold =
            AnalyticsParameter.ofHighCardinality("daily_task_metric_threshold");

    public static readonly AnalyticsParameter paramFriendCount = "friend_count";

    public static readonly AnalyticsParameter paramSessionDuration = "session_duration";
    public static readonly AnalyticsParameter paramMemoryWarnings = "memory_warning_count";
    public static readonly AnalyticsParameter paramForcedGarbageCollects = "forced_garbage_collects";

    public static readonly AnalyticsParameter paramMpPreviousState = "mp_prev_state";
    public static readonly AnalyticsParameter paramMpNewState = "mp_new_state";
    public static readonly AnalyticsParameter paramMpMatchType = "mp_match_type";
    public static readonly AnalyticsParameter paramMpOutcome = "mp_outcome";
    public static readonly AnalyticsParameter paramMpWeLostConnection = "mp_we_lost_connection";
    public static readonly AnalyticsParameter paramMpOpponentDisconnected = "mp_opponent_disconnected";
    public static readonly AnalyticsParameter paramMpOurVictories = "mp_our_victories";
    public static readonly AnalyticsParameter paramMpOpponentVictories = "mp_opponent_victories";
    public static readonly AnalyticsParameter paramMpOurRank = "mp_our_rank";
    public static readonly AnalyticsParameter paramMpOpponentRank = "mp_opponent_rank";
    public static readonly AnalyticsParameter paramMpOurScore = "mp_our_score";
    public static readonly AnalyticsParameter paramMpOpponentScore = "mp_opponent_score";
    public static readonly AnalyticsParameter paramMpWordsWePlayed = "mp_words_we_played";
    public static readonly AnalyticsParameter paramMpWordsOpponentPlayed = "mp_words_opponent_played";
    public static readonly AnalyticsParameter paramMpLongestWordWePlayed = "mp_longest_word_we_played";
    public static readonly AnalyticsParameter paramMpLongestWordOpponentPlayed = "mp_longest_word_opponent_played";

    /// <summary>
    /// Fixed bucket boundaries that turn counts, scores and durations into a small set of labelled
    /// values before they are sent. Each Bucketer is built once, when this static class is
    /// initialised.
    /// </summary>
    static class Bucketers
    {
        /// <summary>
        /// Pairs a bucket boundary with the label reported for it, which keeps the sessionLength
        /// table short.
        /// </summary>
        private static LabeledNumber b(double n, string l)
        {
            return new LabeledNumber(n, l);
        }

        /// <summary>
        /// Steps grow coarser as scores rise, from 300 apart up to 100000 apart. The same table
        /// buckets single-player level scores and both players' multiplayer scores.
        /// </summary>
        public static readonly Bucketer scores = Bucketer.OfInts(
            0, // Doesn't hurt to have one for the weird scores of `0`
            300, 600, 900, 1200, 1500, 2000, 3000, 4000, 5000, 6000, 7000, 8000, 9000,
            10000, 15000, 20000, 25000, 30000, 45000, 50000, 55000, 60000, 65000, 70000,
            85000, 90000, 95000,
            100000, 200000, 300000, 400000, 500000, 600000, 700000, 800000, 900000,
            1000000);
        /// <summary>
        /// Shared by the level word count and both multiplayer word counts, with one bucket per
        /// whole number in the range. The wordLength table below does the same for the longest
        /// word.
        /// </summary>
        public static readonly Bucketer wordsPlayed = Bucketer.OfAllIntsInRange(0, 100);
        public static readonly Bucketer wordLength = Bucketer.OfAllIntsInRange(0, 20);
        public static readonly Bucketer friendCount = Bucketer.OfInts(0, 1, 2, 3, 4, 5, 10, 20, 30,
                40, 50, 100, 200, 500, 1000);

        /// <summary>
        /// Boundaries are in seconds, matching the float duration that ReportSession receives; for
        /// example, 2 * 60 is reported with the label "2min".
        /// </summary>
        public static readonly Bucketer sessionLength = Bucketer.OfDoubles(
            b(10, "10s"), b(20, "20s"), b(30, "30s"), b(40, "40s"), b(50, "50s"),
            b(60, "1min"), b(2 * 60, "2min"), b(3 * 60, "3min"),
            b(4 * 60, "4min"), b(5 * 60, "5min"), b(6 * 60, "6min"), b(7 * 60, "7min"),
            b(8 * 60, "8min"), b(9 * 60, "9min"), b(10 * 60, "10min"), b(15 * 60, "15min"),
            b(20 * 60, "20min"), b(25 * 60, "25min"), b(30 * 60, "30min"), b(40 * 60, "40min"),
            b(50 * 60, "50min"), b(60 * 60, "60min"));
        public static readonly Bucketer memoryWarnings = Bucketer.OfInts(0, 1, 2, 3, 4, 5,
                10, 20, 40, 100);
        public static readonly Bucketer forcedGarbageCollects = Bucketer.OfInts(0, 1, 2, 3, 4, 5,
                10, 20, 40, 100);

        public static readonly Bucketer mpVictories = Bucketer.OfInts(0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10,
                11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 30, 40, 50, 75, 100);
        /// <summary>
        /// The upper end is tied to RankManager.numRanks, so changing the number of ranks changes
        /// this table without an edit here.
        /// </summary>
        public static readonly Bucketer mpRanks = Bucketer.OfAllIntsInRange(0, RankManager.numRanks + 1);
    }

    /// Other possible ways level can end, beyond won/lost:
    /// aborted due to pause or game quit or the app closes.
    public static class LevelEndReason
    {
        /// <summary>
        /// These strings are sent as the value of paramEndReason. CompleteLevelIfInProgress picks
        /// won or lost, and QuitLevelIfInLevel picks quit or quitApp.
        /// </summary>
        public const string won = "level_won";
        public const string lost = "level_lost";
        public const string quit = "level_quit";
        public const string quitApp = "level_quit_app";
    }

    /// <summary>
    /// Every event goes through this field. Enable and OptOutPermanently replace it wholesale.
    /// </summary>
    private AnalyticsBackend backend;
    /// <summary>
    /// Holds the open timed level event, or null when no level is in progress. The null check is
    /// how CompleteLevelIfInProgress, QuitLevelIfInLevel and AppShutDown decide whether there is a
    /// level to end.
    /// </summary>
    private TimedAnalyticsEvent levelEvent;
    /// <summary>
    /// Timed event for the current multiplayer state. MultiplayerStateChanged ends it before
    /// starting the next one, and it stays null while the state is "Idle".
    /// </summary>
    private TimedAnalyticsEvent multiplayerStateEvent;
    /// <summary>
    /// Set by MultiplayerGameStart and ended by MultiplayerGameEnd, which only warns and returns
    /// while it is null.
    /// </summary>
    private TimedAnalyticsEvent multiplayerGameEvent;

    /// <summary>
    /// The constructor is private, so the only instance comes from the instance property.
    /// </summary>
    private Analytics()
    {
        // Before we report an event as "having been set up", we should go respect the user's
        // locally stored choice about opting out. The last thing we want is interactions with
        // the various callback systems to lead us to send information about an opted-out user.
        backend = new DebugLogAnalyticsBackend(logPrefix: "(Analytics disabled) ");
        
        // On quit, any open level is closed with the quitApp reason before the app goes away.
        ApplicationLifecycle.instance.onApplicationAboutToQuit += this.AppShutDown;
        // The lambda reads this.backend when the pause fires instead of keeping the backend that
        // existed at construction. After Enable it flushes the real backends; after opt-out it
        // flushes the debug-log one.
        ApplicationLifecycle.instance.onApplicationPaused += () => this.backend.FlushAsync(); // whichever backend is current then
        // Every Unity log message then reaches the backend through HandleLogMessage.
        Application.logMessageReceived += this.HandleLogMessage;        
    }

    /// <summary>
    /// Creates the object on first access and returns the same one afterwards, so the constructor's
    /// handlers are registered only once.
    /// </summary>
    public static Analytics instance
    {
        get
        {
            if (_instance == null) _instance = new Analytics();
            return _instance;
        }
    }

    private static Analytics _instance = null;

    /// <summary>
    /// Reads the persisted opt-out flag on each call, so once OptOutPermanently has run, later
    /// launches stay on the debug-log backend.
    /// </summary>
    public void EnableUnlessOptedOut()
    {
        if (!hasOptedOutLocally) Enable();
    }

    /// <summary>
    /// Builds a new backend list and replaces the current backend; a second call creates new
    /// backend objects rather than reusing the earlier ones.
    /// </summary>
    private void Enable()
    {
        List<AnalyticsBackend> backends = new List<AnalyticsBackend>();

        // Integrate your analytics backends here.
        backends.Add(new FlurryAnalyticsBackend(Player.id));
        backends.Add(new UnityAnalyticsBackend(Player.id));
        // This backend gets a queue path made of Application.temporaryCachePath, the platform's
        // directory separator and "eventdb-queue".
        backends.Add(new EventdbAnalyticsBackend(Player.id,
                Application.temporaryCachePath + System.IO.Path.DirectorySeparatorChar
                + "eventdb-queue"));

        // Keeps backend non-null when the list is empty, so backends[0] below always has an
        // element.
        if (backends.Count == 0)
        {
            Debug.LogWarning("No analytics backends: adding debug log backend as a placeholder");
            backends.Add(new DebugLogAnalyticsBackend(""));
        }

        // Want multiple backends, or just one?
        if (backends.Count > 1)
        {
            // With several backends, the array is wrapped in one CompositeAnalyticsBackend; with
            // exactly one, that backend is used directly.
            backend = new CompositeAnalyticsBackend(backends.ToArray());
        }
        else
        {
            backend = backends[0];
        }
    }

    /// Anything that should happen once when the app launches, such as sending
    /// the app startup analytics event.
    public void AppStartup()
    {
        // Sends the startup event with the common parameters plus screen width, height and dpi,
        // all unbucketed.
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            eventParams.Add(paramScreenWidth, Unbucketed(Screen.width));
            eventParams.Add(paramScreenHeight, Unbucketed(Screen.height));
            // Screen.dpi is a float, so the cast truncates; for example, 401.7 is sent as 401.
            eventParams.Add(paramScreenDpi, Unbucketed((int)Screen.dpi));

            backend.LogEvent(eventStartup, eventParams);
        });
    }

    /// <summary>
    /// Called only by the quit handler. QuitLevelIfInLevel checks for null as well, so this outer
    /// check only skips the call.
    /// </summary>
    private void AppShutDown()
    {
        // If we were in the middle of a level, first we have to send an analytics event
        // that the level ended, so Flurry (or the other backends, whichever they are) will
        // know about that event as well.
        if (levelEvent != null)
        {
            QuitLevelIfInLevel(quitApp: true);
        }
    }

    /// <summary>
    /// Returns a new dictionary each time with language, platform and version, so every event
    /// carries these three. Dictionary.Add throws on a duplicate key, so adding one of these same
    /// parameter objects again throws inside the wrapped delegate, and that event is not sent.
    /// </summary>
    private Dictionary<AnalyticsParameter, AnalyticsValue> CreateEventParams()
    {
        Dictionary<AnalyticsParameter, AnalyticsValue> eventParams
                = new Dictionary<AnalyticsParameter, AnalyticsValue>();
        eventParams.Add(paramLanguage, Player.languageCode);
        eventParams.Add(paramPlatform, GetPlatform());
        eventParams.Add(paramAppVersion, Constants.gameVersion);
        return eventParams;
    }

    /// <summary>
    /// Always reports "android"; GetFlurryOptOutPlatform returns the same string on its own.
    /// </summary>
    private string GetPlatform()
    {
        return "android";
    }

    /// <summary>
    /// Starts a timed level event with the common parameters, the 1-based level number and the
    /// player's gem counts. A call while a level is still open replaces levelEvent without ending
    /// the earlier event.
    /// </summary>
    public void StartLevel(int levelIndex)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            // 1-index because someone decided he wanted.
            eventParams.Add(paramLevelNumber, Unbucketed(levelIndex + 1));
            // Gem counts at start of level obtained.
            if (Enum.GetValues(typeof(Gem.Type)).Length != 5)
            {
                Debug.LogError("Gem.Type enum changed but Analytics not updated.");
            }
            // The colours map as Pink to vowels, Blue to consonants, Purple to jokers, Yellow to
            // rowbombs and Green to word finders. The enum-size check above only logs, so these
            // Adds run either way.
            eventParams.Add(paramAvailVowels, Unbucketed(Player.GetGemCount(Gem.Type.Pink)));
            eventParams.Add(paramAvailConsonants, Unbucketed(Player.GetGemCount(Gem.Type.Blue)));
            eventParams.Add(paramAvailJokers, Unbucketed(Player.GetGemCount(Gem.Type.Purple)));
            eventParams.Add(paramAvailRowbombs, Unbucketed(Player.GetGemCount(Gem.Type.Yellow)));
            eventParams.Add(paramAvailWordFinders, Unbucketed(Player.GetGemCount(Gem.Type.Green)));

            // The returned timed event is kept so that a later complete or quit call can end it.
            levelEvent = backend.StartTimedEvent(eventLevel, eventParams);
        });
    }

    /// <summary>
    /// Ends the open level as won or lost, adding score, word count, longest word and gem uses.
    /// </summary>
    public void CompleteLevelIfInProgress(bool levelCompleted, int score, List<string> wordsMade, float time,
            CurrentGame.GemUseCounters gemUseCounters)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            // With no open level there is nothing to end, so a second completion call does
            // nothing.
            if (levelEvent == null) return;

            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            // Post score
            eventParams.Add(paramLevelScore, Bucketed(score, Bucketers.scores));

            // Amount of words made.
            eventParams.Add(paramLevelWords, Bucketed(wordsMade.Count, Bucketers.wordsPlayed));

            // For the words "cat" and "horse" this is 5, and for an empty list it is 0; either
            // value is then bucketed by wordLength.
            int longestWordLength = LengthOfLongest(wordsMade);
            eventParams.Add(paramLevelLongestWord, Bucketed(longestWordLength,
                    Bucketers.wordLength));

            AddUsedGemParams(eventParams, gemUseCounters);

            // A levelCompleted of true reports "level_won"; false reports "level_lost".
            string endReason = levelCompleted ? LevelEndReason.won : LevelEndReason.lost;
            eventParams.Add(paramEndReason, endReason);

            levelEvent.End(eventParams);
            // The field is cleared only after End returns, so a later quit or shutdown finds no
            // open level and does not end it a second time.
            levelEvent = null;
        });
    }

    /// <summary>
    /// Logs one event per unlocked reward, sending the achievement's name along with the reward's
    /// number and threshold unbucketed.
    /// </summary>
    public void AchievementUnlocked(AchievementTracker.Achievement achievement,
            AchievementTracker.Reward reward)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            eventParams.Add(paramAchievementId, achievement.id.name);
            eventParams.Add(paramAchievementRewardId, Unbucketed(reward.id.num));
            eventParams.Add(paramAchievementMetricThreshold, Unbucketed(reward.metricThreshold));
            backend.LogEvent(eventAchievementUnlocked, eventParams);
        });
    }

    /// <summary>
    /// Has the same shape as AchievementUnlocked but uses the daily-task event and parameter names,
    /// so the two kinds stay separate.
    /// </summary>
    public void DailyTaskCompleted(AchievementTracker.Achievement achievement,
            AchievementTracker.Reward reward)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            eventParams.Add(paramDailyTaskId, achievement.id.name);
            eventParams.Add(paramDailyTaskRewardId, Unbucketed(reward.id.num));
            eventParams.Add(paramDailyTaskMetricThreshold, Unbucketed(reward.metricThreshold));
            backend.LogEvent(eventDailyTaskDone, eventParams);
        });
    }

    /// <summary>
    /// Ends an open level as quit, or as quitApp when called from the shutdown handler. It sends
    /// only the common parameters and the reason, with no score or gem counts.
    /// </summary>
    public void QuitLevelIfInLevel(bool quitApp)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            if (levelEvent == null) return;

            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            string endReason = quitApp ? LevelEndReason.quitApp :
                    LevelEndReason.quit;
            eventParams.Add(paramEndReason, endReason);

            levelEvent.End(eventParams);
            levelEvent = null;
        });
    }

    /// <summary>
    /// Starts the timed multiplayer game event with the match type and the same five available-gem
    /// counts that StartLevel sends.
    /// </summary>
    public void MultiplayerGameStart(string matchType)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            eventParams.Add(paramMpMatchType, matchType);
            AddAvailableGemParams(eventParams);

            multiplayerGameEvent = backend.StartTimedEvent(eventMultiplayerGame, eventParams);
        });
    }

    /// <summary>
    /// Ends the timed game event with the outcome, the disconnection flags, bucketed victories,
    /// ranks, scores, word counts and longest words, and our gem uses.
    /// </summary>
    public void MultiplayerGameEnd(MultiplayerMatchInfo mi, bool weLostConnection)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            // A game that never started has no timed event to end, so the call only warns.
            if (multiplayerGameEvent == null) {
                Debug.LogWarning("MultiplayerGameEnd called before MultiplayerGameStart");
                return;
            }

            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();

            string outcome;
            // Maps the outcome enum to fixed strings. Any other value is logged as an error and
            // sent as "unknown" instead of dropping the event.
            switch (mi.outcome) {
            case MultiplayerMatchInfo.Outcome.WeWon:
                outcome = "we_won";
                break;
            case MultiplayerMatchInfo.Outcome.TheyWon:
                outcome = "they_won";
                break;
            case MultiplayerMatchInfo.Outcome.Draw:
                outcome = "draw";
                break;
            default:
                Debug.LogError("Unknown outcome: " + mi.outcome);
                outcome = "unknown";
            break; }
            eventParams.Add(paramMpOutcome, outcome);

            // The two disconnection flags are added only when true, so an absent flag means false.
            if (weLostConnection) eventParams.Add(paramMpWeLostConnection, "1");
            if (mi.opponentDisconnectedMidGame) eventParams.Add(paramMpOpponentDisconnected, "1");

            eventParams.Add(paramMpOurVictories, Bucketed(mi.ourVictories, Bucketers.mpVictories));
            eventParams.Add(paramMpOpponentVictories, Bucketed(mi.opponentVictories, Bucketers.mpVictories));
            eventParams.Add(paramMpOurRank, Bucketed(mi.ourRank, Bucketers.mpRanks));
            eventParams.Add(paramMpOpponentRank, Bucketed(mi.opponentRank, Bucketers.mpRanks));

            eventParams.Add(paramMpOurScore, Bucketed(mi.ourScore, Bucketers.scores));
            eventParams.Add(paramMpOpponentScore, Bucketed(mi.opponentScore, Bucketers.scores));

            eventParams.Add(paramMpWordsWePlayed, Bucketed(mi.wordsWePlayed.Count, Bucketers.wordsPlayed));
            eventParams.Add(paramMpWordsOpponentPlayed, Bucketed(mi.wordsOpponentPlayed.Count,
                    Bucketers.wordsPlayed));

            eventParams.Add(paramMpLongestWordWePlayed, Bucketed(LengthOfLongest(
                    mi.wordsWePlayed), Bucketers.wordLength));
            eventParams.Add(paramMpLongestWordOpponentPlayed, Bucketed(LengthOfLongest(
                    mi.wordsOpponentPlayed), Bucketers.wordLength));

            // Only our side's gem uses are sent; ourGemUses has the same counter type as the level
            // version.
            AddUsedGemParams(eventParams, mi.ourGemUses);

            multiplayerGameEvent.End(eventParams);
        });
    }

    /// <summary>
    /// Returns the largest word.Length in the list, or 0 when the list is empty.
    /// </summary>
    private static int LengthOfLongest(List<string> words)
    {
        int result = 0;
        foreach (string word in words) {
            if (word.Length > result) result = word.Length;
        }
        return result;
    }

    /// <summary>
    /// Adds the player's current counts of the five gem colours, unbucketed, using the same
    /// colour-to-parameter mapping as StartLevel.
    /// </summary>
    private void AddAvailableGemParams(
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams)
    {
        if (Enum.GetValues(typeof(Gem.Type)).Length != 5) {
            Debug.LogError("Gem.Type enum changed but Analytics not updated.");
        }
        eventParams.Add(paramAvailVowels, Unbucketed(Player.GetGemCount(Gem.Type.Pink)));
        eventParams.Add(paramAvailConsonants, Unbucketed(Player.GetGemCount(Gem.Type.Blue)));
        eventParams.Add(paramAvailJokers, Unbucketed(Player.GetGemCount(Gem.Type.Purple)));
        eventParams.Add(paramAvailRowbombs, Unbucketed(Player.GetGemCount(Gem.Type.Yellow)));
        eventParams.Add(paramAvailWordFinders, Unbucketed(Player.GetGemCount(Gem.Type.Green)));
    }

    /// <summary>
    /// Copies the five per-game use counters into the used-gem parameters. As with the available
    /// counts, a changed Gem.Type size only logs an error.
    /// </summary>
    private void AddUsedGemParams(
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams,
            CurrentGame.GemUseCounters gemUseCounters)
    {
        if (Enum.GetValues(typeof(Gem.Type)).Length != 5) {
            Debug.LogError("Gem.Type enum changed but Analytics not updated.");
        }
        eventParams.Add(paramUsedVowels, Unbucketed(gemUseCounters.vowelsUsed));
        eventParams.Add(paramUsedConsonants, Unbucketed(gemUseCounters.consonantsUsed));
        eventParams.Add(paramUsedJokers, Unbucketed(gemUseCounters.jokersUsed));
        eventParams.Add(paramUsedRowbombs, Unbucketed(gemUseCounters.rowbombsUsed));
        eventParams.Add(paramUsedWordFinders, Unbucketed(gemUseCounters.wordFindersUsed));
    }

    /// <summary>
    /// The price is sent as the localized string passed in. Receipt and transaction id use the
    /// high-cardinality parameters, which backends can detect through
    /// AnalyticsParameter.highCardinality.
    /// </summary>
    public void IAPBought(string iapId, string localizedPrice, string receipt, string transactionId)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            eventParams.Add(paramIAPName, iapId);
            eventParams.Add(paramIAPPrice, localizedPrice);
            eventParams.Add(paramIAPReceipt, receipt);
            eventParams.Add(paramIAPTransactionId, transactionId);

            backend.LogEvent(eventIAPBought, eventParams);
        });
    }

    /// <summary>
    /// Each state is timed from its start until the next change: the open state event is ended
    /// first, and a new one is then started unless the new state is "Idle".
    /// </summary>
    public void MultiplayerStateChanged(string prevState, string newState)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();

            // When End receives this dictionary it holds only the common parameters; the state
            // names are added afterwards, for the new event.
            if (multiplayerStateEvent != null) {
                multiplayerStateEvent.End(eventParams);
                multiplayerStateEvent = null;
            }

            // Entering "Idle" leaves no open state event, so time spent idle is not measured.
            if (newState != "Idle") {
                eventParams.Add(paramMpPreviousState, prevState);
                eventParams.Add(paramMpNewState, newState);
                multiplayerStateEvent = backend.StartTimedEvent(eventMultiplayerStateChange, eventParams);
            }
        });
    }

    /// <summary>
    /// Logs the share start with only the common parameters.
    /// </summary>
    public void InviteShareStarted()
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            backend.LogEvent(eventInviteShareStarted, eventParams);
        });
    }

    public void FriendListLoaded(int friendCount)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            // The bucket label is passed as a plain string, so it becomes a SimpleAnalyticsValue.
            // Both its bucketed and its unbucketed text are then the label, not the raw count.
            eventParams.Add(paramFriendCount, Bucketers.friendCount.GetBucket(friendCount).asString);
            backend.LogEvent(eventFriendListLoaded, eventParams);
        });
    }

    /// <summary>
    /// All three session values are converted here to bucket labels, so backends receive only the
    /// labels.
    /// </summary>
    public void ReportSession(float duration, int memoryWarnings, int garbageCollects)
    {
        Exceptions.LogAndSwallowExceptions(delegate {
            Dictionary<AnalyticsParameter, AnalyticsValue> eventParams = CreateEventParams();
            // duration is in seconds, matching the sessionLength boundaries.
            eventParams.Add(paramSessionDuration,
                    Bucketers.sessionLength.GetBucket(duration).asString);
            eventParams.Add(paramMemoryWarnings,
                    Bucketers.memoryWarnings.GetBucket(memoryWarnings).asString);
            eventParams.Add(paramForcedGarbageCollects,
                    Bucketers.forcedGarbageCollects.GetBucket(garbageCollects).asString);

            backend.LogEvent(eventSession, eventParams);
        });
    }

    /// <summary>
    /// Forwards each Unity log message to whatever backend is current at that moment, inside the
    /// same exception wrapper the event methods use.
    /// </summary>
    void HandleLogMessage(string logString, string stackTrace, LogType type)
    {
        Exceptions.LogAndSwallowExceptions(delegate{
            backend.HandleLogMessage(logString, stackTrace, type);
        });
    }

    /// <summary>
    /// Static shortcuts, so event code can write Unbucketed(x) or Bucketed(x, b) without naming
    /// AnalyticsValue.
    /// </summary>
    public static AnalyticsValue Unbucketed<T>(T value)
    {
        return AnalyticsValue.Unbucketed(value);
    }

    public static AnalyticsValue Bucketed(double value, Bucketer bucketer)
    {
        return AnalyticsValue.Bucketed(value, bucketer);
    }

    /// <summary>
    /// Stored in PlayerPrefs under its own key, with 0 meaning not opted out. The setter saves at
    /// once, so the choice is on disk before any remote request starts.
    /// </summary>
    private bool hasOptedOutLocally
    {
        get { return PlayerPrefs.GetInt("AnalyticsLocalOptOut", 0) != 0; }
        set {
            PlayerPrefs.SetInt("AnalyticsLocalOptOut", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Set only when the post to Constants.analyticsOptOutURL completes; it is stored and saved the
    /// same way as the local flag.
    /// </summary>
    private bool backendOptOutSucceeded
    {
        get { return PlayerPrefs.GetInt("AnalyticsBackendOptOutSucceeded", 0) != 0; }
        set {
            PlayerPrefs.SetInt("AnalyticsBackendOptOutSucceeded", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    private bool flurryOptOutSucceeded
    {
        get { return PlayerPrefs.GetInt("AnalyticsFlurryOptOutSucceeded", 0) != 0; }
        set {
            PlayerPrefs.SetInt("AnalyticsFlurryOptOutSucceeded", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// True only once the local flag is set and both remote opt-out posts have succeeded; a failed
    /// post leaves it false.
    /// </summary>
    public bool allOptOutOperationsDone
    {
        get { return hasOptedOutLocally && backendOptOutSucceeded && flurryOptOutSucceeded; }
    }

    /// <summary>
    /// Order matters here. The local flag is stored first, so the opt-out holds on the next launch
    /// even if what follows fails. The queued events are then flushed, the backend is replaced so
    /// later events go only to the debug log, and only after that do the remote requests start.
    /// </summary>
    public CoroutineTask OptOutPermanently()
    {
        hasOptedOutLocally = true;
        // Each step has its own try block, so a failing flush still lets the backend be replaced.
        try {
            backend.FlushAsync();
        } catch (Exception e) {
            Debug.LogException(e);
        }
        try {
            backend = new DebugLogAnalyticsBackend(logPrefix: "(Analytics disabled) ");
        } catch (Exception e) {
            Debug.LogException(e);
        }

        // Chains the backend request after the objection request with AndThenAsync. Each success
        // flag is set only in its own request's continuation.
        return OptOutFromFlurry()
            .AndThenAsync(() => OptOutFromBackend());
    }

    /// <summary>
    /// The factory builds a form post carrying the player id, with a 15-second Deadline, ignores
    /// the response body and sets backendOptOutSucceeded in the AndThen continuation.
    /// </summary>
    private CoroutineTask OptOutFromBackend()
    {
        return CoroutineTask.FromFactory(() => {
            WWWForm form = new WWWForm();
            form.AddField("did", Player.id);
            return new HttpClient()
                .PostForm(Constants.analyticsOptOutURL, form, new Deadline(15.0))
                .IgnoreBody()
                .AndThen(() => { backendOptOutSucceeded = true; });
        });
    }

    /// <summary>
    /// Waits for the advertising id first. It then posts that id with the player id, the platform
    /// and the id type to Constants.flurryObjectionURL, and sets flurryOptOutSucceeded when the
    /// post completes.
    /// </summary>
    private CoroutineTask OptOutFromFlurry()
    {
        return CoroutineTask.FromFactory(() => {
            return GetAdvertisingId()
                .AndThenAsync(adId => {
                    WWWForm form = new WWWForm();
                    form.AddField("did", Player.id);
                    form.AddField("platform", GetFlurryOptOutPlatform());
                    form.AddField("flurry_device_id_type", GetFlurryIdType());
                    form.AddField("flurry_device_id", adId);
                    return new HttpClient()
                        .PostForm(Constants.flurryObjectionURL, form, new Deadline(15.0))
                        .IgnoreBody()
                        .AndThen(() => { flurryOptOutSucceeded = true; });
                });
        });
    }

    private string GetFlurryOptOutPlatform()
    {
        return "android";
    }

    /// <summary>
    /// Turns Unity's callback-based advertising-id request into a task backed by a Promise.
    /// </summary>
    public CoroutineTask<string> GetAdvertisingId()
    {
        Promise<string> promise = new Promise<string>();
        Application.AdvertisingIdentifierCallback adIdCallback
                = delegate(string advertisingId, bool trackingEnabled, string errorMsg) {
            // A null or empty errorMsg counts as success, and the id is passed on as given;
            // trackingEnabled is not consulted.
            if (errorMsg != null && errorMsg != "") {
                promise.Fail(new Exception("Application.RequestAdvertisingIdentifierAsync failed: "
                        + errorMsg));
            }
            else {
                promise.Fulfill(advertisingId);
            }
        };

        // RequestAdvertisingIdentifierAsync returns false when the platform cannot supply an id.
        // In the editor that case yields a fixed placeholder so the opt-out flow can go on;
        // elsewhere the task fails.
        bool success = Application.RequestAdvertisingIdentifierAsync(adIdCallback);
        if (!success) {
            if (Application.isEditor) {
                promise.Fulfill("unity-editor");
            }
            else {
                promise.Fail(new Exception("Advertising ID not available on this platform"));
            }
        }

        return promise.task;
    }

    string GetFlurryIdType()
    {
        return "GAID";
    }
}

/// <summary>
/// Names an analytics parameter and carries a flag that marks it as high-cardinality for backends.
/// </summary>
public class AnalyticsParameter
{
    public AnalyticsParameter(string name, bool highCardinality)
    {
        this.name = name;
        this.highCardinality = highCardinality;
    }

    /// <summary>
    /// Each conversion creates a new object, and the class does not override Equals or GetHashCode,
    /// so dictionary keys compare by reference. Use the static fields in Analytics: the string
    /// "lang" converted again would not match paramLanguage.
    /// </summary>
    public static implicit operator AnalyticsParameter(string name)
    {
        return new AnalyticsParameter(name, false);
    }

    public static AnalyticsParameter ofHighCardinality(string name)
    {
        return new AnalyticsParameter(name, true);
    }

    public readonly string name;
    public readonly bool highCardinality;
}
