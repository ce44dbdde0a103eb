/*
 * Shows the end-of-game panel after a single-player win or loss, or after a multiplayer match, and
 * switches between a name-entry screen, a single-player score screen and a multiplayer score
 * screen. Callers pick the path through WinSinglePlayerMatch, LoseSinglePlayerMatch or
 * ShowMPScores, and activating the object runs OnEnable, which fills the single-player layout. The
 * static previous-best scores are filled by ReloadScores, compared once in
 * CongratulateIfNewRecord, then reset. Update counts the score up and hides the game blocks
 * shortly after the entry animation. The button handlers chain ad, daily-task and achievement
 * popups before returning to a menu, retrying or restarting matchmaking.
 */
using UnityEngine;
using Ralbevel;

public class GameEndPopup : MonoBehaviour 
{
	/// <summary>
	/// Previous best scores for the level; -1 means not known. Each comparison requires a value
	/// above 0, so -1 or 0 never yields a record message.
	/// </summary>
	public static int ownPreviousScore = -1;
	public static int friendsPrevBestScore = -1;
	public static int worldPrevBestScore = -1;

	public LetterSpawner letterSpawner;
	public LifeManager lifeManager;

	public NameChanger nameScreen;
	public GameObject scoreScreen;
	public GameObject MPScoreScreen;
	public MenuText winLoseText;
	public MenuText resultText;

	public MenuText mpWinLoseText;
	public MenuText mpScoresText;
	public MenuText mpOpponentNameText;
	public MenuText mpPlayerNameText;
	public MeshRenderer mpPlayerAvatar;
	public MeshRenderer mpOpponentAvatar;


	public MenuText mpPlayerRatingChange;
	public MenuText mpOpponentRatingChange;


    public GameObject winBackground;
    public GameObject loseBackground;

    public GameObject loseChaptersButton;
    public GameObject winChaptersButton;

    public GameObject loseRetryButton;
    public GameObject winRetryButton;

	public GameObject winNextButton;
	public Button retryButton1;
	public Button retryButton2;
	public Button rematchButton;
	public Button backToLevelMenuButton1;
	public Button backToLevelMenuButton2;
	public GameObject rematchObject;
	public GameObject opponentLeftText; 
	public Button gameEndOkButton;

    public EndGameStats stats;

	public GameView gameView;
    public MultiplayerMenu multiplayerMenu;
    public LevelMenu levelMenu;

	public ScoreManager scoreManager;

	public GameObject livesCanvas;

	public NoLivesPopup noLivesPopup;
    public AchievementPopup achievementPopup;
    public DailyTaskPopup dailyTaskPopup;

	public TheEndPopup theEndPopup;

	public ParticleSystem confetti;

	public MenuText recordText;
	/// <summary>
	/// Applied only on a win; ShowMPScores and LoseSinglePlayerMatch reset the scroller offset to
	/// zero.
	/// </summary>
	private readonly Vector2 statsScrollerOffsetWhenWon = new Vector2(0, 1.1f);

	public GameObject rankUpContainer;
	private RankAnimationHandler rankAnimHandler;

	//ranking stuff
	public RankIcon mpOpponentRankIcon;
	public MenuText mpOpponentRankText;

	public RankIcon mpMyRankIcon;
	public MenuText mpMyRankText;

	public ProgressPopup progressPopup;

	/// <summary>
	/// win gates the score count-up in UpdateScore; startScore is the value the count-up begins
	/// from.
	/// </summary>
	bool win;
	int startScore;

	/// <summary>
	/// Guards Init so the backend handlers are subscribed only once.
	/// </summary>
	bool init = false;

	public GameObject resultTextsContainer;
	private Vector3 originalResultContainer;
	/// <summary>
	/// Added to the stored container position when recordText adds a third line of result text.
	/// </summary>
	private Vector3 resultContainerOffsetWhenThreeLines = new Vector3(0, 1.2f, 0);

	/// <summary>
	/// Must run before a match report arrives, or the rank and rating texts are not refreshed by
	/// the backend callbacks. It also stores the container's starting position so ShowScoreScreen
	/// can restore it after an offset.
	/// </summary>
	public void Init()
	{
		if (!init)
		{
			init = true;
			Backend.instance.humanMatchReported += UpdateRatingAndRank;
			Backend.instance.botMatchReported += UpdateRankAfterBotGame;
			originalResultContainer = resultTextsContainer.transform.localPosition;
		}
	}

