using System.Collections;
using System.Collections.Generic;
using Ralbevel;
using UnityEngine;

public class LetterSpawner : MonoBehaviour
{
	[System.Serializable]
	public class BlockPosition
	{
		public Block block;

		public Vector2 position = new Vector2(0, 0);
	}

	public List<List<BlockPosition>> letterColumns = new List<List<BlockPosition>>(7);

	public const int xLetters = 7;

	public const int yLetters = 8;

	private const float areaWidth = 12.5f;

	private const float areaHeight = 16f;

	private const float letterSpacing = 0.05f;

	public float letterSize;

	private float areaLeft;

	private float areaBottom;

	public float areaTopSpawn;

	private float areaBottomDespawn;

	private const float areaVertOffset = -1.5f;

	private int lettersRequested;

	private bool gridReady = false;

	private bool inited = false;

	private float letterSpamTimer;
	private const float letterSpamCooldown = 0.4f;

	private float letterSpawnTimer;

	private float letterSpawnTime;

	private float letterSpawnTimeDecreaseTimer;

	private int queuedLetters;

	private string nextLetter = string.Empty;

	private bool nextLetterVisible;

	private int blocksDropped;

	public static int objectiveBlocksInPlay = 0;

	private bool gameEnding;

	private bool gameEnded;

	private bool objectiveCompleted;

	private bool outOfTime;

	private NextBlockType nextType = NextBlockType.Normal;

	private string loseReason = string.Empty;

	private List<char> queuedLettersList = new List<char>();

	public Point nextLetterPos;

	public float initialGemDropProbabilityPercentage;

	public float nextGemDropProbabilityMultiplier;

	public float currentGemDropProbabilityPercentage;

	public LetterButton letterButtonPrefab;

	public Block objectiveBlockPrefab;

	public Block gemBlockPrefab;

	public WordToTry word;

	public LifeManager lifeManager;

	public ScoreManager scoreManager;

	public GamePopup gamePopup;

	public GameEndPopup gameEndPopup;

	public GenericPopup connectionLostPopup;

	public GemSpecialPopup specialOfferPopup;

	public GenericPopup reminderPopup;

	public NextBlockIndicator blockIndicator;

	public GameView gameView;

	public GameObject tutorialDescription;

	public PaperFruitsVibrationManager vibrations;

	public TopBarUpdater topBarUpdater;

	public TutorialFinger finger;

	private int remainingMovesTutorial_movesLeftWhenFingerLastShown;

	private GameBoard mpOpponentBoard;

	private ConsecutiveDaysCounter consecutiveDaysPlayedCounter = ConsecutiveDaysCounter.named("ConsecutiveDaysPlayed");

	private float mpTutNextDrop;

	private readonly float mpTutOppLetterSpawnTime = 0.3f;

	private string mpTutOppQueueLetters = string.Empty;

	private float mpTutOppLetterSpawnTimer;

	private OpponentBoardSpawner oppBoardSpawner;

	private float mpTutSolveDropMin => Player.languageCode == "fi" ? 7f : 6f;

	private float mpTutSolveDropMax => Player.languageCode == "fi" ? 13f : 11f;

	public void ChangeSpawnIndex(int newIndex)
	{
		nextLetterPos.x = newIndex;
	}

	private void Start()
	{
		Init();
	}

	private void Init()
	{
		if (!inited)
		{
			inited = true;
			letterSize = (12.5f - 0.05f * 8f) / 7f;
			areaLeft = -6.25f;
			areaBottom = -9.5f;
			areaTopSpawn = 8f + letterSize * 1.5f + -1.5f;
			areaBottomDespawn = -8f - letterSize / 2f + -1.5f - 1.5f;
			if (!gridReady)
			{
				CreateGrid();
			}
			mpOpponentBoard = new GameBoard(7, 8);
			oppBoardSpawner = GetComponent<OpponentBoardSpawner>();
			oppBoardSpawner.Init();
			ResetGame();
			CurrentGame.paused = true;
			CurrentGame.WordMade += WordMade;
		}
	}

