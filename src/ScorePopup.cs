/*
 * Shows a short-lived text popup, either a scored word or a bare message, by replaying a bounce
 * animation and tinting the outline with the level's fruit colour. Update advances a timer. During
 * the last fadeOutTime seconds of popupTime the text alpha falls. Once popupTime has passed, the
 * alpha is restored and the object is deactivated.
 */
using UnityEngine;

public class ScorePopup : MonoBehaviour
{
	/// <summary>
	/// Object's popup time.
	/// </summary>
	public float popupTime = 1.08f;
	public bool fading = false;
	/// <summary>
	/// The time elapsed since the popup was shown.
	/// </summary>
	private float popupTimer = 0f;
	private float fadeOutTime = 0.08f;
	private TextMesh textMesh;

    public TextOutline outline;
	public Animator animator;

	/// <summary>
	/// Falls back to the Animator on this object when none is assigned in the inspector.
	/// </summary>
	private void getAnimator()
	{
		if(animator == null)
			animator = gameObject.GetComponent<Animator>();
	}

	public float getFadeOutTime()
	{
		return fadeOutTime;
	}

	public float getPopupTimer()
	{
		return popupTimer;
	}

    void OnEnable()
    {
        getAnimator();
    }

	public void ShowOnlyWord(string word)
	{
		if (textMesh == null)
		{
			textMesh = gameObject.GetComponent<TextMesh>();
		}
		if (textMesh != null && outline != null)
		{
			getAnimator();
			animator.Play("popupBounceIn", -1, 0f);
			textMesh.text = word;
			// Starting below zero keeps a plain message on screen half a second longer than a
			// score.
			popupTimer = -.5f;
			textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, 1f); // a fade may be under way
			outline.outlineColor = ColorService.GetProfileForFruit(CurrentGame.level.fruit).background;
			gameObject.SetActive(true);
		}
	}

	public void ShowScore(string word, int score, int combo)
	{
		if (textMesh == null)
		{
			textMesh = gameObject.GetComponent<TextMesh>();
		}
		if (textMesh != null && outline != null)
		{
			if (combo == 1)
			{
				// A multiplier of 1 omits the suffix: "CAT\n+300" versus "CAT\n+600 (x2)".
				textMesh.text = word + "\n+" + score;
			}
			else
			{
				textMesh.text = word + "\n+" + score + " (x" + combo + ")";
			}
			getAnimator();
			animator.Play("popupBounceIn", -1, 0f);
			popupTimer = 0f;
			textMesh.color = new Color(textMesh.color.r, textMesh.color.g, textMesh.color.b, 1f); // a fade may be under way
			outline.outlineColor = ColorService.GetProfileForFruit(CurrentGame.level.fruit).background;
			gameObject.SetActive(true);
		}
	}
		
	/// <summary>
	/// Updates timer and deactivates when the time has elapsed.
	/// </summary>
	void Update()
	{
		popupTimer += Time.deltaTime;

		if (popupTimer > popupTime - fadeOutTime)
		{
			fading = true;
			Color color = textMesh.color;
			// Alpha drops by 1/fadeOutTime per second, so it goes from 1 to 0 over about 0.08
			// seconds.
			color.a -= Time.deltaTime / fadeOutTime;
			textMesh.color = color;

			if (popupTimer > popupTime)
			{
				// Alpha is reset before deactivating, so the next Show starts fully visible.
				if (gameObject.activeSelf)
				{
					color.a = 1f;
					textMesh.color = color;
					fading = false;
					gameObject.SetActive(false);
				}
			}
		}
	}
}
