/*
 * Sends the game's HTTP requests to its backend and turns the plain-text replies into typed
 * results. Each request method builds a WWWForm, usually keyed by the device id from Player.id,
 * and posts it through the shared httpClient with a Deadline. Most replies are newline-separated
 * text whose first line must be OK. Some forms carry an MD5 hash over posted values plus a fixed
 * suffix, so the hashed values and the posted fields have to change together. Match reports raise
 * humanMatchReported or botMatchReported inside their parsing step, and the component keeps a
 * single instance that survives scene loads.
 */
using UnityEngine;
using System;
using System.Globalization;
using Ralbevel;

public class Backend : MonoBehaviour {
  private static Backend _instance = null;
  public HttpClient httpClient = new HttpClient();

  public delegate void HumanMatchEvent (int playerRating, int opponentRating, int playerRatingChange, int opponentRatingChange, int playerNewRank, int opponentNewRank);
  /// <summary>
  /// Starting from an empty delegate lets the event be invoked with no subscribers and no null
  /// check.
  /// </summary>
  public event HumanMatchEvent humanMatchReported = delegate { };

  [Serializable]
  public struct ReportBotGameResponse {
    [SerializeField]
    public int playerRankScore;
    [SerializeField]
    public float playerRating;
  }

  public delegate void BotMatchEvent (ReportBotGameResponse response);
  public event BotMatchEvent botMatchReported = delegate { };

  /// <summary>
  /// On first access with no instance, creates a GameObject named Backend carrying this component,
  /// so callers never get null.
  /// </summary>
  public static Backend instance {
    get {
      if (_instance == null) {
        var go = new GameObject("Backend");
        _instance = go.AddComponent<Backend>();
      }
      return _instance;
    }
  }

  /// <summary>
  /// Keeps only the first instance: a later copy destroys its own GameObject, and the kept one is
  /// marked to persist across scene loads.
  /// </summary>
  void Awake() {
    if (_instance != null && _instance != this) {
      Debug.LogWarning("Backend already exists, destroying this one");
      UnityEngine.Object.Destroy(gameObject);
      return;
    }
    if (_instance == null)
      _instance = this;
    DontDestroyOnLoad(gameObject);
  }

  public struct CreatePlayerResponse {
    public bool alreadyExisted;
  }

  /// <summary>
  /// A trimmed reply of EXISTS sets alreadyExisted, OK leaves it false, and any other reply is
  /// logged but still returns false.
  /// </summary>
  public CoroutineTask<CreatePlayerResponse> CreatePlayer() {
    WWWForm form = new WWWForm();
    form.AddField("did", Player.id);
    form.AddField("platform", "android");
    return httpClient.PostForm(Constants.createplayerURL, form, new Deadline(10)).AsString().Transform<CreatePlayerResponse>(
      (responseStr) => {
      responseStr = responseStr.Trim();
      var response = new CreatePlayerResponse();
      if (responseStr == "EXISTS") {
        response.alreadyExisted = true;
      } else if (responseStr != "OK") {
        Debug.LogWarning("Unknown response from createplayer: " + responseStr);
      }
      return response;
    });
  }

  public enum NameStatus {
    OK, InUse, TooLong, Invalid
  }

  public CoroutineTask<NameStatus> SetName(string newName, Deadline deadline) {
    WWWForm form = new WWWForm();
    form.AddField("did", Player.id);
    // A null name leaves the field out of the form entirely.
    if (newName != null)
      form.AddField("name", newName);
    return httpClient.PostForm(Constants.setnameURL, form, deadline).AsString().Transform<NameStatus>(
      response => {
      // Replies are matched exactly, without the Trim used by CreatePlayer, and anything unmatched
      // throws, so no NameStatus is produced for it.
      if (response == "OK")
        return NameStatus.OK;
      if (response == "NAME_IN_USE")
        return NameStatus.InUse;
      if (response == "NAME_TOO_LONG")
        return NameStatus.TooLong;
      if (response == "INVALID_NAME")
        return NameStatus.Invalid;
      throw new System.Exception("Unknown name status from server: " + response);
    });
  }

  public struct StatusResponse {
    public string name;
    public int mpScore;
    public int rating;
    public string socialHash;
    public int inviteRewards;
    public int rank;
    public ulong publicId;
  }

  public CoroutineTask<StatusResponse> RequestStatus() {
    WWWForm form = new WWWForm();
    form.AddField("did", Player.id);
    return (httpClient.PostForm(Constants.statusURL, form, new Deadline(7)).AsString().Transform<StatusResponse>(
      responseBody => {
      // Needs at least eight lines: OK, then name, mpScore, rating, socialHash, inviteRewards,
      // rank and publicId in that order; any extra lines are ignored.
      string[] lines = responseBody.Split('\n');
      if (lines.Length < 8)
        throw new System.Exception("Too few lines in status response");
      // A first line other than OK is only logged, and parsing carries on.
      if (lines[0].Trim() != "OK")
        Debug.LogError("Expected /status's first line to always be OK on a 200");
      var response = new StatusResponse();
      response.name = lines[1];
      // These numbers are parsed with the current culture, unlike the invariant-culture parsing in
      // the match reports.
      response.mpScore = int.Parse(lines[2]);
      response.rating = int.Parse(lines[3]);
      response.socialHash = lines[4];
      response.inviteRewards = int.Parse(lines[5]);
      response.rank = int.Parse(lines[6]);
      response.publicId = ulong.Parse(lines[7]);
      return response;
    }));
  }

