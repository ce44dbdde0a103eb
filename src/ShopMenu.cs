/*
 * The gem shop popup. Each time it is shown it lists the JewelryMenuEntry children of entryList
 * that ShouldShow, stacked downwards from the list's origin by their heights, and hides the rest.
 * DailyGemManager tells it when the daily gem is given.
 */
using UnityEngine;
using Ralbevel;

public class ShopMenu : View {
    [PublicForEditor] public Transform entryList;
    [PublicForEditor] public Button closeButton;

    void Awake() {
        closeButton.clicked += delegate {
            ViewManager.instance.ClosePopup();
        };
    }

    public override void WasShown() {
        ListEntries();
    }

    void ListEntries() {
        float y = 0f;
        foreach (Transform child in entryList) {
            JewelryMenuEntry entry = child.GetComponent<JewelryMenuEntry>();
            if (entry == null) {
                continue;
            }
            // Enabling an entry refreshes its state, so ShouldShow answers for the store as it is now.
            entry.gameObject.SetActive(true);
            if (entry.ShouldShow()) {
                Vector3 pos = child.localPosition;
                pos.y = -y;
                child.localPosition = pos;
                y += entry.GetHeight();
            } else {
                entry.gameObject.SetActive(false);
            }
        }
    }

    public void OnDailyGemReward(Gem.Type gemType) {
        AudioManager.instance.PlayGemDropped();
    }

    public override float GetViewWidth() {
        return 12.5f;
    }
}
