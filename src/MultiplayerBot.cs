/*
 * Simulates a bot opponent on its own 7x8 board. Each Update handles, in order, the simulated
 * connection, letters that have finished landing, a new letter every few seconds, and then an
 * asynchronous word search whose result is played when ready. Words the human plays drop their
 * letters onto the bot's board, and the bot loses when a letter finds no room.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class MultiplayerBot
{
	/// <summary>
	/// Timings are in clock.time units. Both the first word search and the first letter spawn wait
	/// initialDelay from construction.
	/// </summary>
	const float initialDelay = 4 * 1f;
	const float letterSpawnInterval = 5 * 1f;
	const float letterDropDuration = 1 * 1f;

	public readonly MultiplayerBotIdentity identity;

	Clock clock;
	CharacterSuggester botCharacterSuggester;
	MultiplayerBotSimulatedConnection simulatedConnection;
	GameBoard gameBoard;
	Queue<LetterBeingDropped> lettersBeingDropped;
	ScoreKeeper scoreKeeper;

	float nextPlayWordTime;
	float nextLetterSpawnTime;
	bool gameOver;

	/// <summary>
	/// At most one word search is in flight at a time; null means none is pending.
	/// </summary>
	Task<CharacterSuggester.RandomWord?> pendingRandomWord;

	public event Action<Point> onLetterDropped = delegate{};
	public event Action<Point[]> onLettersRemoved = delegate{};
	public event Action<string> onBotPlayedWord = delegate{};
	public event Action onBotLost = delegate{};
	public event Action onSimulatedConnectionLost = delegate{};

	public MultiplayerBot(MultiplayerBotIdentity identity, Clock clock, MultiplayerBotSimulatedConnection simulatedConnection, string blocks)
	{
		this.identity = identity;
		this.clock = clock;
		botCharacterSuggester = CharacterSuggester.instance.Clone();
		this.simulatedConnection = simulatedConnection;
		this.gameBoard = new GameBoard(7, 8);
		this.gameBoard.SetBoardFromBlocksString(blocks);
		this.lettersBeingDropped = new Queue<LetterBeingDropped>();
		this.scoreKeeper = new ScoreKeeper(clock);
		this.nextPlayWordTime = clock.time + initialDelay;
		this.nextLetterSpawnTime = clock.time + initialDelay;
	}

	public int score
	{
		get { return this.scoreKeeper.score; }
	}

	public int numWordsPlayedByHuman
	{
		get;
		private set;
	}

	public int numLettersDroppedByHumanOntoBot
	{
		get;
		private set;
	}

	public void Update()
	{
		if (gameOver)
			return;
		
		UpdateSimulatedConnection();
		
		// Each phase can end the game, so the flag is re-checked between them.
		if (gameOver)
			return;
		
		AddLettersThatHaveFinishedDropping();
		MaybeDropAnotherLetter();

		if (gameOver)
			return;

		MaybeStartLookingForAnotherWord();
		PlayNextWordIfFound();
	}

	public void TheHumanFoundAWord(string wordUpperCase)
	{
		numWordsPlayedByHuman++;
		numLettersDroppedByHumanOntoBot += wordUpperCase.Length;

		foreach (char letter in wordUpperCase)
		{
			// The first letter without room ends the game, and the rest of the word is not
			// dropped.
			var success = DropLetterIfThereIsRoom(letter);
			if (!success)
			{
				BotLost();
				return;
			}
		}
	}

	public void TheHumanLost()
	{
		gameOver = true;
		identity.UpdateRankAfterBotVictory();
	}

	void BotLost()
	{
		Debug.Log("Bot lost the game");

		gameOver = true;
		identity.UpdateRankAfterBotLoss();
		onBotLost();
	}

	void UpdateSimulatedConnection()
	{
		simulatedConnection.Update();

		if (simulatedConnection.connectionLost)
		{
			gameOver = true;
			onSimulatedConnectionLost();
		}
	}
	
	void AddLettersThatHaveFinishedDropping()
	{
		// Letters are enqueued in time order, so the loop stops at the first one still falling. A
		// letter dropped at 10.0 lands once clock.time passes 11.0.
		while (lettersBeingDropped.Count > 0 && clock.time > (lettersBeingDropped.Peek().dropTime + letterDropDuration))
		{
			var letterBeingDropped = lettersBeingDropped.Dequeue();
			gameBoard.DropLetterInColumn(letterBeingDropped.letter, letterBeingDropped.column);
		}
	}

	void MaybeDropAnotherLetter()
	{
		if (clock.time > nextLetterSpawnTime)
		{
			var success = DropLetterIfThereIsRoom(char.ToUpper(LetterGenerator.GenerateLetter(LetterGenerator.LetterType.All)));
			// Running out of room ends the game, but the next spawn is still scheduled
			// letterSpawnInterval later.
			if (!success)
				BotLost();

			nextLetterSpawnTime = clock.time + letterSpawnInterval;
		}
	}

	void MaybeStartLookingForAnotherWord()
	{
		if (pendingRandomWord == null && clock.time > nextPlayWordTime)
		{
			pendingRandomWord = botCharacterSuggester.RequestRandomWord(gameBoard);
			// The next search is timed from when this one starts, not from when its word is
			// played.
			nextPlayWordTime = clock.time + identity.GetTimeToNextWord();
		}
	}

	void PlayNextWordIfFound()
	{
		// The task is polled each frame. Clearing it lets the next search start once
		// nextPlayWordTime passes.
		if (pendingRandomWord != null && pendingRandomWord.IsCompleted)
		{
			if (pendingRandomWord.Result.HasValue)
			{
				var randomWord = pendingRandomWord.Result.Value;
				PlayWord(randomWord);
			}
			else
				Debug.Log("Bot found no word to play");

			pendingRandomWord = null;
		}
	}

	bool DropLetterIfThereIsRoom(char letter)
	{
		// Points that in-flight letters will fill are passed to the slot search so it can account
		// for letters not yet on the board.
		var pointsOccupiedByLettersBeingDropped = GetPointsOccupiedByLettersBeingDropped();
		var slot = gameBoard.FindRandomEmptyDropSlot(pointsOccupiedByLettersBeingDropped);
		if (slot != null)
		{
			lettersBeingDropped.Enqueue(new LetterBeingDropped
			{
				letter = letter,
				column = slot.x,
				dropTime = clock.time
			});
			
			onLetterDropped(slot);
			return true;
		}
		else
		{
			return false;
		}
	}

	HashSet<Point> GetPointsOccupiedByLettersBeingDropped()
	{
		var points = new HashSet<Point>();
			
		var numBlocksInColumns = new int[gameBoard.height];
		for (int x = 0; x < gameBoard.width; x++)
			numBlocksInColumns[x] = gameBoard.GetBlocksInColumn(x);
			
		// Stacks in-flight letters on each column. With 3 blocks in column 2 and two letters
		// falling there, points (2,3) and (2,4) are reserved.
		foreach (var letterBeingDropped in lettersBeingDropped)
		{
			points.Add(new Point(letterBeingDropped.column, numBlocksInColumns[letterBeingDropped.column]));
			numBlocksInColumns[letterBeingDropped.column]++;
		}
			
		return points;
	}

	void PlayWord(CharacterSuggester.RandomWord word)
	{
		Debug.Log("Bot played word: " + word.word);
		gameBoard.RemoveLetters(word.points);
		scoreKeeper.AddPointsForWordPlayed(word.word);
		onLettersRemoved(word.points.ToArray());
		onBotPlayedWord(word.word.ToUpper());
	}

	struct LetterBeingDropped
	{
		public char letter;
		public int column;
		public float dropTime;
	}
}
