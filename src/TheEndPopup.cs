/*
 * End-of-game popup that, each time it comes to the foreground, tints its background with the
 * Mangosteen fruit's colour profile and reports a fixed width.
 */
using UnityEngine;

public class TheEndPopup : View {
	public MeshRenderer popupBackground;
	
	// Called when the popup is brought to the foreground
	override public void WasShown() {
		popupBackground.material.color = ColorService.GetProfileForFruit(Level.Fruit.Mangosteen).background;
	}
	
	override public float GetViewWidth() {
		return 12.5f;
	}
}
