/*
 * Owns the player's display name: it stores the name in PlayerPrefs, validates it locally and
 * sends it to the backend. SetName records the name, marks it unsent and starts SyncToBackend;
 * Player's server sync calls SyncToBackendIfUnsynced and applies the server's name through
 * SetNameFromServer. The sync status and the last backend answer are kept in prefs, so an unsent
 * name is sent again after a restart.
 */
using System;
using UnityEngine;
using Ralbevel;

public class PlayerNameService
{
    public string name
    {
        get
        {
            return PlayerPrefs.GetString( PrefIds.PlayerName, string.Empty );
        }

        set
        {
            PlayerPrefs.SetString( PrefIds.PlayerName, value );
            PlayerPrefs.Save();
        }
    }

    private static class PrefIds
    {
        public static readonly string PlayerName = "PlayerName";
        public static readonly string PlayerNameSyncStatus = "PlayerNameSyncStatusPrefId";
        public static readonly string LastNameStatusFromBackend = "LastNameStatusFromSBackend";
        public static readonly string NameHasBeenSetExplicitly = "NameHasBeenSetExplicitly";
    }

    /// <summary>
    /// Only SetName sets this, so a name that came only from the server leaves it false.
    /// </summary>
    public bool nameHasBeenSetExplicitly
    {
        get
        {
            return PlayerPrefs.GetInt( PrefIds.NameHasBeenSetExplicitly, 0 ) != 0;
        }

        private set
        {
            PlayerPrefs.SetInt( PrefIds.NameHasBeenSetExplicitly, value ? 1 : 0 );
            PlayerPrefs.Save();
        }
    }

    public PlayerNameService()
    {
    }

    /// <summary>
    /// Checks run in order: a name longer than 18 characters is TooLong even when blank, a CR or LF
    /// makes it Invalid, and an empty or whitespace-only name is Invalid because IsBlank returns
    /// true when it finds no other character. A null name throws on Length.
    /// </summary>
    public Backend.NameStatus ValidateNameLocally( string name )
    {
        if( name.Length > 18 )
        {
            return Backend.NameStatus.TooLong;
        }

        if( name.Contains( "\n" ) || name.Contains( "\r" ) )
        {
            return Backend.NameStatus.Invalid;
        }

        if( IsBlank( name ) )
        {
            return Backend.NameStatus.Invalid;
        }

        return Backend.NameStatus.OK;
    }

    private bool IsBlank( string s )
    {
        for( int i = 0; i < s.Length; ++i )
        {
            if( !char.IsWhiteSpace( s[i] ) )
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Writes the name only when it differs but always marks it as saved, so a pending local name
    /// is replaced by the server's.
    /// </summary>
    public void SetNameFromServer( string nameFromServer )
    {
        if( nameFromServer != name )
        {
            name = nameFromServer;
        }

        syncStatus = SyncStatus.NameSavedInBackend;
    }

    public CoroutineTask<Backend.NameStatus> SetName( string newName )
    {
        nameHasBeenSetExplicitly = true;
        name = newName;
        syncStatus = SyncStatus.NameNotSentToBackend;

        return SyncToBackend();
    }

    /// <summary>
    /// Only the unsent state triggers a request; a name the backend rejected is not sent again
    /// here.
    /// </summary>
    public CoroutineTask SyncToBackendIfUnsynced()
    {
        if( syncStatus == SyncStatus.NameNotSentToBackend )
        {
            return SyncToBackend().IgnoreValue();
        }

        return CoroutineTask.Successful();
    }

    private enum SyncStatus
    {
        NameNotSentToBackend,
        NameRejectedByBackend,
        NameSavedInBackend
    }

    /// <summary>
    /// With no stored value a name counts as unsent, so a fresh install sends its name on the first
    /// sync.
    /// </summary>
    private static SyncStatus syncStatus
    {
        get
        {
            return PlayerPrefsUtil.GetEnum( PrefIds.PlayerNameSyncStatus, SyncStatus.NameNotSentToBackend );
        }

        set
        {
            PlayerPrefsUtil.SetEnum( PrefIds.PlayerNameSyncStatus, value );
            PlayerPrefs.Save();
        }
    }

    private static Backend.NameStatus lastResponseFromBackend
    {
        get
        {
            return PlayerPrefsUtil.GetEnum( PrefIds.LastNameStatusFromBackend, Backend.NameStatus.Invalid );
        }
        set
        {
            PlayerPrefsUtil.SetEnum( PrefIds.LastNameStatusFromBackend, value );
            PlayerPrefs.Save();
        }
    }


    /// <summary>
    /// Starts as an already finished task holding the stored last answer, so the first
    /// SyncToBackend has nothing to wait for.
    /// </summary>
    private CoroutineTask<Backend.NameStatus> previousSyncAttempt = CoroutineTask.FromResult( lastResponseFromBackend );

    private CoroutineTask<Backend.NameStatus> SyncToBackend()
    {
        // Requests are queued: a new one waits for the previous attempt unless that attempt
        // failed, in which case it starts at once.
        var lastSyncAttemptSucceeded = !previousSyncAttempt.hasFailed;
        CoroutineTask waitUntilPreviousSyncAttemptIsComplete = lastSyncAttemptSucceeded ? previousSyncAttempt.IgnoreValue() : CoroutineTask.Successful();

        previousSyncAttempt = waitUntilPreviousSyncAttemptIsComplete.TransformAsync(
            delegate
            {
                // Captures the name at send time so the result handler can tell whether the name
                // changed while the request was in flight.
                string sentName = name;
                return Backend.instance.SetName( sentName, new Ralbevel.Deadline( 7 ) )
                              .Transform( delegate( Backend.NameStatus result )
                              {
                                  lastResponseFromBackend = result; // debug aid
                                  if( sentName != name )
                                  {
                                      return result; // a newer name is on its way; its answer sets the status
                                  }
                                  if( result == Backend.NameStatus.OK )
                                  {
                                      syncStatus = SyncStatus.NameSavedInBackend;
                                  }
                                  else
                                  {
                                      syncStatus = SyncStatus.NameRejectedByBackend;
                                  }
                                  return result;
                              } );
            } );

        return previousSyncAttempt;
    }
}
