using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The avatar on the profile panel: a guest's or a signed-in pupil's picture.
/// </summary>
public class SocialManager : Singleton<SocialManager>
{
	[SerializeField] private Image avatarImage;
	[SerializeField] private Sprite guestAvatar;
	[SerializeField] private Sprite userAvatar;

	public void UpdateAvatar()
	{
		avatarImage.sprite = Singleton<Session>.I.IsGuest ? guestAvatar : userAvatar;
	}
}
