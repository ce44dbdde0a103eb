/*
 * Splash screen hints from the backend, one a line. A download keeps them in a file per language
 * under persistentDataPath, so the next start shows them; a failed download keeps the old ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ralbevel;
using UnityEngine;

public class SplashScreenHintDatabase
{
    public static readonly SplashScreenHintDatabase instance = new SplashScreenHintDatabase();

    public void MaybeDownloadNewHintsFromServerAsync(string languageCode)
    {
        if (string.IsNullOrEmpty(languageCode)) {
            return;
        }
        string url = HttpClient.BuildURL(Constants.hintsURL, "lang", languageCode);
        new HttpClient()
            .Get(url, new Deadline(10d))
            .AsString()
            .AndThen(text => {
                string[] hints = ParseHints(text);
                if (hints.Length > 0) {
                    File.WriteAllText(GetFilePath(languageCode), string.Join("\n", hints), Encoding.UTF8);
                }
            })
            .LogException("downloading splash screen hints");
    }

    // The hints kept for the language, or none if none were downloaded.
    public string[] GetHints(string languageCode)
    {
        string path = GetFilePath(languageCode);
        try {
            if (File.Exists(path)) {
                return ParseHints(File.ReadAllText(path, Encoding.UTF8));
            }
        } catch (Exception e) {
            Debug.LogException(e);
        }
        return new string[0];
    }

    private static string[] ParseHints(string text)
    {
        return text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
    }

    private static string GetFilePath(string languageCode)
    {
        return Application.persistentDataPath + Path.DirectorySeparatorChar + "SplashScreenHints_" + languageCode + ".txt";
    }
}
