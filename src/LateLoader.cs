/*
 * Waits for the main loading task, whether it succeeds or fails, then in a scheduled sync call
 * creates the stats, achievement and daily task singletons, runs Player's late loading, optionally
 * completes every level, and destroys its own GameObject.
 */
using Ralbevel;
using UnityEngine;
using Object = UnityEngine.Object;

public class LateLoader : MonoBehaviour
{
  void Start()
  {
    
    Loader.StartOrGetLoadingTask()
    .LogAndRethrowException("loading game")
    .WhenSucceededOrFailed
    (
      () => 
      {
        CoroutineTask.ScheduleSyncFunction
        (
          () =>
        {
          PlayerStatsFacade.EnsureInstanceCreated();
          Player.DoLateLoading();
          EternalAchievementTracker.EnsureInstanceCreated();
          DailyTaskTracker.EnsureInstanceCreated();

          if(Constants.unlockAllLevels)
            Level.CompleteAllLevels();

          Object.Destroy(gameObject);
        }
        );
      }
    );
  }
}
