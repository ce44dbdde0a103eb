/*
 * Game time that stops while paused: Unity's Time.time minus all paused spans, plus a fixed
 * offset.
 */
using UnityEngine;

public class PauseableClock : Clock
{
  const float initialOffset = 10000.0f;
  float? pauseStartTime;
  float accumulatedPauseTime;

  public PauseableClock() : this(false) {}
  public PauseableClock(bool initiallyPaused)
  {
    if (initiallyPaused) Pause();
  }

  public bool paused
  {
    get { return pauseStartTime != null; }
    set
    {
      if (value) Pause();
      else Unpause();
    }
  }

  public float time
  {
    get
    {
      // E.g. pausing at 20 and unpausing at 25 adds 5, so at Time.time 30 this returns 10025;
      // while paused it stays at the pause moment.
      if (pauseStartTime != null)
        return initialOffset + pauseStartTime.Value - accumulatedPauseTime;
      else
        return initialOffset + Time.time - accumulatedPauseTime;
    }
  }

  public void Pause()
  {
    if (pauseStartTime == null)
      pauseStartTime = Time.time;
  }

  public void Unpause()
  {
    if (pauseStartTime != null)
    {
      accumulatedPauseTime = accumulatedPauseTime + Time.time - pauseStartTime.Value;
      pauseStartTime = null;
    }
  }

  public void TogglePause()
  {
    if (paused) Unpause();
    else Pause();
  }
}