	/// <summary>
	/// Wires buttons and events. The retry handler is attached only when both retry buttons exist,
	/// and matchmaking starting marks the opponent as gone so the rematch option is hidden.
	/// </summary>
	void Start()
	{
		rankAnimHandler = rankUpContainer.GetComponent<RankAnimationHandler>();

		if (rankAnimHandler != null)
		{
		    RankAnimationHandler.RankAnimationEnded += EnableScroll;
		}

		if (retryButton1 != null && retryButton2 != null)
		{
			retryButton1.clicked += Retry;
			retryButton2.clicked += Retry;
		}

		backToLevelMenuButton1.clicked += this.OnClickOkAfterSingleplayerGame;
		backToLevelMenuButton2.clicked += this.OnClickOkAfterSingleplayerGame;

		if (rematchButton != null)
		{
			rematchButton.clicked += Rematch;
		}

		if (gameEndOkButton != null)
		{
			gameEndOkButton.clicked += OnClickOkAfterMultiplayerMatch;
		}

		nameScreen.onNameChangeCompleted += ShowScoreScreen;
		Multiplayer.instance.onMatchmakingStarted += () => SetOpponentHasLeft(true);
	}

	/// <summary>
	/// Called via delegate when a match against a human has been reported.
	/// </summary>
	void UpdateRatingAndRank(int playerRating, int opponentRating, int playerChange, int opponentChange, int playerRank, int opponentRank)
	{
		// Positive changes get an explicit sign: 12 shows "+12", -5 shows "-5", 0 shows "0".
		mpPlayerRatingChange.SetText((playerChange > 0 ? "+" : "") + playerChange.ToString ());
		mpOpponentRatingChange.SetText((opponentChange > 0 ? "+" : "") + opponentChange.ToString ());

		// The backend sends rank scores, which are converted to local rank indices before the icon
		// and rank name are set.
		int localRank = RankManager.GetRankFromScore(playerRank);
		int opponentLocalRank = RankManager.GetRankFromScore(opponentRank);

		mpMyRankIcon.SetRank (localRank);
		mpMyRankText.SetText (RankManager.GetRankName (localRank));

		mpOpponentRankIcon.SetRank (opponentLocalRank);
		mpOpponentRankText.SetText (RankManager.GetRankName (opponentLocalRank));

		MaybePlayRankUp ();
    }

    void UpdateRankAfterBotGame(Backend.ReportBotGameResponse response)
    {
        int localRank = RankManager.GetRankFromScore(response.playerRankScore);
        mpMyRankIcon.SetRank(localRank);
        mpMyRankText.SetText(RankManager.GetRankName(localRank));

        MaybePlayRankUp();
    }

	/// <summary>
	/// Sets startHide so Update hides the blocks once hideDelay has passed, and restarts the entry
	/// state from its beginning.
	/// </summary>
	void PlayEntryAnim()
	{
        startHide = true;
		this.gameObject.GetComponent<Animator>().Play("endPopupTransin01", -1, 0f);
    }

	/// <summary>
	/// Runs when the rank animation ends and restores the stats scroller that MaybePlayRankUp hid.
	/// </summary>
	void EnableScroll()
	{
		stats.statsScroller.touchEnabled = true;
		stats.statsScroller.gameObject.SetActive (true);
	}
	
	void OnEnable()
	{
        // In multiplayer the layout comes from SetMPScores instead.
        if(!CurrentGame.multiplayer)
            ShowScoreScreen();
	}

	void OnDisable()
	{
		// Releases the rematch button's pressed state, shows the blocks again and closes the
		// progress popup, so the next game starts from a clean view.
		RematchButtonPressed(false);

		gameView.ShowBlocks ();
		progressPopup.ForceClose ();
	}


	/// <summary>
	/// scoreCountTimer is the elapsed count-up time and scoreCountTime its length; UpdateScore
	/// clamps the timer once it passes the length.
	/// </summary>
	float scoreCountTimer = 0.0f;
	const float scoreCountTime = 2.0f;
	int currentDisplayedScore;

	float hideDelay = 1.0f; // Time from Popup entrance animation until the blocks are hidden.
	float hideTimer;
	bool startHide = false;

