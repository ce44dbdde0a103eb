/*
 * Keeps this player announced to the lobby as matchmaking while in the lobby, and runs matchmaking
 * once the first announcement has been attempted. A GentlePoller built in the constructor gets 25
 * seconds as its interval and 90 as its limit after failures. JoinLobbyInMatchmakingState sets
 * isInLobby and starts or wakes the poller, and LeaveLobby stops it and tells the lobby. The
 * first-announcement promise is shared between the poller callback and FindSkillBasedMatch, and
 * every lobby call needs a nonzero Player.publicId.
 */
using System;
using Ralbevel;
using UnityEngine;

public class LobbyStatusMaintainer {
  public static readonly LobbyStatusMaintainer instance = new LobbyStatusMaintainer();

  private const double announcementInterval = 25;
  private const double maxAnnouncementIntervalInCaseOfFailures = 90;

  private GentlePoller announcementSender;
  private Promise firstAnnouncementSentOrCanceled;

  private LobbyStatusMaintainer () {
    // Each tick announces only while in the lobby and not paused; a paused tick succeeds without a
    // request, and a tick after leaving stops the poller.
    this.announcementSender = new GentlePoller(delegate {
      CoroutineTask result;
      if (isInLobby) {
        if (!ApplicationLifecycle.instance.applicationIsPaused) {
          result = AnnouncePresence();
        } else {
          result = CoroutineTask.Successful();
        }
      } else {
        this.announcementSender.Stop();
        result = CoroutineTask.Successful();
      }
      // The promise is fulfilled after the first tick whatever its outcome, so a failed or skipped
      // announcement still lets FindSkillBasedMatch go on.
      result.WhenSucceededOrFailed(delegate {
          if (this.firstAnnouncementSentOrCanceled != null && !this.firstAnnouncementSentOrCanceled.task.hasCompleted) {
            this.firstAnnouncementSentOrCanceled.Fulfill();
          }
          });
      return result;
      }, announcementInterval, maxAnnouncementIntervalInCaseOfFailures);
    // Started while isInLobby is still false, so any tick before a join stops it again.
    announcementSender.Start();
  }

  private string universe {
    get {
      return Constants.versionPrefix;
    }
  }

  private string languageCode {
    get {
      return Player.languageCode;
    }
  }

  private double skillRating {
    get {
      return Player.rating;
    }
  }

  public bool isInLobby { get; private set; }

  public void JoinLobbyInMatchmakingState() {
    isInLobby = true;
    // A fresh promise per join makes the next FindSkillBasedMatch wait for a tick after this join.
    firstAnnouncementSentOrCanceled = new Promise();
    // Starts the poller if it is stopped; if it is running, asks it to skip its current wait.
    if (!announcementSender.isStarted)
      announcementSender.Start();
    else
      announcementSender.SkipWaiting();
  }

  /// Returns the public ID of the opponent on success (a `Nullable<ulong>`) or `null`
  /// if no match was found after a period of time.
  public CoroutineTask<ulong?> FindSkillBasedMatch (double maxSkillDifference, ulong[] blacklistedOpponentPublicIds) {
    // Joining here makes sure firstAnnouncementSentOrCanceled is set before its task is used
    // below.
    if (!isInLobby) {
      Debug.LogWarning("JoinLobbyInMatchmakingState was not called before FindSkillBasedMatch");
      JoinLobbyInMatchmakingState();
    }
    string[] blacklistedPlayerIds = new string[blacklistedOpponentPublicIds.Length];
    for (int i = 0; i < blacklistedOpponentPublicIds.Length; i++) {
      blacklistedPlayerIds[i] = blacklistedOpponentPublicIds[i].ToString();
    }
    // Waits for the first tick, gets the public id, asks the lobby, then parses the reply: null
    // stays null and "12345" becomes 12345.
    return
      firstAnnouncementSentOrCanceled.task.TransformAsync(() => GetPublicId()).TransformAsync<string>(publicId =>
          LobbyClient.instance.FindSkillBasedMatch(universe, publicId.ToString(), maxSkillDifference, blacklistedPlayerIds)).
      Transform<ulong?>(playerIdString =>
          (playerIdString == null) ? (ulong?) null : ulong.Parse(playerIdString));
  }

  public void LeaveLobby() {
    if (isInLobby) {
      isInLobby = false;
      // Leave is sent only once the Stop task completes and the public id is known.
      announcementSender.Stop().TransformAsync(() => GetPublicId()).AndThenAsync(publicId => LobbyClient.instance.Leave(universe, publicId.ToString()));
    }
  }

  private CoroutineTask AnnouncePresence() {
    // Always announces the Matchmaking status with the current rating and language code.
    var result = GetPublicId().AndThenAsync(publicId => LobbyClient.instance.AnnouncePresence(universe, publicId.ToString(), LobbyClient.PlayerStatus.Matchmaking, skillRating, languageCode));
    result.WhenFailed(e => Debug.LogWarning("Failed to announce presence in lobby: " + e));
    return result;
  }

  private CoroutineTask<ulong> GetPublicId() {
    // Zero means the id is not known yet; the failed task makes announcing, matchmaking and
    // leaving fail instead of sending zero.
    if (Player.publicId != 0)
      return CoroutineTask.FromResult(Player.publicId);
    else
      return CoroutineTask.FromException<ulong>(new Exception("Player.publicId not yet available."));
  }
}
