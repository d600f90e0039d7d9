/// <summary>
/// Works an example out the way it is done on the soroban, as the numbers the abacus shows after
/// each move; AbacusController.Init plays them one after another.
/// </summary>
public static class AbacusAnimationHelper
{
	/// <summary>
	/// a ± b: b's digits are added or taken away one column at a time, highest first (25 + 17:
	/// 35, 42). a × b: the partial product of each digit of b is added, highest first (12 × 34:
	/// 360, 408). The last step is the result.
	/// </summary>
	public static int[] GetSteps(int a, int b, GameType gameType)
	{
		string digits = b.ToString();
		int[] steps = new int[digits.Length];
		int current = gameType == GameType.Multiply ? 0 : a;
		for (int i = 0; i < digits.Length; i++)
		{
			int place = 1;
			for (int j = i + 1; j < digits.Length; j++)
			{
				place *= 10;
			}

			int digit = digits[i] - '0';
			switch (gameType)
			{
				case GameType.Multiply:
					current += a * digit * place;
					break;
				case GameType.Minus:
					current -= digit * place;
					break;
				default:
					current += digit * place;
					break;
			}
			steps[i] = current;
		}
		return steps;
	}
}
