/*
 * Fetches a bot opponent's settings from the backend as JSON and wraps them in an identity object
 * that match code queries during play. GetFromBackend is the only way to construct one. The
 * settings set the bot's word pacing and its rematch budget. Its rank comes from a local score
 * that starts near the player's own score and moves by one after each bot win or loss.
 */
using System;
using UnityEngine;


/* Custom bot name and rank service, if available
 */
public class MultiplayerBotIdentity {
    [Serializable]
    private struct BotSettings {
        [SerializeField] public ulong id;
        [SerializeField] public string name;
        [SerializeField] public float wordIntervalMin;
        [SerializeField] public float wordIntervalMax;
        [SerializeField] public float wordIntervalAvg;
        [SerializeField] public float wordIntervalStdDev;
        [SerializeField] public int maxRematches;
    }

    private readonly BotSettings botSettings;
    private NiceRandom rng = new NiceRandom();
    private int rematchesLeft;

    private int rankScore; // Used to update the rank of the bot.

    private MultiplayerBotIdentity(BotSettings botSettings) {
        this.botSettings = botSettings;
        this.rematchesLeft = botSettings.maxRematches;

        // Unity's integer Random.Range excludes the upper bound, so the offset is -4 to 3. A
        // player score of 2 with an offset of -4 gives -2, which is clamped to 0.
        int startingRankOffsetFromPlayer = UnityEngine.Random.Range(-4, 4);
        this.rankScore = Mathf.Max(0, Player.rankScore + startingRankOffsetFromPlayer);
    }

    public ulong id { get { return this.botSettings.id; } }

    public string name { get { return this.botSettings.name; } }

    public int rank { get { return RankManager.GetRankFromScore(rankScore); } }

    public static Ralbevel.CoroutineTask<MultiplayerBotIdentity> GetFromBackend(Ralbevel.Deadline deadline) {
        string url = Ralbevel.HttpClient.BuildURL(Constants.getBotURL,
            "verid"             , Player.verid,
            "did"               , Player.id
            );

        return new Ralbevel.HttpClient().Get(url, deadline)
            .AsJson<BotSettings>()
            .Transform((botSettings) => new MultiplayerBotIdentity(botSettings));
    }

    public bool WouldAcceptRematch() { return rematchesLeft > 0; }

    /// <summary>
    /// The count never goes below zero, so WouldAcceptRematch turns false once maxRematches
    /// rematches have been used.
    /// </summary>
    public void OnRematch() { if( rematchesLeft > 0 ) { rematchesLeft--; } }

    public float GetTimeToNextWord() {
        float sample = rng.GaussianFloat(botSettings.wordIntervalAvg, botSettings.wordIntervalStdDev);
        // A Gaussian sample outside the configured bounds is clamped; for example, 5.3 with a max
        // of 4 returns 4.
        return Mathf.Clamp(sample, botSettings.wordIntervalMin, botSettings.wordIntervalMax);
    }

    public void UpdateRankAfterBotVictory() {
        rankScore++;
        Debug.Log("Bot rank score incremented to " + rankScore);
    }

    /// <summary>
    /// Keeps the score at zero or above, matching the clamp in the constructor.
    /// </summary>
    public void UpdateRankAfterBotLoss() {
        if (rankScore > 0) {
            rankScore--;
            Debug.Log("Bot rank score decremented to " + rankScore);
        }
        else {
            Debug.Log("Bot rank score remains at " + rankScore);
        }
    }
}