	private void FixedUpdate()
	{
		float deltaTime = Time.fixedDeltaTime;
		if (CurrentGame.paused && !CurrentGame.multiplayer)
		{
			return;
		}
		UpdateAnalytics();
		UpdateTutorialFinger();
		CurrentGame.timeElapsed += deltaTime;
		bool flag = false;
		if (CurrentGame.level != null && CurrentGame.level.mpTut)
		{
			if (mpTutNextDrop < Time.time)
			{
				if (mpTutNextDrop > 0f)
				{
					List<Point> randomWordPoints = CharacterSuggester.instance.GetRandomWordPoints();
					if (randomWordPoints != null)
					{
						mpOpponentBoard.RemoveLetters(randomWordPoints);
						foreach (Point item in randomWordPoints)
						{
							oppBoardSpawner.RemoveOpponentBlock(item.x, item.y);
						}
						AddLettersToDrop(CharacterSuggester.instance.GetRandomWordString().ToUpper());
					}
				}
				CharacterSuggester.instance.RequestRandomWord(mpOpponentBoard);
				mpTutNextDrop = Time.time + UnityEngine.Random.Range(mpTutSolveDropMin, mpTutSolveDropMax);
			}
			if (mpTutOppQueueLetters.Length != 0)
			{
				mpTutOppLetterSpawnTimer += deltaTime;
				if (mpTutOppLetterSpawnTimer >= mpTutOppLetterSpawnTime)
				{
					bool ok = true;
					Point point = mpOpponentBoard.DropLetterInRandomSlot(mpTutOppQueueLetters[0]);
					if (point != null)
					{
						oppBoardSpawner.CreateOpponentBlock(point.x, point.y, instant: false);
						mpTutOppQueueLetters = mpTutOppQueueLetters.Remove(0, 1);
						mpTutOppLetterSpawnTimer = 0f;
					}
					else
					{
						ok = false;
					}
					if (!ok)
					{
						gameEnding = true;
						objectiveCompleted = true;
					}
				}
			}
		}
		if (CurrentGame.timeLeft > 0f)
		{
			CurrentGame.timeLeft -= deltaTime;
			if (CurrentGame.timeLeft < 0f)
			{
				CurrentGame.timeLeft = 0f;
			}
		}
		if (CurrentGame.level.mpTut || !CurrentGame.level.tutorial || CurrentGame.level.dragTutorial)
		{
			letterSpawnTimer += deltaTime;
		}
		letterSpamTimer += deltaTime;
		letterSpawnTimeDecreaseTimer += deltaTime;
		if (letterSpawnTimeDecreaseTimer > CurrentGame.level.letterSpawnTimeReductionTime && letterSpawnTime - CurrentGame.level.letterSpawnTimeReduction > 0f)
		{
			letterSpawnTime -= CurrentGame.level.letterSpawnTimeReduction;
			letterSpawnTimeDecreaseTimer = 0f;
		}
		if (!gameEnding)
		{
			float num = ((!CurrentGame.level.dragTutorial) ? (letterSpawnTime / 2f) : (letterSpawnTime * 0.2f));
			if (letterSpawnTimer > letterSpawnTime)
			{
				queuedLetters++;
			}
			else if (!nextLetterVisible && letterSpawnTimer > num)
			{
				CheckNextLetter();
			}
		}
		if (queuedLetters > 0)
		{
			queuedLetters--;
			letterSpawnTimer = 0f;
			blocksDropped++;
			if (CurrentGame.level.mpTut)
			{
				Point point2 = mpOpponentBoard.DropLetterInRandomSlot(nextLetter[0]);
				if (point2 != null)
				{
					oppBoardSpawner.CreateOpponentBlock(point2.x, point2.y, instant: false);
				}
				else
				{
					gameEnding = true;
					objectiveCompleted = true;
				}
			}
			if (!SpawnNext())
			{
				gameEnding = true;
				loseReason = "%game_stackfull%";
			}
			else
			{
				SetupNextSpawn();
			}
		}
		if (queuedLettersList.Count > 0 && letterSpamTimer > letterSpamCooldown)
		{
			letterSpamTimer = 0f;
			Point shortestPoint = GetShortestPoint();
			if (FindEmptyInColumn(shortestPoint.x) != -1)
			{
				SpawnOne(shortestPoint.x, shortestPoint.y, instant: false, queuedLettersList[0].ToString());
			}
			else
			{
				loseReason = string.Empty;
				EndGame(false);
			}
			queuedLettersList.RemoveAt(0);
		}
		for (int i = 0; i < letterColumns.Count; i++)
		{
			List<BlockPosition> list = letterColumns[i];
			bool shouldCheckIf = false;
			do
			{
				Block block = list[0].block;
				shouldCheckIf = false;
				if (block != null && (block.isObjective || block.isGem))
				{
					if (block.targetPosition.y != areaBottomDespawn)
					{
						block.targetPosition.y = areaBottomDespawn;
						block.isInUse = true;
						block.destroyInDestination = true;
					}
					block.destroyInDestination = true;
					if (block.isObjective)
					{
						objectiveBlocksInPlay--;
						if (objectiveBlocksInPlay <= 0 && CurrentGame.level.objective == Objective.ButtonAtStart)
						{
							objectiveCompleted = true;
							gameEnding = true;
						}
						list[0].block = null;
						TriggerFall(i, 0);
						shouldCheckIf = true;
						flag = true;
					}
					else if (block.isGem)
					{
						Player.AddGem(block.gemType);
						list[0].block = null;
						TriggerFall(i, 0);
						shouldCheckIf = true;
						flag = true;
					}
				}
			}
			while (shouldCheckIf);
		}
		if (CurrentGame.level.objective == Objective.Score && CurrentGame.score >= CurrentGame.level.scoreGoal)
		{
			objectiveCompleted = true;
			gameEnding = true;
		}
		if (gameEnding)
		{
			foreach (List<BlockPosition> letterColumn in letterColumns)
			{
				foreach (BlockPosition item2 in letterColumn)
				{
					if (item2.block != null && item2.block.isInUse)
					{
						flag = true;
					}
				}
			}
		}
		if (!flag && !CurrentGame.activity && gameEnding)
		{
			finger.ClearAndHide();
			EndGame(objectiveCompleted);
		}
		if (CurrentGame.timeLeft == 0f)
		{
			gameEnding = true;
			loseReason = "%game_ootime%";
			outOfTime = true;
		}
		else if (CurrentGame.wordsLeft == 0)
		{
			gameEnding = true;
			loseReason = "%game_oowords%";
		}
		CurrentGame.activity = false;
		UpdateDevCheats();
	}

	private void UpdateAnalytics()
	{
		if (CurrentGame.timeElapsed == 0f)
		{
			Analytics.instance.CompleteLevelIfInProgress(levelCompleted: false, CurrentGame.score, CurrentGame.wordsMade, CurrentGame.timeElapsed, CurrentGame.gemUseCounters);
			if (!CurrentGame.multiplayer)
			{
				Analytics.instance.StartLevel(CurrentGame.currentLevel);
			}
		}
	}

	private void UpdateTutorialFinger()
	{
		if ((CurrentGame.tutorialEnabled || CurrentGame.level.remainingMovesTutorial) && finger.isAnimQueueEmpty)
		{
			finger.gameObject.SetActive(value: true);
			finger.ClearAndHide();
			if (CurrentGame.level.gemTutorial)
			{
				SetUpTutorialFingerForGemTutorial();
			}
			else if (CurrentGame.level.dragTutorial)
			{
				SetUpTutorialFingerForDragTutorial();
			}
			else if (CurrentGame.level.remainingMovesTutorial)
			{
				SetUpTutorialFingerForRemainingMovesTutorial();
			}
			else if (CurrentGame.level.tutorialBlocks != null && CurrentGame.level.tutorialBlocks.Count > 0)
			{
				SetUpTutorialFingerForOrdinaryTutorial();
			}
		}
	}

	private void SetUpTutorialFingerForOrdinaryTutorial()
	{
		for (int i = 0; i < CurrentGame.level.tutorialBlocks.Count; i++)
		{
			Point point = CurrentGame.level.tutorialBlocks[i];
			LetterButton block = GetLetterButtonIfValid(point);
			if (!(block != null))
			{
				continue;
			}
			Vector2 position = block.transform.position;
			if (i == 0)
			{
				finger.EnqueueSetPosition(position);
				if (CurrentGame.level.drawTutorial)
				{
					finger.EnqueueShow();
				}
				finger.EnqueueWait(0.6f);
			}
			else
			{
				finger.EnqueueMove(position, 0.6f);
			}
			finger.EnqueueAction(delegate
			{
				block.Highlight();
			});
		}
		finger.EnqueueWait(0.6f);
		finger.EnqueueHide();
		finger.EnqueueWait(1f);
	}

