/*
 * Runs the app's one-time startup loading as a single shared task. The first call builds that
 * task: some synchronous setup first, then parallel tasks for Firebase readiness, backend config,
 * player sync with score loading, and the word list. The last two of these wait for the config.
 * The combined task finishes when all of them are done, and it triggers analytics startup whether
 * it succeeded or not.
 */
using UnityEngine;
using UnityEngine.UI;
using Ralbevel;
using System.Collections.Generic;

public class Loader : MonoBehaviour
{
    static Ralbevel.CoroutineTask loadingTask = null;

    /// <summary>
    /// Later calls return the same task, so loading starts at most once per run.
    /// </summary>
    public static Ralbevel.CoroutineTask StartOrGetLoadingTask() {
        Debug.Log( "Loader.StartLoad" );
        if ( loadingTask == null ) {
			loadingTask = Ralbevel.CoroutineTask.FromFactory( StartLoadingTask );
		}
		return loadingTask;
    }
    
    static Ralbevel.CoroutineTask StartLoadingTask() {
		var profiler = new SimpleProfiler();

		Application.targetFrameRate = 60;

		MaybeSetRandomName();

		FirebaseReceiver.EnsureInitialized();

		profiler.LogTimeNow( "FirebaseReceiver initialization started" );

		LetterGenerator.LoadLetters();
		profiler.LogTimeNow( "Letters loaded" );

		profiler.LogTimeNow( "Start async loading tasks" );

		// The Firebase wait below is capped at 5 seconds, and its errors are logged and swallowed,
		// so a slow or failed Firebase start does not fail the combined task.
		var tasks = new List<Ralbevel.CoroutineTask>();

		// Wait for as long as we can for FirebaseReceiver to be ready
		tasks.Add( profiler.LogTimeWhenCompleted( "FirebaseReceiver initialization completed",
            Ralbevel.CoroutineTask.WithDeadline( FirebaseReceiver.instance, new Ralbevel.Deadline( 5 ) ).IgnoreValue().Catch( e =>  Debug.LogException( e ) ) ) );

		var loadConfig = LoadConfigAsync();
		tasks.Add( profiler.LogTimeWhenCompleted( "Loaded config", loadConfig ) );


		tasks.Add( profiler.LogTimeWhenCompleted( "Synced player, loaded scores", StartPlayerSyncAndLoadScores( loadConfig ) ) );

		tasks.Add( profiler.LogTimeWhenCompleted( "Loaded word list", LoadWordlistAsync( loadConfig ) ) );

		profiler.LogTimeNow( "Async tasks started" );

		// Report total time and, in case of failure, warnings once loading is done.
		var allDone = Ralbevel.CoroutineTask.AwaitAll( tasks.ToArray() );
		profiler.LogTimeWhenCompleted( "Async loading completed", allDone );

		allDone.AfterSuccessOrFailure( Analytics.instance.AppStartup );

		return allDone;
	}

	static Ralbevel.CoroutineTask LoadConfigAsync() {
		return GameConfigFromBackend.LoadAsync( Player.languageCode )
            .AndThen( () => {
            // Level.Init must run before SetLastLevelAsCurrent, which needs the level list and the
            // tutorial count to check the stored index.
            Level.Init( LevelLoader.LoadFromCurrentConfig() );
            Level.SetLastLevelAsCurrent();

            AdManager.instance.Init( GameConfigFromBackend.current.adSettings );
        } );
    }

    static Ralbevel.CoroutineTask StartPlayerSyncAndLoadScores( Ralbevel.CoroutineTask loadConfig ) {
        // A failure while deleting old level data is only logged, so the player sync still starts.
        try {
            LevelLoader.DeleteLegacyLevelData();
        } catch ( System.Exception exception ) {
            Debug.LogException( exception );
        }
        var loadPlayerData = Player.StartSyncWithServer();

        // We have to load here so that we don't have to wait for all scores to be
        // synced.
        return Ralbevel.CoroutineTask.AwaitAll( loadConfig, loadPlayerData ).AfterSuccessOrFailure(
            () => PlayerScoreStorage.instance.InitAfterLevelsHaveBeenLoadedAndPlayerCreated() );
    }

    static Ralbevel.CoroutineTask LoadWordlistAsync( Ralbevel.CoroutineTask loadConfig ) {
        // The word list needs the preprocessor option from config, so it loads only after the
        // config task.
        return loadConfig.AndThenAsync(
			() => {
				bool enablePreprocessor = LevelPreprocessor.Options.FromCurrentConfig().enabled;
				return CharacterSuggester.instance.LoadWordlist(Player.languageCode, enablePreprocessor);
            });
    }
    

    private static void MaybeSetRandomName()
    {
    }

    static string GenerateRandomName()
    {
        // The upper bound of an integer Range is excluded, so the number ranges from 10000 to
        // 99999.
        return "tester" + UnityEngine.Random.Range(10000, 100000);
    }
}
