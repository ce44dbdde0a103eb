/*
 * Shows a queue of popups one at a time in a single panel. Each Popup writes its content into the
 * panel through OnShow and clears its own parts in OnHide. The head of the linked list is the
 * popup on display. QueuePopup appends and shows at once only when the panel is inactive. The OK
 * button advances through ShowNext, while ForcePopup and ForceClose drop the whole queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class GamePopup : MonoBehaviour 
{
	public Button okButton;
	public MenuText description;
	public MenuText lowerText;
	public MenuText tutorialDescription;
	public MeshRenderer fruitTex;
	public MeshRenderer popupBackground;

	[System.Serializable]
	public class FruitDescription
	{
		public Level.Fruit fruit;
        public Texture fruitTex;
		public string fruitDesc;
    }

	public List<FruitDescription> descriptions = new List<FruitDescription>();

    /// <summary>
    /// While the panel is active, the first node is the popup currently shown.
    /// </summary>
    private LinkedList<Popup> _popups = new LinkedList<Popup>();

	// Use this for initialization
	void Start () 
	{ 
		if (okButton != null) {
			okButton.clicked += this.ShowNext;
		}
        // The lower text and the fruit image start hidden; only popups that use them turn them on.
        SetLowerText(null);

        fruitTex.GetComponent<Renderer>().enabled = false;
    }

    void OnEnable() {
        if (CurrentGame.level != null) {
            // The background colour follows the current level's fruit, with Orange used when no
            // level is loaded.
            popupBackground.material.color = ColorService.GetProfileForFruit(CurrentGame.level.fruit).background;
        } else {
            popupBackground.material.color = ColorService.GetProfileForFruit(Level.Fruit.Orange).background; // Arbitrary
        }
    }

    public void QueuePopup(Popup popup) {
        _popups.AddLast(popup);
        // While a popup is visible, new ones wait in the queue for ShowNext.
        if (!gameObject.activeSelf) {
            ShowPopup();
        }
    }
    
	/// <summary>
	/// Removes and hides the current popup, empties the queue and deactivates the panel, so
	/// QueuePopup then shows pop immediately.
	/// </summary>
	public void ForcePopup(Popup pop)
	{
		HidePopup ();
		gameObject.SetActive (false);
		_popups.Clear ();
        QueuePopup(pop);
    }

    /// <summary>
    /// Hiding removes the current head before the next one is shown. When the queue is empty, the
    /// panel is deactivated.
    /// </summary>
    void ShowNext() {
        if (gameObject.activeSelf) {
            HidePopup();
        }

        if (_popups.Count > 0) {
            ShowPopup();
        } else {
            HidePopup();
            gameObject.SetActive(false);
        }

    }

    void ShowPopup() {
        // Expects a non-empty queue; both callers ensure one.
        Popup pop = _popups.First.Value;
        pop.OnShow(this);
        gameObject.SetActive(true);
    }

    void HidePopup() {
        if (_popups.Count > 0) {
            Popup pop = _popups.First.Value;
            _popups.RemoveFirst();
            pop.OnHide(this);
        }
    }

    /// <summary>
    /// Linear search over the configured entries; returns null when no entry matches the fruit.
    /// </summary>
    public FruitDescription GetFruitDescription(Level.Fruit fruit) {
        foreach (var info in descriptions) {
            if (info.fruit == fruit) return info;
        }
        return null;
    }
    public void SetBackgroundText(string text) {
        if (text != null) tutorialDescription.SetText(text);
        tutorialDescription.gameObject.SetActive(text != null);
    }
    public void SetText(string text) {
        description.SetText(text);
    }

    public void SetLowerText(string text) {
        if (text != null) {
            this.lowerText.SetText(text);
        }
        this.lowerText.gameObject.SetActive(text != null);
    }

    public void SetImageTexture(Texture tex) {
        if (tex != null) {
            fruitTex.material.mainTexture = tex;
            // The image is sized from its pixel size divided by 50, so a 200x100 texture gets a
            // scale of 4 x 2.
            fruitTex.transform.localScale = new Vector3(tex.width / 50f, tex.height / 50f, 1f);
        }
        fruitTex.enabled = tex != null;
    }
    
	public void ForceClose()
    {
		this.HidePopup();
        _popups.Clear ();
        gameObject.SetActive (false);
	}

    #region
    public interface Popup {
        void OnShow(GamePopup gp);
        void OnHide(GamePopup gp); 
    }

    /// <summary>
    /// Shows the fruit's configured image with either the given text or the configured description,
    /// and clears the image on hide.
    /// </summary>
    public class FruitPopup : Popup {
        private Level.Fruit _fruit;
        private string _descr;
        public FruitPopup(Level.Fruit fruit, string descr = null) {
            _fruit = fruit;
            _descr = descr;
        }
        public void OnShow(GamePopup gp) {
            var info = gp.GetFruitDescription(_fruit);
            gp.SetImageTexture(info.fruitTex);
            if (_descr != null) {
                gp.SetText(_descr);
            } else {
                gp.SetText(info.fruitDesc);
            }
        }
        public void OnHide(GamePopup gp) {
            gp.SetImageTexture(null);
        }
    }

    /// <summary>
    /// Fills the upper and lower text, and hides the lower text again on hide so the next popup
    /// does not inherit it.
    /// </summary>
    public class ObjectivePopup : Popup {
        private string _upper;
        private string _lower;
        public ObjectivePopup(string upper, string lower) {
            _upper = upper;
            _lower = lower;
        }
        public void OnShow(GamePopup gp) {
            gp.SetText(_upper);
            gp.SetLowerText(_lower);
        }
        public void OnHide(GamePopup gp) {
            gp.SetLowerText(null);
        }
    }

    public class TextPopup : Popup {
        private string _descr;
        public TextPopup(string descr) {
            _descr = descr;
        }
        public void OnShow(GamePopup gp) {
             gp.SetText(_descr);
        }
        public void OnHide(GamePopup gp) {
        }
    }

    public class NoLivesPopup : Popup {
        private string _descr;
        public NoLivesPopup(string descr) {
            _descr = descr;
        }
        public void OnShow(GamePopup gp) {
            gp.SetText(_descr);
        }
        public void OnHide(GamePopup gp) {
        }
    }
    #endregion
}
