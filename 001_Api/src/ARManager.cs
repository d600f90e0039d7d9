using UnityEngine;

/// <summary>
/// Shows the animated model of an issued AR card: the card's asset bundle is loaded and its model
/// placed at the anchor, replacing the one shown before.
/// </summary>
public class ARManager : MonoBehaviour
{
	[SerializeField] private Transform anchor;

	private GameObject shownModel;

	/// <summary>
	/// numericValue is the card's AR code; codes of cards the pupil has not been issued show nothing.
	/// </summary>
	public void LoadAnimation(int numericValue)
	{
		CardResponse card = Singleton<PuzzleManager>.I.GetCard(numericValue);
		if (card == null)
			return;

		Singleton<Session>.I.RequestAssetBundle(card, bundle =>
		{
			if (bundle == null)
				return;

			if (shownModel != null)
			{
				Destroy(shownModel);
			}
			shownModel = Instantiate(bundle.LoadAllAssets<GameObject>()[0], anchor);
		});
	}
}
