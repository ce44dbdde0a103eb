using UnityEngine;

// Shows a multiplayer rank: its picture and its name.
public class RankIcon : MonoBehaviour
{
    public SpriteRenderer rankSprite;
    public MenuText rankName;

    public void SetRank( int rank )
    {
        rankSprite.sprite = Resources.Load<Sprite>( "UI/Ranks/rank" + rank.ToString( "00" ) );
        if( rankName != null )
        {
            rankName.SetText( RankManager.GetRankName( rank ) );
        }
    }
}