  public enum PushNotificationType {
    Invite, OpenedYourInvite, RejectedYourInvite
  }

  public CoroutineTask SendPushNotification (Friends.Friend friend, PushNotificationType type) {
    string url = Constants.notificationURL;
    string deviceId = Player.id;
    string friendId = friend.facebookId;
    // The hash covers device id, the friend's Facebook id and the language code, followed by a
    // fixed suffix; the first three are also posted as did, target and lang.
    string hash = Md5.Encode(deviceId+friendId+Player.languageCode+"HASH_SALT_PLACEHOLDER");

    WWWForm form = new WWWForm();
    form.AddField("did", deviceId);
    form.AddField("target", friendId);
    form.AddField("lang", Player.languageCode);
    form.AddField("mpver", Constants.multiplayerVersion.asString);
    form.AddField("hash", hash);
    string typeString;
    // Maps each enum value to its wire name; an unknown value throws before any request is made.
    switch (type) {
      case PushNotificationType.Invite: typeString = "invite"; break;
      case PushNotificationType.OpenedYourInvite: typeString = "opened_your_invite"; break;
      case PushNotificationType.RejectedYourInvite: typeString = "rejected_your_invite"; break;
      default: throw new System.Exception("Unknown push notification type: " + type);
    }
    form.AddField("message_type", typeString);

    return httpClient.PostForm(url, form, new Deadline(7)).IgnoreBody();
  }

  public CoroutineTask SetSocialId(string facebookId, string deviceToken) {
    // Same hash scheme as push notifications, over device id, Facebook id and device token.
    string hash = Md5.Encode(Player.id + facebookId + deviceToken + "HASH_SALT_PLACEHOLDER");
    var form = new WWWForm();
    form.AddField("did", Player.id);
    form.AddField("fbid", facebookId);
    form.AddField("token", deviceToken);
    form.AddField("hash", hash);
    return httpClient.PostForm(Constants.setFbURL, form, new Deadline(10)).IgnoreBody();
  }

  /// <summary>
  /// No task is returned, so callers cannot wait on the post; a failed post is only logged as a
  /// warning.
  /// </summary>
  public void SendSinglePlayerLevelOutcome(string verid, string levelHash, bool levelCompleted, int wordsMade, float timeElapsed, CurrentGame.GemUseCounters gemUseCounters) {
    int levelWonInt = levelCompleted ? 1 : 0;
    // Seconds become truncated milliseconds, e.g. 1.2347 s gives 1234.
    int timeElapsedMs = (int)(timeElapsed * 1000);
    // The numbers are joined as decimal text with no separators, in the order listed here.
    string hash = Md5.Encode(verid + levelHash + levelWonInt + wordsMade + timeElapsedMs + gemUseCounters.jokersUsed + gemUseCounters.vowelsUsed + gemUseCounters.consonantsUsed + gemUseCounters.rowbombsUsed + "HASH_SALT_PLACEHOLDER");
    var form = new WWWForm();
    form.AddField("verid", verid);
    form.AddField("level", levelHash);
    form.AddField("win", levelWonInt);
    form.AddField("words", wordsMade);
    form.AddField("timems", timeElapsedMs);
    form.AddField("jokers",   gemUseCounters.jokersUsed);
    form.AddField("vowels",   gemUseCounters.vowelsUsed);
    form.AddField("consonants",   gemUseCounters.consonantsUsed);
    form.AddField("rowbombs", gemUseCounters.rowbombsUsed);
    form.AddField("wordfinders", gemUseCounters.wordFindersUsed);
    form.AddField("hash", hash);
    httpClient.PostForm(Constants.levelStatsURL, form, new Deadline(15)).IgnoreBody().WhenFailed(exception => Debug.LogWarning("Failed to send level stats: " + exception));
  }

  public CoroutineTask<string> UpdateFriends (string[] ids) {
    // Ids are posted as one comma-joined field, and an empty array gives an empty string; the raw
    // reply body is returned.
    string mergedIds = String.Join(",", ids);
    string url = Constants.updateFriendsURL;
    WWWForm form = new WWWForm();
    form.AddField("did", Player.id);
    form.AddField("friendList", mergedIds);
    return httpClient.PostForm(url, form, new Deadline(15)).AsString();
  }

  /// <summary>
  /// Guid.ToString() gives the hyphenated 36-character form; dropping the hyphens leaves the 32 hex
  /// digits.
  /// </summary>
  string MatchIdForBackend (Guid matchId) {
    return matchId.ToString().Replace("-", String.Empty);
  }

