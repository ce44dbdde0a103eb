/*
 * Marks the slot where the next block will fall, with a letter and a timer bar that slides down as
 * a countdown runs. ShowAtPosition and TryToMove snap the marker to one of seven slots, and
 * FixedUpdate runs the countdown and shows or hides the timer, letter and arrows each physics
 * step.
 */
using UnityEngine;

public class NextBlockIndicator : MonoBehaviour
{	
	private float timeLeft;

	private float startTime;
	/// <summary>
	/// Local x of the seven slots, symmetric about zero; ShowAtPosition needs an index from 0 to 6,
	/// and TryToMove passes its chosen index on to the LetterSpawner.
	/// </summary>
	private float[] positions = {-5.15f, -3.33f, -1.7f, 0, 1.7f, 3.33f, 5.15f};

	Vector3 timerEnd = Vector3.up * -1;
	Vector3 timerStart = Vector3.up * 1;

	public LetterSpawner letterSpawner;
	public TextMesh nextLetter;
	public GameObject timer;
	public GameObject arrows;

	public void ShowAtPosition(int positionIndex, float seconds)
	{
		gameObject.SetActive(true);
		timeLeft = seconds;
		startTime = seconds;

		transform.localPosition = new Vector3(positions[positionIndex], transform.localPosition.y, transform.localPosition.z);

		timer.transform.localPosition = timerStart;
	}

	public void SetLetter(string letter)
	{
		nextLetter.text = letter;
	}

	public void SetType(NextBlockType type)
	{
		if (type == NextBlockType.Normal)
		{
			nextLetter.gameObject.SetActive(true);
		}
		else
		{
			nextLetter.gameObject.SetActive(false);
		}
	}

	public void Hide()
	{
		// Zeroing the time left lets the next unpaused FixedUpdate push it below zero, so
		// everything stays hidden.
		timeLeft = 0;

		timer.GetComponent<Renderer>().enabled = false;
		nextLetter.gameObject.GetComponent<Renderer>().enabled = false;
		arrows.GetComponent<Renderer>().enabled = false;
	}

	public void TryToMove(float amount)
	{
		int index = -1;
		float distance = 9999;

		float localAmount = amount;

		for (int i = 0; i < positions.Length; i++)
		{
			// Keeps a slot when its offset from amount lies strictly within plus or minus the last
			// kept offset; e.g. amount 2.0 keeps slots 0 to 4 (offsets 7.15 down to 0.3), rejects
			// 3.33 (offset -1.33), and snaps to 1.7.
			if (localAmount - positions[i] < distance && localAmount - positions[i] > -distance)
			{
				index = i;
				distance = localAmount - positions[i];
			}
		}

		if (index != -1)
		{
			transform.localPosition = new Vector3(positions[index], transform.localPosition.y, transform.localPosition.z);

			if (letterSpawner != null) letterSpawner.ChangeSpawnIndex(index);
		}
	}

	void FixedUpdate()
	{
        if(!CurrentGame.paused)
        {
            timeLeft -= Time.fixedDeltaTime;

            // Lerp clamps its factor to 0..1, so with startTime 4 and timeLeft 1 the timer sits at
            // y -0.5, and once time runs out it rests at -1.
            timer.transform.localPosition = Vector3.Lerp(timerStart, timerEnd, 1 - timeLeft / startTime);

            if (timeLeft < 0)
            {
                timer.GetComponent<Renderer>().enabled = false;
                nextLetter.gameObject.GetComponent<Renderer>().enabled = false;
                arrows.GetComponent<Renderer>().enabled = false;
            }
            else
            {
                timer.GetComponent<Renderer>().enabled = true;
                nextLetter.gameObject.GetComponent<Renderer>().enabled = true;
                arrows.GetComponent<Renderer>().enabled = true;
            }
        }
        else
        {
            timer.GetComponent<Renderer>().enabled = false;
            nextLetter.gameObject.GetComponent<Renderer>().enabled = false;
            arrows.GetComponent<Renderer>().enabled = false;
        }
	}
}
