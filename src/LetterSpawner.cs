/*
 * Runs the falling-letter board: a 7 by 8 grid of slots in letterColumns, indexed column first,
 * with row 0 at the bottom, which blocks drop into and settle down through. FixedUpdate drives
 * play on each physics tick. It advances the timers, previews and drops the next block, feeds in
 * letters queued from an opponent, sinks objective and gem blocks that reach the bottom row, and
 * decides when the game ends. ResetGame, reached first through Start and Init, builds the starting
 * board and then calls SetupNextSpawn to choose the first drop slot. Blocks are removed through
 * RemoveLetter and TriggerFall, which shift the blocks above down, and FindEmptyInColumn looks for
 * the first free slot above each stack. Every way of ending leads to EndGame, which runs once and
 * then either reports to multiplayer or does the single-player saving, analytics and popups.
 */
using System.Collections;
using System.Collections.Generic;
using Ralbevel;
using UnityEngine;

public class LetterSpawner : MonoBehaviour
{
	/// <summary>
	/// One grid slot: the local position that a block travels to, set by CreateGrid, and the block
	/// held there now, which is null when the slot is empty.
	/// </summary>
	[System.Serializable]
	public class BlockPosition
	{
		public Block block;

		public Vector2 position = new Vector2(0, 0);
	}

	/// <summary>
	/// Indexed [column][row]; CreateGrid fills it with xLetters lists of yLetters slots each.
	/// </summary>
	public List<List<BlockPosition>> letterColumns = new List<List<BlockPosition>>(xLetters);

	public const int xLetters = 7;

	public const int yLetters = 8;

	private const float areaWidth = 12.5f;

	private const float areaHeight = 16f;

	private const float letterSpacing = 0.05f;

	/// <summary>
	/// Side length of a slot, computed in Init: (12.5 - 8 × 0.05) / 7 is about 1.729, leaving room
	/// for eight gaps across seven columns.
	/// </summary>
	public float letterSize;

	private float areaLeft;

	private float areaBottom;

	/// <summary>
	/// Local y that a non-instant block starts from before it falls to its slot: 8 + 1.5 ×
	/// letterSize - 1.5, which is about 9.09.
	/// </summary>
	public float areaTopSpawn;

	/// <summary>
	/// Local y that objective and gem blocks are sent to when they leave the bottom row: -8 -
	/// letterSize / 2 - 3, which is about -11.86.
	/// </summary>
	private float areaBottomDespawn;

	private const float areaVertOffset = -1.5f;

	/// <summary>
	/// Counts calls to CheckNextLetter; in multiplayer it is added to the letter generator seed so
	/// that successive requests use different seeds.
	/// </summary>
	private int lettersRequested;

	private bool gridReady = false;

	private bool inited = false;

	/// <summary>
	/// Paces the letters in queuedLettersList so that at most one drops every letterSpamCooldown
	/// seconds.
	/// </summary>
	private float letterSpamTimer;
	private const float letterSpamCooldown = 0.4f;

	/// <summary>
	/// Time since the last regular drop. The next drop happens once it passes letterSpawnTime, and
	/// the preview appears part of the way through.
	/// </summary>
	private float letterSpawnTimer;

	/// <summary>
	/// Current interval between regular drops. It starts at the level's value and shrinks over time
	/// in FixedUpdate.
	/// </summary>
	private float letterSpawnTime;

	private float letterSpawnTimeDecreaseTimer;

	/// <summary>
	/// Drops that are due; FixedUpdate sets it when the timer expires and uses it up in the same
	/// tick.
	/// </summary>
	private int queuedLetters;

	private string nextLetter = string.Empty;

	/// <summary>
	/// Set once CheckNextLetter has chosen the upcoming letter; SetupNextSpawn clears it so that
	/// the next interval shows a new preview.
	/// </summary>
	private bool nextLetterVisible;

	/// <summary>
	/// Drives the diamond and frozen drop rates through (blocksDropped + 1) % rate.
	/// </summary>
	private int blocksDropped;

	/// <summary>
	/// Static, so it is shared by every instance. SpawnObjectiveButton increments it, it is
	/// decremented when an objective block leaves the bottom row, and ResetGame sets it back to 0.
	/// </summary>
	public static int objectiveBlocksInPlay = 0;

	/// <summary>
	/// An end has been requested. EndGame is only called once no block is still moving and
	/// CurrentGame.activity is false.
	/// </summary>
	private bool gameEnding;

	/// <summary>
	/// Set by EndGame so that its body runs once per game.
	/// </summary>
	private bool gameEnded;

	/// <summary>
	/// Passed to EndGame as the win flag when the delayed end finally happens.
	/// </summary>
	private bool objectiveCompleted;

	private bool outOfTime;

	private NextBlockType nextType = NextBlockType.Normal;

	private string loseReason = string.Empty;

	/// <summary>
	/// Letters from AddLettersToDrop, dropped one at a time into the shortest column.
	/// </summary>
	private List<char> queuedLettersList = new List<char>();

	/// <summary>
	/// Column and row chosen by SetupNextSpawn for the next regular drop.
	/// </summary>
	public Point nextLetterPos;

	public float initialGemDropProbabilityPercentage;

	public float nextGemDropProbabilityMultiplier;

	/// <summary>
	/// Percentage used for the next gem roll; it is multiplied by nextGemDropProbabilityMultiplier
	/// after each gem.
	/// </summary>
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

	/// <summary>
	/// Value of CurrentGame.wordsLeft when the moves hint was last shown; ResetGame sets it to
	/// int.MaxValue so that the first check shows the hint.
	/// </summary>
	private int remainingMovesTutorial_movesLeftWhenFingerLastShown;

	/// <summary>
	/// Board of the simulated opponent in the multiplayer tutorial. At game start in multiplayer it
	/// is also set from this board.
	/// </summary>
	private GameBoard mpOpponentBoard;

	private ConsecutiveDaysCounter consecutiveDaysPlayedCounter = ConsecutiveDaysCounter.named("ConsecutiveDaysPlayed");

