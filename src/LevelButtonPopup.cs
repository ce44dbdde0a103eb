/*
 * Drives a level-details popup that fades in, fetches world and friend high scores for the chosen
 * level, and then lets the player start the level or close the popup. SetLevelInfo must be called
 * before the object is enabled, because OnEnable reads the level's chapter fruit for the colours,
 * and Update later reads the level's rules and index. Update moves through fade-in, loading, idle
 * and close states. Loading runs two score requests in parallel, fills the text fields, and
 * settles in Idle. Play and close clicks are passed on to the owning LevelMenu.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelButtonPopup : MonoBehaviour
{
    enum AnimState { FadeIn, Loading, Idle, FadeOut }

    public LevelMenu chapterMenu;
    LevelButton levelInfo;
    public Button playButton;
    public Button closeButton;

    public Text title;

    public Text yourScore;
    
    public Text worldScore1;
    public Text worldScore2;
    public Text worldScore3;
    
    public Text friendScore1;
    public Text friendScore2;
    public Text friendScore3;

    /// <summary>
    /// Fade-in length in seconds; Update divides each frame's time by this value, so the timer
    /// reaches 1 after this long.
    /// </summary>
    const float fadeTime = 0.1f;

    UnityEngine.CanvasGroup cGroup;
    float fadeTimer;

    AnimState anim = AnimState.Idle;

    /// <summary>
    /// Colour for a score line that belongs to the player.
    /// </summary>
    Color playerHighlightColor = Color.white;
    
    public void SetLevelInfo(LevelButton levelButton)
    {
        levelInfo = levelButton;
    }

    void Awake()
    {
        cGroup = GetComponent<CanvasGroup>();
    }
    /// <summary>
    /// Handlers are attached in Start rather than OnEnable, so they are added once even if the
    /// popup is shown many times.
    /// </summary>
    void Start()
    {
        playButton.clicked += StartLevel;
        playButton.clickSound = AudioManager.instance.menuChange;
        closeButton.clicked += ClosePopup;
        closeButton.clickSound = AudioManager.instance.menuChange;
    }
    void OnEnable()
    {
        // Resetting the colours here also clears any player highlight left over from the last time
        // the popup was open.
        SetColors();
        SetInitialTexts();

        ChangeAnimState(AnimState.FadeIn);
    }

    void ChangeAnimState(AnimState state)
    {
        anim = state;
        fadeTimer = 0f;
    }

    void Update()
    {
        switch (anim)
        {
            case AnimState.FadeIn:
                // Example: at 60 fps each frame adds about 0.0167 / 0.1 ≈ 0.17, so the fade lasts
                // about six frames before the popup leaves FadeIn.
                if (fadeTimer > 1)
                {
                    // Tutorial levels skip the network requests and show empty score lists.
                    if (levelInfo.rules.tutorial) {
                        ShowNoScores();
                    } else {
                        StartLoading();
                    }
                }
                else
                {
                    fadeTimer += Time.deltaTime / fadeTime;
                    cGroup.alpha = fadeTimer;
                }
                break;
            case AnimState.Idle:
                //wait for user input
                break;
            case AnimState.Loading:
                //nothing happens while loading
                break;
            // Nothing fades here; each frame spent in this state hands control back to the chapter
            // menu to close the popup.
            case AnimState.FadeOut:
                chapterMenu.CloseLevelPopupAndRestoreScrollView();
                break;
        }
    }

    void StartLoading()
    {
        // Switching state first keeps Update from starting the requests again on the next frame.
        ChangeAnimState( AnimState.Loading );

        // Both requests carry a 5-second deadline and run at the same time. AwaitAll then passes
        // both results to ShowScores, or calls OnLoadingFailed otherwise.
        var highScores = HighscoreService.instance.GetHighScoresForLevel( levelInfo.levelIndex, true, new Ralbevel.Deadline( 5d ) );
        var friendScores = HighscoreService.instance.GetFriendScoresForLevel( levelInfo.levelIndex, new Ralbevel.Deadline( 5d ) );

        Ralbevel.CoroutineTask
            .AwaitAll( highScores, friendScores )
            .WhenComplete( _ => ShowScores( highScores.GetValueAssumingReady(), friendScores.GetValueAssumingReady() ), OnLoadingFailed );
    }

    void ShowScores(HighscoreService.ScoreEntry[] highScores, HighscoreService.ScoreEntry[] friendScores) {
        SetScoreTexts( highScores, friendScores );
        ChangeAnimState( AnimState.Idle );
    }

    void ShowNoScores() {
        ShowScores( new HighscoreService.ScoreEntry[] {}, new HighscoreService.ScoreEntry[] {} );
    }

    /// <summary>
    /// A failed load still ends in Idle with empty lists, so the player can still play or close.
    /// </summary>
    void OnLoadingFailed( System.Exception exception ) {
        Debug.LogWarning( "Loading scores for popup failed: " + exception );
        ShowNoScores();
    }

    void SetColors()
    {
        ColorService.ColorProfile colors = ColorService.GetProfileForFruit(levelInfo.GetChapterFruit());

        GetComponent<Image>().color = colors.button;
        yourScore.color = colors.text;

        worldScore1.color = colors.text;
        worldScore2.color = colors.text;
        worldScore3.color = colors.text;
        
        friendScore1.color = colors.text;
        friendScore2.color = colors.text;
        friendScore3.color = colors.text;
    }

    void SetInitialTexts() {
        title.text = Translate.instance.TranslateText("%scores_loading%");

        // Score lines stay hidden until results arrive, so values from a previously opened level
        // are not shown while loading.
        yourScore.enabled = false;

        worldScore1.enabled = false;
        worldScore2.enabled = false;
        worldScore3.enabled = false;

        friendScore1.enabled = false;
        friendScore2.enabled = false;
        friendScore3.enabled = false;
    }

    void SetScoreTexts( HighscoreService.ScoreEntry[] highScores, HighscoreService.ScoreEntry[] friendScores ) {
		// levelIndex starts at 0 for regular levels, so level 0 is shown as 1.
		title.text = (levelInfo.levelIndex + 1) + "   " + levelInfo.rules.name.ToUpper();

        //display player's score in bottom bar
        int? playerScore = PlayerScoreStorage.instance.GetScoreForLevel(levelInfo.levelIndex);
        string playerScoreString;
        // A level with no stored score is shown as a dash.
        if (!playerScore.HasValue)
        {
            playerScoreString = "-";
        }
        else
        {
            playerScoreString = playerScore.Value.ToString();
        }

        yourScore.enabled = true;
        yourScore.text = Translate.instance.TranslateText("%chapters_highscore%").ToUpper() + "   " + playerScoreString;

        //display world highscores
        worldScore1.enabled = false;
        worldScore2.enabled = false;
        worldScore3.enabled = false;

        // Every world line starts hidden and is shown only for an entry ranked 1 to 3. Other ranks
        // are ignored, and a repeated rank overwrites the earlier text.
        foreach ( HighscoreService.ScoreEntry score in highScores ) {
            if ( score.scoreRank == 1 ) {
                worldScore1.enabled = true;
                worldScore1.text = Translate.instance.TranslateText(
                    "%chapters_scoreworld_1%", score.score, score.username).ToUpper();
                // Only the player's own line changes colour; the other lines keep the profile text
                // colour set in SetColors.
                if ( score.isPlayer ) {
                    worldScore1.color = playerHighlightColor;
                }
            }
            else if ( score.scoreRank == 2 ) {
                worldScore2.enabled = true;
                worldScore2.text = Translate.instance.TranslateText(
                    "%chapters_scoreworld_2%", score.score, score.username).ToUpper();
                if ( score.isPlayer ) {
                    worldScore2.color = playerHighlightColor;
                }
            }
            else if ( score.scoreRank == 3 ) {
                worldScore3.enabled = true;
                worldScore3.text = Translate.instance.TranslateText(
                    "%chapters_scoreworld_3%", score.score, score.username).ToUpper();
                if ( score.isPlayer ) {
                    worldScore3.color = playerHighlightColor;
                }
            }
        }

        //display friends highscores
        friendScore1.enabled = false;
        friendScore2.enabled = false;
        friendScore3.enabled = false;

        // Friend scores follow the same rank-to-line rules as world scores.
        foreach ( HighscoreService.ScoreEntry score in friendScores ) {
            if ( score.scoreRank == 1 ) {
                friendScore1.enabled = true;
                friendScore1.text = Translate.instance.TranslateText(
                    "%chapters_scorefriend_1%", score.score, score.username).ToUpper();
                if ( score.isPlayer ) {
                    friendScore1.color = playerHighlightColor;
                }
            }
            else if ( score.scoreRank == 2 ) {
                friendScore2.enabled = true;
                friendScore2.text = Translate.instance.TranslateText(
                    "%chapters_scorefriend_2%", score.score, score.username).ToUpper();
                if ( score.isPlayer ) {
                    friendScore2.color = playerHighlightColor;
                }
            }
            else if ( score.scoreRank == 3 ) {
                friendScore3.enabled = true;
                friendScore3.text = Translate.instance.TranslateText(
                    "%chapters_scorefriend_3%", score.score, score.username).ToUpper();
                if ( score.isPlayer ) {
                    friendScore3.color = playerHighlightColor;
                }
            }
        }
    }
    
    void ClosePopup()
    {
        ChangeAnimState(AnimState.FadeOut);
    }

    void StartLevel()
    {
        chapterMenu.StartGame(levelInfo.levelIndex);
    }
}
