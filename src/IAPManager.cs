/*
 * Sells the game's in-app products through Unity IAP and applies what each purchase grants. Awake
 * keeps a single instance, fills the IAPs list and registers every product with the store. The
 * store then calls OnInitialized, which keeps the controller, copies localized prices into the
 * list and raises OnProductsReady. Buy checks CanPurchaseProduct against LifeManager state before
 * BuyProductID starts a store purchase, and the store answers through ProcessPurchase or
 * OnPurchaseFailed. PurchaseSuccess grants lives or gems, saves PlayerPrefs, reports to Analytics,
 * turns off ads and raises OnPurchaseSuccess.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Ralbevel;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener
{
    private class PrefKeys
    {
        public const string nonconsumableMonsterPackGemsGiven = "nonconsumableMonsterPackGemsGiven";
    }

    public static IAPManager instance { get; private set; }
    /// <summary>
    /// Saved as 0 or 1 in PlayerPrefs. It makes the gems of the non-consumable pack be granted at
    /// most once while this value survives, even if that purchase is delivered again.
    /// </summary>
    bool nonconsumableMonsterPackGemsGiven {
        get { return PlayerPrefs.GetInt(PrefKeys.nonconsumableMonsterPackGemsGiven, 0) == 0 ? false : true; }
        set {
            PlayerPrefs.SetInt(PrefKeys.nonconsumableMonsterPackGemsGiven, value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Store product ids. The same string is registered for both stores and matched against
    /// IAP.appStoreId.
    /// </summary>
    public const string livesPackage = "livespackage";
    public const string iap_gems_3r5j = "iap_gems_3r5j";
    public const string iap_gems_10r = "iap_gems_10r";
    public const string iap_24hlives = "iap_24hlives";
    public const string iap_infinitelives = "iap_infinitelives_v2";
    public const string gempackage_5r14j15v21c = "gempackage_5r14j15v21c";
    public const string gempackage_5r14j15v21c_s = "gempackage_5r14j15v21c_s";
    public const string iap_30r40j50v60c_il = "iap_30r40j50v60c_il";
    public const string iap_30r40j50v60c = "iap_30r40j50v60c";

    //store controller
    private IStoreController controller;
    public LifeManager lifeManager;

    /// <summary>
    /// Display list of products. Each entry's index equals its position, because it is built from
    /// the list's Count at the moment it is added.
    /// </summary>
    public List<IAP> IAPs = new List<IAP>();

    /// <summary>
    /// One product entry. enabled stays false and formattedPrice stays "-" until LoadPriceInfo
    /// finds the product available in the store.
    /// </summary>
    public class IAP
    {
        public int index;
        public bool enabled;
        public string description = string.Empty;
        public string appStoreId = string.Empty;
        public string formattedPrice = "-";

        public IAP(string descr, string appStoreId, int index)
        {
            this.description = descr;
            this.appStoreId = appStoreId;
            this.index = index;
        }
    }

    /// <summary>
    /// Both events start with empty handlers, so they can be raised without any subscriber.
    /// </summary>
    public event Action OnProductsReady = () => {};
    public event Action<string> OnPurchaseSuccess = (a) => {};

    /// <summary>
    /// Static, so it outlives any one instance. It stops a second store initialization and gates
    /// BuyProductID and RestorePurchasesOnIOS. Only the two store callbacks change it.
    /// </summary>
    public static bool initialized = false;

    void Awake()
    {
        // A second IAPManager removes its whole GameObject and returns before touching the list or
        // the store.
        if (instance != null && instance != this) {
            Debug.LogWarning("IAPManager already exists, destroying this one");
            Destroy(gameObject);
            return;
        }

        if (instance == null) {
            instance = this;
        }

        // Store initialization sits inside this check, so an instance whose list already holds
        // entries never initializes the store.
        if (IAPs.Count == 0) {
            IAPs.Add(new IAP("%placeholder%", livesPackage, IAPs.Count));
            IAPs.Add(new IAP("%iap_gems_3r5j_descr%", iap_gems_3r5j, IAPs.Count));
            IAPs.Add(new IAP("%iap_gems_10r_descr%", iap_gems_10r, IAPs.Count));
            IAPs.Add(new IAP("%iap_24hlives_descr%", iap_24hlives, IAPs.Count));
            IAPs.Add(new IAP("%iap_infinitelives_descr%", iap_infinitelives, IAPs.Count));
            IAPs.Add(new IAP("%iap_5r14j15v21c_descr%",gempackage_5r14j15v21c,IAPs.Count));
            IAPs.Add(new IAP("%iap_5r14j15v21c_s_descr%",gempackage_5r14j15v21c_s,IAPs.Count));
            IAPs.Add(new IAP("%iap_monsterpack_inflives_desc%", iap_30r40j50v60c_il, IAPs.Count));
            IAPs.Add(new IAP("%iap_monsterpack_no_inflives_desc%", iap_30r40j50v60c, IAPs.Count));

            //launching store service iap
            InitializePurchasing();
        }
    }

    private void InitializePurchasing()
    {
        if (initialized) {
            return;
        }

        Debug.Log("[IAP] Trying to initialize and connect to Unity IAP Service and Google Play...");

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Registers a product under the same id for the Apple App Store and Google Play, so one id
        // string serves either platform.
        Action<string, ProductType> addProduct = (iapID, productType) => builder.AddProduct(iapID, productType, new IDs
        {
            {iapID, "AppleAppStore"},
            {iapID, GooglePlay.Name}
        });

        addProduct(livesPackage, ProductType.Consumable);
        addProduct(iap_gems_3r5j, ProductType.Consumable);
        addProduct(iap_gems_10r, ProductType.Consumable);
        addProduct(iap_24hlives, ProductType.Consumable);
        // The two products that grant permanent infinite lives are non-consumable; every other
        // product is consumable.
        addProduct(iap_infinitelives, ProductType.NonConsumable);
        addProduct(gempackage_5r14j15v21c, ProductType.Consumable);
        addProduct(gempackage_5r14j15v21c_s, ProductType.Consumable);
        addProduct(iap_30r40j50v60c_il, ProductType.NonConsumable);
        addProduct(iap_30r40j50v60c, ProductType.Consumable);

        UnityPurchasing.Initialize(this, builder);
    }

    public IAP TryGetIAPById(string id)
    {
        return IAPs.Find(iap => iap.appStoreId == id);
    }

    /// <summary>
    /// Unlike BuyProductID, this entry point refuses products that CanPurchaseProduct rules out.
    /// </summary>
    public void Buy(string pid)
    {
        if (!CanPurchaseProduct(pid)) {
            Debug.LogWarning("IAPManager.Buy rejecting purchase of " + pid + " due to precondition");
            return;
        }

        Debug.Log("BUYING ITEM " + pid);
        BuyProductID(pid);
    }

    /// <summary>
    /// Ties each lives product to the state it changes. The lives package is allowed only below
    /// maxLives, and the 24-hour pass only without any infinite lives. The permanent pass and the
    /// pack with infinite lives are allowed only without permanent infinite lives, and the pack
    /// without them only once permanent infinite lives are owned. Any other id is allowed.
    /// lifeManager must be assigned.
    /// </summary>
    public bool CanPurchaseProduct(string productId) {
        if (productId == livesPackage) {
            return lifeManager.lives < LifeManager.maxLives;
        } else if (productId == iap_24hlives) {
            return !lifeManager.currentlyHasInfiniteLives;
        } else if (productId == iap_infinitelives) {
            return !lifeManager.permanentInfiniteLives;
        } else if (productId == iap_30r40j50v60c_il) {
            return !lifeManager.permanentInfiniteLives;
        } else if (productId == iap_30r40j50v60c) {
            return lifeManager.permanentInfiniteLives;
        } else {
            return true;
        }
    }

    void PurchaseSuccess(string productId, string localizedPrice, string receipt, string transactionId)
    {
        // An unknown id grants nothing, but it still goes through the save, analytics, ad and
        // event steps below.
        if (productId == livesPackage) {
            //Lives
            lifeManager.lives = LifeManager.maxLives;

        } else if (productId == iap_gems_3r5j) {
            Player.AddGem(Gem.Type.Yellow, 3);
            Player.AddGem(Gem.Type.Purple, 5);

        } else if (productId == iap_gems_10r) {
            Player.AddGem(Gem.Type.Yellow, 10);

        } else if (productId == iap_24hlives) {
            lifeManager.lives = LifeManager.maxLives;
            // 24 * 60 * 60 = 86400, so a purchase at timestamp 1000 expires at 87400, and
            // currentlyHasInfiniteLives stays true until then.
            lifeManager.temporaryInfiniteLivesExpirationTimestamp =
                (long)TimeUtils.GetCurrentUnixTimestampSeconds() + (24 * 60 * 60);

        } else if (productId == iap_infinitelives) {
            //Lives up to max
            lifeManager.lives = LifeManager.maxLives;
            lifeManager.permanentInfiniteLives = true;

        } else if (productId == gempackage_5r14j15v21c || productId == gempackage_5r14j15v21c_s) {
            Player.AddGem(Gem.Type.Yellow, 5);
            Player.AddGem(Gem.Type.Purple, 14);
            Player.AddGem(Gem.Type.Pink, 15);
            Player.AddGem(Gem.Type.Blue, 21);

        } else if (productId == iap_30r40j50v60c_il) {
            // The flag is checked before the grant and set after it, so a later delivery of this
            // non-consumable only refills lives and sets permanent infinite lives again.
            if (!nonconsumableMonsterPackGemsGiven) {
            	GiveMonsterPackGems();
            	nonconsumableMonsterPackGemsGiven = true;
            }

            lifeManager.lives = LifeManager.maxLives;
            lifeManager.permanentInfiniteLives = true;

        } else if (productId == iap_30r40j50v60c) {
            // The consumable variant grants the same gems on every purchase, with no flag.
            GiveMonsterPackGems();

        }

        // Flushes changes such as the lives count, whose setter writes PlayerPrefs without saving.
        PlayerPrefs.Save();

        Analytics.instance.IAPBought(productId, localizedPrice, receipt, transactionId);

        // Any successful purchase turns ads off; the check only avoids repeating the call and the
        // log.
        if (!AdManager.instance.adsDisabledByIAP) {
            AdManager.instance.DisableAdsFromIAP();
            Debug.Log("Disabled ads thanks to IAP");
        }

        // Raised last, so listeners see lives, gems and ad state already updated.
        OnPurchaseSuccess(productId);
    }

    private void GiveMonsterPackGems() {
        Player.AddGem(Gem.Type.Yellow, 30);
        Player.AddGem(Gem.Type.Purple, 40);
        Player.AddGem(Gem.Type.Pink, 50);
        Player.AddGem(Gem.Type.Blue, 60);
    }

    /// <summary>
    /// Unity IAP calls this once initialization succeeds. Prices are copied before OnProductsReady
    /// fires, so listeners read current formattedPrice and enabled values.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        this.controller = controller;

        Debug.Log("[IAP] Unity IAP Integration Initialized and Connected!");
        initialized = true;

        //Fetch price info
        LoadPriceInfo();

        OnProductsReady();

        // Every product that already carries a receipt triggers DisableAdsFromIAP, so the call can
        // repeat once per such product.
        foreach (var product in controller.products.all)
            if (product.hasReceipt) {
                Debug.Log("Disabling ads because the user has previously purchased a non-consumable");
                AdManager.instance.DisableAdsFromIAP();
            }
    }

    void LoadPriceInfo()
    {
        if (this.controller != null) {
            foreach (var iap in this.IAPs) {
                var prod = this.controller.products.WithID(iap.appStoreId);
                // A product that is missing or not purchasable keeps enabled false and price "-".
                // The others get the store's localized price string and become enabled.
                if (prod == null || !prod.availableToPurchase) {
                    Debug.Log("WARNING: IAP product with name '" + iap.appStoreId + "' not found/active/available in Google Play store. Product price not updated!");
                    continue;
                }

                iap.formattedPrice = this.controller.products.WithID(iap.appStoreId).metadata.localizedPriceString;

                iap.enabled = true;
            }
        }
    }

    //iOS purchases
    public void RestorePurchasesOnIOS()
    {
        // Without a connected store this logs an error. Otherwise it only logs and plays the gem
        // sound, and makes no store call.
        if (!initialized) {
            Debug.LogError("Cannot restore purchases while offline");
            return;
        }

        Debug.Log("Not on iOS, so ignoring request to restore purchases");
        AudioManager.instance.PlayGemDropped();
    }

    //all platforms
    public void BuyProductID(string productId)
    {
        // Skips the CanPurchaseProduct check that Buy applies. The result arrives later through
        // ProcessPurchase or OnPurchaseFailed. A missing or unavailable product, or an
        // uninitialized store, only produces a log.
        if (initialized) {
            Product product = controller.products.WithID(productId);

            if (product != null && product.availableToPurchase) {
                Debug.Log(string.Format ("[IAP] Purchasing product asychronously: '{0}'", product.definition.id));
                controller.InitiatePurchase(product);
            } else {
                Debug.Log("[IAP] BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        } else {
            Debug.Log("[IAP] BuyProductID FAIL. Not initialized.");
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Clears the static flag, so a later InitializePurchasing call is not skipped;
        // BuyProductID refuses purchases meanwhile.
        initialized = false;

        Debug.Log("[IAP] Unity IAP Integration failed " + error);
    }

    /// <summary>
    /// Runs PurchaseSuccess synchronously, then returns Complete, which tells Unity IAP the
    /// purchase is fully handled.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        var product = e.purchasedProduct;

        Debug.Log("[IAP] Item Purchase Successful! ID: " + product.definition.id);

        PurchaseSuccess(
            product.definition.id,
            NullToEmpty(product.metadata.localizedPriceString),
            NullToEmpty(product.receipt),
            NullToEmpty(product.transactionID));

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Turns null metadata, receipt or transaction id into an empty string before they reach
    /// Analytics.
    /// </summary>
    static string NullToEmpty(string s)
    {
        return s == null ? string.Empty : s;
    }

    /// <summary>
    /// A failure only logs the store-specific id and the reason; no event is raised and no state
    /// changes.
    /// </summary>
    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Debug.Log(string.Format("[IAP] Item Purchase FAILED. Product: '{0}', PurchaseFailureReason: {1}", i.definition.storeSpecificId, p));
    }

}