	/// <summary>
	/// Time.time at which the simulated opponent next completes a word. It is 0 until the first
	/// word has been requested.
	/// </summary>
	private float mpTutNextDrop;

	private readonly float mpTutOppLetterSpawnTime = 0.3f;

	/// <summary>
	/// Letters from the player's words that are waiting to fall onto the opponent board, one every
	/// mpTutOppLetterSpawnTime seconds.
	/// </summary>
	private string mpTutOppQueueLetters = string.Empty;

	private float mpTutOppLetterSpawnTimer;

	private OpponentBoardSpawner oppBoardSpawner;

	/// <summary>
	/// The simulated opponent takes between these two bounds, in seconds, to make each word. Both
	/// bounds are higher for the "fi" language code.
	/// </summary>
	private float mpTutSolveDropMin => Player.languageCode == "fi" ? 7f : 6f;

	private float mpTutSolveDropMax => Player.languageCode == "fi" ? 13f : 11f;

	/// <summary>
	/// Moves the pending drop to another column and keeps its type; SpawnNext looks up the free row
	/// in that column itself.
	/// </summary>
	public void ChangeSpawnIndex(int newIndex)
	{
		nextLetterPos.x = newIndex;
	}

	private void Start()
	{
		Init();
	}

	/// <summary>
	/// The inited flag is set before ResetGame runs, because ResetGame calls Init again and that
	/// call must return at once.
	/// </summary>
	private void Init()
	{
		if (!inited)
		{
			inited = true;
			letterSize = (areaWidth - letterSpacing * 8f) / xLetters;
			areaLeft = -6.25f;
			areaBottom = -9.5f;
			areaTopSpawn = 8f + letterSize * 1.5f + areaVertOffset;
			areaBottomDespawn = -8f - letterSize / 2f + areaVertOffset - 1.5f;
			if (!gridReady)
			{
				CreateGrid();
			}
			// The opponent board has the same dimensions as this one, so points can be passed
			// straight between the two.
			mpOpponentBoard = new GameBoard(xLetters, yLetters);
			oppBoardSpawner = GetComponent<OpponentBoardSpawner>();
			oppBoardSpawner.Init();
			ResetGame();
			// The game starts paused, and because of the guard the WordMade handler is subscribed
			// only once.
			CurrentGame.paused = true;
			CurrentGame.WordMade += WordMade;
		}
	}

