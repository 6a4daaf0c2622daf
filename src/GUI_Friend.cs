using UnityEngine;

/// <summary>
/// A player's avatar on the map, standing at the level the player has reached. The friend may be
/// null: then the avatar stays without a name.
/// </summary>
public class GUI_Friend : MonoBehaviour
{
	public TextMesh textName;
	public MeshRenderer picture;

	public SocialFriend friend;

	public int LevelIdx { get; set; }

	public void Init(int levelIdx, SocialFriend friend)
	{
		LevelIdx = levelIdx;
		this.friend = friend;
		RefreshFriendPic();
	}

	public void RefreshFriendPic()
	{
		textName.SetText(friend != null ? friend.name : string.Empty);
	}
}
