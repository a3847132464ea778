// Stand-in for the leaderboard service: RegisterScore records what it was given (Registered), as
// the service would receive it.
using System.Collections.Generic;
using ParkingGame;

public class LeaderboardManager
{
	private static LeaderboardManager instance;

	public static LeaderboardManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new LeaderboardManager();
			}
			return instance;
		}
	}

	public readonly List<(GameMode mode, GameDifficulty difficulty, VehicleType vehicle, string levelName, int points)> Registered =
		new List<(GameMode, GameDifficulty, VehicleType, string, int)>();

	public void RegisterScore(GameMode mode, GameDifficulty difficulty, VehicleType vehicle, string levelName, int points)
	{
		Registered.Add((mode, difficulty, vehicle, levelName, points));
	}
}
