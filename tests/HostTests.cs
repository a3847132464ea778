/*
 * Drives the shipped career level01 through GameHost text commands and checks the result, the
 * captured output, the saved scores and the continue prompt. Another test times
 * MessageDisplayManager messages. StartShippedLevel routes host output into this test's
 * StringWriter, so asserts can search it. Play fails on the first command that GameHost.Command
 * rejects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ParkingGame;
using ParkingGame.Gameplay;
using ParkingGame.Scoring;
using Settings;
using UnityEngine;
using Xunit;

public class HostTests : SceneTest
{
    private readonly StringWriter output = new StringWriter();

    private GameManager StartShippedLevel()
    {
        GameSettings.Instance.levelSettings.GameMode = GameMode.Career;
        GameSettings.Instance.levelSettings.LevelName = "level01";
        GameHost.Output = output;
        GameHost.RegisterPrefabs();
        GameManager game = GameHost.BuildScene();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        return game;
    }

    private static void Play(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.True(GameHost.Command(command));
        }
    }

    [Fact]
    public void ScriptedInputParksOnTheShippedLevelAndSavesTheScore()
    {
        GameManager game = StartShippedLevel();

        // The vehicle is placed twice, the second time with a third number. It then waits long
        // enough for the level to end with a finished result and three stars.
        Play("throttle 1", "wait 1", "place 0 30", "wait 1", "place 20 50 90", "wait 5");

        Assert.True(GameHost.Ended);
        Assert.Equal(GameResult.Finished, game.GameResult);
        Assert.Contains("result: Finished", output.ToString());
        // Index 0 is level01's score for career, normal difficulty and ClassicAmerican. Its best
        // must equal the final score.
        LevelScoreData saved = LevelScoreDataManager.Instance.LoadModeScores(GameMode.Career, GameDifficulty.Normal, VehicleType.ClassicAmerican)[0];
        Assert.Equal(game.Score.finalScore, saved.ScoreBest);
        Assert.Equal(3, saved.StarCount);
    }

    [Fact]
    public void ContinueAnswerAddsTimeOrFailsTheLevel()
    {
        GameManager game = StartShippedLevel();
        // Waiting 80 at full throttle runs past the time limit, and the host prints the Continue
        // menu.
        Play("throttle 1", "wait 80");
        Assert.Contains("menu: Continue", output.ToString());
        float limit = game.TimeLimit;

        // Answering yes resumes play with 15 added to the time limit.
        Play("continue yes");
        Assert.Equal(GameState.Playing, game.GameState);
        Assert.Equal(limit + 15, game.TimeLimit);

        // A second timeout answered with no ends the level as failed.
        Play("wait 80", "continue no", "wait 5");
        Assert.True(GameHost.Ended);
        Assert.Equal(GameResult.Failed, game.GameResult);
    }

    [Fact]
    public void MessagesShowAfterTheirDelayAndGoWhenExpiredOrStopped()
    {
        MessageDisplayManager messages = new GameObject().AddComponent<MessageDisplayManager>();
        List<string> shown = new List<string>();
        messages.MessageShown += message => shown.Add(message.text);
        // "late" appears after a delay of 1 for 2. "alert" appears at once for 1000 and is stopped
        // by its returned id.
        messages.DisplayMessage("late", MessageStyle.Normal, 1, 2);
        int alert = messages.DisplayMessage("alert", MessageStyle.Emergency, 0, 1000);

        EngineHost.Run(0.5f);
        Assert.Equal(new[] { "alert" }, shown);
        messages.StopMessageDisplay(alert);
        // At 1.5, "late" has been shown after "alert". Shown holds only "late", because "alert"
        // was stopped.
        EngineHost.Run(1);
        Assert.Equal(new[] { "alert", "late" }, shown);
        Assert.Equal(new[] { "late" }, messages.Shown.Select(m => m.text));
        // At 3.5, "late" is past its end at 3, so nothing is shown.
        EngineHost.Run(2);
        Assert.Empty(messages.Shown);
    }
}
