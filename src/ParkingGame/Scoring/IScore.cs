namespace ParkingGame.Scoring
{
	/// <summary>
	/// The result of one run, calculated by CalculatePoints when the run finishes. GameManager sets
	/// isFirst and isHighscore when it saves the result.
	/// </summary>
	public interface IScore
	{
		int StarCount { get; }
		int finalScore { get; }
		float ScoredTime { get; }
		bool isFirst { get; set; }
		bool isHighscore { get; set; }

		void CalculatePoints();
	}
}
