/*
 * Runs the multiplayer start countdown. RunCountdown shows the panel, freezes the current game and
 * starts the animation at "3". Update then steps the label to 2, 1 and GO! as whole seconds pass,
 * and hides everything at 3.5 seconds. StartGame clears the disabled and paused flags that
 * RunCountdown set.
 */
using UnityEngine;

public class MPCountdown : MonoBehaviour {
  private bool bRunning;
  private float timer;
  /// <summary>
  /// Seconds until the panel hides, half a second after GO! appears.
  /// </summary>
  private float countdownTime = 3.5f;

  public GameObject waitingText;
  public Animator countdownAnimator;
  private TextMesh countdownText { get { return countdownAnimator.GetComponent<TextMesh>(); } }

  void OnEnable() {
    waitingText.SetActive(true);
    countdownAnimator.gameObject.SetActive(false);
  }

  public void RunCountdown() {
    gameObject.SetActive(true);
    bRunning = true;
    timer = 0;
    CurrentGame.disabled = true;
    CurrentGame.paused = true;

    waitingText.SetActive(false);
    countdownAnimator.gameObject.SetActive(true);
    countdownAnimator.Play("coundownMP", 0);
    countdownText.text = "3";
    GetComponent<Animator>().Play("waitScreenReveal", 0);
  }

  void Update() {
    if (bRunning) {
      if (timer >= countdownTime) {
        bRunning = false;
        gameObject.SetActive(false);
        waitingText.SetActive(true);
        countdownAnimator.gameObject.SetActive(false);
      }

      if (timer > 1) { countdownText.text = "2"; }
      if (timer > 2) { countdownText.text = "1"; }
      if (timer > 3) { countdownText.text = "GO!"; }

      timer += Time.deltaTime;
    }
  }

  public void StartGame() {
    CurrentGame.disabled = false;
    CurrentGame.paused = false;
  }
}
