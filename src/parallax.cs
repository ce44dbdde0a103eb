/*
 * Moves this RectTransform against its parent's scrolling, so it trails the content at a fraction
 * of the scroll.
 */
using UnityEngine;

public class parallax : MonoBehaviour
{
	public GameObject parentObject;
	public float initPosX;
	public float initPosY;
	public float pInitPosY;
	public RectTransform r;
	public RectTransform pR;
	public RectTransform tR;
	public RectTransform contentView;
	private float parallaxRate = 0.8f;


	// Use this for initialization
	void Start ()
	{
		parentObject = gameObject.transform.parent.gameObject;
		pInitPosY = parentObject.GetComponent<RectTransform>().rect.y;
		pR = parentObject.GetComponent<RectTransform>();
		r = gameObject.GetComponent<RectTransform>();
		tR = new RectTransform();
		initPosX = r.anchoredPosition.x;
		initPosY = r.anchoredPosition.y;
	}

	// Update is called once per frame
	void Update ()
	{
		float top = pR.anchoredPosition.y + contentView.anchoredPosition.y;
		// This reduces to initPosY + 0.2 * top; for example, a combined parent and content offset
		// of 100 moves it up 20 units.
		Vector2 newPos = new Vector2(initPosX, initPosY + pR.anchoredPosition.y + contentView.anchoredPosition.y - top * parallaxRate);

		r.anchoredPosition = newPos;
	}
}
