/*
 * Refills lives one at a time every lifeWaitTime seconds and schedules an Android notification for
 * when lives will be full. The date of the next life is saved in PlayerPrefs, so time spent with
 * the app closed still counts. Start awards lives already due, then subscribes to
 * LifeManager.livesCountChanged. Each change in lives recomputes the timer, restarts a real-time
 * delay that calls ReplenishLives when it ends, and replaces the notification.
 */
using System;
using Ralbevel;
using UnityEngine;

[RequireComponent(typeof(LifeManager))]
public class LifeReplenishment : MonoBehaviour
{
    private const bool livesNotificationAllowedDefaultValue = false;
    public const int lifeWaitTime = 900; // in seconds

    // user profile pref keys:
    public const string lifeReplenishDatePrefId = "LifeReplenishTime";
    private const string livesNotificationPrefId = "LivesNotificationAllowed";

    private LifeManager lifeManager;

    /// <summary>
    /// Cancels the pending delay. It starts as a no-op so the first update can call it.
    /// </summary>
    private Action cancelTask = delegate {};

    /// <summary>
    /// Saved as DateTime.ToBinary text and compared with local DateTime.Now. Null means no life is
    /// pending.
    /// </summary>
    public DateTime? nextLifeDate {
        get {
            if (PlayerPrefs.HasKey(lifeReplenishDatePrefId)) {
                var dateData = Convert.ToInt64(PlayerPrefs.GetString(lifeReplenishDatePrefId));
                return DateTime.FromBinary(dateData);
            } else {
                return null;
            }
        }
        private set {
            if (value != null) {
                PlayerPrefs.SetString(lifeReplenishDatePrefId, value.Value.ToBinary().ToString());
            } else {
                PlayerPrefs.DeleteKey(lifeReplenishDatePrefId);
            }
            PlayerPrefs.Save();
        }
    }

    public double? secondsUntilNextLife {
        get {
            var date = nextLifeDate;
            if (date != null) {
                return (date.Value - DateTime.Now).TotalSeconds;
            } else {
                return null;
            }
        }
    }

    public double? secondsUntilFullLives {
        get {
            var date = nextLifeDate;
            if (nextLifeDate != null) {
                // Counts the full waits after the next life. With 2 lives, 5 - 2 - 1 = 2, so the
                // total is secondsUntilNextLife + 1800.
                int livesNeeded = (LifeManager.maxLives - lifeManager.lives) - 1;
                return secondsUntilNextLife.Value + LifeReplenishment.lifeWaitTime * Mathf.Clamp(livesNeeded, 0, LifeManager.maxLives);
            } else {
                return null;
            }
        }
    }

    public DateTime? fullLivesDate {
        get {
            var secondsNeeded = secondsUntilFullLives;
            if (secondsNeeded != null) {
                return DateTime.Now.AddSeconds(secondsNeeded.Value);
            } else {
                return null;
            }
        }
    }

    public bool livesNotificationAllowed {
        get {
            return PlayerPrefs.GetInt(livesNotificationPrefId, 0) != 0;
        }
        set {
            PlayerPrefs.SetInt(livesNotificationPrefId, value ? 1 : 0);
            PlayerPrefs.Save();
            UpdateTimerAndNotification();
        }
    }

    void Awake()
    {
        this.lifeManager = GetComponent<LifeManager>();
    }

    void Start()
    {
        ReplenishLives();
        lifeManager.livesCountChanged += UpdateTimerAndNotification;
        UpdateTimerAndNotification();
    }

    private void UpdateTimerAndNotification() {
        // update life replenish timer
        if (lifeManager.lives == LifeManager.maxLives) {
            nextLifeDate = null;
        } else {
            if (nextLifeDate == null) {
                nextLifeDate = DateTime.Now.AddSeconds(LifeReplenishment.lifeWaitTime);
            }
        }

        // The previous delay is cancelled before a new one starts, so only one replenish stays
        // pending.
        cancelTask();

        if (nextLifeDate != null) {
            Action cancelWait;
            // This flag stops ReplenishLives even if a cancelled delay still completes.
            bool canceled = false;
            CoroutineTask.InterruptableRealTimeDelay(secondsUntilNextLife.Value, out cancelWait).AndThen(() => {
                if (!canceled) {
                    ReplenishLives();
                }
            }).LogAndRethrowException("replenishing lives");
            cancelTask = () => {
                canceled = true;
                cancelWait();
            };
        }

        // update life replenish notification
        var livesFullDate = fullLivesDate;
        bool shouldCreateNotification =
            livesFullDate != null &&
            lifeManager.lives < LifeManager.maxLives &&
            livesNotificationAllowed &&
            !lifeManager.currentlyHasInfiniteLives;
        // All notifications are cancelled each time, then at most one is created for the
        // full-lives date.
        RemoveLivesNotification();
        if (shouldCreateNotification) {
            CreateLivesNotification(livesFullDate.Value);
        }
    }

    private void ReplenishLives()
    {
        var nextDate = nextLifeDate;
        if (nextDate != null) {
            double secondsSince = DateTime.Now.Subtract(nextDate.Value).TotalSeconds;
            if (secondsSince >= 0) {
                // Clears any life at stake without deducting it.
                lifeManager.ReclaimLifeAtStake();

                // Example with lifeWaitTime 900: being 1000 seconds past the saved date gives
                // ceil(1000 / 900) = 2 lives. The next date becomes now + 900 - 100 = now + 800,
                // which keeps the leftover progress. Adding through the lives setter clamps at
                // maxLives and raises livesCountChanged, which reschedules the timer.
                int lifeAwards = (int)System.Math.Ceiling(secondsSince / (double)LifeReplenishment.lifeWaitTime);
                nextLifeDate = DateTime.Now.AddSeconds(LifeReplenishment.lifeWaitTime - (secondsSince % LifeReplenishment.lifeWaitTime));
                lifeManager.lives += lifeAwards;
            }
        }
    }

    private void CreateLivesNotification(DateTime t)
    {
        Debug.Log("Lives push notification created.");

        var message = Translate.instance.TranslateText("%game_pushnotif_livesfull%");
        var seconds = (t - DateTime.Now).TotalSeconds;

        // The id is random, so nothing refers back to this notification; RemoveLivesNotification
        // cancels all of them.
        var notification = new Assets.SimpleAndroidNotifications.NotificationParams {
            Id = UnityEngine.Random.Range(0, int.MaxValue),
            Delay = TimeSpan.FromSeconds(seconds),
            Title = "Paper Fruits",
            Message = message,
            Ticker = message,
            Sound = true,
            Vibrate = true,
            Light = false,
            SmallIcon = Assets.SimpleAndroidNotifications.NotificationIcon.Heart,
            SmallIconColor = new Color(0.93f, 0.2f, 0.11f),
            LargeIcon = "app_icon"
        };
        Assets.SimpleAndroidNotifications.NotificationManager.SendCustom(notification);
    }

    public void RemoveLivesNotification()
    {
        Debug.Log("Lives push notification removed.");
        Assets.SimpleAndroidNotifications.NotificationManager.CancelAll();
    }
}
