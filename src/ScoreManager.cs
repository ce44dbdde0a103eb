/*
 * Unity component that owns a ScoreKeeper, feeds it accepted words, mirrors score and combo into
 * CurrentGame and shows the result on the popup.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour
{
	private ScoreKeeper scoreKeeper;

	public bool comboAboutToExpire
	{
		get
		{
			// True for the last 3 seconds of an active combo.
			return scoreKeeper.comboActive && scoreKeeper.timeLeftInCombo < 3f;
		}
	}

	public ScorePopup popup;

	void Start()
	{
		Reset();
	}

	public void Reset()
	{
		scoreKeeper = new ScoreKeeper(CurrentGame.clock);
	}

	public void AddWordToScore(string word)
	{
		var effects = scoreKeeper.AddPointsForWordPlayed(word);

		CurrentGame.score = scoreKeeper.score;
		CurrentGame.combo = effects.currentComboMultiplier;

		if (popup != null)
		{
			popup.ShowScore(word, effects.pointsAdded, effects.currentComboMultiplier);
		}
	}

	public int GetSinglePlayerEndScoreWithBonus(int wordsLeft)
	{
		// A negative count is treated as zero, so it gives no bonus.
		if(wordsLeft < 0)
		{
			wordsLeft = 0;
		}

		return scoreKeeper.GetSinglePlayerEndScoreWithBonus(wordsLeft);
	}

	public int GetSinglePlayerWordsLeftBonus(int wordsLeft)
	{
		return scoreKeeper.GetSinglePlayerWordsLeftBonus(wordsLeft);
	}

	public void ShowOnlyWord(string word)
	{
		popup.ShowOnlyWord(word);
	}

	public void Update()
	{
		// The combo is rewritten every frame, so an expired combo shows as 0 before any new word
		// arrives.
		CurrentGame.combo = scoreKeeper.comboMultiplier;
	}
}