	private void SetUpTutorialFingerForGemTutorial()
	{
		LetterButton randomLetterButtonForGemTut = GetRandomLetterButtonForGemTut();
		if (!(randomLetterButtonForGemTut == null))
		{
			finger.EnqueueSetPosition(new Vector2(3f, 8.5f));
			finger.EnqueueShow();
			finger.EnqueueWait(0.6f);
			finger.EnqueueMove(randomLetterButtonForGemTut.transform.position, 2.5f);
			finger.EnqueueWait(0.6f);
			finger.EnqueueHide();
			finger.EnqueueWait(1f);
		}
	}

	private void SetUpTutorialFingerForDragTutorial()
	{
		bool flag = false;
		if (nextLetterVisible && letterSpawnTime - letterSpawnTimer > 3f)
		{
			LetterButton letterButton = FindNextGhostLetterButtonAtTheTopOfAColumn();
			if (letterButton != null)
			{
				finger.EnqueueSetPosition(blockIndicator.transform.position);
				finger.EnqueueShow();
				finger.EnqueueWait(0.6f);
				Vector2 b = new Vector2(letterButton.transform.position.x, blockIndicator.transform.position.y);
				finger.EnqueueMove(b, 1.5f);
				finger.EnqueueWait(0.6f);
			}
			else
			{
				SetUpTutorialFingerForOrdinaryTutorial();
				flag = true;
			}
		}
		if (!flag)
		{
			finger.EnqueueHide();
			finger.EnqueueWait(1f);
		}
	}

	private void SetUpTutorialFingerForRemainingMovesTutorial()
	{
		if (CurrentGame.wordsLeft < remainingMovesTutorial_movesLeftWhenFingerLastShown)
		{
			remainingMovesTutorial_movesLeftWhenFingerLastShown = CurrentGame.wordsLeft;
			Vector2 vector = (Vector2)topBarUpdater.movesTextObject.transform.position + new Vector2(0.2f, -0.7f);
			finger.EnqueueSetPosition(vector);
			finger.EnqueueShow();
			finger.EnqueueMove(vector + new Vector2(0.3f, -0.3f), 0.3f);
			finger.EnqueueMove(vector, 0.3f);
			finger.EnqueueMove(vector + new Vector2(0.3f, -0.3f), 0.3f);
			finger.EnqueueMove(vector, 0.3f);
			finger.EnqueueWait(3f);
			finger.EnqueueHide();
		}
	}

	public void RemoveOpponentBlock(int x, int y)
	{
		oppBoardSpawner.RemoveOpponentBlock(x, y);
	}

	public void AddOpponentBlock(int x, int y, bool instant)
	{
		oppBoardSpawner.CreateOpponentBlock(x, y, instant);
	}

	private void WordMade(string word)
	{
		if (CurrentGame.level.mpTut)
		{
			if (mpTutOppQueueLetters.Length == 0)
			{
				mpTutOppLetterSpawnTimer = mpTutOppLetterSpawnTime;
			}
			mpTutOppQueueLetters += word;
		}
	}

	private void FlashColumn(int column)
	{
		for (int i = 0; i < letterColumns[column].Count; i++)
		{
			LetterButton letterButtonIfValid = GetLetterButtonIfValid(new Point(column, i));
			if (letterButtonIfValid != null)
			{
				letterButtonIfValid.SetFlashing();
			}
		}
	}

	private void SetupNextSpawn()
	{
		nextLetterPos = GetNextSpawnPosition();
		if (!CurrentGame.multiplayer && !CurrentGame.level.mpTut)
		{
			if (CurrentGame.level.diamondDropRate != 0 && (blocksDropped + 1) % CurrentGame.level.diamondDropRate == 0)
			{
				nextType = NextBlockType.Diamond;
			}
			else if (CurrentGame.level.frozenDropRate != 0 && (blocksDropped + 1) % CurrentGame.level.frozenDropRate == 0)
			{
				nextType = NextBlockType.Frozen;
			}
			else
			{
				nextType = NextBlockType.Normal;
			}
			if (nextType == NextBlockType.Normal && CurrentGame.gemNextPossible)
			{
				if (UnityEngine.Random.Range(0, 100) <= currentGemDropProbabilityPercentage)
				{
					currentGemDropProbabilityPercentage *= nextGemDropProbabilityMultiplier;
					Debug.Log("Dropping a gem! Probability for the next is reduced to " + currentGemDropProbabilityPercentage + "%");
					nextType = NextBlockType.Gem;
				}
				CurrentGame.gemNextPossible = false;
			}
			CharacterSuggester.instance.RequestNextCharacter(nextLetterPos.x, nextLetterPos.y, this);
		}
		else
		{
			nextType = NextBlockType.Normal;
		}
		nextLetterVisible = false;
	}

	private void CheckNextLetter()
	{
		lettersRequested++;
		if (!CurrentGame.multiplayer && !CurrentGame.level.mpTut)
		{
			if (CurrentGame.level.dragTutorial)
			{
				nextLetter = FindNextGhostLetterAtTheTopOfAColumn();
				if (nextLetter == string.Empty)
				{
					nextLetter = GetLetterFromCharacterSuggester();
				}
			}
			else
			{
				nextLetter = GetLetterFromCharacterSuggester();
			}
			blockIndicator.ShowAtPosition(nextLetterPos.x, letterSpawnTime - letterSpawnTimer);
			blockIndicator.SetType(nextType);
			blockIndicator.SetLetter(nextLetter);
			nextLetterVisible = true;
		}
		else
		{
			LetterGenerator.SetSeed(CurrentGame.level.blockData + lettersRequested);
			nextLetter = LetterGenerator.GenerateLetter(LetterGenerator.LetterType.All).ToString();
		}
	}

	private string FindNextGhostLetterAtTheTopOfAColumn()
	{
		LetterButton letterButton = FindNextGhostLetterButtonAtTheTopOfAColumn();
		return (!(letterButton != null)) ? string.Empty : letterButton.GetLetter().ToString();
	}

