/*
 * Shop entry for one IAP package. It looks up the product by packageId, shows the price and
 * content only when the store can sell the product, and starts the purchase on click. The state is
 * refreshed when the entry is enabled and after any successful purchase.
 */
using UnityEngine;

// Component script for jewelry package ui elements
public class JewelryPackage : MonoBehaviour, JewelryMenuEntry {
    public GameObject contentWrapper;
    public MenuText buyButtonText;
    public Button buyButton;

    public string packageId = string.Empty;
    public float height = 3.25f;

    private IAPManager.IAP iap = null;

    bool JewelryMenuEntry.ShouldShow () {
        // RefreshState fills in iap, so this stays false until the first enable.
        return iap != null && iap.enabled && IAPManager.instance.CanPurchaseProduct(iap.appStoreId);
    }
    float JewelryMenuEntry.GetHeight () {
        return height;
    }

    void Start() {
        buyButton.clicked += Buy;
        IAPManager.instance.OnPurchaseSuccess += delegate(string _) {
            RefreshState();
        };
    }

    void OnEnable() {
        RefreshState();
    }

    public void RefreshState() {
        iap = IAPManager.instance.TryGetIAPById(packageId);
        if (iap != null && IAPManager.instance.CanPurchaseProduct(iap.appStoreId)) {
            buyButtonText.SetText(iap.formattedPrice);
            contentWrapper.SetActive(true);
        } else {
            contentWrapper.SetActive(false);
        }
    }

    void Buy() {
        if (iap != null) {
            IAPManager.instance.Buy(iap.appStoreId);
        }
    }

    GameObject JewelryMenuEntry.gameObject {
        get {
            return this.gameObject;
        }
    }
}
