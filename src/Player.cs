/*
 * Keeps the local player's profile in PlayerPrefs and keeps it in step with the backend. Most
 * properties read and write one prefs key each, save right away and fall back to a default when
 * the key is absent. StartSyncWithServer drives the server path: it creates the backend player if
 * needed, sends a pending name through nameService, requests status, and ProcessStatusResponse
 * copies name, score, rating, rank and public id into local state, resends social ids on a hash
 * mismatch and grants pending invite rewards. Setting rankScore derives rankLocal, which raises
 * the rank events; every gem write raises GemCountChanged.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Ralbevel;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Player : MonoBehaviour
{
    public delegate void ToggleEvent( bool toggle );
    public delegate void VoidEvent();

    /// <summary>
    /// Both are raised by the rankLocal setter: RankUpgraded first and only when the rank number
    /// drops, RankChanged on every write.
    /// </summary>
    public static event VoidEvent RankChanged;
    public static event VoidEvent RankUpgraded;

    /// <summary>
    /// Runs before any static member is used, so languageCode is empty rather than null until a
    /// language is loaded or set, and name always has a service to read from.
    /// </summary>
    static Player()
    {
        languageCode = string.Empty;
        nameService = new PlayerNameService();
    }

    public static PlayerNameService nameService { get; private set; }

    public static string name
    {
        get { return nameService.name; }
    }

    /// <summary>
    /// Persisted flag that lets StartSyncWithServer skip CreatePlayer; it is set true after the
    /// create step and reset to false by the deviceToken setter when a sync is pending.
    /// </summary>
    private static bool playerCreatedInBackend
    {
        get
        {
            return PlayerPrefs.GetInt( PlayerCreatedInBackend, 0 ) == 1;
        }

        set
        {
            PlayerPrefs.SetInt( PlayerCreatedInBackend, value ? 1 : 0 );
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Guards MaybeGiveFirstRunGems so the starter gems are handed out once per prefs store.
    /// </summary>
    private static bool firstRunGemsGiven
    {
        get
        {
            return PlayerPrefs.GetInt( FirstRunGemsGiven, 0 ) == 1;
        }

        set
        {
            PlayerPrefs.SetInt( FirstRunGemsGiven, value ? 1 : 0 );
            PlayerPrefs.Save();
        }
    }

    private static readonly string FacebookId = "FacebookId";
    private static readonly string DeviceToken = "DeviceToken";

    private static readonly string MPScore = "MPScore";
    private static readonly string MMRating = "MMRating";
    private static readonly string DevId = "DevId";

    private static readonly string LangCode = "Language";

    private static SyncedPlayerPref _facebookId = new SyncedPlayerPref( FacebookId );
    private static readonly string AudioEnabled = "Audio";
    private static readonly string MusicEnabled = "Music";
    private static readonly string GemCountPrefix = "GemCount_";
    private static readonly string WordCountPrefix = "WordCount_";
    private static readonly string LevelLostCount = "LevelLostCount";
    /// <summary>
    /// Starts at 0 and is set from a status response; StatusReceived treats any non-zero value as a
    /// received status.
    /// </summary>
    public static ulong publicId = 0;
    private static readonly string PlayerCreatedInBackend = "PlayerCreatedInBackend";
    private static readonly string FirstRunGemsGiven = "FirstRunDone";

    private static SyncedPlayerPref _deviceToken = new SyncedPlayerPref( DeviceToken );

    public static readonly string InviteRewardsGivenPrefId = "InviteRewardCount";
    public static readonly int inviteRewardMaxCount = 2;
    /// <summary>
    /// -1 marks that the prefs value has not been read yet.
    /// </summary>
    private static int _rewardsGiven = -1;

    /// <summary>
    /// Sends both social ids and, on completion, marks each synced pref with the value current at
    /// that moment; a failure only logs a warning and marks nothing.
    /// </summary>
    private static void SendSocialIds()
    {
        Backend.instance
            .SetSocialId( facebookId, deviceToken )
            .WhenComplete(
                delegate
                {
                    _facebookId.MarkSynced( facebookId );
                    _deviceToken.MarkSynced( deviceToken );
                },
                delegate( Exception exception )
                {
                    Debug.LogWarning( "Failed to set social IDs: " + exception );
                } );
    }

    private static bool fbIdSet
    {
        get { return PlayerPrefs.HasKey( FacebookId ); }
    }

    private static bool tokenSet
    {
        get { return PlayerPrefs.HasKey( DeviceToken ); }
    }

    public static string facebookId
    {
        get { return _facebookId.GetString( string.Empty ); }

        // Starts a server sync only when _facebookId.needsSync is true after the write.
        set
        {
            _facebookId.SetString( value );
            if( _facebookId.needsSync )
            {
                StartSyncWithServer();
            }
        }
    }

    public static string deviceToken
    {
        get { return _deviceToken.GetString( string.Empty ); }

        set
        {
            _deviceToken.SetString( value );
            if( _deviceToken.needsSync )
            {
                // This will cause a new player to be created in backend, thereby
                // basically handling the case where a player restarts with a
                // wiped cache.
                playerCreatedInBackend = false;

                StartSyncWithServer();
            }
        }
    }

    public static string languageCode { get; private set; }

    /// <summary>
    /// Concatenates Constants.versionPrefix with languageCode, so before a language is loaded it
    /// equals the prefix alone.
    /// </summary>
    public static string verid
    {
        get { return Constants.versionPrefix + languageCode; }
    }

    public static int mpScore
    {
        get { return ( PlayerPrefs.HasKey( MPScore ) ) ? PlayerPrefs.GetInt( MPScore ) : 0; }
        set
        {
            PlayerPrefs.SetInt( MPScore, value );
            PlayerPrefs.Save();
        }
    }

    public static int rating
    {
        // A player with no stored rating starts at 1500; mpScore above starts at 0.
        get { return ( PlayerPrefs.HasKey( MMRating ) ) ? PlayerPrefs.GetInt( MMRating ) : 1500; }
        set
        {
            PlayerPrefs.SetInt( MMRating, value );
            PlayerPrefs.Save();
        }
    }

    // Local variable is -1 by default.
    // Whenever this gets assigned again to a different value from the prefs,
    // it will cache it. Use this to keep track of how many rewards were given.
    private static int rewardsGiven
    {
        get
        {
            if (_rewardsGiven == -1)
            {
                _rewardsGiven = PlayerPrefs.GetInt(InviteRewardsGivenPrefId, 0);
            }
            return _rewardsGiven;
        }
        set
        {
            // Writes prefs and the cache together so later reads need no prefs lookup.
            PlayerPrefs.SetInt(InviteRewardsGivenPrefId, value);
            _rewardsGiven = value;
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Treats the server values for name, scores, rank and public id as authoritative; setting
    /// rankScore here can raise the rank events.
    /// </summary>
    private static void ProcessStatusResponse( Backend.StatusResponse response )
    {
        nameService.SetNameFromServer( response.name );
        mpScore = response.mpScore;
        rating = response.rating;

        rankScore = response.rank;
        
        publicId = response.publicId;

        // Missing ids become the literal "empty", so with no Facebook id and token "abc" the MD5
        // input is "emptyabc"; a mismatch with response.socialHash makes SendSocialIds resend
        // both.
        string id = string.IsNullOrEmpty( facebookId ) ? "empty" : facebookId;
        string token = string.IsNullOrEmpty( deviceToken ) ? "empty" : deviceToken;
        string socialHash = Md5.Encode( id + token );

        if( socialHash != response.socialHash )
        {
            // We should send auth tokens to server if available.
            SendSocialIds();
        }

        // Grants each reward the server counts but this device has not given, capped at
        // inviteRewardMaxCount; TryGiveInviteReward increments rewardsGiven itself. With
        // rewardsGiven 0 and inviteRewards 5 it runs twice (Yellow, then Purple); with
        // rewardsGiven 2 it does nothing.
        for( int i = rewardsGiven; i < response.inviteRewards && i < inviteRewardMaxCount; ++i )
        {
            TryGiveInviteReward();
        }
    }

    /// <summary>
    /// Handler for Backend.humanMatchReported, subscribed in DoLateLoading; the opponent values are
    /// not used.
    /// </summary>
    private static void ProcessNewRating( int newRating, int opponentRating,
                                          int ratingChange, int opponentChange,
                                          int playerRank, int opponentRank )
    {
        rating = newRating + ratingChange; // the backend reports the rating before the match and its change apart

        rankScore = playerRank;
    }

    /// <summary>
    /// Handler for Backend.botMatchReported; a bot match changes only the rank score, not the
    /// rating.
    /// </summary>
    private static void AfterBotMatch( Backend.ReportBotGameResponse response )
    {
        rankScore = response.playerRankScore;
    }

    /// <summary>
    /// Computed once and cached in prefs as the MD5 of a raw id; later reads return the stored
    /// value without consulting the device again.
    /// </summary>
    public static string id
    {
        get
        {
            // Check for nil or broken identifiers and supply a random one
            if( !PlayerPrefs.HasKey( DevId ) )
            {
                string rawId;
                // An unsupported device identifier, or the one fixed value the code logs as
                // broken, is replaced by random bytes.
                if( SystemInfo.deviceUniqueIdentifier == "n/a" )
                {
                    Debug.LogError( "SystemInfo.deviceUniqueIdentifier unsupported! Generating a random one." );
                    rawId = GenerateRandomRawIdentifier();
                }
                else if( SystemInfo.deviceUniqueIdentifier == "cd9e459ea708a948d5c2f5a6ca8838cf" )
                {
                    Debug.LogError( "SystemInfo.deviceUniqueIdentifier broken! Generating a random one." );
                    rawId = GenerateRandomRawIdentifier();
                }
                else
                {
                    rawId = SystemInfo.deviceUniqueIdentifier;
                }
                PlayerPrefs.SetString( DevId, Md5.Encode( rawId ) );
            }
            return PlayerPrefs.GetString( DevId );
        }
    }

    /// <summary>
    /// Writes 1024 cryptographic random bytes as decimal numbers with no separators, e.g. bytes 7
    /// and 200 give "7200"; the caller hashes the result.
    /// </summary>
    private static string GenerateRandomRawIdentifier()
    {
        byte[] randomBytes = new byte[1024];
        RandomNumberGenerator rng = new RNGCryptoServiceProvider();
        rng.GetBytes( randomBytes );
        StringBuilder builder = new System.Text.StringBuilder();
        for( int i = 0; i < randomBytes.Length; i++ )
        {
            builder.Append( randomBytes[i] );
        }
        return builder.ToString();
    }

    /// <summary>
    /// The audio, music and ad-watch flags default to true when never stored and are kept as 1 or
    /// 0.
    /// </summary>
    public static bool audioEnabled
    {
        get
        {
            if( PlayerPrefs.HasKey( AudioEnabled ) )
            {
                return PlayerPrefs.GetInt( AudioEnabled ) != 0;
            }
            return true;
        }
        set
        {
            PlayerPrefs.SetInt( AudioEnabled, ( value ? 1 : 0 ) );
            PlayerPrefs.Save();
        }
    }

    public static bool musicEnabled
    {
        get
        {
            if( PlayerPrefs.HasKey( MusicEnabled ) )
            {
                return PlayerPrefs.GetInt( MusicEnabled ) != 0;
            }
            return true;
        }
        // Saves before raising MusicToggled, so listeners that read musicEnabled see the new
        // value.
        set
        {
            PlayerPrefs.SetInt( MusicEnabled, ( value ? 1 : 0 ) );
            PlayerPrefs.Save();
            if( MusicToggled != null )
            {
                MusicToggled( value );
            }
        }
    }

    public static VoidEvent GemCountChanged;
    public static ToggleEvent MusicToggled;

    /// <summary>
    /// An empty result means no saved language, which Preloader uses to decide whether to show the
    /// language selector.
    /// </summary>
    public static void LoadLanguageCodeFromSettings()
    {
        languageCode = PlayerPrefs.HasKey( LangCode ) ? PlayerPrefs.GetString( LangCode ) : string.Empty;
    }

    public static void SetLanguageCodeFromLoadingPhase( string newLanguageCode )
    {
        languageCode = newLanguageCode;
        SetLanguageCodeForNextRestart( newLanguageCode );
    }

    /// <summary>
    /// Only writes prefs; languageCode keeps its current value until LoadLanguageCodeFromSettings
    /// runs again.
    /// </summary>
    public static void SetLanguageCodeForNextRestart( string newLanguageCode )
    {
        PlayerPrefs.SetString( LangCode, newLanguageCode );
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A gem type that was never stored counts as 0.
    /// </summary>
    public static int GetGemCount( Gem.Type gem )
    {
        return PlayerPrefs.GetInt( GetGemVariable( gem ) );
    }

    /// <summary>
    /// Every count write saves and raises GemCountChanged, including writes from AddGem, RemoveGem,
    /// invite rewards and first-run gems.
    /// </summary>
    public static void SetGemCount( Gem.Type gem, int newCount )
    {
        PlayerPrefs.SetInt( GetGemVariable( gem ), newCount );
        PlayerPrefs.Save();
        if( GemCountChanged != null )
        {
            GemCountChanged();
        }
    }

    public static void AddGem( Gem.Type gem, int count = 1 )
    {
        SetGemCount( gem, GetGemCount( gem ) + count );
    }

    /// <summary>
    /// Never lets a count go below 0: with none left it only logs a warning and raises no event.
    /// </summary>
    public static void RemoveGem( Gem.Type gem )
    {
        var variable = GetGemVariable( gem );
        var count = GetGemCount( gem );
        if( count > 0 )
        {
            SetGemCount( gem, count - 1 );
        }
        else
        {
            Debug.LogWarning( "Trying to use gem without having any! gemVar: " + variable );
        }
    }

    /// <summary>
    /// The first reward is a yellow gem and the second a purple one; once rewardsGiven reaches
    /// inviteRewardMaxCount (2), calls do nothing.
    /// </summary>
    public static void TryGiveInviteReward()
    {
        if (rewardsGiven < inviteRewardMaxCount)
        {
            if( rewardsGiven == 0 )
            {
                Debug.Log( "*** Invite reward!: Yellow Gem" );
                AddGem( Gem.Type.Yellow, 1 );
            }
            else
            {
                Debug.Log( "*** Invite reward!: Purple Gem" );
                AddGem( Gem.Type.Purple, 1 );
            }
            rewardsGiven++;
        }
    }

    /// <summary>
    /// Maps a gem type to its prefs key, e.g. Blue to "GemCount_blue"; any other enum value throws.
    /// </summary>
    private static string GetGemVariable( Gem.Type gem )
    {
        switch( gem )
        {
            case Gem.Type.Blue:
                return GemCountPrefix + "blue";
            case Gem.Type.Green:
                return GemCountPrefix + "green";
            case Gem.Type.Pink:
                return GemCountPrefix + "pink";
            case Gem.Type.Purple:
                return GemCountPrefix + "purple";
            case Gem.Type.Yellow:
                return GemCountPrefix + "yellow";
            default:
                throw new Exception( "Unknown gem: " + gem );
        }
    }

    public static bool StatusReceived()
    {
        return publicId != 0;
    }

    public static bool PlayerHasChosenAName()
    {
        return nameService.nameHasBeenSetExplicitly;
    }

    /// <summary>
    /// Consecutive losses: LevelLost adds one and ResetLostLevelCounter sets the count back to 0.
    /// </summary>
    public static int levelsLostInRow
    {
        get { return PlayerPrefs.GetInt( LevelLostCount, 0 ); }
    }

    public static void LevelLost()
    {
        PlayerPrefs.SetInt( LevelLostCount, levelsLostInRow + 1 );
        PlayerPrefs.Save();
    }

    public static void ResetLostLevelCounter()
    {
        PlayerPrefs.SetInt( LevelLostCount, 0 );
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Per-length counters keyed like "WordCount_5" for five-letter words, starting at 0.
    /// </summary>
    public static int GetWordCount( int wordLen )
    {
        return PlayerPrefs.GetInt( WordCountPrefix + wordLen, 0 );
    }

    public static void AddToWordCount( int wordLen )
    {
        PlayerPrefs.SetInt( WordCountPrefix + wordLen, GetWordCount( wordLen ) + 1 );
    }

    /// <summary>
    /// Gives first-run gems and subscribes the rating and rank handlers, so later match reports
    /// from Backend update local state.
    /// </summary>
    public static void DoLateLoading()
    {
        Debug.Log( "Player.DoLateLoading" );
        MaybeGiveFirstRunGems();
        Backend.instance.humanMatchReported += ProcessNewRating;
        Backend.instance.botMatchReported += AfterBotMatch;
    }

    /// <summary>
    /// Returns one task for the whole chain: create the backend player unless the flag says it
    /// exists, set the flag, sync a pending name, then request status and apply it. Each step logs
    /// its own context before rethrowing, and the name and status steps are attached with
    /// AfterSuccessOrFailureAsync rather than AndThen.
    /// </summary>
    public static CoroutineTask StartSyncWithServer()
    {
        CoroutineTask createPlayer = playerCreatedInBackend ?
                                    CoroutineTask.Successful() :
                                    Backend.instance.CreatePlayer().IgnoreValue();

        return createPlayer

            .LogAndRethrowException( "creating player in backend" )

            .AndThen(
                delegate { playerCreatedInBackend = true; } )

            .AfterSuccessOrFailureAsync(
                delegate
                {
                    return nameService.SyncToBackendIfUnsynced()

                        .LogAndRethrowException( "saving name in backend" )

                        .AfterSuccessOrFailureAsync(
                            delegate
                            {
                                return Backend.instance.RequestStatus()

                                    .LogAndRethrowException( "requesting status from backend" )

                                    .AndThen(
                                        delegate( Backend.StatusResponse response )
                                        {
                                            ProcessStatusResponse( response );
                                        } );
                            } );
                } );
    }

    /// <summary>
    /// The flag is set before any gem is added, so a later call skips even if the loop stops
    /// partway. Each gem type at 0 receives 2; a type that already has gems is logged and left
    /// unchanged.
    /// </summary>
    private static void MaybeGiveFirstRunGems()
    {
        if( !firstRunGemsGiven )
        {
            firstRunGemsGiven = true;
            foreach( var each in EnumUtils.GetValues<Gem.Type>() )
            {
                if( GetGemCount( each ) != 0 )
                {
                    Debug.LogError( "First run gems marked as not given, but player already has some gems of type " + each );
                }
                else
                {
                    AddGem( each, 2 );
                }
            }
            Debug.Log( "Gave 1st run gems" );
        }
    }

    private static readonly string AdWatchAllowed = "AdWatchAllowed";
    public static bool adWatchAllowed
    {
        get
        {
            if( PlayerPrefs.HasKey( AdWatchAllowed ) )
            {
                return PlayerPrefs.GetInt( AdWatchAllowed ) != 0;
            }
            return true;
        }
        set
        {
            PlayerPrefs.SetInt( AdWatchAllowed, ( value ? 1 : 0 ) );
            PlayerPrefs.Save();
        }
    }

    private static readonly string RankLocalPrefId = "RankNumber";
    private static readonly string RankScorePrefId = "RankScore";
    /// <summary>
    /// The score is saved before rankLocal is derived, so rank event handlers see the new score;
    /// e.g. a score of 4 gives rank 13.
    /// </summary>
    public static int rankScore
    {
        get
        {
            return PlayerPrefs.GetInt( RankScorePrefId, 0 );
        }
        set
        {
            PlayerPrefs.SetInt( RankScorePrefId, value );
            PlayerPrefs.Save();
            rankLocal = RankManager.GetRankFromScore( value );
            Debug.Log( "rankscore " + rankScore + " number " + rankLocal );
        }
    }

    /// <summary>
    /// Lower numbers are better ranks, and an unset value reads as numRanks, the lowest. Writes
    /// clamp to 1..numRanks, so with 15 rank names 0 becomes 1 and 20 becomes 15.
    /// </summary>
    public static int rankLocal
    {
        get
        {
            return PlayerPrefs.HasKey( RankLocalPrefId ) ? PlayerPrefs.GetInt( RankLocalPrefId ) : RankManager.numRanks;
        }
        set
        {
            int oldRank = rankLocal;
            int newRank = Mathf.Clamp( value, 1, RankManager.numRanks );

            PlayerPrefs.SetInt( RankLocalPrefId, newRank );
            PlayerPrefs.Save();
            // Compares with the stored old rank, so RankUpgraded fires only when the rank number
            // gets smaller, and always before RankChanged.
            if( RankUpgraded != null && newRank < oldRank )
            {
                RankUpgraded();
            }
            if( RankChanged != null )
            {
                RankChanged();
            }
        }
    }
    
    /// <summary>
    /// True once Level.unlockedLevel reaches 10.
    /// </summary>
    public static bool greenGemUnlocked 
    {
        get
        {
            int currentlyUnlockedLevel = Level.unlockedLevel;
            if( currentlyUnlockedLevel >= 10 )
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