	private LetterButton FindNextGhostLetterButtonAtTheTopOfAColumn()
	{
		for (int i = 0; i < letterColumns.Count; i++)
		{
			for (int num = letterColumns[i].Count - 1; num >= 0; num--)
			{
				BlockPosition blockPosition = letterColumns[i][num];
				if (blockPosition.block != null)
				{
					if (blockPosition.block is LetterButton letterButton && letterButton.GetBlockType() == LetterButton.Type.Ghost)
					{
						return letterButton;
					}
					break;
				}
			}
		}
		return null;
	}

	private string GetLetterFromCharacterSuggester()
	{
		string text = CharacterSuggester.instance.GetNextCharacterIfReady();
		if (text == string.Empty)
		{
			Debug.Log("CharacterSuggester failed, generating random letter");
			text = LetterGenerator.GenerateLetter().ToString();
		}
		return text;
	}

	private bool SpawnNext()
	{
		RemoveTopmostGhostBlock(nextLetterPos.x);
		int num = FindEmptyInColumn(nextLetterPos.x);
		if (num != -1)
		{
			if (nextType == NextBlockType.Diamond)
			{
				BlockPosition targetLetter = letterColumns[nextLetterPos.x][num];
				SpawnObjectiveButton(targetLetter);
			}
			else if (nextType == NextBlockType.Frozen)
			{
				SpawnOne(nextLetterPos.x, num, instant: false, nextLetter, frozen: true);
			}
			else if (nextType == NextBlockType.Gem)
			{
				BlockPosition targetLetter2 = letterColumns[nextLetterPos.x][num];
				SpawnGemBlock(targetLetter2);
			}
			else if (!CurrentGame.paused)
			{
				SpawnOne(nextLetterPos.x, num, instant: false, nextLetter);
			}
			return true;
		}
		return false;
	}

	private void RemoveTopmostGhostBlock(int x)
	{
		for (int num = letterColumns[x].Count - 1; num >= 0; num--)
		{
			Block block = letterColumns[x][num].block;
			if (block != null)
			{
				if (block is LetterButton letterButton && letterButton.GetBlockType() == LetterButton.Type.Ghost)
				{
					RemoveLetter(x, num);
				}
				break;
			}
		}
	}

	private void EndGame(bool win)
	{
		if (!gameEnded)
		{
			Debug.Log("game ended");
			gameEnded = true;
			gameEnding = true;
			CurrentGame.paused = true;
			UpdateConsecutiveDaysPlayedCounter();
			if (CurrentGame.multiplayer)
			{
				FlashColumn(nextLetterPos.x);
				Multiplayer.instance.LocalPlayerLost();
			}
			else
			{
				AfterSingleplayerGameEnd(win);
			}
		}
	}

	private void UpdateConsecutiveDaysPlayedCounter()
	{
		consecutiveDaysPlayedCounter.EventOccurred();
		int consecutiveDaysIncludingPartial = Mathf.CeilToInt((float)consecutiveDaysPlayedCounter.GetNumConsecutiveDaysWithEvents());
		PlayerStatsFacade.instance.ForEachGameStats(delegate (PlayerStats stats)
		{
			if (stats.mostConsecutiveDaysPlayed.value < consecutiveDaysIncludingPartial)
			{
				stats.mostConsecutiveDaysPlayed.SetValue(consecutiveDaysIncludingPartial);
			}
		});
	}

	private void AfterSingleplayerGameEnd(bool win)
	{
		AdManager.instance.LevelEnded(win);
		if (win)
		{
			lifeManager.ReclaimLifeAtStake();
			AudioManager.instance.PlayLevelWin();
			Player.ResetLostLevelCounter();
			SaveProgress();
			Analytics.instance.CompleteLevelIfInProgress(levelCompleted: true, scoreManager.GetSinglePlayerEndScoreWithBonus(CurrentGame.wordsLeft), CurrentGame.wordsMade, CurrentGame.timeElapsed, CurrentGame.gemUseCounters);
			Backend.instance.SendSinglePlayerLevelOutcome(Player.verid, CurrentGame.level.hash, levelCompleted: true, CurrentGame.wordsMade.Count, CurrentGame.timeElapsed, CurrentGame.gemUseCounters);
			if (CurrentGame.level.mpTut)
			{
				float delay = 2f;
				EventManager.instance.Queue(new DelayEvent(delay));
				word.ShowMPWinText();
				EventManager.instance.Queue(new StartPopupEvent(gamePopup, new GamePopup.TextPopup("%game_mptutorial_end%")));
				Ralbevel.CoroutineTask.RealTimeDelay(delay).AfterSuccessOrFailure(delegate
				{
					foreach (MultiplayerButtonHighlight item in UnityEngine.Object.FindObjectsOfType<MultiplayerButtonHighlight>())
					{
						item.HighlightForAMoment();
					}
				});
			}
			EventManager.instance.Queue(new EndPopupEvent(gameEndPopup, true, null));
		}
		else
		{
			lifeManager.ConsumeLifeAtStake();
			if (CurrentGame.level.mpTut || loseReason.Equals("%game_stackfull%"))
			{
				FlashColumn(nextLetterPos.x);
				EventManager.instance.Queue(new DelayEvent(2f));
			}
			Analytics.instance.CompleteLevelIfInProgress(levelCompleted: false, CurrentGame.score, CurrentGame.wordsMade, CurrentGame.timeElapsed, CurrentGame.gemUseCounters);
			Backend.instance.SendSinglePlayerLevelOutcome(Player.verid, CurrentGame.level.hash, levelCompleted: false, CurrentGame.wordsMade.Count, CurrentGame.timeElapsed, CurrentGame.gemUseCounters);
			AudioManager.instance.PlayLevelFail();
			Player.LevelLost();
			EventManager.instance.Queue(new EndPopupEvent(gameEndPopup, false, loseReason));
			if (specialOfferPopup.ShouldPopUpAfterLoss())
			{
				Player.ResetLostLevelCounter();
				EventManager.instance.Queue(new ViewManagerPopupEvent(specialOfferPopup));
			}
		}
	}

