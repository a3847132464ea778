namespace ParkingGame.Gameplay
{
	/// <summary>
	/// The stages of a level session, in the order GameManager passes through them.
	/// </summary>
	public enum GameState
	{
		LoadingLevel,
		WaitingForPlayer,
		Playing,
		CheckingContinue,
		EndGameAnimation,
		EndGameScreen,
		RestartingLevel
	}

	public enum GameResult
	{
		Finished,
		Failed
	}
}