	void Update()
	{
		// The timer advances every frame, even when the count-up is not shown.
		scoreCountTimer += Time.deltaTime;
		UpdateScore();

        if (startHide)
        {
            // hideTimer is reset after the blocks are hidden so the next entry animation waits the
            // full delay again.
            if (hideTimer >= hideDelay)
            {
                gameView.HideBlocks();
                hideTimer = 0.0f;
                startHide = false;
            }
            else
            {
                hideTimer += Time.deltaTime;
            }
        }

	}

	public void SetOpponentHasLeft(bool opponentHasLeft)
	{
        rematchObject.gameObject.SetActive(!opponentHasLeft);
        opponentLeftText.gameObject.SetActive(opponentHasLeft);
    }

	private void ShowScoreScreen()
	{
		// An active record line makes the result text three lines tall, so the container is moved
		// up. Otherwise it returns to the position stored in Init.
		if (recordText.gameObject.activeSelf)
        {
            resultTextsContainer.transform.localPosition = originalResultContainer + resultContainerOffsetWhenThreeLines;
        }
        else
        {
            resultTextsContainer.transform.localPosition = originalResultContainer;
        }

        scoreScreen.SetActive (true);
		nameScreen.gameObject.SetActive (false);
		MPScoreScreen.SetActive (false);

		stats.gameObject.SetActive (true);
		
		// Restarting the timer restarts the count-up. This runs on every OnEnable in single player
		// and after the name screen completes.
		scoreCountTimer = 0f;
	}

	public void MaybeShowNameScreen()
	{
		// The name screen is shown only to players without a chosen name who are outside the
		// initial tutorial sequence.
		if(!Player.PlayerHasChosenAName() && !CurrentGame.level.partOfInitialTutorialSequence)
        {
			ShowNameScreen();
		}
    }

	private void ShowNameScreen()
	{
		scoreScreen.SetActive (false);
		nameScreen.gameObject.SetActive (true);
		MPScoreScreen.SetActive (false);
	}

	private int GetFinalScore()
	{
		// Multiplayer uses the raw score, and single player adds the bonus for words left.
		if (CurrentGame.multiplayer) 
			return CurrentGame.score;
		else
			return scoreManager.GetSinglePlayerEndScoreWithBonus (CurrentGame.wordsLeft);
	}

	/// <summary>
	/// Update score text shown in GEP (called every frame).
	/// </summary>
	void UpdateScore()
	{
		int endScore = GetFinalScore ();

		if(win && winLoseText != null && resultText != null)
		{
			// A final score of 0, as in the tutorial, leaves the result text blank.
			if(endScore > 0) // For tutorial.
			{
				if(scoreCountTime > scoreCountTimer)
				{
					int diff = endScore - startScore;
					// Linear interpolation: with startScore 0, endScore 1000 and timer 0.5 of 2.0
					// seconds, displayed is 0 + 0.25 * 1000 = 250. The text is rewritten only when
					// the value changes.
					int displayed = startScore + (int)((scoreCountTimer / scoreCountTime) * diff);
					if(currentDisplayedScore != displayed)
					{
						resultText.SetText(displayed.ToString() + " %game_end_points%");
						currentDisplayedScore = displayed;
					}
				}
				else if(scoreCountTime < scoreCountTimer)
				{
					// Past the duration the exact end score is shown, and the timer is pinned so
					// it does not keep growing.
					if(currentDisplayedScore != endScore)
					{
						resultText.SetText(endScore.ToString() + " %game_end_points%");
						currentDisplayedScore = endScore;
					}

					scoreCountTimer = scoreCountTime; // Sets a cap.
				}
			}
			else
			{
				resultText.SetText(string.Empty);
			}
		}
	}

	void ToggleButtons(bool win)
	{
		// If any of the win or lose buttons is unassigned, none of them are toggled.
		if(winNextButton != null && loseChaptersButton != null && winChaptersButton != null && loseRetryButton != null && winRetryButton != null && winNextButton != null)
		{
			loseChaptersButton.SetActive(!win);
			loseRetryButton.SetActive(!win);

			winRetryButton.SetActive(win);
			winNextButton.SetActive(win);
			winChaptersButton.SetActive(win);
		}
	}

