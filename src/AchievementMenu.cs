/*
 * Fills a popup with one progress row for each achievement of the eternal tracker. The popup
 * closes through its own button, so the default close button is hidden.
 */
using UnityEngine;
using Ralbevel;

using Object = UnityEngine.Object;

public class AchievementMenu : View
{
	public override bool showDefaultClosePopupButton {
		get {
			return false;
		}
	}

	[PublicForEditor] public Button closeButton;
	[PublicForEditor] public AchievementProgressView achievementProgressViewPrefab;
	[PublicForEditor] public GameObject achievementList;
	[PublicForEditor] public RectTransform scrollerContent;

	void Start()
	{
		closeButton.clicked += () => ViewManager.instance.ClosePopup();

		foreach (var achievement in EternalAchievementTracker.instance.achievements) {
			AchievementProgressView newProgressView = Object.Instantiate(achievementProgressViewPrefab);
			RectTransform rt = newProgressView.GetComponent<RectTransform>();
			rt.SetParent(achievementList.transform);
			Vector3 pos = rt.position;
			// Sets each row's z to half a unit below the menu's own z; x and y keep whatever
			// SetParent left.
			pos.z = transform.position.z - 0.5f;
			rt.position = pos;
			int layer = LayerMask.NameToLayer("DefaultBackWithDirectionalLight");
			GameObjectHierarchy.ForEachGameObjectUnder(newProgressView.gameObject, (GameObject go) => {
				go.layer = layer;
			});
			newProgressView.Init(EternalAchievementTracker.instance, achievement);
		}
	}

	public override float GetViewWidth()
	{
		Camera camera = transform.GetComponentInParent<Canvas>().worldCamera;
		// Full visible width of an orthographic camera: for orthographicSize 5 and aspect 1.6, 2 ×
		// 5 × 1.6 = 16 world units.
		return 2.0f * camera.orthographicSize * camera.aspect;
	}
}
