/*
 * Drives the in-game top bar: a words-left counter with a pulse and warning particles, a score
 * that counts up toward CurrentGame.score, a minutes:seconds timer, a flickering combo label, and
 * a sliding panel that describes the active special gem or offers it for sale. Start caches layout
 * values, fills gem prices from IAPManager and hooks up the buy button. Update redraws everything
 * from CurrentGame each frame and hides counters whose value is negative. Most text is rewritten
 * only when its value changes, which the last* fields track.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class TopBarUpdater : MonoBehaviour
{
		[Serializable]
		public class GemInfo
		{
				public Gem.Type gemType;
				public Special gemSpecial;
				public int IAPIndex;
				public Texture image;

				public string description;

				//the app store's product id
				public string productId;

				public bool iapReady = false;
		}

		//counters that display the amount of words left and score
		public TextMesh wordsLeft;
		public TextMesh score;
		public TextMesh timeLeft;
		public GameObject movesTextObject;
		public GameObject scoreTextObject;
		public GameObject timeTextObject;
		public TextMesh currentCombo;

		public ScoreManager scoreManager;

		public ParticleSystem wordWarningEffect;

		public Transform gemDescriptionObject;
		public MenuText gemDescriptionText;
		public MenuText gemBuyText;
		public Button gemBuyButton;
		public GameObject gemBuyMenu;

		public MenuText gemCount;
		public GameObject gemImage;
        public Gem gemPrefab;

        public Transform gemCenterPosition;

		public List<GemInfo> gemList = new List<GemInfo>();

		public MeshRenderer friendsIcon;

		public GameObject leftMenuButton;
		public GameObject rightMenuButton;

		/// <summary>
		/// visibleScore is the number on screen during a count-up, visibleSnap is where that
		/// count-up started, and lastScore is the target it runs toward.
		/// </summary>
		private int visibleScore = 0;
		private int visibleSnap = 0;
		private int lastScore = 0;
		private float updateTimer = 0f;
		private const float updateTime = .6f;

		private float pulseTimer = .5f;
		private const float pulseAnimTime = .3f;

		private float comboFlickerTimer = .8f;
		private const float comboFlickerTime = .8f;

		private Vector3 startScale;

		private int lastTime = 0;
		private int lastWordsLeft = 0;

		/// <summary>
		/// -2 matches no state, so the first frame always writes the score text; -1 marks it as
		/// blank.
		/// </summary>
		private int lastDisplayedScore = -2;

		/// <summary>
		/// null while the panel rests at the top; false while a special is active and the panel
		/// moves to, or stays at, gemDescrDownPos; true once it has arrived, which sends it back up
		/// on frames with no active special.
		/// </summary>
		private bool? gemDescriptionIsFullyDown = null;
		private GemInfo currentGem = null;

		Vector3 gemDescrUpPos = new Vector3(0, 3.4f, -3.3f);
		Vector3 gemDescrDownPos = new Vector3(0, -1.2f, -3.3f);
		float gemDescrSpeed = 30;

		private Special descriptionSpecial;

		void Start()
		{
			if (wordsLeft != null)
			{
				startScale = wordsLeft.transform.localScale;
			}
		
			// Keeps the scene's z depth, so only x and y come from the hard-coded positions.
			gemDescrDownPos.z = gemDescriptionObject.localPosition.z;
			gemDescrUpPos.z = gemDescriptionObject.localPosition.z;

			UpdateValues(0);

			UpdateGems();
			// Prices are filled now and again whenever IAPManager reports products ready, so they
			// appear whenever the store loads.
			IAPManager.instance.OnProductsReady += UpdateGems;

			gemBuyButton.clicked += BuyCurrentGem;
		}

		public void ToggleMenuButtons( bool enabled ){
			if( leftMenuButton != null && rightMenuButton != null )
			{
				leftMenuButton.SetActive( enabled );
				rightMenuButton.SetActive( enabled );
			}
		}

		private void UpdateGems()
		{
			foreach (GemInfo gi in gemList)
			{
				// Entries whose index is out of range are skipped and keep iapReady false.
				if (gi.IAPIndex >= 0 && gi.IAPIndex < IAPManager.instance.IAPs.Count)
				{
					IAPManager.IAP iap = IAPManager.instance.IAPs [gi.IAPIndex];
					gi.description = iap.description + "\n " + Translate.instance.TranslateText("%game_forprice%", iap.formattedPrice);
					gi.productId = iap.appStoreId;
					gi.iapReady = true;
				}
			}
		}

		private void BuyCurrentGem()
		{
			if (currentGem != null)
			{
				IAPManager.instance.Buy(currentGem.productId);
			}
		}

		void Update()
		{
			UpdateValues(Time.deltaTime);

			// A negative value hides the matching counter; SetActive is called only when the
			// visibility actually differs.
			if ((CurrentGame.score >= 0) != scoreTextObject.activeSelf)
			{
				scoreTextObject.SetActive(CurrentGame.score >= 0);
			}
			if ((CurrentGame.wordsLeft >= 0) != movesTextObject.activeSelf)
			{
				movesTextObject.SetActive(CurrentGame.wordsLeft >= 0);
			}
			if ((CurrentGame.timeLeft >= 0) != timeTextObject.activeSelf)
			{
				timeTextObject.SetActive(CurrentGame.timeLeft >= 0);
			}
		}

		private GemInfo GetGemInfo(Special special)
		{
			foreach (GemInfo gi in gemList)
			{
				if (gi.gemSpecial == special)
				{
					return gi;
				}
			}
			return null;
		}

		private void UpdateValues(float delta)
		{
			if (currentCombo != null)
			{
				// The label appears only for a multiplier above 1.
				if (CurrentGame.combo > 1)
				{
					comboFlickerTimer += delta;

					// The flicker cycle lasts 0.8 seconds: hidden for the first 0.4, shown until
					// 0.8, then the timer restarts and the renderer keeps its state for that
					// frame.
					if (scoreManager.comboAboutToExpire)
					{
						if (comboFlickerTimer < .4f)
						{
							currentCombo.GetComponent<Renderer>().enabled = false;
						}
						else if (comboFlickerTimer < comboFlickerTime)
						{
							currentCombo.GetComponent<Renderer>().enabled = true;
						}
						else
						{
							comboFlickerTimer = 0;
						}
					}
					else
					{
						currentCombo.GetComponent<Renderer>().enabled = true;
					}

					currentCombo.text = string.Empty + CurrentGame.combo + "x";
				}
				else
				{
					currentCombo.text = string.Empty;
				}
			}

			if (wordsLeft != null)
			{
				if (wordWarningEffect != null)
				{
					// Warning particles run only while 1 to 3 words remain.
					if (CurrentGame.wordsLeft > 0 && CurrentGame.wordsLeft < 4)
					{
						var emission = wordWarningEffect.emission;
						emission.enabled = true;
					}
					else
					{
						var emission = wordWarningEffect.emission;
						emission.enabled = false;
					}
				}

				if (CurrentGame.wordsLeft != lastWordsLeft)
				{
					// The pulse restarts only when the count drops by exactly one; other jumps
					// just redraw the number.
					if (CurrentGame.wordsLeft == lastWordsLeft - 1)
					{
						pulseTimer = 0;
					}

					if (CurrentGame.wordsLeft < 0)
					{
						wordsLeft.text = string.Empty;
					}
					else
					{
						wordsLeft.text = CurrentGame.wordsLeft.ToString();
					}

					lastWordsLeft = CurrentGame.wordsLeft;
				}

				if (pulseTimer < pulseAnimTime)
				{
					// Half a sine wave over 0.3 seconds, peaking at 1 + 1/1.5, about 1.67 times
					// the start scale, at 0.15 seconds.
					float pulse = Mathf.Sin((pulseTimer / pulseAnimTime) * Mathf.PI);
					wordsLeft.transform.localScale = startScale * (1 + pulse / 1.5f);
					pulseTimer += delta;
				}
				else if (wordsLeft.transform.localScale != startScale)
				{
					wordsLeft.transform.localScale = startScale;
				}
			}
			if (score != null)
			{
				if (CurrentGame.score < 0)
				{
					if (lastDisplayedScore != -1)
					{
						score.text = string.Empty;
						lastDisplayedScore = -1;
					}
				}
				else
				{
					// A higher score restarts the count-up from the value now on screen; a lower
					// score snaps to it at once.
					if (lastScore < CurrentGame.score)
					{
						updateTimer = 0;
						lastScore = CurrentGame.score;
						visibleSnap = visibleScore;
					}
					else if (lastScore > CurrentGame.score)
					{
						lastScore = CurrentGame.score;
						visibleScore = CurrentGame.score;
						lastScore = CurrentGame.score;
						visibleSnap = visibleScore;
					}

					if (updateTimer < updateTime)
					{
						updateTimer += delta;
						// Example: shown 1000, target 2800, 0.3 of 0.6 seconds elapsed gives 1000
						// + 1800*0.5 = 1900.
						visibleScore = visibleSnap + (int)((CurrentGame.score - visibleSnap) * (updateTimer / updateTime));
					}
					else
					{
						visibleScore = CurrentGame.score;
					}

					if (lastDisplayedScore != visibleScore)
					{
						score.text = visibleScore.ToString();
						lastDisplayedScore = visibleScore;
					}
				}
			}

			if (timeLeft != null)
			{
				// Truncates to whole seconds, so 125.7 becomes 2:05.
				int seconds = (int)CurrentGame.timeLeft;
				if (seconds != lastTime)
				{
					if (seconds < 0)
					{
						timeLeft.text = string.Empty;
					}
					else
					{
						int minutes = seconds / 60;
						int secs = seconds % 60;
						// Pads seconds below 10 with a leading zero.
						string separator = secs < 10 ? "0" : string.Empty;
						timeLeft.text = minutes + ":" + separator + secs;
					}
					lastTime = seconds;
				}
			}

			// Panel content is refreshed only while a special is active and both description
			// references are set.
			if (gemDescriptionObject != null && gemDescriptionText != null && CurrentGame.currentSpecial != Special.None)
			{
				//a special was activated, update the info based on this special
				if (currentGem == null ||
				    currentGem.gemSpecial != CurrentGame.currentSpecial)
				{
					//find the current gem in the list
					foreach (GemInfo gi in gemList)
					{
						// currentGem is set only when the player holds none of this gem and gems
						// are not infinite, which selects the buy view below.
						if (gi.gemSpecial == CurrentGame.currentSpecial)
						{
							//check if the player has gems
							if (Player.GetGemCount(gi.gemType) == 0 && !CurrentGame.HasInfiniteGems())
							{
								currentGem = gi;
							}
							else
							{
								currentGem = null;
							}
							break;
						}
					}
				}

				// Owned (or infinite) gem: shows the count and description; this branch expects
				// gemList to hold an entry for the active special.
				if (currentGem == null)
				{
					gemBuyMenu.SetActive(false);
					gemCount.gameObject.SetActive(!CurrentGame.HasInfiniteGems());
					gemDescriptionText.gameObject.SetActive(true);

					//the player has the gem, show the gem description and count
					GemInfo gi = GetGemInfo(CurrentGame.currentSpecial);
					gemImage.GetComponent<Renderer>().material.mainTexture = gi.image;
					SetGemImage(gi.image);

					if (gemCount.GetText() != Player.GetGemCount(gi.gemType).ToString())
					{
						gemCount.SetText(Player.GetGemCount(gi.gemType).ToString());
					}

					// descriptionSpecial records which special's text is showing, so SetText runs
					// once per change.
					if (descriptionSpecial != CurrentGame.currentSpecial)
					{
						gemDescriptionText.SetText(CurrentGame.GetSpecialDescription(CurrentGame.currentSpecial));
						descriptionSpecial = CurrentGame.currentSpecial;
					}
				}
				else
				{   //the player does not have the gem, show the buy button and the gem description
					SetGemImage(currentGem.image);
					gemBuyMenu.SetActive(true);
					gemCount.gameObject.SetActive(false);
					gemDescriptionText.gameObject.SetActive(false);

					if (descriptionSpecial != CurrentGame.currentSpecial)
					{
						gemDescriptionText.SetText(CurrentGame.GetSpecialDescription(CurrentGame.currentSpecial));
						gemBuyText.SetText(currentGem.description);
						descriptionSpecial = CurrentGame.currentSpecial;
					}
				}
			}

			// The panel slides at 30 units per second.
			float moveDelta = delta * gemDescrSpeed;
			if (gemDescriptionIsFullyDown == false)
			{
				// Snaps into place once it is closer than one step, so it never overshoots.
				if (Vector3.Distance(gemDescriptionObject.localPosition, gemDescrDownPos) < moveDelta)
				{
					if (gemDescriptionObject.localPosition != gemDescrDownPos)
					{
						gemDescriptionObject.localPosition = gemDescrDownPos;
						gemDescriptionIsFullyDown = true;
					}
					else
					{
						gemDescriptionIsFullyDown = true;
					}
				}
				else
				{
					gemDescriptionObject.localPosition = Vector3.MoveTowards(gemDescriptionObject.localPosition, gemDescrDownPos, moveDelta);
				}
			} else if (gemDescriptionIsFullyDown == true)
			{
				if (Vector3.Distance(gemDescriptionObject.localPosition, gemDescrUpPos) < moveDelta)
				{
					if (gemDescriptionObject.localPosition != gemDescrUpPos)
					{
						gemDescriptionObject.localPosition = gemDescrUpPos;
						gemDescriptionIsFullyDown = null;
					}
					// Clearing currentGem at the top makes the next special re-check whether the
					// player owns it.
					currentGem = null;
				}
				else
				{
					gemDescriptionObject.localPosition = Vector3.MoveTowards(gemDescriptionObject.localPosition, gemDescrUpPos, moveDelta);
					gemDescriptionIsFullyDown = true;
				}
			}

			// Any active special sets the flag back to false, overriding the arrival flag set
			// above, so the panel moves down or stays down.
			if (CurrentGame.currentSpecial != Special.None)
			{
				gemDescriptionIsFullyDown = false;
			}
		}

		private void SetGemImage(Texture newTex)
		{
			gemImage.GetComponent<Renderer>().material.mainTexture = newTex;
		}
}
