/*
 * Decides when a discounted gem pack is offered after repeated losses and handles its buy and
 * close buttons. Each time the popup is enabled, the loss threshold rises and both prices are
 * filled in from IAPManager. Any successful purchase closes it.
 */
using UnityEngine;
using Ralbevel;

// A popup seen after Player loses a consequtive set of levels
// after which they are offered a special
public class GemSpecialPopup : View
{
    [PublicForEditor]
    public LifeManager lifeManager;

    [PublicForEditor]
    public MenuText contentDescription;

    [PublicForEditor]
    public MenuText offerDescription;

    [PublicForEditor]
    public Button buyButton;

    [PublicForEditor]
    public Button closeButton;

    [PublicForEditor]
    public GameObject adText; // generic button for refill specials can say watch ad

    /// <summary>
    /// OnEnable raises this value up to a maximum of 5. The first showing needs 2 losses in a row,
    /// the next needs 3, then 4, and 5 from then on.
    /// </summary>
    private int lossesRequiredToShow = 2;
	
	void Awake()
	{
		buyButton.clicked += BuySpecial; 
		closeButton.clicked += delegate {
			ViewManager.instance.ClosePopup();
		};

		// Fires for any product bought, not only this offer; closes this popup if it is the one up.
		IAPManager.instance.OnPurchaseSuccess += delegate (string _) {
			if (ViewManager.instance.currentPopupView == this)
				ViewManager.instance.ClosePopup();
        };
	}

    public bool ShouldPopUpAfterLoss()
	{
		// A loss streak alone is not enough; at least one life must also remain.
		return Player.levelsLostInRow >= lossesRequiredToShow && lifeManager.lives >= 1;
	}

    void BuySpecial()
    {
        IAPManager.instance.Buy("gempackage_5r14j15v21c_s");
    }

    void OnEnable()
    {
        if (lossesRequiredToShow < 5)
        {
            ++lossesRequiredToShow;
        }
        IAPManager.IAP iap = IAPManager.instance.TryGetIAPById("gempackage_5r14j15v21c_s");
        IAPManager.IAP normalIap = IAPManager.instance.TryGetIAPById("gempackage_5r14j15v21c");
        // If either product is not loaded, the texts keep their prefab values.
        if (iap != null && normalIap != null)
        {
            contentDescription.SetText(iap.description); 
            // The format arguments are the normal price first, then the offer price.
            offerDescription.SetText(Translate.instance.TranslateText("%game_specialoffer%", new object[]{ normalIap.formattedPrice, iap.formattedPrice }));
        }
        if (AdManager.instance.adsDisabledByIAP) { // no need to show watch ad option if user has paid 
            adText.SetActive(false); 
        }

    }

    public override float GetViewWidth() {
		return 12.5f;
	}

}
