/*
 * Lays out one icon per friend entry in a horizontal row when the component starts. Start creates
 * the list, then CreateIcons instantiates the prefab for each entry, then ReverseChildOrder flips
 * their sibling order. RemoveFriendIcon destroys whatever CreateIcons made, so it relies on Start
 * having run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendIconGrid : MonoBehaviour
{
	public List<ChapterFriendIcon> iconBunchInfo;
	public GameObject friendIconPrefab;
	private List<GameObject> iconList;
	
	private int numberOfIcons;
	public float maxOffset;
	public int maxIcons;
	public float iconScale;
	
	// Use this for initialization
	void Start()
	{
		iconList = new List<GameObject>();
		CreateIcons();
		ReverseChildOrder();
	}
	
	// Update is called once per frame
	void Update()
	{
		
	}
	
	private void CreateIcons()
	{
		numberOfIcons = Mathf.Clamp(iconBunchInfo.Count, 0, maxIcons);
		// The count is at most maxIcons (with no entries no icon is made), and the row spans
		// maxOffset from first to last icon. For example, with maxOffset 300 and 3 icons, the
		// divisor is 2 and the x positions are 0, 150 and 300. A single icon gets divisor 1 and
		// sits at x 0.
		float iconOffset = maxOffset / Mathf.Clamp(numberOfIcons - 1, 1, maxIcons - 1);
		
		for (int i = 0; i < numberOfIcons; i++)
		{
			float x = i * iconOffset;
			
			GameObject iconObject = (GameObject)GameObject.Instantiate(friendIconPrefab, transform.position, transform.rotation);
			iconObject.transform.parent = transform;
			iconObject.GetComponent<RectTransform>().localScale = new Vector3(iconScale, iconScale, iconScale);
			iconObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0);
			iconObject.GetComponent<ChapterFriendIcon>().SetAvatarSprite(iconBunchInfo[i].iconSprite);
			iconList.Add(iconObject);
		}
	}
	
	/// <summary>
	/// The icons' own sibling indices are reversed among themselves, so the first icon in iconList
	/// ends up last in sibling order. Other children of the grid keep their positions.
	/// </summary>
	private void ReverseChildOrder()
	{
		List<int> indices = new List<int>();
		
		foreach (GameObject item in iconList)
		{
			indices.Add(item.transform.GetSiblingIndex());
		}
		
		indices.Reverse();
		
		for (int i = 0; i < indices.Count; i++)
		{
			iconList[i].transform.SetSiblingIndex(indices[i]);
		}
	}
	
	/// <summary>
	/// Destroys every icon GameObject in iconList but leaves the list's entries in place.
	/// </summary>
	public void RemoveFriendIcon()
	{
		for (int i = 0; i < iconList.Count; i++)
		{
			Destroy(iconList[i]);
		}
	}
}
