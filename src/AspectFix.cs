/*
 * Adjusts this object's transform once at Start. It either inserts a new parent object between it
 * and its old parent, keeping its local scale, or multiplies its x scale by
 * Constants.sceneToViewport.
 */
using UnityEngine;

public class AspectFix : MonoBehaviour
{
	public bool useNewParentHack = false;

	void Start()
	{
		Fix();
	}

	void Fix()
	{
		if (useNewParentHack) {
			Vector3 localScale = transform.localScale;
			var fakeParent = new GameObject(gameObject.name + "_parent");
			fakeParent.transform.parent = transform.parent;
			transform.parent = fakeParent.transform;
			transform.localScale = localScale;
		} else {
			var scale = transform.localScale;
			scale.x *= Constants.sceneToViewport;
			transform.localScale = scale;
		}
	}
}
