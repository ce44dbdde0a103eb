// The host's commands. Each runs on the main thread between frames: a command that needs frames
// to pass yields once a frame. Its answer ends with "> ok" or "> error: ...".
//   wait S                  let S seconds pass
//   show                    print the screen: the views, the texts, what takes a tap, the gems, the
//                           board, the hearts, and the sounds, ads and Android calls since the last look
//   tap NAME                press and release the active object NAME
//   touch X Y [X Y ...]     one finger down at the first world point, moved through the rest, up
//   drag NAME X Y [X Y ...] press NAME, move the finger from it through the points, release
//   type TEXT               the on-screen keyboard takes TEXT and closes
//   key escape              the back key
//   quit
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static class Commands
{
    private static readonly string[] mouseMessages = { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" };

    public static bool exitRequested { get; private set; }

    public static IEnumerator Run(string line)
    {
        IEnumerator steps;
        try
        {
            steps = Start(line.Trim());
        }
        catch (Exception e)
        {
            steps = null;
            Console.Out.WriteLine("> error: " + e.Message);
        }
        while (steps != null)
        {
            try
            {
                if (!steps.MoveNext())
                {
                    Console.Out.WriteLine("> ok");
                    break;
                }
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("> error: " + e.Message);
                break;
            }
            yield return null;
        }
    }

    private static IEnumerator Start(string line)
    {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        string rest = words.Length > 0 ? line.Substring(words[0].Length).Trim() : "";
        switch (words.Length > 0 ? words[0] : "")
        {
            case "wait":
                return Wait(double.Parse(rest, CultureInfo.InvariantCulture));
            case "show":
                Show();
                return Nothing();
            case "tap":
                return Tap(Find(rest));
            case "touch":
                return Touch(Points(words.Skip(1).ToArray()));
            case "drag":
                return Drag(words.Skip(1).ToArray());
            case "type":
                if (!TouchScreenKeyboard.Type(rest))
                    throw new InvalidOperationException("no keyboard is open");
                return Frames(2);
            case "key":
                if (rest != "escape")
                    throw new ArgumentException("only the key escape is known");
                Input.FeedKey(KeyCode.Escape);
                return UntilInputTaken();
            case "quit":
                Engine.Quit();
                exitRequested = true;
                return Nothing();
            default:
                throw new ArgumentException("unknown command: " + line);
        }
    }

    private static IEnumerator Nothing()
    {
        yield break;
    }

    private static IEnumerator Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            yield return null;
        }
    }

    private static IEnumerator Wait(double seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            yield return null;
        }
    }

    private static IEnumerator UntilInputTaken()
    {
        while (!Input.idle)
        {
            yield return null;
        }
        yield return null;
    }

    private static IEnumerator Tap(GameObject target)
    {
        var uiButton = target.GetComponent<UnityEngine.UI.Button>();
        if (uiButton != null && uiButton.enabled && uiButton.interactable)
        {
            uiButton.onClick.Invoke();
            yield return null;
            yield break;
        }
        Engine.SendToObject(target, "OnMouseDown");
        yield return null;
        if (target)
        {
            Engine.SendToObject(target, "OnMouseUpAsButton");
        }
        if (target)
        {
            Engine.SendToObject(target, "OnMouseUp");
        }
        yield return null;
    }

    private static IEnumerator Touch(List<Vector3> points)
    {
        if (points.Count == 0)
            throw new ArgumentException("touch needs a point");
        Input.FeedTouch(points.Select(ToScreen).ToList());
        return UntilInputTaken();
    }

    // The finger goes down on the object, which is pressed, moves one point a frame, rests a
    // frame at the last point and is lifted there, where the object is released.
    private static IEnumerator Drag(string[] words)
    {
        int numbers = words.Reverse().TakeWhile(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float _)).Count() / 2 * 2;
        GameObject target = Find(string.Join(" ", words.Take(words.Length - numbers)));
        List<Vector3> points = Points(words.Skip(words.Length - numbers).ToArray());
        if (points.Count == 0)
            throw new ArgumentException("drag needs a point");
        points.Insert(0, target.transform.position);
        points.Add(points[points.Count - 1]);
        Input.FeedTouch(points.Select(ToScreen).ToList());
        Engine.SendToObject(target, "OnMouseDown");
        for (int i = 0; i < points.Count; i++)
        {
            yield return null;
        }
        if (target)
        {
            Engine.SendToObject(target, "OnMouseUp");
        }
        while (!Input.idle)
        {
            yield return null;
        }
        yield return null;
    }

    private static List<Vector3> Points(string[] numbers)
    {
        if (numbers.Length % 2 != 0)
            throw new ArgumentException("points come as X Y pairs");
        var points = new List<Vector3>();
        for (int i = 0; i < numbers.Length; i += 2)
        {
            points.Add(new Vector3(float.Parse(numbers[i], CultureInfo.InvariantCulture), float.Parse(numbers[i + 1], CultureInfo.InvariantCulture), 0));
        }
        return points;
    }

    private static Vector2 ToScreen(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    private static GameObject Find(string name)
    {
        GameObject[] named = UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToArray();
        if (named.Length == 0)
            throw new ArgumentException("no active object " + name);
        return named.FirstOrDefault(TakesTap) ?? named[0];
    }

    // An object takes a tap when it has a user interface button or a behaviour that answers the
    // mouse messages.
    private static bool TakesTap(GameObject go)
    {
        var uiButton = go.GetComponent<UnityEngine.UI.Button>();
        if (uiButton != null && uiButton.enabled && uiButton.interactable)
            return true;
        foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
        {
            if (!behaviour.enabled)
                continue;
            for (Type t = behaviour.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (mouseMessages.Any(m => t.GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null))
                    return true;
            }
        }
        return false;
    }

    // The screen: the views that ViewManager shows, each visible text and the objects that take a
    // tap within the camera's view, the gem each gem model shows, what the device stand-ins recorded (Records), and, while
    // the game view is up, the board (blocks under it are not listed as taps) and in a match the opponent's board.
    private static void Show()
    {
        ViewManager views = ViewManager.instance;
        if (views)
        {
            Console.Out.WriteLine("base view: " + ViewName(views.currentBaseView));
            Console.Out.WriteLine("side view: " + ViewName(views.currentSideView));
            Console.Out.WriteLine("popup: " + ViewName(views.currentPopupView));
        }
        GameView gameView = views ? views.currentBaseView as GameView : null;
        Transform board = gameView && gameView.gameObject.activeInHierarchy ? gameView.letterSpawner.transform : null;
        GameObject[] active = UnityEngine.Object.FindObjectsOfType<GameObject>();
        foreach (GameObject go in active)
        {
            TextMesh textMesh = go.GetComponent<TextMesh>();
            Renderer renderer = go.GetComponent<Renderer>();
            if (textMesh != null && (renderer == null || renderer.enabled) && textMesh.color.a > 0 && textMesh.text.Trim() != "" && OnScreen(go) && !Under(go, board))
                Console.Out.WriteLine("text " + go.name + ": " + OneLine(textMesh.text));
            var uiText = go.GetComponent<UnityEngine.UI.Text>();
            if (uiText != null && uiText.enabled && uiText.text.Trim() != "" && OnScreen(go))
                Console.Out.WriteLine("text " + go.name + ": " + OneLine(uiText.text));
        }
        foreach (GameObject go in active)
        {
            if (TakesTap(go) && OnScreen(go) && !Under(go, board))
                Console.Out.WriteLine("tap " + go.name);
        }
        foreach (GameObject go in active)
        {
            GemModelChanger gem = go.GetComponent<GemModelChanger>();
            if (gem != null && gem.currentGem != null && OnScreen(go) && !Under(go, board))
                Console.Out.WriteLine("gem " + go.name + ": " + gem.currentGemType);
        }
        Records.ShowDevice();
        // The hearts, each as full as its life (a refilling one partly).
        foreach (HeartAnimationManager hearts in UnityEngine.Object.FindObjectsOfType<HeartAnimationManager>())
        {
            if (!hearts.invisible && OnScreen(hearts.gameObject))
                Console.Out.WriteLine("hearts: " + string.Join(" ", hearts.heartList.Select(h => Number(h.heartRed.fillAmount))));
        }
        if (board != null && OnScreen(board.gameObject))
            ShowBoard(gameView.letterSpawner);
        // What was heard since the last look (music and clicks aside).
        string[] sounds = AudioSource.played.Where(s => s != "click" && !s.EndsWith("Music")).ToArray();
        AudioSource.played.Clear();
        if (sounds.Length > 0)
            Console.Out.WriteLine("sounds: " + string.Join(" ", sounds));
        lock (GoogleMobileAds.Api.InterstitialAd.shown)
        {
            if (GoogleMobileAds.Api.InterstitialAd.shown.Count > 0)
                Console.Out.WriteLine("ads shown: " + GoogleMobileAds.Api.InterstitialAd.shown.Count + " interstitial");
            GoogleMobileAds.Api.InterstitialAd.shown.Clear();
        }
    }

    private static void ShowBoard(LetterSpawner spawner)
    {
        List<List<LetterSpawner.BlockPosition>> columns = spawner.letterColumns;
        Console.Out.WriteLine("board x: " + string.Join(" ", columns.Select(c => Number(spawner.transform.TransformPoint(c[0].position).x))));
        for (int row = columns[0].Count - 1; row >= 0; row--)
        {
            float y = spawner.transform.TransformPoint(columns[0][row].position).y;
            Console.Out.WriteLine("board y=" + Number(y) + ": " + string.Join(" ", columns.Select(c => Symbol(c[row].block))));
        }
        // The next block's indicator, over the column where it will fall, and the tutorial's finger.
        if (spawner.blockIndicator.gameObject.activeInHierarchy && spawner.blockIndicator.arrows.GetComponent<Renderer>().enabled)
            Console.Out.WriteLine("next block at x=" + Number(spawner.blockIndicator.transform.position.x));
        Renderer finger = spawner.finger.GetComponent<Renderer>();
        if (finger.enabled && finger.material.color.a > 0)
            Console.Out.WriteLine("finger at x=" + Number(finger.transform.position.x) + " y=" + Number(finger.transform.position.y));
        if (!CurrentGame.multiplayer && !(CurrentGame.level != null && CurrentGame.level.mpTut))
            return;
        // The mirror of the opponent's board in a match or the Duel tutorial: '#' where its block stands or falls to.
        OpponentBlock[] opponent = spawner.GetComponentsInChildren<OpponentBlock>().Where(b => !b.destroying).ToArray();
        for (int row = columns[0].Count - 1; row >= 0; row--)
        {
            float y = spawner.transform.TransformPoint(columns[0][row].position).y;
            Console.Out.WriteLine("opponent y=" + Number(y) + ": " + string.Join(" ", columns.Select(c =>
                opponent.Any(b => Mathf.Abs(b.targetPosition.x - c[row].position.x) < 0.1f && Mathf.Abs(b.targetPosition.y - c[row].position.y) < 0.1f) ? "#" : ".")));
        }
    }

    // A letter as the player sees it (in lower case if faded): '*' a joker, '#' a letter that
    // does not show, '@' a fruit, '$' a gem, '.' an empty place.
    private static string Symbol(Block block)
    {
        if (block == null)
            return ".";
        if (block is LetterButton letter)
        {
            if (letter.letterText.GetComponent<Renderer>().enabled)
                return letter.letterText.color.a < 0.5f ? letter.letterText.text.ToLowerInvariant() : letter.letterText.text;
            return letter.jokerIcon.enabled ? "*" : "#";
        }
        return block.isObjective ? "@" : block.isGem ? "$" : "?";
    }

    // Within the main camera's view (views and menus slide out of it).
    private static bool OnScreen(GameObject go)
    {
        if (Camera.main == null)
            return true;
        Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
        return p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
    }

    private static bool Under(GameObject go, Transform parent)
    {
        return parent != null && go.transform.IsChildOf(parent);
    }

    private static string ViewName(View view)
    {
        return view == null ? "-" : view.name;
    }

    private static string OneLine(string text)
    {
        return text.Trim().Replace("\r", "").Replace("\n", " / ");
    }

    private static string Number(float value)
    {
        return value.ToString("0.00", CultureInfo.InvariantCulture);
    }
}
