using System.Collections;
using UnityEngine;

/// <summary>
/// The sushi on the grandpa's table: after every few answers he eats a piece, which takes a moment
/// and is reported to the game like an animation.
/// </summary>
public class TableManager : Singleton<TableManager>
{
	[SerializeField] private GameObject[] sushiPieces;
	[SerializeField] private int answersPerPiece = 5;
	[SerializeField] private float eatingTime = 1.5f;

	private int answers;

	/// <summary>
	/// Counts an answer; true when a piece is eaten now, and callback is told
	/// Notify(true, CallbackAction.Animation) when it is gone.
	/// </summary>
	public bool CheckSushiEatingEvent(ICallback callback)
	{
		answers++;
		if (answers % answersPerPiece != 0)
			return false;

		foreach (GameObject piece in sushiPieces)
		{
			if (piece.activeSelf)
			{
				StartCoroutine(Eat(piece, callback));
				return true;
			}
		}
		return false;
	}

	private IEnumerator Eat(GameObject piece, ICallback callback)
	{
		yield return new WaitForSeconds(eatingTime);
		piece.SetActive(false);
		callback.Notify(true, CallbackAction.Animation);
	}
}