	void SetMPScores(MultiplayerMatchInfo matchInfo)
	{
        Debug.Log("gep setmpscores for match, result: " + matchInfo.outcome);

        // OnClickOkAfterMultiplayerMatch reads this flag to choose between new matchmaking and
        // disconnecting.
        lastMultiplayerMatchWasFriendMatch = matchInfo.isFriendMatch;

		scoreScreen.SetActive (false);
		nameScreen.gameObject.SetActive (false);
		MPScoreScreen.SetActive (true);


		// Any outcome other than TheyWon or WeWon is shown as a draw.
		if (matchInfo.outcome == MultiplayerMatchInfo.Outcome.TheyWon) {
			mpWinLoseText.SetText("%game_lost%");
		} else if (matchInfo.outcome == MultiplayerMatchInfo.Outcome.WeWon) {
			mpWinLoseText.SetText("%game_won%");
		} else {
			mpWinLoseText.SetText("%game_draw%");
		}

		mpScoresText.SetText(matchInfo.ourVictories + " - " + matchInfo.opponentVictories);


		mpOpponentNameText.SetText(TruncateName(matchInfo.opponentName));
		mpPlayerNameText.SetText(TruncateName (Player.name));


		//set stats for multiplayer
		stats.UpdateStats(matchInfo);
		
		stats.gameObject.SetActive (true);

		//opponent ranking
		mpOpponentRankIcon.SetRank(matchInfo.opponentRank);
		mpOpponentRankText.SetText(RankManager.GetRankName(matchInfo.opponentRank));

		//our own Ranking
		mpMyRankIcon.SetRank(Player.rankLocal);
		mpMyRankText.SetText(RankManager.GetRankName (Player.rankLocal));
    }

	/// <summary>
	/// Names longer than 11 characters are cut to their first 8 plus "...", so a 15-character name
	/// becomes 11 characters. A name of exactly 11 is kept whole.
	/// </summary>
	string TruncateName(string fullName)
	{
		if(fullName.Length > 11)
		{
			return fullName.Substring(0, 8) + "...";
		}

		return fullName;
	}

