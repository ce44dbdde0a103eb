/*
 * Keeps a player's score and a timed combo multiplier, measured against a shared Clock. Each word
 * played first clears an expired combo, then may raise the multiplier and push the deadline out,
 * and then adds points scaled by word length and multiplier. Combo state only has meaning relative
 * to clock.time, so the public getters recompute expiry on every read.
 */
using UnityEngine;

public class ScoreKeeper
{
	public struct ScoreEffectsOfWordPlayed
	{
		public int pointsAdded;
		public int currentComboMultiplier;
	}

	public int score { get; private set; }

	private Clock clock;

	private int _comboMultiplier;
	private float comboDeadline;
	private int lettersInLastWord;

	private const int maxCombo = 7;

	private const int minLettersInCombo = 2;
	private const int maxLettersInCombo = 8;

	private const float comboTimeLimit = 8f;
	private const float firstComboTimeLimit = 10f;

	private const int wordsLeftBonus = 300;

	public float timeLeftInCombo
	{
		get
		{
			return Mathf.Max(0, comboDeadline - clock.time);
		}
	}

	public bool comboActive
	{
		get
		{
			return timeLeftInCombo > 0;
		}
	}

	public int comboMultiplier
	{
		get
		{
			return comboActive ? _comboMultiplier : 0;
		}
	}

	public ScoreKeeper(Clock clock)
	{
		this.clock = clock;
	}

	public ScoreEffectsOfWordPlayed AddPointsForWordPlayed(string word)
	{
		ClearComboIfExpired();
		UpdateComboAfterWordPlayed(word);
		return UpdateScoreAfterWordPlayed(word);
	}

	private void ClearComboIfExpired()
	{
		if(timeLeftInCombo <= 0)
		{
			_comboMultiplier = 0;
			lettersInLastWord = 0;
		}
	}

	private void UpdateComboAfterWordPlayed(string word)
	{
		// The multiplier grows, up to 7, only for words of at least 2 letters that are longer than
		// the last counted word, or of equal length once that reached 8; for example 3 then 4
		// letters raises 1 to 2, while 3 after 4 neither raises nor extends.
		if(_comboMultiplier < maxCombo && word.Length >= minLettersInCombo
			&& (word.Length > lettersInLastWord || (word.Length == lettersInLastWord && lettersInLastWord >= maxLettersInCombo)))
		{
			++_comboMultiplier;
			UpdateComboMultiplierStats();
			lettersInLastWord = word.Length;
			ExtendCombo();
		}
		else if(word.Length >= lettersInLastWord)
		{
			ExtendCombo();
		}
	}

	private void ExtendCombo()
	{
		// The first step of a combo gets 10 seconds; each later step gets 8.
		if(_comboMultiplier == 1)
		{
			comboDeadline = clock.time + firstComboTimeLimit;
		}
		else
		{
			comboDeadline = clock.time + comboTimeLimit;
		}
	}

	private ScoreEffectsOfWordPlayed UpdateScoreAfterWordPlayed(string word)
	{
		// Example: a 5-letter word at multiplier 2 adds (5-2)*300*2 = 1800; a 2-letter word always
		// adds 0.
		int pointsPerLetter = word.Length < 2 ? 0 : word.Length - 2;
		int pointsAdded = pointsPerLetter * wordsLeftBonus * _comboMultiplier;

		score += pointsAdded;

		return new ScoreEffectsOfWordPlayed()
		{
			pointsAdded = pointsAdded,
			currentComboMultiplier = _comboMultiplier
		};
	}

	public int GetSinglePlayerEndScoreWithBonus(int wordsLeft)
	{
		int bonus = GetSinglePlayerWordsLeftBonus(wordsLeft);
		return score + bonus;
	}

	public int GetSinglePlayerWordsLeftBonus(int wordsLeft)
	{
		return wordsLeftBonus * wordsLeft;
	}

	void UpdateComboMultiplierStats()
	{
		// Tutorial levels leave the stats untouched; elsewhere each stats set keeps the highest
		// multiplier it has seen.
		if(!CurrentGame.level.tutorial)
		{
			PlayerStatsFacade.instance.ForEachGameStats(stats =>
			{
				if(stats.highestMultiplier.value < _comboMultiplier)
				{
					stats.highestMultiplier.SetValue(_comboMultiplier);
				}
			});
		}
	}
}
