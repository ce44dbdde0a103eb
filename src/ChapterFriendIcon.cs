using UnityEngine;
using UnityEngine.UI;

// A friend's avatar on a chapter of the level map.
public class ChapterFriendIcon : MonoBehaviour
{
	public Sprite iconSprite;
	public Image avatarImage;

	public void SetAvatarSprite(Sprite sprite)
	{
		iconSprite = sprite;
		avatarImage.sprite = sprite;
	}
}
