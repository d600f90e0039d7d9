using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

/// <summary>
/// Settings of the chosen game, shown on the settings panel beside the start button: the game
/// type, topics (ThemeIds[0] is the main one), digits, seconds per number, numbers per sequence,
/// tasks per round and the topic options. The game hosts and the homework read them from here.
/// </summary>
public class GameSettings : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI capacityText;
	[SerializeField] private TextMeshProUGUI speedText;
	[SerializeField] private TextMeshProUGUI actionsText;

	public List<int> ThemeIds = new List<int> { 0 };

	private GameType gameType;
	private bool oneString;
	private bool randomNumbers;
	private bool showGlyphs;

	/// <summary>
	/// A new game type starts from its first topic without options, as topics differ per game.
	/// </summary>
	public GameType GameType
	{
		get { return gameType; }
		set
		{
			if (gameType == value)
				return;
			gameType = value;
			ThemeIds.Clear();
			ThemeIds.Add(0);
			OptypeStr = string.Empty;
			OpnumStr = string.Empty;
		}
	}

	public Capacity Capacity { get; set; } = Capacity.One;
	/// <summary>
	/// Seconds each number of a sequence is shown.
	/// </summary>
	public float Speed { get; set; } = 1f;
	/// <summary>
	/// Numbers in one sequence.
	/// </summary>
	public int Actions { get; set; } = 5;
	/// <summary>
	/// Right answers that end a round.
	/// </summary>
	public int GameCount { get; set; } = 5;
	/// <summary>
	/// Seconds a multiplication task stays on the abacus; 0 keeps it shown.
	/// </summary>
	public float ShowTime { get; set; } = 3f;
	/// <summary>
	/// Index into UISorobanGamePanel.CalculateTypes; 2 is the value a game restores when it ends.
	/// </summary>
	public int CalculateId { get; set; } = 2;
	public string OptypeStr { get; set; } = string.Empty;
	public string OpnumStr { get; set; } = string.Empty;

	public bool OneString
	{
		get { return oneString; }
		set
		{
			oneString = value;
			Singleton<UIThemesManager>.I?.UpdateOneStringBtn(value);
		}
	}

	public bool RandomNumbers
	{
		get { return randomNumbers; }
		set
		{
			randomNumbers = value;
			Singleton<UIThemesManager>.I?.UpdateRandomBtn(value);
		}
	}

	public bool ShowGlyphs
	{
		get { return showGlyphs; }
		set
		{
			showGlyphs = value;
			Singleton<UIThemesManager>.I?.UpdateShowGlyphsBtn(value);
		}
	}

	private void Awake()
	{
		GameSelectionItem.GameChosenEvent += OnGameChosen;
	}

	private void OnDestroy()
	{
		GameSelectionItem.GameChosenEvent -= OnGameChosen;
	}

	public void Init(bool isActive)
	{
		gameObject.SetActive(isActive);
		if (isActive)
		{
			Refresh();
		}
	}

	/// <summary>
	/// Button index 0 is one digit.
	/// </summary>
	public void OnCapacityPress(int index)
	{
		Capacity = (Capacity)(index + 1);
		Refresh();
	}

	public void OnSpeedPress(int index)
	{
		Speed = SorobanUtility.speedArray[index];
		Refresh();
	}

	public void OnActionsPress(int index)
	{
		Actions = SorobanUtility.actionsArray[index];
		Refresh();
	}

	private void OnGameChosen(IGameStarter starter, GameType chosenType, Type game, INumpadInput numpadInput)
	{
		GameType = chosenType;
	}

	private void Refresh()
	{
		capacityText.text = ((int)Capacity).ToString();
		speedText.text = Speed.ToString(CultureInfo.InvariantCulture);
		actionsText.text = Actions.ToString();

		Singleton<UIThemesManager>.I?.UpdateOneStringBtn(oneString);
		Singleton<UIThemesManager>.I?.UpdateRandomBtn(randomNumbers);
		Singleton<UIThemesManager>.I?.UpdateShowGlyphsBtn(showGlyphs);
	}
}
