/*
 * Talks JSON over HTTP to the lobby's api/v1 endpoints under Constants.lobbyBaseURL. A single
 * shared instance posts Protocol request structs with a fixed five-second deadline, except Ping,
 * which takes the caller's deadline. Results are either ignored or, for matchmaking, read from a
 * JSON reply and reduced to the opponent's id. Universes, player ids and status names are passed
 * as plain strings.
 */
using UnityEngine;
using Ralbevel;

public class LobbyClient {
  /// <summary>
  /// The private constructor makes this field the only instance.
  /// </summary>
  public static readonly LobbyClient instance = new LobbyClient();

  private const double requestDeadline = 5;
  private HttpClient httpClient = new HttpClient();

  private LobbyClient () {
  }

  public CoroutineTask Ping (string reason, Deadline deadline) {
    string url = HttpClient.BuildURL(Constants.lobbyBaseURL + "api/v1/ping?reason=", "reason", reason);
    return httpClient.PostJsonString(url, "{}", deadline).IgnoreBody();
  }

  public enum PlayerStatus {
    Idle,
    Matchmaking,
    InGame,
  }

  public CoroutineTask AnnouncePresence (string universe, string ourPlayerId, PlayerStatus status, double skillRating, string languageCode) {
    string requestUrl = Constants.lobbyBaseURL + "api/v1/announcePresence";
    // The enum member name is sent as the status text, so renaming Idle, Matchmaking or InGame
    // changes what the lobby receives.
    var request = new Protocol.AnnouncePresenceRequest {
      universe = universe,
      playerId = ourPlayerId,
      status = status.ToString(),
      skillRating = skillRating,
      languageCode = languageCode
    };
    return httpClient.PostJsonObject(requestUrl, request, new Deadline(requestDeadline)).IgnoreBody();
  }

  /// Returns the opponent's public ID as a string, or `null` if no match was found after a period of
  /// time.
  public CoroutineTask<string> FindSkillBasedMatch (string universe, string playerId, double maxSkillDifference, string[] blacklistedPlayerIds) {
    string requestUrl = Constants.lobbyBaseURL + "api/v1/findSkillBasedMatch";
    var request = new Protocol.FindSkillBasedMatchRequest {
      universe = universe,
      playerId = playerId,
      maxSkillDifference = maxSkillDifference,
      blacklistedPlayerIds = blacklistedPlayerIds,
    };
    return httpClient.PostJsonObject(requestUrl, request, new Deadline(requestDeadline)).AsJson<Protocol.FindSkillBasedMatchResponse>().Transform<string>(
      response => {
        // An empty playerId in the reply means no match and becomes null.
        if (response.playerId == string.Empty)
          response.playerId = null;
        return response.playerId;
      });
  }

  public CoroutineTask Leave (string universe, string playerId) {
    string requestUrl = Constants.lobbyBaseURL + "api/v1/leave";
    var request = new Protocol.LeaveRequest {
      universe = universe,
      playerId = playerId,
    };
    return httpClient.PostJsonObject(requestUrl, request, new Deadline(requestDeadline)).IgnoreBody();
  }

  /// <summary>
  /// Caller-side view of a player with a parsed status; Protocol has its own OnlinePlayer with a
  /// raw string status and a skill rating.
  /// </summary>
  public struct OnlinePlayer {
    public string id;
    public PlayerStatus status;
    public string languageCodeOrNull;
  }

  private static class Protocol {
    [System.Serializable]
    public struct AnnouncePresenceRequest {
      public string universe, playerId;
      public string status;
      public double skillRating;
      public string languageCode;
    }
    [System.Serializable] public struct FindSkillBasedMatchRequest {
      public string universe;
      public string playerId;
      public double maxSkillDifference;
      public string[] blacklistedPlayerIds;
    }
    [System.Serializable] public struct FindSkillBasedMatchResponse {
      public string playerId;
    }
    [System.Serializable] public struct GetOnlinePlayersByIdRequest {
      public string universe;
      public string[] playerIds;
    }
    [System.Serializable] public struct GetOnlinePlayersByIdResponse {
      /// <summary>
      /// Inside Protocol this name resolves to Protocol.OnlinePlayer, not the outer struct.
      /// </summary>
      public OnlinePlayer[] playersOnline;
    }
    [System.Serializable] public struct LeaveRequest {
      public string universe;
      public string playerId;
    }
    [System.Serializable] public struct OnlinePlayer {
      public string id;
      public string status;
      public double skillRating;
      public string languageCode;
    }

    /// <summary>
    /// Reverses the status names sent by AnnouncePresence; any other text throws.
    /// </summary>
    public static PlayerStatus PlayerStatusFromString (string str) {
      if (str == "InGame")
        return PlayerStatus.InGame;
      if (str == "Matchmaking")
        return PlayerStatus.Matchmaking;
      if (str == "Idle")
        return PlayerStatus.Idle;
      throw new System.Exception("Received unknown player status: " + str);
    }
  }
}
