using UnityEngine;

public class EndPopupEvent : GameEvent
{
    GameEndPopup gep = null;
    readonly bool win;
    readonly string reason;
    MultiplayerMatchInfo matchInfo;
    readonly bool multiplayer = false;

    public EndPopupEvent(GameEndPopup gep, bool win, string reason)
    {
        this.gep = gep;
        this.win = win;
        this.reason = reason;
        this.multiplayer = false;
        this.unpauseWhenDone = false;
    }

    public EndPopupEvent(GameEndPopup gep, MultiplayerMatchInfo matchInfo)
    {
        this.gep = gep;
        this.matchInfo = matchInfo;
        this.multiplayer = true;
    }

    public override void Start()
    {
        base.Start();

        if (multiplayer)
        {
            Debug.Log("show mp popup");
            gep.ShowMPScores(matchInfo);
        }
        else
        {
            Debug.Log("show sp popup");
            if (win)
                gep.WinSinglePlayerMatch();
            else
                gep.LoseSinglePlayerMatch(reason);

            gep.MaybeShowNameScreen();
        }
    }

    public override bool IsDone()
    {
        return !gep.gameObject.activeSelf;
    }
}
