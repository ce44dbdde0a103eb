using System;
using UnityEngine;


/* Code for making sure that the client notices if the connection to the server
is lost during a bot match, which is less of a problem during real online matches
because both the client and the opponent are actively sending data to the server
and thus will see an error in a timely manner.
*/
public class MultiplayerBotSimulatedConnection {
    private const float pingInterval = 5f;
    private const float pingDeadline = 5f;
    private const int allowedConsecutiveFailedPings = 1;

    private int consecutiveFailedPings;
    private double nextPingTime;

    public MultiplayerBotSimulatedConnection() {
    }

    public bool connectionLost { get; private set; }

    public void Update() {
        if (connectionLost) { return; }

        double now = Ralbevel.TimeUtils.GetCurrentUnixTimestampSeconds();
        if (now > nextPingTime) {
            SendPing();
            nextPingTime = now + pingInterval;
        }
    }

    private void SendPing() {
        // Don't use a DedupingLobbyClient for this because it will mark
        // the connection as having failed and we'll never make another
        // request to determine whether it has been restored.
        LobbyClient.instance.Ping("pfbot", new Ralbevel.Deadline(pingDeadline)).WhenComplete(
            onSuccess: PingSucceeded,
            onFailure: PingFailed
        );
    }

    private void PingSucceeded() {
        consecutiveFailedPings = 0;
    }

    private void PingFailed(Exception e) {
        Debug.Log("Bot connection ping failed: " + e);
        consecutiveFailedPings++;
        if( consecutiveFailedPings > allowedConsecutiveFailedPings ) {
            Debug.Log("Simulated bot connection lost");
            connectionLost = true;
        }
    }
}
