/*
 * Exercises a level end to end through the game's singletons. Each test seeds PlayerPrefs, loads
 * the level in a game state with Load, and advances simulated time with Engine.Run. It then checks
 * interface labels, saved prefs and the text printed to the console, which includes analytics
 * events, ads and the browser link. State 0 serves career runs, 1 checkpoint and timed runs, and 2
 * ladders. PlayerPrefs and the singletons are shared by every test, so the constructor wipes the
 * prefs and the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LevelTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own writer, and the
	/// constructor points Console at it.
	/// </summary>
	StringWriter output = new StringWriter();
	/// <summary>
	/// Read on each access, so it follows whichever interface instance is current after a Load.
	/// </summary>
	InterfaceManager ui { get { return InterfaceManager.instance; } }

	/// <summary>
	/// Clears money, unlocks, high scores and other keys written by earlier tests before this test
	/// seeds its own.
	/// </summary>
	public LevelTests()
	{
		PlayerPrefs.DeleteAll();
		Console.SetOut(output);
	}

	/// <summary>
	/// The game state is stored before Level.Load so the level is built for it. Engine.Start then
	/// runs start-up, after which GameManager.instance is ready to return.
	/// </summary>
	static GameManager Load(int gameState)
	{
		PlayerPrefs.SetInt("GameState", gameState);
		Level.Load();
		Engine.Start();
		return GameManager.instance;
	}

	/// <summary>
	/// Running 2.6 s passes the delay between the end of a run and the end screen. The countdown
	/// test shows that delay is under 2.5 s.
	/// </summary>
	static GameManager EndCareerRun(int score)
	{
		GameManager game = Load(0);
		ScoreManager.instance.GiveDirectScore(score);
		game.EndRun();
		Engine.Run(2.6f);
		return game;
	}

	/// <summary>
	/// Car 1 with power 2, torque 3 and nitro 4 yields these expected speed, torque and rear-wheel
	/// friction values. The level has two objectives, so entry 2 stays hidden.
	/// </summary>
	[Fact]
	public void LevelStartSpawnsTheChosenCarWithItsUpgrades()
	{
		PlayerPrefs.SetInt("CurrentCar", 1);
		PlayerPrefs.SetInt("Car1PowerUpgrade", 2);
		PlayerPrefs.SetInt("Car1TorqueUpgrade", 3);
		PlayerPrefs.SetInt("Car1NitroUpgrade", 4);
		GameManager game = Load(1);

		Assert.Equal(new Vector3(10, 0, 5), game.Player.transform.position);
		Assert.Equal(180f, game.playerController.maxSpeed);
		Assert.Equal(670f, game.playerController.EngineTorque);
		WheelCollider wheel = game.Player.transform.FindChild("WheelColliders").GetChild(3).GetComponent<WheelCollider>();
		Assert.Equal(1.4f, wheel.forwardFriction.stiffness, 4);
		Assert.Equal(1.2f, wheel.sidewaysFriction.stiffness, 4);
		Assert.Equal("Drift for 5 seconds", ui.ObjectiveEntries[1].Text);
		Assert.False(ui.ObjectiveEntries[2].IsVisible);
		Assert.Same(game.Player.transform, game.objectiveCamera.target);
		Assert.Contains("Analytics event: LoadLevel / Dust Valley", output.ToString());
		Assert.Equal("Checkpoints: 0", ui.CheckpointScore.Text);
		Assert.Equal(new Vector3(60, 0, 40), ui.MinimapCheckpoint.position);
	}

	/// <summary>
	/// Each 0.76 s step moves the countdown on one label. After GO!, 1.6 s of a 5 s run leaves 3.4
	/// s, shown as 0:03. The next 3.5 s passes the end, which applies the handbrake, and the end
	/// screen follows within 2.5 s.
	/// </summary>
	[Fact]
	public void CountDownStartsTheTimerThatEndsTheRun()
	{
		GameManager game = Load(0);
		game.gameLength = 5;
		game.StartRun();
		Assert.Equal("3", ui.CountDown.Text);
		Engine.Run(0.76f);
		Assert.Equal("2", ui.CountDown.Text);
		Engine.Run(0.76f);
		Assert.Equal("1", ui.CountDown.Text);
		Engine.Run(0.76f);
		Assert.Equal("GO!", ui.CountDown.Text);
		Engine.Run(1.6f);
		Assert.False(ui.CountDown.IsVisible);
		Assert.Equal("0:03", ui.Timer.Text);
		Engine.Run(3.5f);
		Assert.Equal("Time's up!", ui.InfoText.Text);
		Assert.True(game.playerController.andHandBrake);
		Assert.False(ui.EndScreen.IsVisible);
		Engine.Run(2.5f);
		Assert.True(ui.EndScreen.IsVisible);
	}

	/// <summary>
	/// The combo text must change between the first and second second of drifting. StopDrift adds
	/// to the score only in state 0, and EndRun must not add anything afterwards.
	/// </summary>
	[Theory]
	[InlineData(0, true)]
	[InlineData(1, false)]
	public void DriftComboGrowsAndIsBankedInACareer(int gameState, bool banked)
	{
		GameManager game = Load(gameState);
		game.StartDrift();
		Engine.Run(1);
		string firstCombo = ui.Combo.Text;
		Engine.Run(1);
		Assert.True(ui.Combo.IsVisible);
		Assert.NotEqual(firstCombo, ui.Combo.Text);
		game.StopDrift();
		Assert.Equal(banked, ScoreManager.instance.Score > 0);
		int score = ScoreManager.instance.Score;
		game.EndRun();
		Assert.Equal(score, ScoreManager.instance.Score);
	}

	[Fact]
	public void CheckpointsAreCountedAndShown()
	{
		GameManager game = Load(1);
		game.Checkpoint();
		game.Checkpoint();
		Assert.Equal("Checkpoints: 2", ui.CheckpointScore.Text);
	}

	/// <summary>
	/// Money starts at 500 and the stored high score at 2000. A score of 3000 succeeds: it adds
	/// 4000 money, sets the key named by NextUnlock and replaces the key named by ScoreString. A
	/// score of 1000 fails and leaves all three unchanged.
	/// </summary>
	[Theory]
	[InlineData(3000, "Mission Complete!", 4500, 1, 3000)]
	[InlineData(1000, "Not enough points!", 500, 0, 2000)]
	public void CareerRunEndsOnThePointsForTheFirstThreePlaces(int score, string header, int money, int unlocked, int highScore)
	{
		PlayerPrefs.SetInt("Money", 500);
		PlayerPrefs.SetString("NextUnlock", "Level2Unlocked");
		PlayerPrefs.SetString("ScoreString", "Level1HighScore");
		PlayerPrefs.SetInt("Level1HighScore", 2000);
		EndCareerRun(score);
		Assert.Equal(header, ui.EndHeader.Text);
		Assert.Equal(money, PlayerPrefs.GetInt("Money"));
		Assert.Equal(unlocked, PlayerPrefs.GetInt("Level2Unlocked"));
		Assert.Equal(highScore, PlayerPrefs.GetInt("Level1HighScore"));
		Assert.True(ui.EndScreen.IsVisible);
	}

	/// <summary>
	/// With LastPlayedLevel 3, a finished timed run sets both Level5Unlocked and TimedRun2Unlocked
	/// and adds 4000 money. Otherwise neither key is written. The info text appears at once, the
	/// end header 2.6 s later.
	/// </summary>
	[Theory]
	[InlineData(true, "Finish!", "Mission Complete!", 4500)]
	[InlineData(false, "Time's up!", "Not fast enough!", 500)]
	public void TimedRunEndsOnTheLastCheckpoint(bool completed, string text, string header, int money)
	{
		PlayerPrefs.SetInt("Money", 500);
		PlayerPrefs.SetInt("LastPlayedLevel", 3);
		PlayerPrefs.SetString("NextUnlock", "TimedRun2Unlocked");
		GameManager game = Load(1);
		game.timedRunCompleted = completed;
		game.EndRun();
		Assert.Equal(text, ui.InfoText.Text);
		Engine.Run(2.6f);
		Assert.Equal(header, ui.EndHeader.Text);
		Assert.Equal(money, PlayerPrefs.GetInt("Money"));
		Assert.Equal(completed ? 1 : 0, PlayerPrefs.GetInt("Level5Unlocked"));
		Assert.Equal(completed ? 1 : 0, PlayerPrefs.GetInt("TimedRun2Unlocked"));
	}

	/// <summary>
	/// The rank is zero-based. Rank 0 is shown as Rank 1 and shared as 1st, and rank 6 as Rank 7
	/// and 7th, which covers the three special suffixes and the th case.
	/// </summary>
	[Theory]
	[InlineData(0, "1st")]
	[InlineData(1, "2nd")]
	[InlineData(2, "3rd")]
	[InlineData(6, "7th")]
	public void LeaderboardRankIsShownAndShared(int rank, string ordinal)
	{
		GameManager game = EndCareerRun(5000);
		game.UpdateRankSuccess(rank);
		Assert.Equal("Your score placed you on Rank " + (rank + 1) + " on this track!", ui.Rank.Text);
		game.ShareToFacebook();
		Assert.Contains("+on+Dust+Valley+and+ranked+" + ordinal + "!&picture=", output.ToString());
	}

	/// <summary>
	/// Every parameter is URL-encoded, with spaces as + and colons, slashes and commas as
	/// %-escapes. The score of 5000 is written with a thousands separator. The redirect is the last
	/// parameter, so the printed line ends right after it.
	/// </summary>
	[Fact]
	public void ShareOpensTheFeedDialogWithEveryParameterEscaped()
	{
		EndCareerRun(5000).ShareToFacebook();
		Assert.Contains("Browser opens https://www.facebook.com/dialog/feed?app_id=100000000000001"
			+ "&link=https%3A%2F%2Fplay.google.com%2Fstore%2Fapps%2Fdetails%3Fid%3Dcom.example.dustdriftracing3d"
			+ "&name=Dust+Drift+Racing+3D+Driver&caption=New+Highscore!&description=I+scored+5%2C000+points+on+Dust+Valley!&picture=https%3A%2F%2F", output.ToString());
		Assert.Contains("&redirect_uri=http%3A%2F%2Fwww.facebook.com%2F" + Environment.NewLine, output.ToString());
	}

	/// <summary>
	/// Opponents hold placements 2, 4, 6 and so on, and lower numbers rank higher. A player on 5
	/// comes third, behind 2 and 4, and a player on 7 comes fourth. Third place adds 10000 money
	/// and unlocks the session after ThisSession 2. Fourth gives nothing.
	/// </summary>
	[Theory]
	[InlineData(5, 3, "3rd place!", 10500, 1)]
	[InlineData(7, 4, "4th place!", 500, 0)]
	public void SessionStandingsRankThePlayerAndEndTheCareer(int playerPlacement, int place, string winner, int money, int unlocked)
	{
		PlayerPrefs.SetInt("Money", 500);
		PlayerPrefs.SetInt("SessionLevel", 4);
		PlayerPrefs.SetInt("ThisSession", 2);
		PlayerPrefs.SetInt("PlayerPlacement", playerPlacement);
		GameManager game = Load(0);
		// Even placements in opponent order, so none ties the player's odd value.
		for (int i = 0; i < LevelManager.instance.Opponents.Length; i++)
			PlayerPrefs.SetInt(LevelManager.instance.Opponents[i] + "Placement", (i + 1) * 2);
		game.showEndScores();
		Engine.Run(1.5f);
		Assert.Equal("Player", ui.EndScoreEntries[place - 1].transform.GetChild(0).GetComponent<dfLabel>().Text);
		Assert.True(ui.ScoreSelection.IsVisible);
		Assert.True(ui.EndCareerButton.IsVisible);
		game.EndCareer();
		Assert.Equal(winner, ui.WinnerLabel.Text);
		Assert.Equal(money, PlayerPrefs.GetInt("Money"));
		Assert.Equal(unlocked, PlayerPrefs.GetInt("Session3Unlocked"));
	}

	/// <summary>
	/// The player loses the first round: the entry is greyed and absent from round 2. The first
	/// ContinueLadder saves round 1 and its entries. The second plays out the remaining rounds,
	/// leaving the player 12th with no reward, no money change and no scene load requested.
	/// </summary>
	[Fact]
	public void LadderPlaysOutEveryRoundOnceThePlayerLoses()
	{
		PlayerPrefs.SetInt("Money", 500);
		GameManager game = Load(2);
		game.showLadder();
		Engine.Run(5);
		Assert.Equal(Color.grey, ui.LadderEntries[0].Color);
		Assert.DoesNotContain("Player", Account.instance.currentLadder.Round2);
		Assert.True(ui.NextLadderButton.IsVisible);
		game.ContinueLadder();
		Assert.Equal(1, PlayerPrefs.GetInt("LadderRound"));
		Assert.Equal("Player", PlayerPrefs.GetString("Round1Entry0"));
		Engine.Run(3);
		game.ContinueLadder();
		Engine.Run(2.5f);
		Assert.Equal("12th place!", ui.WinnerLabel.Text);
		Assert.Equal("Place 3rd or better to claim a reward ", ui.RewardLabel.Text);
		Assert.Equal(500, PlayerPrefs.GetInt("Money"));
		Assert.True(ui.EndScreen.IsVisible);
		Assert.Null(Engine.sceneAsked);
	}

	/// <summary>
	/// Money starts at 0 because the prefs were wiped, so the final 30000 is the whole championship
	/// reward. With Championship 2 the win also sets HardChampionshipUnlocked.
	/// </summary>
	[Fact]
	public void LadderReloadsTheLevelForEachRoundThePlayerWinsAndRewardsTheChampion()
	{
		PlayerPrefs.SetInt("Championship", 2);
		for (int round = 0; round < 3; round++)
		{
			// Each pass loads again, playing out the reload of the current scene that
			// ContinueLadder requests.
			GameManager game = Load(2);
			Account.Ladder ladder = Account.instance.currentLadder;
			ladder.playerWins = true;
			game.showLadder();
			Engine.Run(5);
			// The third win has no next round to check, so the loop stops before ContinueLadder.
			if (round == 2) break;
			List<string> next = round == 0 ? ladder.Round2 : ladder.Round3;
			Assert.Equal("Player", next[0]);
			Assert.Equal(next[1], PlayerPrefs.GetString("NextOpponent"));
			game.ContinueLadder();
			Assert.Equal(round + 1, PlayerPrefs.GetInt("LadderRound"));
			Assert.Equal(Application.loadedLevel, Engine.sceneAsked);
		}
		Assert.Equal("Player", Account.instance.currentLadder.winner);
		Assert.Equal("1st place!", ui.WinnerLabel.Text);
		Assert.Equal(30000, PlayerPrefs.GetInt("Money"));
		Assert.Equal(1, PlayerPrefs.GetInt("HardChampionshipUnlocked"));
	}

	/// <summary>
	/// With wheel 0 off the ground and the car at rest, it is put upright and lifted to y 1.5
	/// between 1.9 s and 2.1 s. A speed of 5 m/s, or marking wheel 0 grounded, leaves it flipped.
	/// </summary>
	[Theory]
	[InlineData(false, 0f, true)]
	[InlineData(false, 5f, false)]
	[InlineData(true, 0f, false)]
	public void FlippedCarIsPutBackOnItsWheelsAfterTwoSeconds(bool grounded, float speed, bool recovered)
	{
		GameManager game = Load(0);
		game.Player.transform.FindChild("WheelColliders").GetChild(0).GetComponent<WheelCollider>().isGrounded = grounded;
		game.Player.transform.eulerAngles = new Vector3(0, 90, 180);
		game.playerRigidbody.velocity = new Vector3(speed, 0, 0);
		Engine.Run(1.9f);
		Assert.Equal(180, game.Player.transform.eulerAngles.z);
		Engine.Run(0.2f);
		Assert.Equal(recovered ? 0 : 180, game.Player.transform.eulerAngles.z);
		Assert.Equal(recovered ? 1.5f : 0, game.Player.transform.position.y);
	}

	/// <summary>
	/// The drift is cut off before StopDrift, so nothing is banked. The car returns to the spawn of
	/// (10, 0, 5), raised to y 1.5.
	/// </summary>
	[Fact]
	public void DeathEndsTheComboUnscoredAndPutsTheCarBackAtTheSpawn()
	{
		GameManager game = Load(0);
		game.StartDrift();
		Engine.Run(1);
		game.Player.transform.position = new Vector3(300, -20, 90);
		game.Death();
		Engine.Run(1);
		Assert.False(ui.Combo.IsVisible);
		Assert.Equal(0, ScoreManager.instance.Score);
		Assert.Equal(new Vector3(10, 1.5f, 5), game.Player.transform.position);
	}

	/// <summary>
	/// The camera pulls back to 20 at once. Slow motion at 0.7 is still on after 2 s of engine time
	/// but over by 2.2 s, when the camera is back at 6.4.
	/// </summary>
	[Fact]
	public void SpecialDestructionWidensTheCameraInSlowMotionForASecondAndAHalf()
	{
		GameManager game = Load(0);
		game.SpecialDestruction();
		Assert.Equal(20, game.objectiveCamera.distance);
		Engine.Run(2);
		Assert.Equal(0.7f, Time.timeScale);
		Engine.Run(0.2f);
		Assert.Equal(1, Time.timeScale);
		Assert.Equal(6.4f, game.objectiveCamera.distance);
	}

	/// <summary>
	/// Quit and Retry each show one ad, so splitting the output on the ad text gives three pieces.
	/// </summary>
	[Fact]
	public void QuitLoadsTheGarageAndRetryTheLevelAfterAnAd()
	{
		GameManager game = Load(0);
		game.Quit();
		Assert.True(ui.LoadingScreen.IsVisible);
		Assert.Equal("Garage", Engine.sceneAsked);
		Load(0).Retry();
		Assert.Equal(Application.loadedLevel, Engine.sceneAsked);
		Assert.Equal(3, output.ToString().Split("Ad shown").Length);
	}

	/// <summary>
	/// The shape is read before the overwrite. Every prop is expected to match the first one's
	/// vertices, so the props here share one original shape.
	/// </summary>
	[Fact]
	public void ResetDeformGivesEveryPropItsShapeBack()
	{
		GameManager game = Load(0);
		Mesh[] meshes = LevelData.instance.Deformables.Select(prop => prop.GetComponent<MeshFilter>().mesh).ToArray();
		Vector3[] shape = meshes[0].vertices;
		foreach (Mesh mesh in meshes) mesh.vertices = new[] { Vector3.zero };
		game.ResetDeform();
		foreach (Mesh mesh in meshes) Assert.Equal(shape, mesh.vertices);
	}

	/// <summary>
	/// The tour shows each objective for about 2.6 s. The ramp objective moves the camera to z
	/// 71.6, while the drift objective aims it at the car. Afterwards the window closes and the yaw
	/// returns to 0.
	/// </summary>
	[Fact]
	public void ObjectivesTourVisitsEachOpenObjectiveThenReturnsToTheCar()
	{
		GameManager game = Load(0);
		ui.ShowObjectives();
		Assert.True(ui.ObjectiveWindow.IsVisible);
		Assert.Equal("Jump over the ramp", ui.ObjectiveDescription.Text);
		Assert.Equal(71.6f, game.objectiveCamera.transform.position.z, 4);
		Engine.Run(2.6f);
		Assert.Equal("Drift for 5 seconds", ui.ObjectiveDescription.Text);
		Assert.Same(game.Player.transform, game.objectiveCamera.target);
		Engine.Run(2.6f);
		Assert.False(ui.ObjectiveWindow.IsVisible);
		Assert.Equal(0, game.objectiveCamera.yawAngle);
	}

	/// <summary>
	/// Stopping right after the tour starts leaves the first description in place, hides the window
	/// and puts the camera back on the car.
	/// </summary>
	[Fact]
	public void StopShowObjectivesSkipsTheTour()
	{
		GameManager game = Load(0);
		ui.ShowObjectives();
		game.StopShowObjectives();
		Engine.Run(2.6f);
		Assert.Equal("Jump over the ramp", ui.ObjectiveDescription.Text);
		Assert.False(ui.ObjectiveWindow.IsVisible);
		Assert.Same(game.Player.transform, game.objectiveCamera.target);
	}
}
