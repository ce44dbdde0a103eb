/*
 * Holds the player's lives and infinite-lives state, all saved in PlayerPrefs. A level can put one
 * life at stake: PlaceLifeAtStake sets a saved flag, ReclaimLifeAtStake clears it, and
 * ConsumeLifeAtStake clears it and deducts a life. Awake also consumes, so a flag left over from
 * an ended session costs a life at the next start.
 */
using System;
using Ralbevel;
using UnityEngine;

public class LifeManager : MonoBehaviour
{
    public const int maxLives = 5;

    public const string livesPrefId = "Lives";
    public const string permanentInfLivesPrefId = "InfiniteLives";
    public const string temporaryInfLivesExpirationTimePrefId = "TemporaryInfiniteLivesExpirationTime";
    public const string lifeAtStakePrefId = "LifeAtStake";

    public event Action livesCountChanged = delegate {};

    /// <summary>
    /// Reads default to maxLives when nothing is saved. Writes are clamped to 0..maxLives and raise
    /// livesCountChanged only when the unclamped value differs from the current one. Writes do not
    /// call PlayerPrefs.Save.
    /// </summary>
    public int lives {
        get {
            return PlayerPrefs.GetInt(livesPrefId, LifeManager.maxLives);
        }
        set {
            if (value != lives) {
                PlayerPrefs.SetInt(livesPrefId, Mathf.Clamp(value, 0, LifeManager.maxLives));
                livesCountChanged();
            }
        }
    }

    /// <summary>
    /// True with permanent infinite lives, or while the saved Unix expiry is still in the future.
    /// An unset expiry reads as 0.
    /// </summary>
    public bool currentlyHasInfiniteLives { get {
        return permanentInfiniteLives ||
            temporaryInfiniteLivesExpirationTimestamp > (long)TimeUtils.GetCurrentUnixTimestampSeconds();
    } }

    public bool permanentInfiniteLives {
        get {
            if (PlayerPrefs.HasKey(permanentInfLivesPrefId)) {
                return PlayerPrefs.GetInt(permanentInfLivesPrefId) != 0;
            } else {
                return false;
            }
        }
        set {
            bool previousVal = permanentInfiniteLives;

            PlayerPrefs.SetInt(permanentInfLivesPrefId, value ? 1 : 0);
            PlayerPrefs.Save();

            if (previousVal) {
                // we might now be "stealing lives" from the player, since they were previously infinite. give them lives:
                lives = LifeManager.maxLives;
            }
        }
    }

    public long temporaryInfiniteLivesExpirationTimestamp {
        get { return PlayerPrefsUtil.GetLong(temporaryInfLivesExpirationTimePrefId, 0); }
        set {
            PlayerPrefsUtil.SetLong(temporaryInfLivesExpirationTimePrefId, value);
            PlayerPrefs.Save();
        }
    }

    public bool isLifeAtStake {
        get { return PlayerPrefs.GetInt(lifeAtStakePrefId, 0) != 0; }
        private set {
            PlayerPrefs.SetInt(lifeAtStakePrefId, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    void Awake()
    {
        if (!permanentInfiniteLives && Constants.givePermanentInfiniteLivesAtStartup) {
            permanentInfiniteLives = true;
        }

        ConsumeLifeAtStake();
    }

    public void PlaceLifeAtStake()
    {
        if (lives == 0) {
            Debug.LogError("PlaceLifeAtStake() was called with zero lives left");
            return;
        }
        if (isLifeAtStake) {
            Debug.LogError("PlaceLifeAtStake() was called with a life already at stake");
            return;
        }
        // With infinite lives nothing is staked, so a later ConsumeLifeAtStake costs nothing.
        if (currentlyHasInfiniteLives) {
            return;
        }
        isLifeAtStake = true;
    }

    public void ReclaimLifeAtStake()
    {
        isLifeAtStake = false;
    }

    public void ConsumeLifeAtStake()
    {
        if (isLifeAtStake) {
            isLifeAtStake = false;
            lives--;
        }
    }
}
