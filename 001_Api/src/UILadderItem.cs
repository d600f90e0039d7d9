using TMPro;
using UnityEngine;

/// <summary>
/// One olympiad ladder row: place, name, right answers and average time. Yesterday's leader gets
/// the leader mark in place of a number, and the pupil's own row is marked too.
/// </summary>
public class UILadderItem : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI positionText;
	[SerializeField]
	private TextMeshProUGUI nameText;
	[SerializeField]
	private TextMeshProUGUI correctText;
	[SerializeField]
	private TextMeshProUGUI timeText;
	[SerializeField]
	private GameObject leaderMark;
	[SerializeField]
	private GameObject currentUserMark;

	public void Init(OlympicRowData rowData, bool isLeader)
	{
		positionText.text = isLeader ? string.Empty : rowData.position.ToString();
		leaderMark.SetActive(isLeader);
		nameText.text = rowData.user != null ? rowData.user.name : string.Empty;
		currentUserMark.SetActive(rowData.user != null && rowData.user.current_user);
		correctText.text = rowData.answer_correct;
		timeText.text = rowData.answer_avg_time;
	}
}
