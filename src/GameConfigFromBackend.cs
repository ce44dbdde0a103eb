/*
 * Fetches the game configuration from the backend, parses it with JsonUtility into ConfigRoot and
 * publishes it in the static current field. Each successful download is written to a per-language
 * file under the persistent data path. That file is read back when the request or parsing fails,
 * and if both fail, current becomes a default ConfigRoot. The language code only picks the cache
 * file; it is not sent with the request.
 */
using System;
using System.IO;
using System.Text;
using Ralbevel;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class GameConfigFromBackend
{
  [Serializable]
  public struct LevelPreprocessorOptions
  {
    [SerializeField] public bool enabled;
    [SerializeField] public string lettersToTryToFill;
    [SerializeField] public string startLeftToRight;
    [SerializeField] public string lettersInWord;
    [SerializeField] public string directionChangesInWord;
    [SerializeField] public string wordWeight;
  }

  [Serializable]
  public struct AdSettings
  {
    [SerializeField] public bool adsEnabled;
    [SerializeField] public int  firstAdLevel;
    [SerializeField] public int  levelWinsBetweenAds;
    [SerializeField] public int  levelLossesBetweenAds;
  }

  [Serializable]
  public struct ConfigRoot
  {
    [SerializeField] public LevelPreprocessorOptions levelPreprocessor;
    [SerializeField] public AdSettings               adSettings;
    [SerializeField] public string[]                 levels;
  }

  /// <summary>
  /// Shared state, replaced whole when LoadAsync finishes; until then it holds default values, e.g.
  /// levels is null.
  /// </summary>
  public static ConfigRoot current = new ConfigRoot();

  static string SavedConfigPath(string languageCode) => Application.persistentDataPath + "/downloaded_game_config_" + languageCode + ".json";

  public static CoroutineTask LoadAsync(string languageCode) =>
  Backend.instance.httpClient
    .Get(Constants.gameConfigURL + "&verid=" + Player.verid, new Deadline(7))
    .AsString()
    .Transform(
      response =>
      {
        // Parsing runs before saving, so a body JsonUtility rejects is never written over the last
        // good cache file; a failed write is only logged and the parsed config is still returned.
        var result = JsonUtility.FromJson<ConfigRoot>(response); 
        Debug.Log("Loaded game config from backend");
        
        try
        {
          SaveDownloadedConfig(languageCode, json: response);
        }
        catch (Exception exception)
        {
          Debug.LogException(exception);
        }
        
        return result;
      }
    )
    .LogAndRethrowException("loading config from server")
    .Catch(_ => LoadPreviouslyDownloadedConfig(languageCode))
    .LogAndRethrowException("loading previously downloaded config")
    .Catch(_ => default)
    .AndThen(c => 
    { 
      current = c;
    });

  static void SaveDownloadedConfig(string languageCode, string json)
  {
    string filePath = SavedConfigPath(languageCode);
    File.WriteAllText(filePath, json, Encoding.UTF8);
  }
  
  static ConfigRoot LoadPreviouslyDownloadedConfig(string languageCode)
  {
    string filePath = SavedConfigPath(languageCode);
    var json = File.ReadAllText(filePath, Encoding.UTF8);
    return JsonUtility.FromJson<ConfigRoot>(json);
  }

}
