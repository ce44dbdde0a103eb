/*
 * Draws the player's lives as a row of hearts: full for lives held, empty for lives missing, and
 * the first missing heart filling red as the replenishment wait runs down. The GUI is refreshed on
 * every lives change and every 0.2 seconds for the timer. All hearts hide while lives are
 * infinite, and with fewer than two lives the missing hearts pulse in opacity.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeartAnimationManager : MonoBehaviour
{
  private    float            timer;
  public     LifeManager      lifeManager;
  public LifeReplenishment lifeReplenishment;
  public     List<HeartGUI>   heartList;
  public     bool             invisible;

  private float refreshInterval = .2f;
  private float fadeAmplitude = .3f;

  void Start()
  {
    lifeManager.livesCountChanged += UpdateLivesGUI;
    lifeManager.livesCountChanged += UpdateVisibility;
  }

  void OnEnable()
  {
    UpdateVisibility();
  }

  void UpdateVisibility()
  {
    if (lifeManager.currentlyHasInfiniteLives)
    {
      if (!invisible)
      {
        invisible = true;
        HeartsVisible(false);
      }
    }
    else
    {
      if (invisible)
      {
        invisible = false;
        HeartsVisible(true);
      }
    }
  }

  void HeartsVisible(bool toggle)
  {
    for (int i = 0; i < heartList.Count; i++)
    {
      heartList[i].gameObject.SetActive(toggle);
    }
  }

  void Update()
  {
    // Hidden hearts skip both the timed refresh and the pulse.
    if (invisible)
    {
      return;
    }
    if (timer >= refreshInterval)
    {
      UpdateLivesGUI();
      timer = 0;
    }
    timer += Time.deltaTime;

    fadeFlashUsedLives();
  }

  void fadeFlashUsedLives()
  {
    if (lifeManager.lives < 2)
    {
      // Opacity swings between 0.7 and 1.0 with fadeAmplitude 0.3, one sweep taking 1.2 × 0.3 =
      // 0.36 seconds.
      float opacity = (1f - fadeAmplitude) + Mathf.PingPong(Time.time / 1.2f, fadeAmplitude);
      for (int i = lifeManager.lives; i < LifeManager.maxLives; i++)
      {
        Color c = heartList[i].heartGrey.color;
        c.a = opacity;
        heartList[i].heartGrey.color = c;
        heartList[i].heartRed.color = c;
      }
    }
    else
    {
      for (int i = lifeManager.lives; i < LifeManager.maxLives; i++)
      {
        Color c = heartList[i].heartGrey.color;
        c.a = 1;
        heartList[i].heartGrey.color = c;
        heartList[i].heartRed.color = c;
      }
    }
  }

  void UpdateLivesGUI()
  {
    for (int i = 0; i < lifeManager.lives; i++)
    {
      heartList[i].heartGrey.fillAmount = 0;
      heartList[i].heartRed.fillAmount = 1;
      Color c = heartList[i].heartGrey.color;
      c.a = 1;
      heartList[i].heartGrey.color = c;
      heartList[i].heartRed.color = c;
    }

    double? nextReplenishmentSeconds = lifeReplenishment.secondsUntilNextLife;
    if (lifeManager.lives < LifeManager.maxLives && nextReplenishmentSeconds != null)
    {
      for (int i = lifeManager.lives; i < LifeManager.maxLives; i++)
      {
        heartList[i].heartGrey.fillAmount = 1;
        heartList[i].heartRed.fillAmount = 0;
      }

      double replenishmentIntervalSeconds = LifeReplenishment.lifeWaitTime;
      // Fraction of the wait already elapsed: with a lifeWaitTime of 600 and 150 seconds left,
      // (600 - 150) / 600 = 0.75, so the heart shows 75% red and 25% grey.
      float countupTimerDecimalSeconds =
        Mathf.Clamp((float)((replenishmentIntervalSeconds - nextReplenishmentSeconds.Value) / replenishmentIntervalSeconds), 0f, 1f);
      // The heart right after the last full one gets the partial fill; its index is capped at 4.
      int   currentLives               = Mathf.Clamp(lifeManager.lives, 0, 4);
      heartList[currentLives].heartGrey.fillAmount = 1 - countupTimerDecimalSeconds;
      heartList[currentLives].heartRed.fillAmount  = countupTimerDecimalSeconds;
    }
  }
}
