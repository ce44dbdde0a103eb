/*
 * Builds the word the player spells from LetterButton clicks and validates it on confirm. Each
 * added letter subscribes its button to wordRejected (Reset) and wordAccepted (Remove), so one
 * event call resolves every letter in the word. An accepted word updates the score, words left,
 * multiplayer state, word count and stats. Either way, Reset then clears both events and the text.
 * Static ConfirmWord and CancelWord act on the instance that started last.
 */
using UnityEngine;

public class WordToTry : MonoBehaviour
{
		/// <summary>
		/// Assigned in Start, so the most recently started instance is the one used.
		/// </summary>
		static WordToTry instance = null;
		public string currentWord;
		public Button tryButton;
		public ScoreManager scoreManager;

		private string lastAcceptedWord = string.Empty;

		public delegate void TryWordEvent();

		public event TryWordEvent wordAccepted;
		public event TryWordEvent wordRejected;

		public static void ConfirmWord()
		{
			if (instance != null)
			{
				instance.TryWord();
			}
		}

		public static void CancelWord()
		{
			if (instance != null)
			{
				instance.Reset();
			}
		}

		void Start()
		{
			instance = this;
			if (tryButton != null)
			{
				tryButton.clicked += TryWord;
			}
		}

		public void LinkButton(LetterButton button)
		{
			button.letterClicked += AddLetter;
		}

		public void AddLetter(LetterButton button)
		{
			currentWord += button.GetLetter().ToString();
			wordRejected += button.Reset;
			wordAccepted += button.Remove;
		}

		public void Reset()
		{
			// Calls Reset on every letter button in the word, also after an accepted word, and
			// then drops all subscriptions.
			if (wordRejected != null)
			{
				wordRejected();
				wordRejected = null;
			}
			wordAccepted = null;
			currentWord = string.Empty;
		}

		/// <summary>
		/// Show a temporary game won text
		/// </summary>
		public void ShowMPWinText()
		{
			string text = Translate.instance.TranslateText("%game_won%").ToUpper();
            scoreManager.ShowOnlyWord(text);
		}

		public void ShowText(string text)
		{
			scoreManager.ShowOnlyWord(text.ToUpper());
		}

		/// <summary>
		/// Tries to accept the given word.
		/// </summary>
		/// <returns>true if the word was accepted and false if not.</returns>

		private bool TryWord(string word)
		{
			// Words under two letters are rejected before any lookup.
			if (word.Length < 2)
			{
				return false;
			}

			// When the level has its own word list, it replaces the dictionary lookup.
			if (CurrentGame.level.allowedWords != null)
			{
				if (CurrentGame.level.allowedWords.Contains(word))
				{
					lastAcceptedWord = word;
					return true;
				}

				return false;
			}

			// The dictionary returns the form to record; null or empty means the word was not
			// found.
			string acceptedWord = CharacterSuggester.instance.ContainsWord(word);
			if (string.IsNullOrEmpty(acceptedWord))
			{
				return false;
			}
			else
			{
				lastAcceptedWord = acceptedWord;
				return true;
			}
		}

		public void TryWord()
		{
			// The lookup uses lowercase; the recorded word is upper-cased for scoring and display.
			if (TryWord(currentWord.ToLower()))
			{
				AudioManager.instance.PlayWordAccepted(currentWord.Length);
				// The accepted-word effects run only if at least one letter subscribed to
				// wordAccepted.
				if (wordAccepted != null)
				{
					string word = lastAcceptedWord.ToUpper();
					CurrentGame.WordAcceptedGemPossible(word);
					wordAccepted();
					if (scoreManager != null)
					{
						scoreManager.AddWordToScore(word);
					}

					// Only a positive count is decremented, so zero and negative values stay as
					// they are.
					if (CurrentGame.wordsLeft > 0)
					{
						--CurrentGame.wordsLeft;
					}

					CurrentGame.WordMade.Invoke(lastAcceptedWord.ToUpper());

					if (CurrentGame.multiplayer)
					{
						Multiplayer.instance.LocalPlayerMadeWord(word, CurrentGame.score);
					}

					Player.AddToWordCount(lastAcceptedWord.Length);

					if(!CurrentGame.level.tutorial)
					{
						PlayerStatsFacade.instance.ForEachGameStats(stats =>
						{
							stats.wordsSolved.Increment();
							if(stats.longestWordFound.value < lastAcceptedWord.Length)
							{
								stats.longestWordFound.SetValue(lastAcceptedWord.Length);
							}
						});
					}

					// Any accepted word turns the tutorial off.
					CurrentGame.tutorialEnabled = false;
				}
			}
			else
			{
                AudioManager.instance.PlayWordRejected();
				if (wordRejected != null)
				{
					wordRejected();
				}
			}
			Reset();
		}
}
