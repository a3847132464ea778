/*
 * Drives a full level session through the engine host: StartLevel builds the shipped career scene
 * and waits for the player, Drive gives throttle until play starts, Park moves the vehicle onto
 * the level's waypoint and then its parking place, and AnswerContinue answers the Continue menu.
 * The helpers share the game field, so StartLevel must run before any of them. Tests that need
 * extra or rewritten levels copy the resources to a temporary folder and point Resources.Root at
 * the copy before starting. Level downloads are served by a loopback TCP server that HttpClient
 * reaches through its default proxy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ParkingGame;
using ParkingGame.GameConfiguration;
using ParkingGame.Gameplay;
using ParkingGame.Levels;
using ParkingGame.Scoring;
using Settings;
using UnityEngine;
using Xunit;

/// <summary>
/// The level session (GameManager) as the engine runs it, in the host's scene with the shipped level.
/// </summary>
public class SessionTests : SceneTest
{
    /// <summary>
    /// Set by StartLevel; Drive, Place, Park, AnswerContinue and Download all read it.
    /// </summary>
    private GameManager game;

    private GameManager StartLevel(string level = "level01")
    {
        // Mode and level must be chosen before BuildScene, which loads that level; the game's
        // output is discarded to keep test logs quiet.
        GameSettings.Instance.levelSettings.GameMode = GameMode.Career;
        GameSettings.Instance.levelSettings.LevelName = level;
        GameHost.Output = TextWriter.Null;
        GameHost.RegisterPrefabs();
        game = GameHost.BuildScene();
        // Up to 10 s of engine time for loading; every later helper assumes the session is waiting
        // for the player.
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        return game;
    }

    private void Drive()
    {
        // Full throttle is what takes the session from waiting to playing, expected within 1 s.
        PlayerInput.Instance.Throttle = 1;
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.Playing, 1));
    }

    private void Place(float x, float z, float angle)
    {
        // The height is kept so the vehicle stays on the ground, and velocity is zeroed so it does
        // not keep moving after the jump.
        game.Vehicle.transform.position = new Vector3(x, game.Vehicle.transform.position.y, z);
        game.Vehicle.transform.rotation = Quaternion.Euler(0, angle, 0);
        game.Vehicle.Rigidbody.velocity = Vector3.zero;
    }

    /// <summary>The shipped level's waypoint, then its parking place.</summary>
    private void Park()
    {
        Place(0, 30, 0);
        // One second on the waypoint lets the game count it before the vehicle is moved to the
        // parking place.
        EngineHost.Run(1);
        Place(20, 50, 90);
    }

    private void AnswerContinue(bool accept)
    {
        Assert.True(EngineHost.RunUntil(() => MenuManager.Instance.GetOpenMenu("Continue") != null, 5));
        // The extra second shows the session stays paused while the menu waits for an answer.
        EngineHost.Run(1);
        Assert.True(game.IsPaused);
        MenuManager.Instance.GetOpenMenu("Continue").Answer(accept);
        // One step after answering is enough for the session to unpause.
        EngineHost.Step();
        Assert.False(game.IsPaused);
    }

    /// <summary>A copy of the resources to add level files to.</summary>
    private static string CopyResources()
    {
        string root = Directory.CreateTempSubdirectory("session-resources").FullName;
        foreach (string file in Directory.GetFiles(Resources.Root, "*", SearchOption.AllDirectories))
        {
            // Relative paths are kept, so Resources lookups resolve the same in the copy.
            string copy = Path.Combine(root, Path.GetRelativePath(Resources.Root, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        return root;
    }

    private static string Level01(string root)
    {
        return Path.Combine(root, "Levels", "Career", "level01.bytes");
    }

    [Fact]
    public void PlayedLevelSavesItsBestAndUnlocksTheNext()
    {
        string root = CopyResources();
        // A copy of level01 as level02 gives the career a next level to unlock.
        File.Copy(Level01(root), Path.Combine(root, "Levels", "Career", "level02.bytes"));
        Resources.Root = root;
        StartLevel();
        Assert.Equal(4.5f, game.VehicleSize.totalBounds.size.z, 2);
        Assert.False(game.NextUnlocked);

        Drive();
        Park();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, 10));

        Assert.Equal(GameResult.Finished, game.GameResult);
        Assert.True(game.NextUnlocked);
        // Index 0 is level01 and index 1 the level02 copy.
        List<LevelScoreData> saved = LevelScoreDataManager.Instance.LoadModeScores(GameMode.Career, GameDifficulty.Normal, VehicleType.ClassicAmerican);
        Assert.Equal(game.Score.finalScore, saved[0].ScoreBest);
        Assert.Equal(game.Score.ScoredTime, saved[0].TimeBest);
        Assert.Equal(LevelState.Unlocked, saved[1].LevelState);
        // The last leaderboard registration must name the level and the final score.
        Assert.Equal(("level01", game.Score.finalScore), (LeaderboardManager.Instance.Registered[^1].levelName, LeaderboardManager.Instance.Registered[^1].points));

        // After a restart the session's current score data is expected to show the best just
        // saved.
        game.RestartLevel();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        Assert.Equal(saved[0].ScoreBest, game.CurrentScoreData.ScoreBest);
        Assert.Equal(saved[0].StarCount, game.CurrentScoreData.StarCount);
    }

    [Fact]
    public void TimeOutOffersAContinueThatAddsTimeOrFails()
    {
        StartLevel();
        Drive();
        // Putting elapsed time at the limit runs the clock out, which brings up the Continue menu.
        game.ElapsedTime = game.TimeLimit;
        AnswerContinue(true);
        Assert.Equal(GameState.Playing, game.GameState);
        // After accepting, the time left equals the configured continue increase, within 0.1.
        Assert.Equal(GameConfigDataManager.Instance.Config.TimeSettings.ContinueTimeIncrease, game.TimeLeft, 1);

        // A second time-out, declined this time, ends the level as failed.
        game.ElapsedTime = game.TimeLimit;
        AnswerContinue(false);
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, 10));
        Assert.Equal(GameResult.Failed, game.GameResult);
    }

    [Fact]
    public void CrashContinueRewindsAndResumesWhileACruelCrashFails()
    {
        StartLevel();
        Drive();
        Vector3 start = game.Vehicle.transform.position;
        // 5 units/s along z for 2 s moves the vehicle about 10 units from its start.
        game.Vehicle.Rigidbody.velocity = new Vector3(0, 0, 5);
        EngineHost.Run(2);
        Vector3 crash = game.Vehicle.transform.position;
        game.ElapsedTime = game.TimeLimit - 5;

        // A box 3 units ahead of the vehicle is what it crashes into; with 5 s left the crash must
        // be seen within 1 s.
        GameObject wall = new GameObject("Wall", typeof(BoxCollider));
        wall.transform.position = crash + new Vector3(0, 0, 3);
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.CheckingContinue, 1));
        AnswerContinue(true);
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.Playing, 5));

        // Accepting the continue puts the vehicle back at its starting z, at rest.
        Assert.Equal(start.z, game.Vehicle.transform.position.z, 1);
        Assert.Equal(Vector3.zero, game.Vehicle.Rigidbody.velocity);
        Assert.Equal(10, game.TimeLeft, 1);

        EngineHost.Step();
        // An Other crash context also ends in a Continue offer that resumes play.
        game.StartCrashHandlingProcess(CrashHandling.CrashContext.Other);
        AnswerContinue(true);
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.Playing, 5));

        // A cruel crash fails the level without any Continue answer.
        game.StartCrashHandlingProcess(CrashHandling.CrashContext.CruelCrash);
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, 10));
        Assert.Equal(GameResult.Failed, game.GameResult);
    }

    [Fact]
    public void StepCarriesTimeAndScoreAndRestartGoesBackToTheMainLevel()
    {
        string root = CopyResources();
        // level01 is rewritten so its second step names level01b, a copy kept under Levels/steps.
        LevelData level = Serializer.Deserialize<LevelData>(File.ReadAllBytes(Level01(root)));
        Directory.CreateDirectory(Path.Combine(root, "Levels", "steps"));
        File.Copy(Level01(root), Path.Combine(root, "Levels", "steps", "level01b.bytes"));
        level.Settings.LevelSteps[1] = "level01b";
        File.WriteAllBytes(Level01(root), Serializer.Serialize(level));
        Resources.Root = root;
        StartLevel();
        Drive();
        // The vehicle, score object, 5 s of time and a 2 s penalty are kept so the checks below
        // can tell what carries across the step.
        Vehicle firstVehicle = game.Vehicle;
        IScore score = game.Score;
        game.ElapsedTime = 5;
        game.ApplyTimePenalty(2);

        // Calling this animation ends the current step and loads level01b.
        new GameObject("StepEnd").AddComponent<OnObjectAnimationPlayer>().CallAnimation();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        Assert.Equal("level01b", GameSettings.Instance.levelSettings.LevelName);
        Assert.True(game.ElapsedTime >= 5);
        Assert.Equal(2, game.PenaltyTime);
        Assert.Same(score, game.Score);
        // The first vehicle is destroyed, and compares equal to null, while a new one is spawned
        // for the step.
        Assert.True(firstVehicle == null && game.Vehicle != null);
        Assert.False(game.HasNextStep());
        Drive();
        Park();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, 10));

        // A restart after the last step goes back to level01 with the clock, penalty and score
        // object all new, and the step sequence ahead again.
        game.RestartLevel();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        Assert.Equal("level01", GameSettings.Instance.levelSettings.LevelName);
        Assert.Equal(0, game.ElapsedTime + game.PenaltyTime);
        Assert.NotSame(score, game.Score);
        Assert.True(game.HasNextStep());
        Drive();
        Park();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, 10));
    }

    [Fact]
    public void PauseBulletTimePenaltiesAndExtraTime()
    {
        StartLevel();
        Drive();
        // While paused, one second of engine time must not advance the level clock.
        game.PauseLevel(true);
        float elapsed = game.ElapsedTime;
        EngineHost.Run(1);
        Assert.True(game.IsPaused);
        Assert.Equal(elapsed, game.ElapsedTime);

        // Unpausing in bullet time leaves time running slowed for a while: still under 1 after 1.5
        // s, back to exactly 1 after 2 more.
        game.UnpauseBulletTime();
        EngineHost.Run(1.5f);
        Assert.False(game.IsPaused);
        Assert.InRange(Time.timeScale, 0.01f, 0.99f);
        EngineHost.Run(2);
        Assert.Equal(1, Time.timeScale);

        float left = game.TimeLeft;
        // A 10 s penalty and a 4 s extension leave 6 s less than before.
        game.ApplyTimePenalty(10);
        game.IncreaseTimeLimit(4);
        Assert.Equal(left - 6, game.TimeLeft, 1);

        bool timeUp = false;
        game.TimeUp += () => timeUp = true;
        // A penalty far beyond the time left clamps it to 0 and raises TimeUp.
        game.ApplyTimePenalty(1000);
        Assert.Equal(0, game.TimeLeft);
        Assert.True(timeUp);
    }

    [Fact]
    public void DownloadedLevelIsPlayedToItsEnd()
    {
        string root = CopyResources();
        LevelData other = Serializer.Deserialize<LevelData>(File.ReadAllBytes(Level01(root)));
        // level02 is level01 with its name changed, so a successful download can be told apart by
        // the loaded level's name.
        other.Settings.LevelName = "level02";
        byte[] level02 = Serializer.Serialize(other);
        File.WriteAllBytes(Path.Combine(root, "Levels", "Career", "level02.bytes"), level02);
        Resources.Root = root;
        StartLevel();
        Drive();
        EngineHost.Run(1);
        List<string> answers = new List<string>();
        // Three bytes that are no level: the answer is a serialization error, the current level
        // stays unloaded and the clock keeps running.
        Download(new byte[] { 1, 2, 3 }, answers);
        EngineHost.Run(1);
        Assert.Equal(new[] { "Serialization error" }, answers);
        Assert.False(game.IsLevelLoaded);
        Assert.True(game.ElapsedTime > 2);

        answers.Clear();
        // The request line arrives in proxy form, with the absolute URL, and names the level file
        // under AdManager/Levels.
        Assert.Matches("^GET http://[^/]+/AdManager/Levels/level02.txt ", Download(level02, answers, "level02"));
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer && game.IsLevelLoaded, 10));
        // A single null answer is what a successful download reports.
        Assert.Equal(new string[] { null }, answers);

        Drive();
        Park();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.EndGameScreen, 10));
        Assert.Equal(GameResult.Finished, game.GameResult);
        // Restarting replays the downloaded level02, not level01.
        game.RestartLevel();
        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        Assert.Equal("level02", game.CurrentLevelSettings.LevelName);
    }

    /// <summary>Downloads a level from a loopback server that answers with the file; returns the request line.</summary>
    private string Download(byte[] file, List<string> answers, string level = "level01")
    {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for the
        // proxy address.
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        string requested = null;
        Task serving = Task.Run(() =>
        {
            using (TcpClient client = server.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                // Only the request line is kept; the header lines are read up to the blank line
                // that ends them before the reply is written.
                requested = reader.ReadLine();
                while (reader.ReadLine() != "")
                {
                }
                // Content-Length and Connection: close let the client read the whole body and then
                // see the stream end when the client is disposed.
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + file.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(file, 0, file.Length);
            }
        });
        IWebProxy proxy = HttpClient.DefaultProxy;
        // Requests through HttpClient's default proxy go to this listener whatever host they name;
        // the old proxy is restored in finally so later tests are unaffected.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
        try
        {
            game.LoadLevelWWW(level, answers.Add);
            Assert.True(EngineHost.RunUntil(() => answers.Count > 0, 10));
        }
        finally
        {
            HttpClient.DefaultProxy = proxy;
            server.Stop();
        }
        // The server task must have finished its reply within 5 s.
        Assert.True(serving.Wait(5000));
        return requested;
    }

    [Fact]
    public void ScoresRateTheTimeByTheirRules()
    {
        StartLevel();
        IScore score = game.Score;
        Assert.IsType<LevelScore>(score);

        // One second under the best time: 3 stars and 3000 plus ten points per second left under
        // the default limit.
        game.ElapsedTime = game.BestTime - 1;
        score.CalculatePoints();
        Assert.Equal(3, score.StarCount);
        Assert.Equal(3000 + Mathf.RoundToInt((game.TimeLimitDefault - score.ScoredTime) * 10), score.finalScore);

        // The 2 s penalty counts in the scored time: (BestTime - 1) + 2 = BestTime + 1, which
        // drops to 2 stars.
        game.ApplyTimePenalty(2);
        score.CalculatePoints();
        Assert.Equal((2, game.BestTime + 1), (score.StarCount, score.ScoredTime));

        // Finishing right at the default limit gives the minimum: 1 star and 1000 points.
        game.ElapsedTime = game.TimeLimitDefault;
        score.CalculatePoints();
        Assert.Equal((1, 1000), (score.StarCount, score.finalScore));

        ReverseTimeScore reverse = new ReverseTimeScore();
        // With the 2 s penalty still applied, the scored time is consistent with TimeLimit / 2,
        // scored at 100 points per second.
        game.ElapsedTime = game.TimeLimit / 2 - 2;
        reverse.CalculatePoints();
        Assert.Equal((2, Mathf.RoundToInt(game.TimeLimit / 2 * 100)), (reverse.StarCount, reverse.finalScore));
    }

    [Theory]
    [InlineData(ScoringMode.Drift, 30)]
    [InlineData(ScoringMode.Comfort, -294)]
    public void DriftAndComfortScoresWeighTheDrive(ScoringMode mode, int bonus)
    {
        ScoringMode configured = GameConfigDataManager.Instance.Config.ScoringMode;
        // The scoring mode is read while the level starts, so it is set only for StartLevel and
        // restored in finally, even if starting fails.
        GameConfigDataManager.Instance.Config.ScoringMode = mode;
        try
        {
            StartLevel();
        }
        finally
        {
            GameConfigDataManager.Instance.Config.ScoringMode = configured;
        }
        Drive();
        // One second sliding sideways at 3 units/s, then at rest, gives the drift or comfort score
        // something to weigh.
        game.Vehicle.Rigidbody.velocity = new Vector3(3, 0, 0);
        EngineHost.Run(1);
        game.Vehicle.Rigidbody.velocity = Vector3.zero;
        EngineHost.Run(0.1f);

        game.ElapsedTime = 1;
        game.PlayEndGameAnimation();
        // A plain time score over the same elapsed time isolates the mode's bonus: about +30 for
        // drift and -294 for comfort, within 2.
        LevelScore timeOnly = new LevelScore();
        timeOnly.CalculatePoints();
        Assert.InRange(game.Score.finalScore - timeOnly.finalScore, bonus - 2, bonus + 2);
    }

    [Fact]
    public void CrashHandlingReportsOnceFailsCruelCrashesAndCancelsOnRestart()
    {
        StartLevel();
        List<CrashHandling.CrashHandlingResult> results = new List<CrashHandling.CrashHandlingResult>();
        CrashHandling.Instance.ShouldGameEnd += results.Add;

        // The cruel crash reports nothing after 0.5 s, a failure by 1.5 s, and never opens the
        // Continue menu.
        CrashHandling.Instance.HandleCrash(CrashHandling.CrashContext.CruelCrash, 1);
        EngineHost.Run(0.5f);
        Assert.Empty(results);
        EngineHost.Run(1);
        Assert.Equal(new[] { CrashHandling.CrashHandlingResult.CrashHandlingFailed }, results);
        Assert.Null(MenuManager.Instance.GetOpenMenu("Continue"));

        CrashHandling.Instance.HandleCrash(CrashHandling.CrashContext.RegularCrash);
        // Declining reports a failure; each HandleContinue brings up the Continue menu again, and
        // the one still pending at restart is reported as canceled.
        AnswerContinue(false);
        CrashHandling.Instance.HandleContinue();
        AnswerContinue(true);
        CrashHandling.Instance.HandleContinue();
        EngineHost.Step();
        game.RestartLevel();
        EngineHost.Run(1);
        Assert.Equal(new[] { CrashHandling.CrashHandlingResult.CrashHandlingFailed, CrashHandling.CrashHandlingResult.CrashHandlingFailed,
            CrashHandling.CrashHandlingResult.CrashHandlingContinue, CrashHandling.CrashHandlingResult.CrashHandlingCanceled }, results);

        Assert.True(EngineHost.RunUntil(() => game.GameState == GameState.WaitingForPlayer, 10));
        // Outside play, crash handling goes straight to the end animation as failed, with no
        // Continue offer.
        game.StartCrashHandlingProcess(CrashHandling.CrashContext.Other);
        Assert.Equal((GameState.EndGameAnimation, GameResult.Failed), (game.GameState, game.GameResult));
    }

    [Fact]
    public void ValueChangeTrackerRewindsToEarlierValues()
    {
        // Starts at 1, then becomes 2 at time 1, stays 2 at time 2, and becomes 4 at time 3;
        // before time 1 the initial value is returned.
        ValueChangeTracker<int> tracker = new ValueChangeTracker<int>(1);
        tracker.AddChange(1, 2);
        tracker.AddChange(2, 2);
        tracker.AddChange(3, 4);
        Assert.Equal(new[] { 1, 2, 2, 4 }, new[] { tracker.GetValue(0.5f), tracker.GetValue(1), tracker.GetValue(2.9f), tracker.GetValue(9) });

        // Adding a change at 1.5 drops the later ones, so 7 holds from 1.5 on while 2 still holds
        // at 1.2.
        tracker.AddChange(1.5f, 7);
        Assert.Equal(new[] { 2, 7 }, new[] { tracker.GetValue(1.2f), tracker.GetValue(9) });

        // Removing back to time 0 leaves only the initial value.
        tracker.RemoveToTime(0);
        Assert.Equal(1, tracker.GetValue(9));
    }
}