  public CoroutineTask ReportHumanMatchStart (Guid matchId, bool weHosted, bool isFriendMatch, Deadline deadline) {
    WWWForm form = new WWWForm();
    form.AddField("match", MatchIdForBackend(matchId));
    form.AddField("did", Player.id);
    form.AddField("host", weHosted ? 1 : 0);
    form.AddField("friend", isFriendMatch ? 1 : 0);
    return httpClient.PostForm(Constants.createMatchURL, form, deadline).IgnoreBody();
  }

  public struct MatchReportResult {
    public int ourNewRankScore;
  }

  public CoroutineTask<MatchReportResult> ReportHumanMatchEnd (Guid matchId, bool weHosted, MultiplayerMatchInfo.Outcome outcome, bool opponentLeft, Deadline deadline) {
    int result = 0;
    bool weWon  = outcome == MultiplayerMatchInfo.Outcome.WeWon;
    bool theyWon  = outcome == MultiplayerMatchInfo.Outcome.TheyWon;
    bool isDraw = outcome == MultiplayerMatchInfo.Outcome.Draw;
    // Result codes describe roles, not us: 2 when the host won, 3 when the guest won, 1 for a
    // draw. For example, a guest who won sends 3. Any other outcome logs an error and sends 0.
    if ((weWon && weHosted) || (theyWon && !weHosted)) {
      result = 2;
    } else if ((theyWon && weHosted) || (weWon && !weHosted)) {
      result = 3;
    } else if (isDraw) {
      result = 1;
    } else {
      Debug.LogError("Unexpected game outcome given to ReportHumanMatchEnd");
    }
    // opponentLeft is recorded under the opponent's role: as host it sets guestLeft, and as guest
    // it sets hostLeft.
    bool hostLeft = !weHosted && opponentLeft;
    bool guestLeft = weHosted && opponentLeft;

    WWWForm form = new WWWForm();
    form.AddField("match", MatchIdForBackend(matchId));
    form.AddField("did", Player.id);
    form.AddField("result", result);
    form.AddField("hostLeft", hostLeft ? 1 : 0);
    form.AddField("guestLeft", guestLeft ? 1 : 0);

    return httpClient.PostForm(Constants.reportMatchURL, form, deadline).AsString().Transform<MatchReportResult>(
      responseString => {
      var responseSplit = responseString.Split('\n');
      // Requires at least seven lines starting with OK; otherwise it throws with the line count in
      // the message.
      if (responseSplit.Length < 7 || responseSplit[0].Trim() != "OK")
        throw new Exception("Invalid response from reportmatch: got only " + responseSplit.Length + " lines");

      // Ratings are parsed as invariant-culture floats and cast to int, which truncates toward
      // zero: 1500.9 gives 1500 and -12.7 gives -12.
      int ourRatingBefore = (int) float.Parse(responseSplit[1], CultureInfo.InvariantCulture);
      int theirRatingBefore = (int) float.Parse(responseSplit[2], CultureInfo.InvariantCulture);
      int ourRatingChange = (int) float.Parse(responseSplit[3], CultureInfo.InvariantCulture);
      int theirRatingChange = (int) float.Parse(responseSplit[4], CultureInfo.InvariantCulture);
      int ourNewRank = int.Parse(responseSplit[5]);
      int theirNewRank = int.Parse(responseSplit[6]);
      if (weHosted) {
        humanMatchReported(ourRatingBefore, theirRatingBefore, ourRatingChange, theirRatingChange, ourNewRank, theirNewRank);
        return new MatchReportResult { ourNewRankScore = ourNewRank };
      } else {
        humanMatchReported(theirRatingBefore, ourRatingBefore, theirRatingChange, ourRatingChange, theirNewRank, ourNewRank);
        return new MatchReportResult { ourNewRankScore = theirNewRank };
      }
    });
  }

  public CoroutineTask<ReportBotGameResponse> ReportBotGame (string playerDeviceId, bool botWon, int playerWords, int playerLetters, float gameDuration, ulong botId, Deadline deadline) {
    WWWForm form = new WWWForm();
    form.AddField("did", playerDeviceId);
    form.AddField("bot_won", botWon ? 1 : 0);
    form.AddField("player_words", playerWords);
    form.AddField("player_letters", playerLetters);
    // Invariant culture keeps a dot as the decimal separator whatever the device locale.
    form.AddField("game_length", gameDuration.ToString(CultureInfo.InvariantCulture));
    form.AddField("bot_id", botId.ToString());

    return httpClient.PostForm(Constants.botGameURL, form, deadline).AsString().Transform<ReportBotGameResponse>(
        responseText => {
        string[] lines = responseText.Split('\n');
        // Needs OK followed by the rank score and the rating; otherwise the whole reply text goes
        // into the exception message.
        if (lines.Length < 3 || lines[0].Trim() != "OK")
        throw new System.Exception("Invalid response from reporting bot game:\n" + responseText);
        var response = new ReportBotGameResponse {
        playerRankScore = Int32.Parse(lines[1]),
        playerRating = Single.Parse(lines[2], CultureInfo.InvariantCulture)
        };
        // The event fires inside the transform, before the parsed result is returned.
        botMatchReported(response);
        return response;
        });
  }
}
