/*
 * Runs a once-a-day gem reward whose state lives in PlayerPrefs: the next reward time is stored as
 * a DateTime binary value in string form, and the next gem type by its enum name. Callers use
 * dailyDiamondDatePassed or secondsUntilNextDailyDiamond to see whether the reward is due.
 * GiveGemAndSetNewDate then grants the gem, tells the shop menu, sets the next time 24 hours ahead
 * and draws a new type. Awake keeps a single instance.
 */
using System;
using UnityEngine;
using Ralbevel;

public class DailyGemManager : MonoBehaviour
{
    private static DailyGemManager _instance = null;
    public static DailyGemManager instance
    {
        get { return _instance; }
    }

    [PublicForEditor]
    public ShopMenu shopMenu;

    public const string dailyDiamondDatePrefId = "DailyDiamondDate";
    public const string nextDailyGemTypePrefId = "nextDailyGemType";

    private DateTime dailyDiamondDate
    {
        get
        {
            // On a first read with no stored key, the due time becomes now plus 24 hours, so the
            // first reward is not available at once.
            if (!PlayerPrefs.HasKey(dailyDiamondDatePrefId))
            {
                Debug.Log("Initializing daily diamond date");
                SetNewDailyDiamondDate();
            }

            long val = Convert.ToInt64(PlayerPrefs.GetString(dailyDiamondDatePrefId));
            return DateTime.FromBinary(val);
        }
        set
        {
            PlayerPrefs.SetString(dailyDiamondDatePrefId, value.ToBinary().ToString());
            PlayerPrefs.Save();
        }
    }

    public Gem.Type nextDailyGemType
    {
        get
        {
            string nextDailyGemTypeName = PlayerPrefs.GetString(nextDailyGemTypePrefId, String.Empty);
            Gem.Type? type = EnumUtils.GetValueByName<Gem.Type>(nextDailyGemTypeName);
            if (type == null)
            {
                type = GenerateRandomGemType();
                nextDailyGemType = type.Value;
            }
            return type.Value;
        }
        private set
        {
            // Saved by name, so the stored choice follows the name rather than the enum's numeric
            // value.
            PlayerPrefs.SetString(nextDailyGemTypePrefId, Enum.GetName(typeof(Gem.Type), value));
        }
    }

    public bool dailyDiamondDatePassed
    {
        get { return secondsUntilNextDailyDiamond <= 0; }
    }

    public double secondsUntilNextDailyDiamond
    {
        // The result is clamped at zero, so once the time is reached it reads 0 and
        // dailyDiamondDatePassed turns true.
        get { return Math.Max(0.0, (dailyDiamondDate - DateTime.Now).TotalSeconds); }
    }

    void Awake()
    {
        // A second instance destroys its own GameObject, and the first one stays registered.
        if (_instance != null)
        {
            Debug.LogError("DailyDiamondManager instance found! Deleting new one..");
            GameObject.Destroy(gameObject);
        }
        else
        {
            _instance = this;
        }
    }

    private void SetNewDailyDiamondDate()
    {
        dailyDiamondDate = DateTime.Now.AddHours(24);
    }

    public void GiveGemAndSetNewDate()
    {
        // Give gem
        Gem.Type gemType = nextDailyGemType;
        // If AddGem throws, the finally block still notifies the menu and advances both date and
        // type, and then the exception goes on to the caller.
        try
        {
            Player.AddGem(gemType, 1);
        }
        finally
        {
            shopMenu.OnDailyGemReward(gemType);
            SetNewDailyDiamondDate();
            nextDailyGemType = GenerateRandomGemType();
            Debug.Log("Daily gem given! Next gem at: " + dailyDiamondDate);
        }
    }

    private static Gem.Type GenerateRandomGemType()
    {
        Gem.Type[] types = new Gem.Type[] { Gem.Type.Pink, Gem.Type.Blue };
        // Range with int bounds excludes the maximum, so the index is 0 or 1.
        int index = UnityEngine.Random.Range(0, types.Length);
        return types[index];
    }
}