	/// <summary>
	/// Order matters here. Timers advance first, then drops and queued letters, then the bottom-row
	/// sink, then the end checks. The time and word limits are checked after the ending test, so
	/// the actual EndGame call comes on a later tick.
	/// </summary>
	private void FixedUpdate()
	{
		float deltaTime = Time.fixedDeltaTime;
		// Multiplayer keeps ticking while paused so that the match stays in step.
		if (CurrentGame.paused && !CurrentGame.multiplayer)
		{
			return;
		}
		UpdateAnalytics();
		UpdateTutorialFinger();
		CurrentGame.timeElapsed += deltaTime;
		bool boardBusy = false;
		// Simulated opponent. When mpTutNextDrop passes, any word requested earlier is removed
		// from the opponent board and its letters are queued onto this board, and then a new word
		// is requested. On the first pass mpTutNextDrop is 0, so it only makes the request.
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
						foreach (Point point in randomWordPoints)
						{
							oppBoardSpawner.RemoveOpponentBlock(point.x, point.y);
						}
						AddLettersToDrop(CharacterSuggester.instance.GetRandomWordString().ToUpper());
					}
				}
				CharacterSuggester.instance.RequestRandomWord(mpOpponentBoard);
				mpTutNextDrop = Time.time + UnityEngine.Random.Range(mpTutSolveDropMin, mpTutSolveDropMax);
			}
			// Sends the player's words to the opponent board one letter at a time. If a letter
			// finds no free slot, the opponent's board is full and the player wins.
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
		// Clamped to exactly 0 so that the timeLeft == 0 check at the end of the tick fires.
		if (CurrentGame.timeLeft > 0f)
		{
			CurrentGame.timeLeft -= deltaTime;
			if (CurrentGame.timeLeft < 0f)
			{
				CurrentGame.timeLeft = 0f;
			}
		}
		// In plain tutorials, other than drag and multiplayer tutorials, the drop timer does not
		// run, so no regular blocks fall.
		if (CurrentGame.level.mpTut || !CurrentGame.level.tutorial || CurrentGame.level.dragTutorial)
		{
			letterSpawnTimer += deltaTime;
		}
		letterSpamTimer += deltaTime;
		letterSpawnTimeDecreaseTimer += deltaTime;
		// For example, with a spawn time of 4, a reduction of 0.5 and a reduction time of 30, the
		// interval becomes 3.5 after 30 seconds. It never reaches 0 or below, because a step is
		// skipped if it would.
		if (letterSpawnTimeDecreaseTimer > CurrentGame.level.letterSpawnTimeReductionTime && letterSpawnTime - CurrentGame.level.letterSpawnTimeReduction > 0f)
		{
			letterSpawnTime -= CurrentGame.level.letterSpawnTimeReduction;
			letterSpawnTimeDecreaseTimer = 0f;
		}
		if (!gameEnding)
		{
			// For example, with letterSpawnTime 4 the preview appears after 2 seconds, or after
			// 0.8 seconds in the drag tutorial.
			float nextLetterShowTime = ((!CurrentGame.level.dragTutorial) ? (letterSpawnTime / 2f) : (letterSpawnTime * 0.2f));
			if (letterSpawnTimer > letterSpawnTime)
			{
				queuedLetters++;
			}
			else if (!nextLetterVisible && letterSpawnTimer > nextLetterShowTime)
			{
				CheckNextLetter();
			}
		}
		// Each due drop resets the timer. In the multiplayer tutorial the same letter is also
		// dropped on the opponent board, and if that board is full the player wins.
		if (queuedLetters > 0)
		{
			queuedLetters--;
			letterSpawnTimer = 0f;
			blocksDropped++;
			if (CurrentGame.level.mpTut)
			{
				Point point = mpOpponentBoard.DropLetterInRandomSlot(nextLetter[0]);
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
			// SpawnNext returns false only when the target column has no free slot, which ends the
			// game as a loss.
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
		// Opponent letters go to a lowest free slot among all columns; if that column is full the
		// game ends at once as a loss with an empty reason.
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
		// Objective and gem blocks in row 0 leave the board. After the slot is cleared,
		// TriggerFall drops the rest of the column by one row, so the loop checks row 0 again
		// until it holds something else.
		for (int i = 0; i < letterColumns.Count; i++)
		{
			List<BlockPosition> column = letterColumns[i];
			bool checkAgain = false;
			do
			{
				Block block = column[0].block;
				checkAgain = false;
				if (block != null && (block.isObjective || block.isGem))
				{
					// The destination is set only once; isInUse keeps the board counted as busy
					// while the block falls away.
					if (block.targetPosition.y != areaBottomDespawn)
					{
						block.targetPosition.y = areaBottomDespawn;
						block.isInUse = true;
						block.destroyInDestination = true;
					}
					block.destroyInDestination = true;
					if (block.isObjective)
					{
						// Each objective is counted down once, when its slot is cleared. For the
						// ButtonAtStart objective the win comes when none are left.
						objectiveBlocksInPlay--;
						if (objectiveBlocksInPlay <= 0 && CurrentGame.level.objective == Objective.ButtonAtStart)
						{
							objectiveCompleted = true;
							gameEnding = true;
						}
						column[0].block = null;
						TriggerFall(i, 0);
						checkAgain = true;
						boardBusy = true;
					}
					else if (block.isGem)
					{
						// A gem that reaches the bottom row is given to the player before it is
						// removed.
						Player.AddGem(block.gemType);
						column[0].block = null;
						TriggerFall(i, 0);
						checkAgain = true;
						boardBusy = true;
					}
				}
			}
			while (checkAgain);
		}
		// A score goal ends the game as a win as soon as the score reaches it.
		if (CurrentGame.level.objective == Objective.Score && CurrentGame.score >= CurrentGame.level.scoreGoal)
		{
			objectiveCompleted = true;
			gameEnding = true;
		}
		// While an end is pending, any block still moving (isInUse) holds it off so that
		// animations can finish.
		if (gameEnding)
		{
			foreach (List<BlockPosition> letterColumn in letterColumns)
			{
				foreach (BlockPosition blockPosition in letterColumn)
				{
					if (blockPosition.block != null && blockPosition.block.isInUse)
					{
						boardBusy = true;
					}
				}
			}
		}
		if (!boardBusy && !CurrentGame.activity && gameEnding)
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
		// CurrentGame.activity delays the end only in the tick it was set in, because it is
		// cleared here on every tick.
		CurrentGame.activity = false;
		UpdateDevCheats();
	}

	/// <summary>
	/// Runs while timeElapsed is still 0, before FixedUpdate adds the first delta. It closes any
	/// level record still open and then starts a new one for single player.
	/// </summary>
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
		// A new finger sequence is queued only once the previous one has finished, so each hint
		// repeats. The checks run in order: gem, then drag, then remaining moves, then ordinary
		// tutorial.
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

	/// <summary>
	/// Walks the finger through the level's tutorial blocks in order, skipping points without a
	/// letter button, and highlights each block on arrival.
	/// </summary>
	private void SetUpTutorialFingerForOrdinaryTutorial()
	{
		for (int i = 0; i < CurrentGame.level.tutorialBlocks.Count; i++)
		{
			Point point = CurrentGame.level.tutorialBlocks[i];
			LetterButton block = GetLetterButtonIfValid(point);
			if (block == null)
			{
				continue;
			}
			Vector2 position = block.transform.position;
			// On the first block the finger jumps into place and is shown only for draw tutorials.
			// Later blocks are reached by 0.6-second moves.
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

	/// <summary>
	/// Drags the finger from (3, 8.5) to a random letter button in columns 2 to 4 and rows 0 to 2.
	/// If that slot holds no letter, nothing is queued and the next tick tries another slot.
	/// </summary>
	private void SetUpTutorialFingerForGemTutorial()
	{
		LetterButton randomLetterButtonForGemTut = GetRandomLetterButtonForGemTut();
		if (randomLetterButtonForGemTut != null)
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
		bool fellBackToOrdinaryTutorial = false;
		// The drag hint is shown only while a preview is visible and more than 3 seconds remain
		// before the drop, so that the gesture has time to play.
		if (nextLetterVisible && letterSpawnTime - letterSpawnTimer > 3f)
		{
			LetterButton letterButton = FindNextGhostLetterButtonAtTheTopOfAColumn();
			if (letterButton != null)
			{
				finger.EnqueueSetPosition(blockIndicator.transform.position);
				finger.EnqueueShow();
				finger.EnqueueWait(0.6f);
				// The finger moves sideways at the indicator's height to the column of the ghost
				// block.
				Vector2 destination = new Vector2(letterButton.transform.position.x, blockIndicator.transform.position.y);
				finger.EnqueueMove(destination, 1.5f);
				finger.EnqueueWait(0.6f);
			}
			else
			{
				SetUpTutorialFingerForOrdinaryTutorial();
				fellBackToOrdinaryTutorial = true;
			}
		}
		// After falling back to the ordinary tutorial, that routine has already queued its own
		// hide and wait.
		if (!fellBackToOrdinaryTutorial)
		{
			finger.EnqueueHide();
			finger.EnqueueWait(1f);
		}
	}

	private void SetUpTutorialFingerForRemainingMovesTutorial()
	{
		// The hint is shown again only after the moves count has fallen below the value it showed
		// last time.
		if (CurrentGame.wordsLeft < remainingMovesTutorial_movesLeftWhenFingerLastShown)
		{
			remainingMovesTutorial_movesLeftWhenFingerLastShown = CurrentGame.wordsLeft;
			// The hint is placed just below and to the right of the moves text, and the finger is
			// shown tapping twice.
			Vector2 position = (Vector2)topBarUpdater.movesTextObject.transform.position + new Vector2(0.2f, -0.7f);
			finger.EnqueueSetPosition(position);
			finger.EnqueueShow();
			finger.EnqueueMove(position + new Vector2(0.3f, -0.3f), 0.3f);
			finger.EnqueueMove(position, 0.3f);
			finger.EnqueueMove(position + new Vector2(0.3f, -0.3f), 0.3f);
			finger.EnqueueMove(position, 0.3f);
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

	/// <summary>
	/// In the multiplayer tutorial the player's words are sent to the opponent board. If the queue
	/// was empty, the timer is preset so that the first letter drops on the next tick.
	/// </summary>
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

	/// <summary>
	/// Flashes every letter button in the column; it is used to show which column overflowed.
	/// </summary>
	private void FlashColumn(int column)
	{
		for (int i = 0; i < letterColumns[column].Count; i++)
		{
			LetterButton letterButton = GetLetterButtonIfValid(new Point(column, i));
			if (letterButton != null)
			{
				letterButton.SetFlashing();
			}
		}
	}

	/// <summary>
	/// Picks the slot and type of the next regular drop and resets the preview. Multiplayer and the
	/// multiplayer tutorial drop only normal blocks.
	/// </summary>
	private void SetupNextSpawn()
	{
		nextLetterPos = GetNextSpawnPosition();
		if (!CurrentGame.multiplayer && !CurrentGame.level.mpTut)
		{
			// Diamond takes precedence over frozen. For example, with diamondDropRate 5 the drop
			// made when blocksDropped is 4, which is the fifth drop, is a diamond.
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
				// Random.Range(0, 100) returns an int from 0 to 99. With 10 percent the test
				// passes for 0 to 10, which is 11 outcomes in 100.
				if (UnityEngine.Random.Range(0, 100) <= currentGemDropProbabilityPercentage)
				{
					currentGemDropProbabilityPercentage *= nextGemDropProbabilityMultiplier;
					Debug.Log("Dropping a gem! Probability for the next is reduced to " + currentGemDropProbabilityPercentage + "%");
					nextType = NextBlockType.Gem;
				}
				// Each grant of gemNextPossible allows one roll, whether or not a gem results.
				CurrentGame.gemNextPossible = false;
			}
			// The suggestion is requested now; CheckNextLetter collects it later through
			// GetNextCharacterIfReady.
			CharacterSuggester.instance.RequestNextCharacter(nextLetterPos.x, nextLetterPos.y, this);
		}
		else
		{
			nextType = NextBlockType.Normal;
		}
		nextLetterVisible = false;
	}

	/// <summary>
	/// Chooses the letter for the pending drop. In single player it also shows the indicator with
	/// the type and the time left.
	/// </summary>
	private void CheckNextLetter()
	{
		lettersRequested++;
		if (!CurrentGame.multiplayer && !CurrentGame.level.mpTut)
		{
			if (CurrentGame.level.dragTutorial)
			{
				// The drag tutorial prefers the letter of a ghost block at the top of a column, so
				// that the new block can fill that ghost.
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
			// In multiplayer the seed depends only on the level's block data and the request
			// count.
			LetterGenerator.SetSeed(CurrentGame.level.blockData + lettersRequested);
			nextLetter = LetterGenerator.GenerateLetter(LetterGenerator.LetterType.All).ToString();
		}
	}

	private string FindNextGhostLetterAtTheTopOfAColumn()
	{
		LetterButton letterButton = FindNextGhostLetterButtonAtTheTopOfAColumn();
		return (letterButton == null) ? string.Empty : letterButton.GetLetter().ToString();
	}

	/// <summary>
	/// Scans each column from the top down to its first occupied slot. It returns that block from
	/// the leftmost column whose top block is a ghost, and null if there is none.
	/// </summary>
	private LetterButton FindNextGhostLetterButtonAtTheTopOfAColumn()
	{
		for (int i = 0; i < letterColumns.Count; i++)
		{
			for (int row = letterColumns[i].Count - 1; row >= 0; row--)
			{
				BlockPosition blockPosition = letterColumns[i][row];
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

	/// <summary>
	/// An empty string means no suggestion is ready, so a random letter is used instead.
	/// </summary>
	private string GetLetterFromCharacterSuggester()
	{
		string letter = CharacterSuggester.instance.GetNextCharacterIfReady();
		if (letter == string.Empty)
		{
			Debug.Log("CharacterSuggester failed, generating random letter");
			letter = LetterGenerator.GenerateLetter().ToString();
		}
		return letter;
	}

	/// <summary>
	/// Returns false only when the target column is full. A normal block is skipped while the game
	/// is paused, but the call still returns true.
	/// </summary>
	private bool SpawnNext()
	{
		// Removing a ghost at the top of the column first lets the new block take its place.
		RemoveTopmostGhostBlock(nextLetterPos.x);
		int row = FindEmptyInColumn(nextLetterPos.x);
		if (row != -1)
		{
			if (nextType == NextBlockType.Diamond)
			{
				BlockPosition targetLetter = letterColumns[nextLetterPos.x][row];
				SpawnObjectiveButton(targetLetter);
			}
			else if (nextType == NextBlockType.Frozen)
			{
				SpawnOne(nextLetterPos.x, row, instant: false, nextLetter, frozen: true);
			}
			else if (nextType == NextBlockType.Gem)
			{
				BlockPosition targetLetter = letterColumns[nextLetterPos.x][row];
				SpawnGemBlock(targetLetter);
			}
			else if (!CurrentGame.paused)
			{
				SpawnOne(nextLetterPos.x, row, instant: false, nextLetter);
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only the top occupied slot is checked, and it is removed only if it is a ghost letter.
	/// </summary>
	private void RemoveTopmostGhostBlock(int x)
	{
		for (int row = letterColumns[x].Count - 1; row >= 0; row--)
		{
			Block block = letterColumns[x][row].block;
			if (block != null)
			{
				if (block is LetterButton letterButton && letterButton.GetBlockType() == LetterButton.Type.Ghost)
				{
					RemoveLetter(x, row);
				}
				break;
			}
		}
	}

	/// <summary>
	/// The gameEnded flag makes repeat calls do nothing. Pausing here stops single-player updates.
	/// </summary>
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
		// Rounds any fractional count up. Each stats record is raised to that value only if it is
		// higher.
		int consecutiveDaysIncludingPartial = Mathf.CeilToInt((float)consecutiveDaysPlayedCounter.GetNumConsecutiveDaysWithEvents());
		PlayerStatsFacade.instance.ForEachGameStats(delegate (PlayerStats stats)
		{
			if (stats.mostConsecutiveDaysPlayed.value < consecutiveDaysIncludingPartial)
			{
				stats.mostConsecutiveDaysPlayed.SetValue(consecutiveDaysIncludingPartial);
			}
		});
	}

	/// <summary>
	/// A win returns the life at stake, saves progress, reports the bonus score and queues the win
	/// popup. A loss uses up the life and reports the plain score.
	/// </summary>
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
			// The multiplayer tutorial adds a delay, win text and an end message, then briefly
			// highlights the multiplayer buttons.
			if (CurrentGame.level.mpTut)
			{
				float delay = 2f;
				EventManager.instance.Queue(new DelayEvent(delay));
				word.ShowMPWinText();
				EventManager.instance.Queue(new StartPopupEvent(gamePopup, new GamePopup.TextPopup("%game_mptutorial_end%")));
				Ralbevel.CoroutineTask.RealTimeDelay(delay).AfterSuccessOrFailure(delegate
				{
					foreach (MultiplayerButtonHighlight highlight in UnityEngine.Object.FindObjectsOfType<MultiplayerButtonHighlight>())
					{
						highlight.HighlightForAMoment();
					}
				});
			}
			EventManager.instance.Queue(new EndPopupEvent(gameEndPopup, true, null));
		}
		else
		{
			lifeManager.ConsumeLifeAtStake();
			// Full-column losses and multiplayer tutorial losses flash the column and add a
			// 2-second pause before the end popup.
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
			// The special offer resets the lost-level counter when it is shown.
			if (specialOfferPopup.ShouldPopUpAfterLoss())
			{
				Player.ResetLostLevelCounter();
				EventManager.instance.Queue(new ViewManagerPopupEvent(specialOfferPopup));
			}
		}
	}

	private void SaveProgress()
	{
		// Initial tutorial levels record no score; a better score clears the highscore caches.
		if (!Level.IsInitialTutorialLevelIndex(CurrentGame.currentLevel))
		{
			bool scoreRecorded = PlayerScoreStorage.instance.RecordNewScoreIfBetter(CurrentGame.currentLevel, scoreManager.GetSinglePlayerEndScoreWithBonus(CurrentGame.wordsLeft));
			if (scoreRecorded)
			{
				HighscoreService.instance.ClearCaches();
			}
		}
		// For example, with currentLevel 4 and unlockedLevel 4, level 5 is unlocked and each stats
		// record's newLevelsUnlocked is incremented. The last level unlocks nothing.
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
		// Init does nothing once inited is set.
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

	/// <summary>
	/// A single instance is reused, so each call overwrites the result returned by the previous
	/// call.
	/// </summary>
	private TouchScreen.ClosestLetter closestLetter = new TouchScreen.ClosestLetter();

	/// <summary>
	/// Returns the letter button nearest to the position with depth ignored, or null if the board
	/// holds no letter buttons.
	/// </summary>
	public TouchScreen.ClosestLetter GetClosestLetterButton(Vector3 position)
	{
		LetterButton letterButton = null;
		float closestDistance = -1f;
		for (int i = 0; i < letterColumns.Count; i++)
		{
			List<BlockPosition> column = letterColumns[i];
			for (int j = 0; j < column.Count; j++)
			{
				BlockPosition blockPosition = column[j];
				if (IsLetterButton(blockPosition))
				{
					float distance = Vector3.Distance(WithNoDepth(blockPosition.block.transform.position), WithNoDepth(position));
					if (closestDistance < 0f || distance < closestDistance)
					{
						closestDistance = distance;
						letterButton = (LetterButton)blockPosition.block;
					}
				}
			}
		}
		if (letterButton != null)
		{
			closestLetter.letterButton = letterButton;
			closestLetter.distance = closestDistance;
			return closestLetter;
		}
		return null;
	}

	/// <summary>
	/// Builds the board row by row from the bottom, 7 symbols per row, with '.' for an empty slot.
	/// For example, the character at index 8 is column 1 of row 1.
	/// </summary>
	public string GetCurrentBlocks()
	{
		string blocks = string.Empty;
		for (int i = 0; i < yLetters; i++)
		{
			for (int j = 0; j < xLetters; j++)
			{
				if (letterColumns.Count > j)
				{
					List<BlockPosition> column = letterColumns[j];
					if (column.Count > i)
					{
						BlockPosition blockPosition = column[i];
						if (blockPosition.block != null)
						{
							blocks += blockPosition.block.GetSymbol();
						}
						else
						{
							blocks += ".";
						}
					}
				}
			}
		}
		return blocks;
	}

	/// <summary>
	/// Lists every occupied slot, objective and gem blocks included.
	/// </summary>
	public List<Point> GetCurrentBlockPositions()
	{
		List<Point> positions = new List<Point>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			for (int j = 0; j < letterColumns[i].Count; j++)
			{
				if (letterColumns[i][j].block != null)
				{
					positions.Add(new Point(i, j));
				}
			}
		}
		return positions;
	}

	/// <summary>
	/// Reads the same layout that GetCurrentBlocks writes: 56 characters, where index 7 × row +
	/// column is a slot and '.' leaves it empty.
	/// </summary>
	public void SetBlocks(string blocks)
	{
		ClearBlocks();
		if (CurrentGame.multiplayer || CurrentGame.level.mpTut)
		{
			Level.SetMPLevel(blocks);
			Debug.Log("SetBlocks in mp");
		}
		for (int i = 0; i < yLetters; i++)
		{
			for (int j = 0; j < xLetters; j++)
			{
				string letter = blocks[xLetters * i + j].ToString();
				if (letter != ".")
				{
					SpawnOne(j, i, instant: true, letter);
				}
			}
		}
	}

	/// <summary>
	/// Destroys every block and empties its slot without triggering any fall.
	/// </summary>
	private void ClearBlocks()
	{
		foreach (List<BlockPosition> letterColumn in letterColumns)
		{
			foreach (BlockPosition blockPosition in letterColumn)
			{
				if (blockPosition.block != null)
				{
					UnityEngine.Object.Destroy(blockPosition.block.gameObject);
					blockPosition.block = null;
				}
			}
		}
	}

	/// <summary>
	/// A level that is already unlocked gets 1 percent. Below 10 unlocked levels the start is 10
	/// percent, and otherwise 4 percent.
	/// </summary>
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

	/// <summary>
	/// Clears the board and the game state, then builds the start board from level presets if they
	/// exist. Without presets it uses random letters in multiplayer, or whole random rows in single
	/// player.
	/// </summary>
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
				// Preset data lists the top row first, so (7 - y) flips it. For example, y = 0,
				// the bottom row, reads indices 49 to 55.
				List<Level.PresetBlock> levelBlocksMaybePreprocessed = GetLevelBlocksMaybePreprocessed();
				for (int y = 0; y < yLetters; y++)
				{
					for (int x = 0; x < xLetters; x++)
					{
						Level.PresetBlock presetBlock = levelBlocksMaybePreprocessed[(7 - y) * xLetters + x];
						Level.PresetBlock.BlockType blockType = presetBlock.blockType;
						string letter = presetBlock.letter;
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
						// SpawnOne gives the block a random letter, which a preset letter then
						// replaces.
						LetterButton letterButton = SpawnOne(x, y, instant: true);
						if (!string.IsNullOrEmpty(letter) && letter != ".")
						{
							letterButton.SetLetter(letter[0]);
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
			// Called after the board is filled, because it chooses among the columns that still
			// have room.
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
			// In multiplayer the opponent board starts as a copy of this board, with one opponent
			// block for each occupied slot.
			if (CurrentGame.multiplayer || CurrentGame.level.mpTut)
			{
				Debug.Log("mp start");
				mpOpponentBoard.SetBoard(this);
				List<Point> currentBlockPositions = GetCurrentBlockPositions();
				foreach (Point point in currentBlockPositions)
				{
					oppBoardSpawner.CreateOpponentBlock(point.x, point.y, instant: true);
				}
			}
		}
		mpTutNextDrop = 0f;
		SetTutorialDescription();
		finger.ClearAndHide();
		// This part runs even when there is no current level.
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
			// The progress fraction is the current level index divided by the last one, clamped to
			// 0 to 1; for example, 25 of 100 gives 0.25.
			return new LevelPreprocessor(options).Preprocess(CurrentGame.level.blocks, CharacterSuggester.instance.GetWordsIndexedByLength(), Mathf.Clamp01((float)CurrentGame.currentLevel / (float)Level.lastLevelIndex));
		}
		return CurrentGame.level.blocks;
	}

	/// <summary>
	/// Fills the lowest rows with random letters and pads the rest with '.' to 56. For example, 3
	/// rows give 21 letters and 35 dots.
	/// </summary>
	private void GenerateLevel(int rows)
	{
		string letters = string.Empty;
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < xLetters; j++)
			{
				letters += LetterGenerator.GenerateLetter();
			}
		}
		letters = letters.PadRight(56, '.');
		SetBlocks(letters);
		// The opponent board is set from this one, and an opponent block is created at each point
		// it returns.
		List<Point> invalidSlots = mpOpponentBoard.SetBoard(this);
		Debug.Log("create opponent blocks");
		foreach (Point point in invalidSlots)
		{
			oppBoardSpawner.CreateOpponentBlock(point.x, point.y, instant: true);
			Debug.Log("Generated opponent block at " + point.x + "," + point.y);
		}
	}

	/// <summary>
	/// Scanning from the second-highest row down keeps overwriting lowestEmptyRow, so each column
	/// offers its lowest empty slot below the top row. One slot is then picked at random.
	/// </summary>
	private void SpawnObjectiveButton()
	{
		List<BlockPosition> candidates = new List<BlockPosition>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			List<BlockPosition> column = letterColumns[i];
			int lowestEmptyRow = -1;
			for (int row = column.Count - 2; row >= 0; row--)
			{
				if (column[row].block == null)
				{
					lowestEmptyRow = row;
				}
			}
			if (lowestEmptyRow != -1)
			{
				candidates.Add(column[lowestEmptyRow]);
			}
		}
		int index = UnityEngine.Random.Range(0, candidates.Count);
		BlockPosition targetLetter = candidates[index];
		SpawnObjectiveButton(targetLetter);
	}

	private void SpawnGemBlock(BlockPosition targetLetter)
	{
		if (gemBlockPrefab != null)
		{
			// The gem starts at areaTopSpawn above its slot and falls to targetPosition, with a
			// sound when it arrives.
			Block block = UnityEngine.Object.Instantiate(gemBlockPrefab);
			GemModelChanger modelChanger = block.GetComponent<GemModelChanger>();
			if (modelChanger != null)
			{
				modelChanger.ChangeToRandom();
			}
			targetLetter.block = block;
			block.transform.parent = base.transform;
			block.transform.localPosition = new Vector3(targetLetter.position.x, targetLetter.position.y, -0.5f);
			block.transform.localPosition = new Vector3(targetLetter.position.x, areaTopSpawn, -0.5f);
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

	/// <summary>
	/// Instant placement is used for preset diamonds; otherwise the block falls from areaTopSpawn.
	/// Each objective block spawned adds one to objectiveBlocksInPlay.
	/// </summary>
	private void SpawnObjectiveButton(BlockPosition targetLetter, bool instant = false)
	{
		if (objectiveBlockPrefab != null)
		{
			Block block = UnityEngine.Object.Instantiate(objectiveBlockPrefab);
			FruitModelChanger modelChanger = block.GetComponent<FruitModelChanger>();
			if (modelChanger != null)
			{
				modelChanger.ChangeTo(CurrentGame.level.fruit);
			}
			targetLetter.block = block;
			block.transform.parent = base.transform;
			block.transform.localPosition = new Vector3(targetLetter.position.x, targetLetter.position.y, -0.5f);
			float startY = (instant ? targetLetter.position.y : areaTopSpawn);
			block.transform.localPosition = new Vector3(targetLetter.position.x, startY, -0.5f);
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
		string description = string.Empty;
		// Multiplayer shows no description. A null or empty backgroundText hides the object.
		if (!CurrentGame.multiplayer && CurrentGame.level != null)
		{
			description = CurrentGame.level.backgroundText;
		}
		if (description != null && description != string.Empty)
		{
			tutorialDescription.GetComponent<MenuText>().SetText(description);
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

	/// <summary>
	/// Returns null for a slot that is out of range, empty, an objective, or not a letter button.
	/// </summary>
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

	/// <summary>
	/// Frozen letters in the 3 by 3 area around the target, the target included, thaw to normal.
	/// The target is then destroyed and the column collapses.
	/// </summary>
	public void RemoveLetter(int x, int y)
	{
		if (!CheckIfValid(x, y))
		{
			return;
		}
		for (int i = y - 1; i <= y + 1; i++)
		{
			for (int j = x - 1; j <= x + 1; j++)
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
		if (typeof(LetterButton).IsAssignableFrom(letterColumns[x][y].block.GetType()))
		{
			int lettersToClearCount = 0;
			LetterButton letterButton = (LetterButton)letterColumns[x][y].block;
			letterButton.Hide();
			// The count includes the button being removed, which is still in the grid, so a count
			// of 1 means it was the last matching letter.
			if (CurrentGame.level.objective == Objective.ClearSameLetter)
			{
				if (CurrentGame.level.lettersToClear.Contains(letterButton.letterText.text))
				{
					foreach (List<BlockPosition> letterColumn in letterColumns)
					{
						foreach (BlockPosition blockPosition in letterColumn)
						{
							if (blockPosition.block != null && typeof(LetterButton).IsAssignableFrom(blockPosition.block.GetType()))
							{
								LetterButton boardButton = (LetterButton)blockPosition.block;
								if (CurrentGame.level.lettersToClear.Contains(boardButton.letterText.text))
								{
									lettersToClearCount++;
								}
							}
						}
					}
				}
				if (lettersToClearCount == 1)
				{
					objectiveCompleted = true;
					gameEnding = true;
				}
			}
		}
		letterColumns[x][y].block.DestroyBlock();
		letterColumns[x][y].block = null;
		TriggerFall(x, y);
		if (CurrentGame.multiplayer)
		{
			Multiplayer.instance.BlockRemoved(x, y);
		}
	}

	/// <summary>
	/// Shifts each block above row down by one slot, setting its y value, its target and isInUse.
	/// For example, removing row 2 from a column filled to row 4 moves row 3 to 2 and row 4 to 3,
	/// and leaves row 4 empty.
	/// </summary>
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

	/// <summary>
	/// True only for an in-range slot that holds a block other than an objective.
	/// </summary>
	private bool CheckIfValid(int x, int y)
	{
		if (x >= 0 && y >= 0 && letterColumns.Count > x && letterColumns[x].Count > y && letterColumns[x][y].block != null && !letterColumns[x][y].block.isObjective)
		{
			return true;
		}
		return false;
	}

	public void LetterWithSpecial(int x, int y)
	{
		// Specials other than ShuffleAll need a valid target; without one, the special is
		// cancelled.
		if (CurrentGame.currentSpecial != Special.ShuffleAll && !CheckIfValid(x, y))
		{
			CurrentGame.currentSpecial = Special.None;
			return;
		}
		LetterButton letterButton = (LetterButton)letterColumns[x][y].block;
		letterButton.TriggerSpecialEffect();
		switch (CurrentGame.currentSpecial)
		{
		case Special.RowBomb:
			letterButton.TriggerSpecialRowEffect();
			vibrations.TriggerLightVibration();
			// RowBomb calls RemoveLetter for each column of the row, and that call does nothing
			// for empty or objective slots.
			for (int i = 0; i < xLetters; i++)
			{
				RemoveLetter(i, y);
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
					foreach (BlockPosition blockPosition in letterColumn)
					{
						if (blockPosition.block != null && typeof(LetterButton).IsAssignableFrom(blockPosition.block.GetType()))
						{
							LetterButton boardButton = (LetterButton)blockPosition.block;
							boardButton.MakeRandomLetter();
						}
					}
				}
				break;
			}
		case Special.FindLongestWord:
			TryFindLongestWord();
			break;
		}
		// Whatever the result, the special is used up.
		CurrentGame.currentSpecial = Special.None;
	}

	/// <summary>
	/// A non-instant block starts at areaTopSpawn and falls to its slot. An empty setLetter gives a
	/// random letter. Multiplayer is told only about blocks that fall.
	/// </summary>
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

	/// <summary>
	/// Places the block in the first free slot of the column; it returns null if the column is
	/// full.
	/// </summary>
	private LetterButton SpawnOne(int columnIndex, bool instant = false)
	{
		int row = FindEmptyInColumn(columnIndex);
		if (row == -1)
		{
			return null;
		}
		return SpawnOne(columnIndex, row, instant);
	}

	/// <summary>
	/// Columns that contain a ghost are never chosen. Their neighbours are also excluded if enough
	/// other columns remain. For example, a ghost in column 3 marks {2, 3, 4}, and candidates {0,
	/// 1, 2, 4, 5, 6} are cut to {0, 1, 5, 6}.
	/// </summary>
	private Point GetNextSpawnPosition()
	{
		List<int> candidateColumns = new List<int>();
		HashSet<int> columnsNearGhosts = new HashSet<int>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			bool hasGhostOnTop = ColumnHasGhostBlockOnTop(i);
			if (!hasGhostOnTop && FindEmptyInColumn(i) != -1)
			{
				candidateColumns.Add(i);
			}
			if (!hasGhostOnTop)
			{
				continue;
			}
			if (i > 0)
			{
				columnsNearGhosts.Add(i - 1);
			}
			columnsNearGhosts.Add(i);
			if (i < letterColumns.Count - 1)
			{
				columnsNearGhosts.Add(i + 1);
			}
		}
		if (columnsNearGhosts.Count > 0 && candidateColumns.Count > columnsNearGhosts.Count)
		{
			candidateColumns.RemoveAll(columnsNearGhosts.Contains);
		}
		int column;
		int row;
		if (candidateColumns.Count > 0)
		{
			column = candidateColumns[UnityEngine.Random.Range(0, candidateColumns.Count)];
			row = FindEmptyInColumn(column);
		}
		else
		{
			// If no column qualifies, a random column with row 0 is returned, and SpawnNext then
			// finds that column's real free row.
			column = UnityEngine.Random.Range(0, letterColumns.Count);
			row = 0;
		}
		return new Point(column, row);
	}

	/// <summary>
	/// Picks at random among the columns whose free slot is lowest. When every column is full it
	/// returns a random column with row 7, which callers check with FindEmptyInColumn.
	/// </summary>
	private Point GetShortestPoint()
	{
		int shortestHeight = 7;
		List<Point> shortestPoints = new List<Point>();
		for (int i = 0; i < letterColumns.Count; i++)
		{
			int emptyRow = 0;
			if ((emptyRow = FindEmptyInColumn(i)) != -1)
			{
				if (emptyRow < shortestHeight)
				{
					shortestHeight = emptyRow;
					shortestPoints.Clear();
				}
				if (emptyRow == shortestHeight)
				{
					shortestPoints.Add(new Point(i, emptyRow));
				}
			}
		}
		if (shortestPoints.Count > 0)
		{
			return shortestPoints[UnityEngine.Random.Range(0, shortestPoints.Count)];
		}
		return new Point(UnityEngine.Random.Range(0, letterColumns.Count), 7);
	}

	/// <summary>
	/// Returns the empty slot directly above the column's stack, or -1 if the column is full. For
	/// example, with rows 0 to 2 filled it returns 3.
	/// </summary>
	private int FindEmptyInColumn(int columnIndex)
	{
		List<BlockPosition> column = letterColumns[columnIndex];
		for (int row = column.Count - 1; row >= 0; row--)
		{
			if (column[row].block == null && (row == 0 || column[row - 1].block != null))
			{
				return row;
			}
		}
		return -1;
	}

	/// <summary>
	/// Every row is checked, so a ghost anywhere in the column counts.
	/// </summary>
	private bool ColumnHasGhostBlockOnTop(int columnIndex)
	{
		List<BlockPosition> column = letterColumns[columnIndex];
		for (int row = column.Count - 1; row >= 0; row--)
		{
			if (column[row].block is LetterButton letterButton && letterButton.GetBlockType() == LetterButton.Type.Ghost)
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

	/// <summary>
	/// The columns step by letterSpacing + letterSize, about 1.779, from 0.914, and are offset by
	/// areaLeft, giving local x from about -5.34 to 5.34. Rows start at areaBottom + 0.914, about
	/// -8.59, and rise by the same step.
	/// </summary>
	private void CreateGrid()
	{
		int row = 0;
		int column = 0;
		for (float x = letterSpacing + letterSize / 2f; x < areaWidth; x += letterSpacing + letterSize)
		{
			if (column >= xLetters)
			{
				break;
			}
			row = 0;
			for (float y = letterSpacing + letterSize / 2f; y < areaHeight; y += letterSpacing + letterSize)
			{
				if (row >= yLetters)
				{
					break;
				}
				while (letterColumns.Count < column + 1)
				{
					letterColumns.Add(new List<BlockPosition>(yLetters));
				}
				while (letterColumns[column].Count < row + 1)
				{
					letterColumns[column].Add(new BlockPosition());
				}
				letterColumns[column][row].position.Set(areaLeft + x, areaBottom + y);
				row++;
			}
			column++;
		}
		gridReady = true;
	}

	public static bool IsLetterButton(BlockPosition blockPosition)
	{
		return blockPosition != null && blockPosition.block != null && typeof(LetterButton).IsAssignableFrom(blockPosition.block.GetType());
	}

	/// <summary>
	/// Returns the slot's local position within this object.
	/// </summary>
	public Vector2 GetBoardWorldPos(int x, int y)
	{
		return letterColumns[x][y].position;
	}

	public void RemoveAllOpponentBlocks()
	{
		if (oppBoardSpawner != null)
		{
			oppBoardSpawner.RemoveAllOpponentBlocks();
		}
	}

	/// <summary>
	/// The path is sorted by descending row so that higher blocks are removed first. Removing a
	/// lower block would shift the blocks above it and leave later path points stale. If no word is
	/// found, a green gem is given instead.
	/// </summary>
	public void TryFindLongestWord()
	{
		WordPaths.Entry longestEntry = CharacterSuggester.instance.GetLongestEntry(this);
		if (longestEntry != null)
		{
			scoreManager.AddWordToScore(longestEntry.word.ToUpper());
			List<Point> path = new List<Point>(longestEntry.path);
			path.Sort((Point x, Point y) => x.y.CompareTo(y.y));
			path.Reverse();
			string text = string.Empty;
			foreach (Point point in path)
			{
				text += point.y;
				RemoveLetter(point.x, point.y);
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

	/// <summary>
	/// Drops a letter on the simulated opponent board; if that board is full the player wins.
	/// </summary>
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

	/// <summary>
	/// Runs the same drop step as FixedUpdate for the prepared next block, and only in the
	/// multiplayer tutorial.
	/// </summary>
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