	void MaybePlayRankUp()
	{
		// One-shot flag, cleared so the animation plays only once. The stats scroller stays hidden
		// until RankAnimationEnded triggers EnableScroll.
		if (RankManager.showRankupAnimNextOpportunity == true) {
			RankManager.showRankupAnimNextOpportunity = false;

			rankUpContainer.SetActive (true);
			rankUpContainer.GetComponent<RankAnimationHandler> ().PlayConfetti ();

			stats.statsScroller.touchEnabled = false;
			stats.statsScroller.gameObject.SetActive (false);
		} else {
			rankUpContainer.SetActive (false);

			stats.statsScroller.touchEnabled = true;
			stats.statsScroller.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Activating the object runs OnEnable, which skips the single-player layout in multiplayer.
	/// SetMPScores then switches to the multiplayer screen. The entry animation and a possible
	/// rank-up run only when we won.
	/// </summary>
	public void ShowMPScores(MultiplayerMatchInfo matchInfo)
	{
		nameScreen.gameObject.SetActive(false);

		stats.statsScroller.customStartOffset = Vector2.zero;

		gameObject.SetActive(true);
		SetMPScores(matchInfo);

		if (matchInfo.outcome == MultiplayerMatchInfo.Outcome.WeWon) {
			PlayEntryAnim(); 

			MaybePlayRankUp();

		} else {
			rankUpContainer.SetActive(false);

			stats.statsScroller.touchEnabled = true;
			stats.statsScroller.gameObject.SetActive (true);
		}
		
		if(winBackground != null && loseBackground != null)
		{
			winBackground.SetActive(true);
			loseBackground.SetActive(false);
		}
	}

	/// <summary>
	/// CongratulateIfNewRecord runs before the object is activated, so that OnEnable's
	/// ShowScoreScreen sees whether recordText is active and positions the result container to
	/// match. ShowScoreScreen also turns the stats back on after they are hidden here.
	/// </summary>
	public void WinSinglePlayerMatch()
	{
        rankUpContainer.SetActive (false);
		win = true;

		// Offset scroller a bit downwards so that the header isn't hidden behind the buttons. Fail-line also will be hidden by the buttons text to seem like it's "far away".
		stats.statsScroller.customStartOffset = statsScrollerOffsetWhenWon;

		CongratulateIfNewRecord ();

        stats.gameObject.SetActive(false);

        gameObject.SetActive(true);

        livesCanvas.SetActive(false);
		
		if(winBackground != null && loseBackground != null)
		{
			winBackground.SetActive(true);
			loseBackground.SetActive(false);
		}
		
		ToggleButtons(true);

		// The words-left bonus and moves-left count apply only to levels with a word limit.
		if (CurrentGame.level.wordLimit > 0) { 
			stats.SetVisibleBonusValue (scoreManager.GetSinglePlayerWordsLeftBonus (CurrentGame.wordsLeft));
			stats.SetMovesLeft (CurrentGame.wordsLeft);
		} else {
			stats.SetVisibleBonusValue (0);
		}
		   
		stats.UpdateStats (null);

		// Blocks further play until Retry clears the flag.
		CurrentGame.disabled = true;

		PlayEntryAnim();

		// Level indices 9, 19, 29 and so on (every tenth level) add confetti and the progress
		// popup.
		if (CurrentGame.currentLevel % 10 == 9) {
			confetti.Play();

			progressPopup.Show ();
		}
	}

	void CongratulateIfNewRecord()
	{
		int newScore = GetFinalScore ();
		Debug.Log ("New score (level index " + CurrentGame.currentLevel + "): " + newScore + ", previous best: " + ownPreviousScore + ", world best: " + worldPrevBestScore);
		// Checked in order world, then friends, then own best, and each requires a known previous
		// score above 0 and a level index above 2. Example: with newScore 500, world best 800 and
		// friends' best 400, the friends' record message is shown.
		if (newScore > worldPrevBestScore && worldPrevBestScore > 0 && CurrentGame.currentLevel > 2) {
			winLoseText.SetText ("%game_end_crazy%");
			recordText.gameObject.SetActive (true);
			recordText.SetText ("%game_end_worldbest%");
		} else if (newScore > friendsPrevBestScore && friendsPrevBestScore > 0 && CurrentGame.currentLevel > 2) {
			winLoseText.SetText ("%game_end_whoa%");
			recordText.gameObject.SetActive (true);
			recordText.SetText ("%game_end_friendsbest%");
		} else if (newScore > ownPreviousScore && ownPreviousScore > 0 && CurrentGame.currentLevel > 2) {
			winLoseText.SetText ("%game_end_whoa%");
			recordText.gameObject.SetActive (true);
			recordText.SetText ("%game_end_ownbest%");
		} else {
			winLoseText.SetText ("%game_end_yay%");
			recordText.gameObject.SetActive (false);
		}
		// Reset so a later win is not compared with these scores unless ReloadScores fills them
		// again.
		ownPreviousScore = -1;
		friendsPrevBestScore = -1;
		worldPrevBestScore = -1;
	}

	/// <summary>
	/// The reason text goes into resultText. Setting win to false keeps UpdateScore from
	/// overwriting it.
	/// </summary>
	public void LoseSinglePlayerMatch(string reason)
	{
		stats.statsScroller.customStartOffset = Vector2.zero;
		recordText.gameObject.SetActive (false);
		win = false;
		winLoseText.SetText("%game_lost%");

		resultText.SetText(reason);

		stats.gameObject.SetActive (false);
		gameObject.SetActive(true);
		livesCanvas.SetActive(true);
		
		
		if(winBackground != null && loseBackground != null)
		{
			winBackground.SetActive(false);
			loseBackground.SetActive(true);
		}
		
		ToggleButtons(false);

		stats.UpdateStatsLose ();
	}
	
	private void Retry()
	{
		// Previous bests are reloaded for the retry except on initial tutorial levels. The game
		// resets after the interstitial whether or not it succeeds, and the no-lives popup appears
		// if no lives remain.
		if (!Level.IsInitialTutorialLevelIndex (CurrentGame.currentLevel)) {
			ReloadScores (CurrentGame.currentLevel);
		}

        AdManager.instance.MaybeShowInterstitial().WhenSucceededOrFailed(() =>
        {
			letterSpawner.ResetGame();
			CurrentGame.disabled = false;
			this.gameObject.SetActive(false);
			gameView.ShowBlocks();

			if(lifeManager.lives == 0) {
				ViewManager.instance.ShowPopup(noLivesPopup);
			}
        });
	}

	/// <summary>
	/// The own score is read at once. The world and friend bests arrive asynchronously with a
	/// 5-unit deadline and stay -1 until a reply succeeds, so a win before the reply shows no world
	/// or friend record. The world best is the entry with scoreRank 1, and the friends' best is the
	/// first entry returned.
	/// </summary>
	public static void ReloadScores(int levelIndex) {
        ownPreviousScore = PlayerScoreStorage.instance.GetScoreOrMinus1ForLevel(levelIndex);

        worldPrevBestScore = -1;
        HighscoreService.instance.GetHighScoresForLevel(levelIndex, true, new Deadline(5)).WhenSucceeded(delegate (HighscoreService.ScoreEntry[] topScores) {
            foreach (var score in topScores) {
                if (score.scoreRank == 1) {
                    worldPrevBestScore = score.score;
                }
            }
        });

        friendsPrevBestScore = -1;
        HighscoreService.instance.GetFriendScoresForLevel(levelIndex, new Deadline(5)).WhenSucceeded(delegate (HighscoreService.ScoreEntry[] friendScores) {
            foreach (var score in friendScores) {
                if (friendScores.Length >= 1) {
                    var topFriendScore = friendScores[0];
                    friendsPrevBestScore = topFriendScore.score;
                }
            }
        });
    }

	private bool lastMultiplayerMatchWasFriendMatch;
	/// <summary>
	/// Keeps the button shown as pressed while the rematch request is pending.
	/// </summary>
	public void Rematch()
	{
		RematchButtonPressed(true);
		Multiplayer.instance.AgreeOrRequestRematch ();
	}

	/// <summary>
	/// The level menu becomes the base view first. The last level opens the end popup, a tutorial
	/// next level starts at once, and any other level runs the interstitial, then the daily-task
	/// popup, then the achievement popup.
	/// </summary>
	void OnClickOkAfterSingleplayerGame()
	{
        ViewManager.instance.SetBaseView(this.levelMenu);

        if (CurrentGame.currentLevel == Level.lastLevelIndex) {
            ViewManager.instance.ShowPopup(theEndPopup);
        } else if (Level.IsInitialTutorialLevelIndex(CurrentGame.currentLevel + 1)) {
            this.levelMenu.StartGame(CurrentGame.currentLevel + 1);
        } else {
			AdManager.instance.MaybeShowInterstitial().WhenSucceededOrFailed (() => {
				MaybeShowDailyTaskPopup().WhenSucceededOrFailed(() => {
					MaybeShowAchievementPopup();
				});
			});
        }
	}

    /// <summary>
    /// Both popup checks run in sequence and their results are combined. If either popup appeared,
    /// the level menu becomes the base view. Matchmaking restarts only after a non-friend match
    /// with no popup shown; otherwise the connection is dropped.
    /// </summary>
    void OnClickOkAfterMultiplayerMatch()
    {
        this.rematchObject.gameObject.SetActive(false);

        this.MaybeShowDailyTaskPopup().TransformAsync(dailyTaskPopupWasShown =>
        {
            return this.MaybeShowAchievementPopup().Transform(achievementPopupWasShown =>
            {
                return dailyTaskPopupWasShown || achievementPopupWasShown;
            });
        }).WhenSucceeded(eitherPopupWasShown =>
        {
            if (eitherPopupWasShown) {
                ViewManager.instance.SetBaseView(this.levelMenu);
            }

            ViewManager.instance.RevealRightSideView(this.multiplayerMenu);

            if (!lastMultiplayerMatchWasFriendMatch && !eitherPopupWasShown) {
                Multiplayer.instance.StartMatchmaking();
            } else {
                Multiplayer.instance.Disconnect();
            }
        });
    }

    /// <summary>
    /// Resolves to true once the shown popup's task completes, or to false at once when there are
    /// no pending rewards; MaybeShowAchievementPopup follows the same pattern.
    /// </summary>
    CoroutineTask<bool> MaybeShowDailyTaskPopup() {
        if (DailyTaskTracker.instance.tracker.HasPendingRewards()) {
            CoroutineTask task;
            ViewManager.instance.ShowPopup(dailyTaskPopup, out task);
            return task.Transform(() => true);
        } else {
            return CoroutineTask.FromResult(false);
        }
    }

    CoroutineTask<bool> MaybeShowAchievementPopup() {
        if (EternalAchievementTracker.instance.HasPendingRewards()) {
            CoroutineTask task;
            ViewManager.instance.ShowPopup(achievementPopup, out task);
            return task.Transform(() => true);
        } else {
            return CoroutineTask.FromResult(false);
        }
    }

	/// <summary>
	/// stayPressed keeps the rematch button shown as pressed; Rematch sets it, and OnDisable clears
	/// it.
	/// </summary>
	void RematchButtonPressed(bool stayPressed)
	{
		rematchButton.GetComponent<GUIButton> ().stayPressed = stayPressed;
	}
}