	private void SaveProgress()
	{
		if (!Level.IsInitialTutorialLevelIndex(CurrentGame.currentLevel))
		{
			bool flag = PlayerScoreStorage.instance.RecordNewScoreIfBetter(CurrentGame.currentLevel, scoreManager.GetSinglePlayerEndScoreWithBonus(CurrentGame.wordsLeft));
			if (flag)
			{
				HighscoreService.instance.ClearCaches();
			}
		}
		if (CurrentGame.currentLevel < Level.lastLevelIndex && CurrentGame.currentLevel + 1 > Level.unlockedLevel)
		{
			Level.unlockedLevel = Mathf.Max(Level.unlockedLevel, CurrentGame.currentLevel + 1);
			PlayerStatsFacade.instance.ForEachGameStats(delegate (PlayerStats stats)
			{
				stats.newLevelsUnlocked.Increment();
			});
		}
	}

	public void CloseEndPopup()
	{
		gameEndPopup.gameObject.SetActive(value: false);
	}

	public void AfterMultiplayerGameEnd(bool weWon)
	{
		Init();
		gameView.EndMPGame();
		EventManager.instance.Queue(new DelayEvent(2f));
		EventManager.instance.Queue(new LeavePausedEvent());
		if (weWon)
		{
			word.ShowMPWinText();
			AudioManager.instance.PlayLevelWin();
		}
	}

	public void ShowMPGameResults(MultiplayerMatchInfo matchInfo)
	{
		EventManager.instance.Queue(new EndPopupEvent(gameEndPopup, matchInfo));
	}

	public void ShowConnectionLostPopup()
	{
		EventManager.instance.Queue(new GenericPopupEvent(connectionLostPopup));
		EventManager.instance.Queue(new LeavePausedEvent());
	}

	public void SetOpponentHasLeft(bool opponentHasLeft)
	{
		gameEndPopup.SetOpponentHasLeft(opponentHasLeft);
	}

	public void AddLettersToDrop(string letters)
	{
		for (int i = 0; i < letters.Length; i++)
		{
			queuedLettersList.Add(letters[i]);
		}
	}

	private Vector3 WithNoDepth(Vector3 vector)
	{
		return new Vector3(vector.x, vector.y, 0f);
	}

	private TouchScreen.ClosestLetter closestLetter = new TouchScreen.ClosestLetter();

	public TouchScreen.ClosestLetter GetClosestLetterButton(Vector3 position)
	{
		LetterButton letterButton = null;
		float num = -1f;
		for (int i = 0; i < letterColumns.Count; i++)
		{
			List<BlockPosition> list = letterColumns[i];
			for (int j = 0; j < list.Count; j++)
			{
				BlockPosition blockPosition = list[j];
				if (IsLetterButton(blockPosition))
				{
					float num2 = Vector3.Distance(WithNoDepth(blockPosition.block.transform.position), WithNoDepth(position));
					if (num < 0f || num2 < num)
					{
						num = num2;
						letterButton = (LetterButton)blockPosition.block;
					}
				}
			}
		}
		if (letterButton != null)
		{
			closestLetter.letterButton = letterButton;
			closestLetter.distance = num;
			return closestLetter;
		}
		return null;
	}

	public string GetCurrentBlocks()
	{
		string text = string.Empty;
		for (int i = 0; i < 8; i++)
		{
			for (int j = 0; j < 7; j++)
			{
				if (letterColumns.Count > j)
				{
					List<BlockPosition> list = letterColumns[j];
					if (list.Count > i)
					{
						BlockPosition blockPosition = list[i];
						if (blockPosition.block != null)
						{
							text += blockPosition.block.GetSymbol();
						}
						else
						{
							text += ".";
						}
					}
				}
			}
		}
		return text;
	}

