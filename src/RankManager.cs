/*
 * Maps rank scores to rank numbers and names, and keeps the rank sprite and name on the
 * multiplayer menu matching Player.rankLocal. Start subscribes to Player's rank events:
 * RankChanged reloads the sprite and name, and RankUpgraded sets a flag for the rank-up animation.
 */
using UnityEngine;

public class RankManager : MonoBehaviour
{
    public static bool showRankupAnimNextOpportunity = false;

    /// <summary>
    /// The entries are translation keys, and their count defines numRanks.
    /// </summary>
    public static readonly string[] rankNames = new string[]
    {
        "%rankname_1%" ,
        "%rankname_2%" ,
        "%rankname_3%" ,
        "%rankname_4%" ,
        "%rankname_5%" ,
        "%rankname_6%" ,
        "%rankname_7%" ,
        "%rankname_8%" ,
        "%rankname_9%" ,
        "%rankname_10%" ,
        "%rankname_11%" ,
        "%rankname_12%" ,
        "%rankname_13%" ,
        "%rankname_14%" ,
        "%rankname_15%" };

    public static readonly int numRanks = rankNames.Length;

    /// <summary>
    /// Rank 1 maps to index 0; values outside 1..numRanks are logged and return a placeholder key.
    /// </summary>
    public static string GetRankName( int rank )
    {
        int i = rank - 1; // rank numbers are 1-based.

        if( ( rank < 1 ) || ( i >= rankNames.Length ) )
        {
            Debug.LogError( "invalid rank: " + rank );
            return "%placeholder%";
        }

        return rankNames[i];
    }

    /// <summary>
    /// Every 3 points moves one rank up from the bottom: score 0 gives 15, scores 1 to 3 give 14, 4
    /// gives 13, and 40 or more give 1; negative scores stay at 15.
    /// </summary>
    public static int GetRankFromScore( int rankScore )
    {
        rankScore += 2;
        int pos = rankScore / 3;
        int ret = RankManager.numRanks - pos;

        return Mathf.Clamp( ret, 1, RankManager.numRanks ); // double check bounds
    }

    private UnityEngine.Object rankAsset;
    public Sprite rankSprite;
    public MPMenuRankHandler mpMenuRankHandler;

    void Start()
    {
        rankSprite = null; //will use to save sprite and refer to it from outside

        Player.RankChanged += UpdateRankSprite;
        Player.RankUpgraded += ShowRankNextTime;

        UpdateRankSprite();
    }
    

    public void ShowRankNextTime()
    {
        showRankupAnimNextOpportunity = true;
        Debug.Log( "Rank Up! Showing Rank Up Animation When Round End Popup Appears!" );
    }
    
    /// <summary>
    /// Uses rankLocal - 1 as the index, matching GetRankName's 1-based numbering; the menu sprite
    /// is only replaced when one was loaded.
    /// </summary>
    public void UpdateRankSprite()
    {
        Debug.Log( "Updating rank sprite now. Current rank is " + Player.rankLocal );

        LoadNextRankSprite();
        if( rankSprite != null )
        {
            mpMenuRankHandler.SetRankSprite( rankSprite );
        }
        mpMenuRankHandler.skillName.SetText( rankNames[Player.rankLocal - 1] );
    }

    void Update()
    {
    }

    /// <summary>
    /// Unloads the previous sprite before loading the next one, and pads the rank to two digits, so
    /// rank 7 loads "UI/Ranks/rank07" and rank 12 loads "UI/Ranks/rank12".
    /// </summary>
    public void LoadNextRankSprite()
    {
        if( rankAsset != null )
        {
            Resources.UnloadAsset( rankAsset );
            rankSprite = null;
        }

        string rankNumber = Player.rankLocal.ToString();
        if( rankNumber.Length == 1 )
        {
            rankNumber = "0" + rankNumber;
        }
        rankAsset = Resources.Load<Sprite>( "UI/Ranks/rank" + rankNumber );
        Sprite sprite = rankAsset as Sprite;

        if( sprite != null )
        {
            rankSprite = sprite;
            Debug.Log( "Loaded rank sprite #" + rankNumber );
        }
        else
        {
            Debug.Log( "WARNING: Couldn't load rank texture. Do inlcude path, but Don't include file extension '.png' " );
        }
    }
}
