/*
 * Shows the end-of-match popup. In multiplayer it shows the scores from the match info. In single
 * player it shows a win or a loss with a reason, then calls MaybeShowNameScreen. The event counts
 * as done once the popup object has been deactivated.
 */
using UnityEngine;

public class EndPopupEvent : GameEvent
{
    GameEndPopup gameEndPopup = null;
    readonly bool win;
    readonly string reason;
    MultiplayerMatchInfo matchInfo;
    readonly bool multiplayer = false;

    public EndPopupEvent(GameEndPopup gameEndPopup, bool win, string reason)
    {
        this.gameEndPopup = gameEndPopup;
        this.win = win;
        this.reason = reason;
        this.multiplayer = false;
        // Play stays paused and disabled after a single-player end popup closes. The multiplayer
        // constructor keeps the base default, which unpauses on End.
        this.unpauseWhenDone = false;
    }

    public EndPopupEvent(GameEndPopup gameEndPopup, MultiplayerMatchInfo matchInfo)
    {
        this.gameEndPopup = gameEndPopup;
        this.matchInfo = matchInfo;
        this.multiplayer = true;
    }

    public override void Start()
    {
        base.Start();

        if (multiplayer)
        {
            Debug.Log("show mp popup");
            gameEndPopup.ShowMPScores(matchInfo);
        }
        else
        {
            Debug.Log("show sp popup");
            if (win)
                gameEndPopup.WinSinglePlayerMatch();
            else
                gameEndPopup.LoseSinglePlayerMatch(reason);

            gameEndPopup.MaybeShowNameScreen();
        }
    }

    public override bool IsDone()
    {
        return !gameEndPopup.gameObject.activeSelf;
    }
}
