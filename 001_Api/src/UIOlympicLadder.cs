/*
 * Shows the olympiad leaderboard. Init opens the panel and continues only when the current game
 * starter is an OlympicManager. It then removes the old rows and requests statistics through the
 * new or old API, depending on Session.IsNewApi. The callback adds yesterday's leader first and
 * then the students in position order, one prefab row each.
 */
using Api.Types;
using System.Linq;
using UnityEngine;

public class UIOlympicLadder : MonoBehaviour
{
	[SerializeField]
	private GameObject ladderItemPrefab;
	[SerializeField]
	private RectTransform content;

	public void Init()
	{
		gameObject.SetActive(true);

		IGameStarter starter = Singleton<DisplayController>.I.ManualStarter.Starter;
		// Exact type comparison, so a subclass of OlympicManager also returns early, leaving the
		// panel open with its old rows.
		if (starter.GetType() != typeof(OlympicManager))
		{
			return;
		}

		ClearList();
		int olympicId = ((OlympicManager)starter).OlympicId;

		if (Session.IsNewApi)
		{
			Api.OlympiadApi.GetStat(olympicId, OnStatReceived);
		}
		else
		{
			Singleton<Session>.I.RequestOlympicStat(OnStatReceived, olympicId);
		}
	}

	public void OnClose()
	{
		gameObject.SetActive(false);
	}

	private void OnStatReceived(OlympicStatisticsRequest olympicStats)
	{
		if (olympicStats.leader_last_day != null
			&& olympicStats.leader_last_day.user != null
			&& !string.IsNullOrEmpty(olympicStats.leader_last_day.user.name))
		{
			// Для того чтоб отобразить, что лидер вчера все еще лидер, а не оказался за раз на первом месте, в колекцию отдел добавляем предыдущего лидера
			AddItem(olympicStats.leader_last_day, true);
		}

		if (olympicStats.students == null)
		{
			return;
		}

		// Sorts ascending by position and writes the result back into the received object.
		olympicStats.students = olympicStats.students.OrderBy(data => data.position).ToArray();

		for (int i = 0; i < olympicStats.students.Length; i++)
		{
			AddItem(olympicStats.students[i], false);
		}
	}

	private void AddItem(OlympicRowData rowData, bool isLeader)
	{
		var item = Instantiate(ladderItemPrefab);
		item.GetComponent<UILadderItem>().Init(rowData, isLeader);
		// SetParent keeps world transforms by default and can change the local scale, so the scale
		// is reset to one afterwards.
		item.transform.SetParent(content.transform);
		item.transform.localScale = Vector3.one;
		item.transform.SetAsLastSibling();
	}

	private void ClearList()
	{
		// The result includes content itself and nested children, so content is skipped; rows are
		// detached first because Destroy takes effect only at the end of the frame.
		var children = content.GetComponentsInChildren<RectTransform>();
		foreach (var child in children)
		{
			if (child != null && child != content)
			{
				child.SetParent(null);
				Destroy(child.gameObject);
			}
		}
	}
}