	public List<Point> GetCurrentBlockPositions()
	{
		List<Point> list = new List<Point>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			for (int j = 0; j < letterColumns[i].Count; j++)
			{
				if (letterColumns[i][j].block != null)
				{
					Point item = new Point(i, j);
					list.Add(item);
				}
			}
		}
		return list;
	}

	public void SetBlocks(string blocks)
	{
		ClearBlocks();
		if (CurrentGame.multiplayer || CurrentGame.level.mpTut)
		{
			Level.SetMPLevel(blocks);
			Debug.Log("SetBlocks in mp");
		}
		for (int i = 0; i < 8; i++)
		{
			for (int j = 0; j < 7; j++)
			{
				string text = blocks[7 * i + j].ToString();
				if (text != ".")
				{
					SpawnOne(j, i, instant: true, text);
				}
			}
		}
	}

	private void ClearBlocks()
	{
		foreach (List<BlockPosition> letterColumn in letterColumns)
		{
			foreach (BlockPosition item in letterColumn)
			{
				if (item.block != null)
				{
					UnityEngine.Object.Destroy(item.block.gameObject);
					item.block = null;
				}
			}
		}
	}

	private void ResetGemDropProbability()
	{
		if (Level.unlockedLevel > CurrentGame.currentLevel)
		{
			initialGemDropProbabilityPercentage = 1f;
		}
		else if (Level.unlockedLevel < 10)
		{
			initialGemDropProbabilityPercentage = 10f;
		}
		else
		{
			initialGemDropProbabilityPercentage = 4f;
		}
		currentGemDropProbabilityPercentage = initialGemDropProbabilityPercentage;
	}

	public void ResetGame()
	{
		gameEndPopup.Init();
		gameEndPopup.gameObject.SetActive(value: false);
		ResetGemDropProbability();
		Init();
		ClearBlocks();
		queuedLettersList.Clear();
		CurrentGame.ResetGameState();
		if (word != null)
		{
			word.Reset();
		}
		if (scoreManager != null)
		{
			scoreManager.Reset();
		}
		objectiveBlocksInPlay = 0;
		if (CurrentGame.level != null)
		{
			letterSpawnTime = CurrentGame.level.letterSpawnTime;
			letterSpawnTimeDecreaseTimer = 0f;
			if (CurrentGame.level.blocks != null)
			{
				List<Level.PresetBlock> levelBlocksMaybePreprocessed = GetLevelBlocksMaybePreprocessed();
				for (int y = 0; y < 8; y++)
				{
					for (int x = 0; x < 7; x++)
					{
						Level.PresetBlock presetBlock = levelBlocksMaybePreprocessed[(7 - y) * 7 + x];
						Level.PresetBlock.BlockType blockType = presetBlock.blockType;
						string text = presetBlock.letter;
						switch (blockType)
						{
						case Level.PresetBlock.BlockType.Empty:
							continue;
						case Level.PresetBlock.BlockType.Diamond:
							SpawnObjectiveButton(letterColumns[x][y], instant: true);
							continue;
						}
						if (blockType != Level.PresetBlock.BlockType.Normal && blockType != Level.PresetBlock.BlockType.Frozen && blockType != Level.PresetBlock.BlockType.Hidden && blockType != Level.PresetBlock.BlockType.Reusable && blockType != Level.PresetBlock.BlockType.Ghost)
						{
							continue;
						}
						LetterButton letterButton = SpawnOne(x, y, instant: true);
						if (!string.IsNullOrEmpty(text) && text != ".")
						{
							letterButton.SetLetter(text[0]);
						}
						if (blockType == Level.PresetBlock.BlockType.Frozen)
						{
							letterButton.SetBlockType(LetterButton.Type.Frozen);
						}
						else if (blockType == Level.PresetBlock.BlockType.Reusable)
						{
							letterButton.SetBlockType(LetterButton.Type.Reusable);
						}
						else if (blockType == Level.PresetBlock.BlockType.Ghost)
						{
							letterButton.SetBlockType(LetterButton.Type.Ghost);
						}
						else if (blockType == Level.PresetBlock.BlockType.Hidden)
						{
							letterButton.SetBlockType(LetterButton.Type.Hidden);
						}
					}
				}
			}
			else if (CurrentGame.multiplayer || CurrentGame.level.mpTut)
			{
				GenerateLevel(CurrentGame.level.startRows);
			}
			else
			{
				for (int i = 0; i < CurrentGame.level.startRows; i++)
				{
					SpawnRow(instant: true);
				}
				if (CurrentGame.level.objective == Objective.ButtonAtStart)
				{
					SpawnObjectiveButton();
				}
			}
			SetupNextSpawn();
			gameEnding = false;
			gameEnded = false;
			objectiveCompleted = false;
			blocksDropped = 0;
			letterSpawnTimer = 0f;
			blockIndicator.Hide();
			outOfTime = false;
			lettersRequested = 0;
			RemoveAllOpponentBlocks();
			if (CurrentGame.multiplayer || CurrentGame.level.mpTut)
			{
				Debug.Log("mp start");
				mpOpponentBoard.SetBoard(this);
				List<Point> currentBlockPositions = GetCurrentBlockPositions();
				foreach (Point item in currentBlockPositions)
				{
					oppBoardSpawner.CreateOpponentBlock(item.x, item.y, instant: true);
				}
			}
		}
		mpTutNextDrop = 0f;
		SetTutorialDescription();
		finger.ClearAndHide();
		remainingMovesTutorial_movesLeftWhenFingerLastShown = int.MaxValue;
		mpTutOppQueueLetters = string.Empty;
		mpTutOppLetterSpawnTimer = 0f;
		AdManager.instance.LevelBegan(CurrentGame.currentLevel + 1);
	}

	private List<Level.PresetBlock> GetLevelBlocksMaybePreprocessed()
	{
		LevelPreprocessor.Options options = LevelPreprocessor.Options.FromCurrentConfig();
		if (options.enabled)
		{
			return new LevelPreprocessor(options).Preprocess(CurrentGame.level.blocks, CharacterSuggester.instance.GetWordsIndexedByLength(), Mathf.Clamp01((float)CurrentGame.currentLevel / (float)Level.lastLevelIndex));
		}
		return CurrentGame.level.blocks;
	}

	private void GenerateLevel(int rows)
	{
		string text = string.Empty;
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < 7; j++)
			{
				text += LetterGenerator.GenerateLetter();
			}
		}
		text = text.PadRight(56, '.');
		SetBlocks(text);
		List<Point> list = mpOpponentBoard.SetBoard(this);
		Debug.Log("create opponent blocks");
		foreach (Point item in list)
		{
			oppBoardSpawner.CreateOpponentBlock(item.x, item.y, instant: true);
			Debug.Log("Generated opponent block at " + item.x + "," + item.y);
		}
	}

	private void SpawnObjectiveButton()
	{
		List<BlockPosition> list = new List<BlockPosition>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			List<BlockPosition> list2 = letterColumns[i];
			int num = -1;
			for (int num2 = list2.Count - 2; num2 >= 0; num2--)
			{
				if (list2[num2].block == null)
				{
					num = num2;
				}
			}
			if (num != -1)
			{
				list.Add(list2[num]);
			}
		}
		int index = UnityEngine.Random.Range(0, list.Count);
		BlockPosition targetLetter = list[index];
		SpawnObjectiveButton(targetLetter);
	}

	private void SpawnGemBlock(BlockPosition targetLetter)
	{
		if (gemBlockPrefab != null)
		{
			Block block = UnityEngine.Object.Instantiate(gemBlockPrefab);
			GemModelChanger component = block.GetComponent<GemModelChanger>();
			if (component != null)
			{
				component.ChangeToRandom();
			}
			targetLetter.block = block;
			block.transform.parent = base.transform;
			block.transform.localPosition = new Vector3(targetLetter.position.x, targetLetter.position.y, -0.5f);
			float num = areaTopSpawn;
			block.transform.localPosition = new Vector3(targetLetter.position.x, num, -0.5f);
			block.transform.localScale = new Vector3(letterSize, letterSize, letterSize);
			block.targetPosition = new Vector3(targetLetter.position.x, targetLetter.position.y, -0.5f);
			block.soundAtDestination = true;
			AudioManager.instance.PlayBoxSpawn();
		}
		else
		{
			Debug.LogWarning("Gem Block Prefab not set");
		}
	}

	private void SpawnObjectiveButton(BlockPosition targetLetter, bool instant = false)
	{
		if (objectiveBlockPrefab != null)
		{
			Block block = UnityEngine.Object.Instantiate(objectiveBlockPrefab);
			FruitModelChanger component = block.GetComponent<FruitModelChanger>();
			if (component != null)
			{
				component.ChangeTo(CurrentGame.level.fruit);
			}
			targetLetter.block = block;
			block.transform.parent = base.transform;
			block.transform.localPosition = new Vector3(targetLetter.position.x, targetLetter.position.y, -0.5f);
			float num = (instant ? targetLetter.position.y : areaTopSpawn);
			block.transform.localPosition = new Vector3(targetLetter.position.x, num, -0.5f);
			block.transform.localScale = new Vector3(letterSize, letterSize, letterSize);
			block.targetPosition = new Vector3(targetLetter.position.x, targetLetter.position.y, -0.5f);
			objectiveBlocksInPlay++;
		}
		else
		{
			Debug.LogError("objective prefab not found");
		}
	}

	private void SetTutorialDescription()
	{
		string text = string.Empty;
		if (!CurrentGame.multiplayer && CurrentGame.level != null)
		{
			text = CurrentGame.level.backgroundText;
		}
		if (text != null && text != string.Empty)
		{
			tutorialDescription.GetComponent<MenuText>().SetText(text);
			tutorialDescription.SetActive(value: true);
		}
		else
		{
			tutorialDescription.SetActive(value: false);
		}
	}

	private LetterButton GetRandomLetterButtonForGemTut()
	{
		return GetLetterButtonIfValid(UnityEngine.Random.Range(2, 5), UnityEngine.Random.Range(0, 3));
	}

	private LetterButton GetLetterButtonIfValid(int x, int y)
	{
		if (CheckIfValid(x, y) && typeof(LetterButton).IsAssignableFrom(letterColumns[x][y].block.GetType()))
		{
			return (LetterButton)letterColumns[x][y].block;
		}
		return null;
	}

	private LetterButton GetLetterButtonIfValid(Point p)
	{
		return GetLetterButtonIfValid(p.x, p.y);
	}

	public void RemoveLetter(int xi, int yi)
	{
		if (!CheckIfValid(xi, yi))
		{
			return;
		}
		for (int i = yi - 1; i <= yi + 1; i++)
		{
			for (int j = xi - 1; j <= xi + 1; j++)
			{
				if (CheckIfValid(j, i) && typeof(LetterButton).IsAssignableFrom(letterColumns[j][i].block.GetType()))
				{
					LetterButton letterButton = (LetterButton)letterColumns[j][i].block;
					if (letterButton.GetBlockType() == LetterButton.Type.Frozen)
					{
						letterButton.SetBlockType(LetterButton.Type.Normal);
					}
				}
			}
		}
		if (typeof(LetterButton).IsAssignableFrom(letterColumns[xi][yi].block.GetType()))
		{
			int num = 0;
			LetterButton letterButton2 = (LetterButton)letterColumns[xi][yi].block;
			letterButton2.Hide();
			if (CurrentGame.level.objective == Objective.ClearSameLetter)
			{
				if (CurrentGame.level.lettersToClear.Contains(letterButton2.letterText.text))
				{
					foreach (List<BlockPosition> letterColumn in letterColumns)
					{
						foreach (BlockPosition item in letterColumn)
						{
							if (item.block != null && typeof(LetterButton).IsAssignableFrom(item.block.GetType()))
							{
								LetterButton letterButton3 = (LetterButton)item.block;
								if (CurrentGame.level.lettersToClear.Contains(letterButton3.letterText.text))
								{
									num++;
								}
							}
						}
					}
				}
				if (num == 1)
				{
					objectiveCompleted = true;
					gameEnding = true;
				}
			}
		}
		letterColumns[xi][yi].block.DestroyBlock();
		letterColumns[xi][yi].block = null;
		TriggerFall(xi, yi);
		if (CurrentGame.multiplayer)
		{
			Multiplayer.instance.BlockRemoved(xi, yi);
		}
	}

	private void TriggerFall(int column, int row)
	{
		for (int i = row; i < letterColumns[column].Count - 1; i++)
			{
				Block block = letterColumns[column][i + 1].block;
				if (block != null)
				{
					BlockPosition blockPosition = letterColumns[column][i];
					blockPosition.block = block;
					block.y = i;
					block.targetPosition.y = blockPosition.position.y;
					letterColumns[column][i + 1].block = null;
					block.isInUse = true;
				}
			}
	}

	private bool CheckIfValid(int xi, int yi)
	{
		if (xi >= 0 && yi >= 0 && letterColumns.Count > xi && letterColumns[xi].Count > yi && letterColumns[xi][yi].block != null && !letterColumns[xi][yi].block.isObjective)
		{
			return true;
		}
		return false;
	}

	public void LetterWithSpecial(int xi, int yi)
	{
		if (CurrentGame.currentSpecial != Special.ShuffleAll && !CheckIfValid(xi, yi))
		{
			CurrentGame.currentSpecial = Special.None;
			return;
		}
		LetterButton letterButton = (LetterButton)letterColumns[xi][yi].block;
		letterButton.TriggerSpecialEffect();
		switch (CurrentGame.currentSpecial)
		{
		case Special.RowBomb:
			letterButton.TriggerSpecialRowEffect();
			vibrations.TriggerLightVibration();
			for (int i = 0; i < 7; i++)
			{
				RemoveLetter(i, yi);
			}
			break;
		case Special.ChangeToAsterisk:
			letterButton.MakeSpecial();
			break;
		case Special.ChangeConsonant:
			letterButton.MakeRandomConsonant();
			break;
		case Special.ChangeVowel:
			letterButton.MakeRandomVowel();
			break;
		case Special.ShuffleAll:
			{
				foreach (List<BlockPosition> letterColumn in letterColumns)
				{
					foreach (BlockPosition item in letterColumn)
					{
						if (item.block != null && typeof(LetterButton).IsAssignableFrom(item.block.GetType()))
						{
							LetterButton letterButton2 = (LetterButton)item.block;
							letterButton2.MakeRandomLetter();
						}
					}
				}
				break;
			}
		case Special.FindLongestWord:
			TryFindLongestWord();
			break;
		}
		CurrentGame.currentSpecial = Special.None;
	}

	private LetterButton SpawnOne(int column, int row, bool instant, string setLetter = "", bool frozen = false)
	{
		if (column >= letterColumns.Count || row >= letterColumns[column].Count)
		{
			Debug.LogWarning("Couldn't spawn block because coordinates are invalid! coords: " + column + "," + row);
			return null;
		}
		LetterButton letterButton = UnityEngine.Object.Instantiate(letterButtonPrefab);
		letterButton.x = column;
		letterButton.y = row;
		letterButton.letterSpawner = this;
		word.LinkButton(letterButton);
		letterButton.transform.parent = base.transform;
		if (instant)
		{
			letterButton.transform.localPosition = new Vector3(letterColumns[column][row].position.x, letterColumns[column][row].position.y, -0.5f);
		}
		else
		{
			letterButton.transform.localPosition = new Vector3(letterColumns[column][row].position.x, areaTopSpawn, -0.5f);
		}
		letterButton.targetPosition = new Vector3(letterColumns[column][row].position.x, letterColumns[column][row].position.y, -0.5f);
		letterButton.transform.localScale = new Vector3(letterSize, letterSize, letterSize);
		if (setLetter == string.Empty)
		{
			letterButton.MakeRandomLetter();
		}
		else
		{
			letterButton.RandomizeCube();
			letterButton.SetLetter(setLetter[0]);
		}
		if (frozen)
		{
			letterButton.SetBlockType(LetterButton.Type.Frozen);
		}
		letterColumns[column][row].block = letterButton;
		if (!instant)
		{
			letterButton.soundAtDestination = true;
			if (CurrentGame.multiplayer)
			{
				Multiplayer.instance.BlockAdded(column, row);
			}
		}
		return letterButton;
	}

	private LetterButton SpawnOne(int columnIndex, bool instant = false)
	{
		int num = FindEmptyInColumn(columnIndex);
		if (num == -1)
		{
			return null;
		}
		return SpawnOne(columnIndex, num, instant);
	}

	private Point GetNextSpawnPosition()
	{
		List<int> list = new List<int>();
		HashSet<int> hashSet = new HashSet<int>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			bool flag = ColumnHasGhostBlockOnTop(i);
			if (!flag && FindEmptyInColumn(i) != -1)
			{
				list.Add(i);
			}
			if (!flag)
			{
				continue;
			}
			if (i > 0)
			{
				hashSet.Add(i - 1);
			}
			hashSet.Add(i);
			if (i < letterColumns.Count - 1)
			{
				hashSet.Add(i + 1);
			}
		}
		if (hashSet.Count > 0 && list.Count > hashSet.Count)
		{
			list.RemoveAll(hashSet.Contains);
		}
		int num;
		int num2;
		if (list.Count > 0)
		{
			num = list[UnityEngine.Random.Range(0, list.Count)];
			num2 = FindEmptyInColumn(num);
		}
		else
		{
			num = UnityEngine.Random.Range(0, letterColumns.Count);
			num2 = 0;
		}
		return new Point(num, num2);
	}

	private Point GetShortestPoint()
	{
		int num = 7;
		List<Point> list = new List<Point>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			int num2 = 0;
			if ((num2 = FindEmptyInColumn(i)) != -1)
			{
				if (num2 < num)
				{
					num = num2;
					list.Clear();
				}
				if (num2 == num)
				{
					list.Add(new Point(i, num2));
				}
			}
		}
		if (list.Count > 0)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
		return new Point(UnityEngine.Random.Range(0, letterColumns.Count), 7);
	}

	private int FindEmptyInColumn(int columnIndex)
	{
		List<BlockPosition> list = letterColumns[columnIndex];
		for (int num = list.Count - 1; num >= 0; num--)
		{
			if (list[num].block == null && (num == 0 || list[num - 1].block != null))
			{
				return num;
			}
		}
		return -1;
	}

	private bool ColumnHasGhostBlockOnTop(int columnIndex)
	{
		List<BlockPosition> list = letterColumns[columnIndex];
		for (int num = list.Count - 1; num >= 0; num--)
		{
			if (list[num].block is LetterButton letterButton && letterButton.GetBlockType() == LetterButton.Type.Ghost)
			{
				return true;
			}
		}
		return false;
	}

	private void SpawnRow(bool instant = false)
	{
		if (letterButtonPrefab == null)
		{
			return;
		}
		for (int i = 0; i < letterColumns.Count; i++)
		{
			SpawnOne(i, instant);
		}
	}

	private void CreateGrid()
	{
		int num = 0;
		int num2 = 0;
		for (float num3 = 0.05f + letterSize / 2f; num3 < 12.5f; num3 += 0.05f + letterSize)
		{
			if (num2 >= 7)
			{
				break;
			}
			num = 0;
			for (float num4 = 0.05f + letterSize / 2f; num4 < 16f; num4 += 0.05f + letterSize)
			{
				if (num >= 8)
				{
					break;
				}
				while (letterColumns.Count < num2 + 1)
				{
					letterColumns.Add(new List<BlockPosition>(8));
				}
				while (letterColumns[num2].Count < num + 1)
				{
					letterColumns[num2].Add(new BlockPosition());
				}
				letterColumns[num2][num].position.Set(areaLeft + num3, areaBottom + num4);
				num++;
			}
			num2++;
		}
		gridReady = true;
	}

	public static bool IsLetterButton(BlockPosition letter)
	{
		return letter != null && letter.block != null && typeof(LetterButton).IsAssignableFrom(letter.block.GetType());
	}

	public Vector2 GetBoardWorldPos(int x, int y)
	{
		List<BlockPosition> list = letterColumns[x];
		Vector2 position = list[y].position;
		return position;
	}

	public void RemoveAllOpponentBlocks()
	{
		if (oppBoardSpawner != null)
		{
			oppBoardSpawner.RemoveAllOpponentBlocks();
		}
	}

	public void TryFindLongestWord()
	{
		WordPaths.Entry longestEntry = CharacterSuggester.instance.GetLongestEntry(this);
		if (longestEntry != null)
		{
			scoreManager.AddWordToScore(longestEntry.word.ToUpper());
			List<Point> list = new List<Point>(longestEntry.path);
			list.Sort((Point x, Point y) => x.y.CompareTo(y.y));
			list.Reverse();
			string text = string.Empty;
			foreach (Point item in list)
			{
				text += item.y;
				RemoveLetter(item.x, item.y);
			}
		}
		else
		{
			Player.AddGem(Gem.Type.Green);
		}
	}

	private void UpdateDevCheats()
	{
	}

	public void CheatSpawnOppBlock(char c)
	{
		if (CurrentGame.level.mpTut)
		{
			Point point = mpOpponentBoard.DropLetterInRandomSlot(c);
			if (point != null)
			{
				oppBoardSpawner.CreateOpponentBlock(point.x, point.y, instant: false);
			}
			else
			{
				gameEnding = true;
				objectiveCompleted = true;
			}
		}
	}

	public void CheatSpawnBlock(char c)
	{
		if (CurrentGame.level.mpTut)
		{
			if (!SpawnNext())
			{
				gameEnding = true;
				loseReason = "%game_stackfull%";
			}
			else
			{
				SetupNextSpawn();
			}
		}
	}
}
