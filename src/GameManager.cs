/*
 * Runs one driving session in the scene. Start brings up the account, level and interface managers
 * in order, spawns the chosen car with its upgrade values and points the camera at it. Each frame
 * it watches for a stuck or overturned car and counts down a timed run. Each physics step it
 * builds drift score while a drift is active. When time runs out, EndRun freezes the car and
 * EndSessionRun pays rewards and writes unlocks and high scores to PlayerPrefs, depending on the
 * game mode. For championships, ShowLadder and ContinueLadder play out an eight-entry knockout
 * bracket over three rounds, saving it to PlayerPrefs between races.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class GameManager : MonoBehaviour {

	/// <summary>
	/// Assigned in Start, so any component that reads it before this Start has run sees null or a
	/// previous scene's object.
	/// </summary>
	public static GameManager instance;

    public GameObject RealisticCarTest;
   
    public GameObject Player;
	public CarControllerV2 playerController;
    public Drivetrain playerMotor;
    public CarDynamics carDynamics;
    public Rigidbody playerRigidbody;
	public AxisCarController playerAxis;
	/// <summary>
	/// The account's entry for the selected car, set in Start before SetPlayerValues; it supplies
	/// the model, base power and torque, upgrade levels and the drift score multiplier.
	/// </summary>
	public Account.Car CurrentCar;
	public Transform spawnPosition;
	/// <summary>
	/// Written from outside this class while a drift runs; FixedUpdate turns it into a per-step
	/// bonus of Clamp(10 - driftValue, 1, 10), so lower values score more.
	/// </summary>
	public float driftValue;
	/// <summary>
	/// Set while the car is off its wheels and nearly stopped; flippedTimer accumulates only while
	/// this is true.
	/// </summary>
	private bool startFlippedTimer = false;
	/// <summary>
	/// Cleared only after a reset fires, so time from separate stuck spells adds up toward the
	/// 2-second limit.
	/// </summary>
	private float flippedTimer;
	/// <summary>
	/// NonSerialized keeps these code defaults even if the scene or prefab stores other values.
	/// </summary>
	[System.NonSerialized]
	public int StuntPoints = 250;
	[System.NonSerialized]
	public int ExtraPoints = 250;
	[System.NonSerialized]
	public int DestructionPoints = 250;
	[System.NonSerialized]
	public int DeformablePoints = 5;
	public float maxNitro;
	private float startDistance;
	public bool driftStarted = false;
	private float driftStartTime;
	/// <summary>
	/// Drift tuning: d_scorePerSecond feeds both the per-step bonus (divided by 3) and
	/// getDriftScore, and d_multiplierFactor is the number of seconds per combo multiplier step.
	/// </summary>
	private float d_scorePerSecond = 50;
	private float d_multiplierFactor = 0.75f;
    private float d_scorePerSpeed = 5.0f;
	private float driftScore;
	/// <summary>
	/// Drift bookkeeping, reset by StartDrift: lastPos is the last sampled car position and
	/// distTravelled is the path length summed from those samples.
	/// </summary>
	private Vector3 startPos;
	private Vector3 lastPos;
	private float distTravelled;
	public CarCameras objectiveCamera;
	[System.NonSerialized]
	public float origRotationDamping = 3f;
    
	public float gameLength = 120f;
	/// <summary>
	/// Seconds elapsed in the current run; the clock shows gameLength minus this value.
	/// </summary>
	private float gameTime;
	public bool startTimer = false;
	/// <summary>
	/// Frame counter that limits redraws of the timer label to every third frame.
	/// </summary>
	private int updateTimer = 0;
	public bool newLevel = false;
	/// <summary>
	/// Decides between the finish and time's-up results in EndRun and EndSessionRun; this class
	/// never sets it.
	/// </summary>
	public bool timedRunCompleted = false;
	public int checkpointCounter = 0;
	public dfFontBase font;
	/// <summary>
	/// Share text built by EndSessionRun, ending in "!", which UpdateRankSuccess strips and extends
	/// with the rank.
	/// </summary>
	private string facebookText;
	private string facebookHighscore;
	public AudioSource Music;
	public AudioSource Crash;
	public AudioSource Button;
	public AudioSource engineAudio;
	public AudioSource skidAudio;
	public AudioSource crashAudio;
    /// <summary>
    /// One-based finishing position, default 12; set by ShowEndScores, forced to 1 by
    /// ContinueLadder when the player wins the bracket, and read for rewards.
    /// </summary>
    private int placement = 12;

	/// <summary>
	/// The order matters: the account must be started before the level manager, LevelData.instance
	/// is only valid after startLevelData, and CurrentCar must be set before SetPlayerValues spawns
	/// the car.
	/// </summary>
	void Start () {
		instance = this;
	
		Time.timeScale = 1f;

		((Account)FindObjectOfType(typeof(Account))).startAccount();
		
		LevelData currentLevelData = ((LevelManager)FindObjectOfType(typeof(LevelManager))).StartLevelManager();
		currentLevelData.startLevelData();

		((InterfaceManager)FindObjectOfType(typeof(InterfaceManager))).startInterfaceManager();
		
		Analytics.gua.sendEventHit("LoadLevel", LevelData.instance.Name);
		
		InterfaceManager.instance.SetObjectiveEntries();
		
		// Account.CurrentCar is used as the index into the account's car list.
		CurrentCar = Account.instance.Cars[Account.instance.CurrentCar];
		
		SetPlayerValues();

        // Timed runs show the checkpoint score and a marker on the level's checkpoint object from
        // the start.
        if (Account.instance.gameState == Account.GameState.TimedRun)
        {
            InterfaceManager.instance.SetCheckpointScore();
            InterfaceManager.instance.SetCheckpoint(LevelData.instance.checkPointObject.transform);
        }
        

            // StopShowObjectives needs the spawned Player, so it can only run after
            // SetPlayerValues; it puts the camera straight behind the car.
            objectiveCamera.startCarCameras();
            StopShowObjectives();
	}
	

	/// <summary>
	/// Handles flip recovery and the timed-run clock; either part can end in ResetCarPosition or
	/// EndRun.
	/// </summary>
	public void Update () {
		if(playerController != null)
		{
			// A car that is not fully on its wheels and slower than 2 counts as stuck; after 2
			// seconds of stuck time it is reset.
			if(!playerController.AllWheelsOnGround() && playerController.Speed < 2){
				startFlippedTimer = true;
			} else{
				startFlippedTimer = false;
			}
			
			if(startFlippedTimer){
				flippedTimer += Time.deltaTime;
				if(flippedTimer >= 2){
					ResetCarPosition();
					flippedTimer = 0;
					startFlippedTimer = false;
				}
			}
		}

		
		// startTimer is set by StartTimerEnd at "GO!" and cleared by EndRun, so EndRun fires once
		// when the clock reaches gameLength.
		if(startTimer){
			gameTime += Time.deltaTime;
			updateTimer++;
			if(updateTimer > 2)
			{
				// Example: gameLength 120 and gameTime 45.3 leave 74.7 seconds; Floor(74.7 / 60) =
				// 1 and Floor(74.7 % 60) = 14 give "1:14".
				InterfaceManager.instance.Timer.Text = string.Format("{0:0}:{1:00}", Mathf.Floor((gameLength - gameTime) / 60), Mathf.Floor((gameLength - gameTime) % 60));
				updateTimer = 0;
			}

			if(gameTime >= gameLength)
			{
				EndRun();
			}
		}
	}

	/// <summary>
	/// While a drift runs, adds a fixed bonus every physics step and pushes the running score and
	/// combo multiplier to the interface; the minimap is refreshed on every step.
	/// </summary>
	public void FixedUpdate()
    {
		if(driftStarted)
        {
            // RoundToInt of the elapsed time reaches 1 only after about half a second, so very
            // short slides add nothing and StopDrift applies the same test.
            if (Mathf.RoundToInt(Time.time - driftStartTime) >= 1)
            {
                // Example: driftValue 0 gives Clamp(10, 1, 10) * (50 / 3), about 166.7 points per
                // physics step; driftValue 12 is clamped up to 1, about 16.7 points.
                driftScore = driftScore + Mathf.Clamp((10 - driftValue), 1, 10) * (d_scorePerSecond/3);
                // Displayed score is (speed score + accumulated bonus) times the car's multiplier,
                // with the integer division by 10 after rounding.
                int currentScore = Mathf.RoundToInt((getDriftScore() + driftScore) * CurrentCar.scoreMultiplier) / 10;
                // Distance is sampled only on steps that pass the half-second test, so the first
                // sample covers the whole path since StartDrift.
                distTravelled = distTravelled + Mathf.Abs((lastPos - playerController.transform.position).magnitude);
                lastPos = playerController.transform.position;
                // Combo multiplier is elapsed seconds divided by 0.75, rounded: after 2 seconds it
                // is RoundToInt(2.67) = 3.
                InterfaceManager.instance.SetCombo(currentScore, Mathf.RoundToInt((Time.time - driftStartTime) / d_multiplierFactor));
            }
		}
		
		InterfaceManager.instance.UpdateMinimap();
	}
	
	/// <summary>
	/// Shares the end-of-run text; facebookText is null until EndSessionRun has run in Career mode.
	/// </summary>
	public void ShareToFacebook()
	{
        ShareToFacebook("https://play.google.com/store/apps/details?id=com.example.dustdriftracing3d", "Dust Drift Racing 3D Driver", "New Highscore!",
		                facebookText,
		                "https://lh6.ggpht.com/iJgVo_FTacqy0rZrtERj5Ol6ec5HA332omO1BuPSy2DiIAzvjeMc085NodSVg7rKG8w=w300-rw",
		                "http://www.facebook.com/");
	}
	
	/// <summary>
	/// Builds a Facebook share-dialog URL from the account's endpoint and app id, with each
	/// parameter URL-escaped, and opens it through the platform.
	/// </summary>
	private void ShareToFacebook(string linkParameter, string nameParameter, string captionParameter, string descriptionParameter, string pictureParameter, string redirectParameter)
	{
		Application.OpenURL(
			Account.instance.publicationCodes.FACEBOOK_URL +
			"?app_id=" + Account.instance.publicationCodes.FACEBOOK_APP_ID +
			"&link=" + WWW.EscapeURL(linkParameter) +
			"&name=" + WWW.EscapeURL(nameParameter) +
			"&caption=" + WWW.EscapeURL(captionParameter) +
			"&description=" + WWW.EscapeURL(descriptionParameter) +
			"&picture=" + WWW.EscapeURL(pictureParameter) +
			"&redirect_uri=" + WWW.EscapeURL(redirectParameter));
	}
	
	/// <summary>
	/// Speed part of the drift score: elapsed * 50 * averageSpeed squared, rounded, then
	/// integer-divided by 20. Example: 20 units in 2 seconds gives averageSpeed 10, 2 * 50 * 100 =
	/// 10000, and 10000 / 20 = 500. The speed is squared, so doubling it multiplies this part by
	/// four.
	/// </summary>
	public int getDriftScore()
    {
        float averageSpeed = distTravelled / (Time.time - driftStartTime);
        return Mathf.RoundToInt((Time.time - driftStartTime) * (d_scorePerSecond * (averageSpeed * averageSpeed))) / 20;
	}
	
	/// <summary>
	/// Resets every drift accumulator to the car's current position and the current time; both
	/// StartDrift and StopDrift are called from outside this class, and EndRun also calls
	/// StopDrift.
	/// </summary>
	public void StartDrift()
    {
		driftStartTime = Time.time;
		startPos = playerController.transform.position;
		lastPos = playerController.transform.position;
		distTravelled = 0;
		driftValue = 0;
		driftScore = 0;
		driftStarted = true;
	}
	
	public void StopDrift()
    {
		// Only drifts that pass the same half-second test as FixedUpdate are scored; in every case
		// driftStarted is cleared afterward.
		if(driftStarted && Mathf.RoundToInt(Time.time - driftStartTime) >= 1)
        {
            int currentScore = Mathf.RoundToInt((getDriftScore() + driftScore) * CurrentCar.scoreMultiplier) / 10;

            if(Account.instance.gameState == Account.GameState.Career){
				// Career only: the banked score is the display score times the combo multiplier.
				// Example: 120 points after 2 seconds gives 120 * 3 = 360.
				ScoreManager.instance.GiveDirectScore(currentScore * Mathf.RoundToInt((Time.time - driftStartTime)/ d_multiplierFactor));
            }
		}
		
		driftStarted = false;
	}

	/// <summary>
	/// Counts a collected checkpoint and refreshes its display.
	/// </summary>
	public void Checkpoint()
	{
		checkpointCounter++;
		InterfaceManager.instance.SetCheckpointScore();
	}
	
	/// <summary>
	/// Spawns the current car at the level spawn point and applies upgrades. Example: StartPower
	/// 100 with 3 power upgrades at 5 each gives maxSpeed 115.
	/// </summary>
	public void SetPlayerValues()
    {
		Player = Instantiate(CurrentCar.Model, LevelData.instance.spawn.position, LevelData.instance.spawn.rotation) as GameObject;
		playerRigidbody = Player.GetComponent<Rigidbody>();
		playerController = Player.GetComponent<CarControllerV2>();
		playerController.maxSpeed = CurrentCar.StartPower + (CurrentCar.PowerUpgrade * Account.instance.PowerPerUpgrade);
		playerController.EngineTorque = CurrentCar.StartTorque + (CurrentCar.TorqueUpgrade * Account.instance.TorquePerUpgrade);

		// Every child of the model's "WheelColliders" object must carry a WheelCollider. Friction
		// curves come from the account for this car index and its NitroUpgrade level.
		foreach(Transform t in Player.transform.FindChild("WheelColliders"))
        {
			WheelCollider wheelCollider = t.GetComponent<WheelCollider>();
			wheelCollider.forwardFriction = Account.instance.getForwardWheelCollider(Account.instance.CurrentCar, CurrentCar.NitroUpgrade);
			wheelCollider.sidewaysFriction = Account.instance.getSidewardWheelCollider(Account.instance.CurrentCar, CurrentCar.NitroUpgrade);
		}
	}
	
	/// <summary>
	/// Pulls the camera out to the side and slows time to 0.7. Invoke counts scaled time, so the
	/// 1.5-second restore takes about 2.1 real seconds.
	/// </summary>
	public void SpecialDestruction()
	{
		objectiveCamera.yawAngle = 60;
		objectiveCamera.height = 9;
		objectiveCamera.distance = 20;
		Time.timeScale = 0.7f;
		Invoke("resetSpecialDestruction", 1.5f);
	}
	
	/// <summary>
	/// Restores the camera values that StopShowObjectives uses and returns time to normal speed.
	/// </summary>
	public void resetSpecialDestruction()
	{
		objectiveCamera.distance = 6.4f;
		objectiveCamera.height = 2.7f;
		objectiveCamera.yawAngle = 0f;
		Time.timeScale = 1f;
	}

	/// <summary>
	/// Ends the current combo, may move the car to spawnPosition, and then lifts and levels it with
	/// ResetCarPosition.
	/// </summary>
	public void Death(){
		ScoreManager.instance.EndCombo();
		float startPositionX = Player.transform.position.x;
		float startPositionZ = Player.transform.position.z;

		if(Mathf.Abs(startPositionX - Player.transform.position.x) < 0.2f){
			if(Mathf.Abs(startPositionZ - Player.transform.position.z) < 0.2f){
				Player.transform.position = spawnPosition.position;
			}
		}
		
		ResetCarPosition();
	}

	/// <summary>
	/// Shows the loading screen before the coroutine starts, so it covers the asynchronous load of
	/// the "Garage" scene.
	/// </summary>
	public void Quit(){
		InterfaceManager.instance.LoadingScreen.IsVisible = true;
		StartCoroutine(LoadMenu());
	}

	private IEnumerator LoadMenu(){
		InterfaceManager.instance.ShowAd();
		AsyncOperation async = Application.LoadLevelAsync("Garage");
		yield return async;
	}
	
	/// <summary>
	/// Shows an ad and then reloads the current scene synchronously, which restarts the session
	/// through Start.
	/// </summary>
	public void Retry(){
		InterfaceManager.instance.ShowAd();
		Application.LoadLevel(Application.loadedLevel);
	}
	
	/// <summary>
	/// Rebuilds the mesh of every deformable object listed by the level.
	/// </summary>
	public void ResetDeform(){
		foreach(DeformableCar deformable in LevelData.instance.Deformables){
			deformable.ReformMesh();
		}
	}

	/// <summary>
	/// Stops the clock, applies the handbrake and cuts throttle so the car coasts to a stop. Any
	/// open drift is scored before the results coroutine starts.
	/// </summary>
	public void EndRun()
	{
		startTimer = false;
		playerController.andHandBrake = true;
		playerController.motorInput = 0;
	
		if(timedRunCompleted){
			InterfaceManager.instance.ShowTextFinish();
		} else {
			InterfaceManager.instance.ShowTextTimesUp();
		}
		
		StopDrift();
		// The results screen appears after the 2.5-second delay inside EndSessionRun.
		StartCoroutine(EndSessionRun());
		Analytics.gua.sendEventHit("EndRun", LevelData.instance.Name);
	}
	
	public void StartRun()
	{
		StartCoroutine(StartTimer());
	}

	/// <summary>
	/// Counts 3, 2, 1 at 0.75-second steps. At "GO!" the run clock starts, and the label is hidden
	/// 1.5 seconds later.
	/// </summary>
	public IEnumerator StartTimer()
	{

        InterfaceManager.instance.CountDown.Text = "3";
		InterfaceManager.instance.CountDown.IsVisible = true;
		float timer = 0.75f;
		yield return new WaitForSeconds(timer);

        InterfaceManager.instance.CountDown.Text = "2";
		yield return new WaitForSeconds(timer);

        InterfaceManager.instance.CountDown.Text = "1";
		yield return new WaitForSeconds(timer);

        InterfaceManager.instance.CountDown.Text = "GO!";
		StartTimerEnd();

		yield return new WaitForSeconds(timer * 2);
        InterfaceManager.instance.CountDown.IsVisible = false;
		yield return 0;
	}
	
	/// <summary>
	/// Starts the run clock from zero and gives the camera its normal damping back after the
	/// objective tour.
	/// </summary>
	public void StartTimerEnd()
	{
		gameTime = 0;
		startTimer = true;
		objectiveCamera.rotationDamping = origRotationDamping;
		Analytics.gua.sendEventHit("StartRun", LevelData.instance.Name);
	}
	
	/// <summary>
	/// After 2.5 seconds, fills the end screen for the active mode. Career pays out by score
	/// threshold, and a timed run pays out when all checkpoints were collected. Other modes only
	/// wait.
	/// </summary>
	public IEnumerator EndSessionRun()
	{
		yield return new WaitForSeconds(2.5f);

		if(Account.instance.gameState == Account.GameState.Career)
		{
			int currentScore = ScoreManager.instance.Score;
			int PointsForFirstPlace = LevelData.instance.PointsForFirstPlace;
			int PointsPerPlacement = LevelData.instance.PointsPerPlacement;
			bool winner = false;
			
			// The player wins if the score reaches any of the three thresholds. Example: first
			// place 10000 and 1000 per place give 10000, 9000 and 8000, so 8500 wins at i = 2.
			for(int i = 0; i < 3; i++)
			{
				if(currentScore >= PointsForFirstPlace - (PointsPerPlacement * i))
				{
					winner = true;
					break;
				}
			}

            InterfaceManager.instance.WinnerLabel.IsVisible = false;
            InterfaceManager.instance.ScoreLabel.Text = "Your score is: " + Account.instance.ConvertScore(currentScore) + "!";
            InterfaceManager.instance.Rank.Text = "Loading leaderboard ranking...";
            InterfaceManager.instance.Rank.IsVisible = true;
			if(winner)
			{
				// The reward amount and the key of the level to unlock are read from PlayerPrefs,
				// with a default of 4000; the "level unlocked" message appears only the first time
				// that key is set.
				int reward = PlayerPrefs.GetInt("Reward", 4000);
				Account.instance.Money += reward;
				Account.instance.MiniSave();
                InterfaceManager.instance.EndHeader.Text = "Mission Complete!";
                InterfaceManager.instance.RewardLabel.Text = "You earned: " + Account.instance.ConvertMoney(reward) + " and you unlocked the next level!";
                InterfaceManager.instance.EndHeader.Color = InterfaceManager.instance.winColor;
				string nextUnlock = PlayerPrefs.GetString("NextUnlock");
				if(PlayerPrefs.GetInt(nextUnlock, 0) == 0){
					InterfaceManager.instance.ShowTextLevelUnlocked();
				}
				PlayerPrefs.SetInt(nextUnlock, 1);
			}
			else
			{
                InterfaceManager.instance.EndHeader.Text = "Not enough points!";
                InterfaceManager.instance.RewardLabel.Text = "Earn more points to complete this level!";
                InterfaceManager.instance.EndHeader.Color = InterfaceManager.instance.loseColor;
			}
			
			// The high-score key is itself stored in PlayerPrefs under "ScoreString"; a missing
			// score reads as 0.
			string ScoreSave = PlayerPrefs.GetString("ScoreString");
			int highScore = PlayerPrefs.GetInt(ScoreSave);
			
			if(currentScore > highScore)
			{
				PlayerPrefs.SetInt(ScoreSave, currentScore);
			}
			
			facebookHighscore = Account.instance.ConvertScore(currentScore);
			// Ends in "!", which UpdateRankSuccess removes before adding the rank.
			facebookText = "I scored " + facebookHighscore + " points on " + LevelData.instance.Name + "!";
			InterfaceManager.instance.RetryButton.IsVisible = true;
			InterfaceManager.instance.EndScreen.IsVisible = true;
            InterfaceManager.instance.blur.enabled = true;
            InterfaceManager.instance.Interface.IsVisible = false;
		}
		else if(Account.instance.gameState == Account.GameState.TimedRun)
		{
            InterfaceManager.instance.WinnerLabel.IsVisible = false;
			if(!timedRunCompleted){
                
				InterfaceManager.instance.EndHeader.Text = "Not fast enough!";
                InterfaceManager.instance.RewardLabel.Text = "Collect all checkpoints to complete this level!";
                InterfaceManager.instance.EndHeader.Color = InterfaceManager.instance.loseColor;

			}else{
                int reward = PlayerPrefs.GetInt("Reward", 4000);

				// Unlocks the level two places above LastPlayedLevel: 0 unlocks "Level2Unlocked".
				int currentLevel = PlayerPrefs.GetInt("LastPlayedLevel", 0);
				PlayerPrefs.SetInt("Level" + (currentLevel+2).ToString() + "Unlocked", 1);

				string nextUnlock = PlayerPrefs.GetString("NextUnlock");
				PlayerPrefs.SetInt(nextUnlock, 1);
				
				Account.instance.Money += reward;
				Account.instance.MiniSave();
				
                InterfaceManager.instance.EndHeader.Text = "Mission Complete!";
                InterfaceManager.instance.RewardLabel.Text = "You earned: " + Account.instance.ConvertMoney(reward) + " and you unlocked the next level!";
                InterfaceManager.instance.EndHeader.Color = InterfaceManager.instance.winColor;
                
				InterfaceManager.instance.ShowTextLevelUnlocked();
			}
            InterfaceManager.instance.RetryButton.IsVisible = true;
            InterfaceManager.instance.EndScreen.IsVisible = true;
            InterfaceManager.instance.blur.enabled = true;
            InterfaceManager.instance.Interface.IsVisible = false;
		}
		
		yield break;
	}

	/// <summary>
	/// Takes a zero-based leaderboard rank, so rank 0 is shown as Rank 1 and "1st". It expects
	/// facebookText from EndSessionRun and replaces that text's final character.
	/// </summary>
	public void UpdateRankSuccess(int rank)
	{
        InterfaceManager.instance.Rank.Text = "Your score placed you on Rank " + (rank + 1).ToString() + " on this track!";
        InterfaceManager.instance.Rank.IsVisible = true;

		string ends = string.Empty;

		if(rank == 0){
			ends = "1st";
		} else if(rank == 1){
			ends = "2nd";
		} else if(rank == 2){
			ends = "3rd";
		} else {
			ends = (rank + 1).ToString() + "th";
		}

		facebookText = facebookText.Remove(facebookText.Length -1);
		facebookText = facebookText + " and ranked " + ends + "!";
	}

	public void showEndScores()
	{
		StartCoroutine(ShowEndScores());
	}

	/// <summary>
	/// Sorts the opponents and the player by their stored "&lt;name&gt;Placement" values, with
	/// missing keys read as 0. It then reveals the first ten entries 0.1 seconds apart, and the
	/// list must hold at least ten names.
	/// </summary>
	private IEnumerator ShowEndScores()
	{
		List<string> placements = new List<string>(LevelManager.instance.Opponents);

		placements.Add("Player");
		placements.Sort(delegate(string x, string y) {
			return PlayerPrefs.GetInt(x + "Placement").CompareTo(PlayerPrefs.GetInt(y + "Placement"));
		});

		foreach(dfLabel label in InterfaceManager.instance.EndScoreEntries)
        {
			label.IsVisible = false;
		}
        InterfaceManager.instance.ScoreSelection.IsVisible = false;
        InterfaceManager.instance.NextScoreButton.IsVisible = false;

		for(int i = 0 ; i < 10; i++)
        {
            InterfaceManager.instance.EndScoreEntries[i].Text = (i + 1).ToString();
            InterfaceManager.instance.EndScoreEntries[i].transform.GetChild(0).GetComponent<dfLabel>().Text =
				placements[i];

            InterfaceManager.instance.EndScoreEntries[i].IsVisible = true;

			// Moves the highlight to the player's row and records the one-based placement used by
			// EndCareer and ContinueLadder.
			if(placements[i] == "Player")
            {
                InterfaceManager.instance.ScoreSelection.Position = new Vector3(
					InterfaceManager.instance.ScoreSelection.Position.x, 
                    InterfaceManager.instance.EndScoreEntries[i].Position.y, 
					InterfaceManager.instance.ScoreSelection.Position.z);

                InterfaceManager.instance.ScoreSelection.IsVisible = true;
				placement = i + 1;
			}
			yield return new WaitForSeconds(0.1f);
		}
        
        // From session level 4 on, the career-end button replaces the next button.
        if (Account.instance.currentSession.currentLevel >= 4)
        {
            InterfaceManager.instance.EndCareerButton.IsVisible = true;
            InterfaceManager.instance.NextScoreButton.IsVisible = false;
		}
        else
        {
            InterfaceManager.instance.NextScoreButton.IsVisible = true;
        }
	}

	/// <summary>
	/// A final placement of 3rd or better pays the stored reward, with a default of 10000. It also
	/// unlocks the next session key: ThisSession 1 unlocks "Session2Unlocked".
	/// </summary>
	public void EndCareer()
    {
        InterfaceManager.instance.EndHeader.Text = "Your rank is:";
		
		string ends = string.Empty;
		
		if(placement == 1){
			ends = "1st";
		} else if(placement == 2){
			ends = "2nd";
		} else if(placement == 3){
			ends = "3rd";
		} else {
			ends = placement.ToString() + "th";
		}

        InterfaceManager.instance.WinnerLabel.Text = ends + " place!";

		if(placement <= 3)
		{
			int reward = PlayerPrefs.GetInt("Reward", 10000);
			
			Account.instance.Money += reward;
			Account.instance.MiniSave();
			PlayerPrefs.SetInt("Session" + (PlayerPrefs.GetInt("ThisSession", 1) + 1).ToString() + "Unlocked", 1);
            InterfaceManager.instance.RewardLabel.Text = "You earned: " + Account.instance.ConvertMoney(reward) + " and you unlocked the next level!";
            InterfaceManager.instance.WinnerLabel.Color = InterfaceManager.instance.winColor;
		
			InterfaceManager.instance.ShowTextLevelUnlocked();
		}
		else
		{
            InterfaceManager.instance.RewardLabel.Text = "Place 3rd or better to claim the reward and unlock the next level!";
            InterfaceManager.instance.WinnerLabel.Color = InterfaceManager.instance.loseColor;
		}
        InterfaceManager.instance.EndScores.IsVisible = false;
        InterfaceManager.instance.EndScreen.IsVisible = true;
	}

	public void showLadder(){
		StartCoroutine(ShowLadder());
	}

	/// <summary>
	/// Plays one round of an eight-entry knockout. LadderEntries 0 to 7 hold round 1, 8 to 11 round
	/// 2, and 12 and 13 the final. In rounds after the first, the bracket so far is reloaded from
	/// PlayerPrefs, where ContinueLadder saved it.
	/// </summary>
	private IEnumerator ShowLadder(){
        InterfaceManager.instance.ChampionshipEndScores.IsVisible = false;
        InterfaceManager.instance.NextLadderButton.IsVisible = false;

		if(Account.instance.currentLadder.currentRound == 0){
			foreach(Transform label in InterfaceManager.instance.Round2.transform){
				label.GetComponent<dfLabel>().IsVisible = false;
			}
            InterfaceManager.instance.Round2.IsVisible = true;
            InterfaceManager.instance.Round3.IsVisible = false;
            InterfaceManager.instance.ChampionshipLadderScores.IsVisible = true;

			yield return new WaitForSeconds(0.5f);


			// setCounter makes the pairs (0,1), (2,3), (4,5) and (6,7); after the increment it
			// equals i + 1, so the pair sits at 2i and 2i + 1.
			int setCounter = 0;
			for(int i = 0; i < 4; i++)
            {
				string entry1 = Account.instance.currentLadder.Round1[i + setCounter];
				setCounter++;
				string entry2 = Account.instance.currentLadder.Round1[i + setCounter];
				
				int winnerIndex;

				// The player's match follows playerWins. If the player is entry2, a win picks
				// index 1; if the player is entry1, a loss picks index 1. Matches between
				// opponents are a coin flip, since Random.Range(0, 2) returns 0 or 1.
				if(entry1 == "Player" || entry2 == "Player")
                {
					winnerIndex = 0;
					if(entry2 == "Player")
                    {
						if(Account.instance.currentLadder.playerWins)
                        {
							winnerIndex = 1;
						}
                    }
                    else if(!Account.instance.currentLadder.playerWins)
                    {
						winnerIndex = 1;
					}
                }
                else
                {
					winnerIndex = Random.Range(0,2);
				}
				
				string winner = string.Empty;

				if(winnerIndex == 0)
                {
					winner = entry1;
				}

				if(winnerIndex == 1)
                {
					winner = entry2;
				}
				
				// Greys the label of the other entry: winnerIndex 0 greys label 2i + 1 and
				// winnerIndex 1 greys label 2i.
				dfLabel loser = InterfaceManager.instance.LadderEntries[i + (setCounter - winnerIndex)];
				loser.Color = Color.grey;
				
				yield return new WaitForSeconds(0.5f);
				
				Account.instance.currentLadder.Round2.Add(winner);
                InterfaceManager.instance.LadderEntries[i + 8].Text = winner;
                InterfaceManager.instance.LadderEntries[i + 8].IsVisible = true;
				yield return new WaitForSeconds(0.5f);
			}

			// Stores the player's next opponent, the partner at the neighbouring index of the
			// pair. If the player did not advance, nothing is stored.
			for(int i = 0; i < 4; i++)
			{
				if(Account.instance.currentLadder.Round2[i] == "Player")
                {
					string opponent;
					if(i % 2 == 1)
					{
						opponent = Account.instance.currentLadder.Round2[i-1];
					}
					else
					{
						opponent = Account.instance.currentLadder.Round2[i+1];
					}
					
					PlayerPrefs.SetString("NextOpponent", opponent);
					
					break;
				}
			}
            InterfaceManager.instance.NextLadderButton.IsVisible = true;
            
		}
		else if(Account.instance.currentLadder.currentRound == 1)
		{
			foreach(Transform label in InterfaceManager.instance.Round3.transform)
            {
				label.GetComponent<dfLabel>().IsVisible = false;
			}
            InterfaceManager.instance.Round2.IsVisible = true;
            InterfaceManager.instance.Round3.IsVisible = true;
            InterfaceManager.instance.ChampionshipLadderScores.IsVisible = true;
						
			// These lists are appended to, so they must be empty when this round starts.
			for(int i = 0; i < 8; i++)
			{
				Account.instance.currentLadder.Round1.Add(PlayerPrefs.GetString("Round1Entry" + i.ToString()));
			}
			
			for(int i = 0; i < 4; i++)
			{
				Account.instance.currentLadder.Round2.Add(PlayerPrefs.GetString("Round2Entry" + i.ToString()));
			}
			
			// Redraws the bracket saved so far. Round-1 names that reached round 2 stay white and
			// the others turn grey.
			for(int i = 11; i >= 0 ; i--)
            {
				if(i >= 8)
				{
					InterfaceManager.instance.LadderEntries[i].Text = Account.instance.currentLadder.Round2[i % 8];
				}
				else
				{
                    InterfaceManager.instance.LadderEntries[i].Text = Account.instance.currentLadder.Round1[i];
					if(Account.instance.currentLadder.Round2.Contains(Account.instance.currentLadder.Round1[i]))
					{
                        InterfaceManager.instance.LadderEntries[i].Color = Color.white;
					}
					else
					{
                        InterfaceManager.instance.LadderEntries[i].Color = Color.grey;
					}
				}
			}

			yield return new WaitForSeconds(0.5f);
			
			int setCounter = 0;
			
			// Same pairing as round 1, applied to the four round-2 entries, with label indices
			// offset by 8 and winners written to labels 12 and 13.
			for(int i = 0; i < 2; i++)
			{
				string entry1 = Account.instance.currentLadder.Round2[i + setCounter];
				setCounter++;
				string entry2 = Account.instance.currentLadder.Round2[i + setCounter];
				
				int winnerIndex;
				
				if(entry1 == "Player" || entry2 == "Player")
				{
					winnerIndex = 0;
					
					if(entry2 == "Player")
					{
						if(Account.instance.currentLadder.playerWins)
						{
							winnerIndex = 1;
						}
					}
					else if(!Account.instance.currentLadder.playerWins)
					{
						winnerIndex = 1;
					}
				}
				else
				{
					winnerIndex = Random.Range(0,2);
				}
				
				string winner = string.Empty;
				
				if(winnerIndex == 0)
				{
					winner = entry1;
				}
				
				if(winnerIndex == 1)
				{
					winner = entry2;
				}
				
				dfLabel loser = InterfaceManager.instance.LadderEntries[8 + i + (setCounter - winnerIndex)];
				loser.Color = Color.grey;
				
				yield return new WaitForSeconds(0.5f);
				
				Account.instance.currentLadder.Round3.Add(winner);
				InterfaceManager.instance.LadderEntries[i+12].Text = winner;
				InterfaceManager.instance.LadderEntries[i+12].IsVisible = true;
				yield return new WaitForSeconds(0.5f);
			}
			
			for(int i = 0; i < 2; i++)
			{
				if(Account.instance.currentLadder.Round3[i] == "Player")
				{
					string opponent;
					if(i % 2 == 1)
					{
						opponent = Account.instance.currentLadder.Round3[i-1];
					}
					else
					{
						opponent = Account.instance.currentLadder.Round3[i+1];
					}
					
					PlayerPrefs.SetString("NextOpponent", opponent);
					
					break;
				}
			}


            InterfaceManager.instance.NextLadderButton.IsVisible = true;
		}
		else if(Account.instance.currentLadder.currentRound == 2)
		{
            InterfaceManager.instance.Round2.IsVisible = true;
            InterfaceManager.instance.Round3.IsVisible = true;
            InterfaceManager.instance.ChampionshipLadderScores.IsVisible = true;
						
			for(int i = 0; i < 8; i++)
			{
				Account.instance.currentLadder.Round1.Add(PlayerPrefs.GetString("Round1Entry" + i.ToString()));
			}
			
			for(int i = 0; i < 4; i++)
			{
				Account.instance.currentLadder.Round2.Add(PlayerPrefs.GetString("Round2Entry" + i.ToString()));
			}
			
			for(int i = 0; i < 2; i++)
            {
				Account.instance.currentLadder.Round3.Add(PlayerPrefs.GetString("Round3Entry" + i.ToString()));
			}
			
			for(int i = 13; i >= 0 ; i--)
			{
				if(i >= 12)
				{
					InterfaceManager.instance.LadderEntries[i].Text = Account.instance.currentLadder.Round3[i % 12];
				}
				else if(i >= 8 && i < 12)
				{
                    InterfaceManager.instance.LadderEntries[i].Text = Account.instance.currentLadder.Round2[i % 8];
					if(Account.instance.currentLadder.Round3.Contains(Account.instance.currentLadder.Round2[i % 8]))
					{
                        InterfaceManager.instance.LadderEntries[i].Color = Color.white;
					}
					else
					{
                        InterfaceManager.instance.LadderEntries[i].Color = Color.grey;
					}
				}
				else
				{
                    InterfaceManager.instance.LadderEntries[i].Text = Account.instance.currentLadder.Round1[i];
					if(Account.instance.currentLadder.Round2.Contains(Account.instance.currentLadder.Round1[i]))
					{
                        InterfaceManager.instance.LadderEntries[i].Color = Color.white;
					}
					else
					{
                        InterfaceManager.instance.LadderEntries[i].Color = Color.grey;
					}

				}
			}

			yield return new WaitForSeconds(0.5f);
			
			// Final: the loser's label is 13 when entry1 wins and 12 when entry2 wins. The winner
			// is stored on the ladder before ContinueLadder pays out.
			string entry1 = Account.instance.currentLadder.Round3[0];
			string entry2 = Account.instance.currentLadder.Round3[1];
			
			int winnerIndex;
			
			if(entry1 == "Player" || entry2 == "Player")
			{
				winnerIndex = 0;
				
				if(entry2 == "Player")
				{
					if(Account.instance.currentLadder.playerWins)
					{
						winnerIndex = 1;
					}
				}
				else if(!Account.instance.currentLadder.playerWins)
				{
					winnerIndex = 1;
				}
			}
			else
			{
				winnerIndex = Random.Range(0,2);
			}
			
			dfLabel loser = null;
			
			if(winnerIndex == 0)
			{
				Account.instance.currentLadder.winner = entry1;
				loser = InterfaceManager.instance.LadderEntries[13];
			}
			
			if(winnerIndex == 1)
			{
				Account.instance.currentLadder.winner = entry2;
				loser = InterfaceManager.instance.LadderEntries[12];
			}
			
			loser.Color = Color.grey;
						
			yield return new WaitForSeconds(1.5f);

			
           ContinueLadder();
	    }

		yield break;
	}

	/// <summary>
	/// After the final, ranks the player and pays out by difficulty. After earlier rounds, it saves
	/// the bracket and advances to the next round.
	/// </summary>
	public void ContinueLadder()
    {

		if(Account.instance.currentLadder.currentRound == 2)
		{
			if(Account.instance.currentLadder.winner == "Player")
			{
				// A lost final leaves placement at whatever ShowEndScores last set, or at 12.
				placement = 1;
			}
			InterfaceManager.instance.EndHeader.Text = "Your rank is:";
			
			string ends = string.Empty;
			
			if(placement == 1){
				ends = "1st";
			} else if(placement == 2){
				ends = "2nd";
			} else if(placement == 3){
				ends = "3rd";
			} else {
				ends = placement.ToString() + "th";
			}
            InterfaceManager.instance.WinnerLabel.Text = ends + " place!";

			if(placement <= 3)
			{
				// Base rewards are 10000, 30000 and 60000 for difficulty 1 to 3; any other value
				// pays 0. First place pays it all and unlocks the next difficulty. Second pays
				// (reward / 3) * 2 with integer division, so 10000 becomes 6666. Third pays a
				// quarter.
				int difficulty = PlayerPrefs.GetInt("Championship", 1);
				int reward = 0;
								
				if(difficulty == 1){
					reward = 10000;

				} else if(difficulty == 2){
					reward = 30000;

				} else if(difficulty == 3){
					reward = 60000;

				}
				
				if(placement == 1)
				{
					if(difficulty == 1)
					{
						PlayerPrefs.SetInt("MediumChampionshipUnlocked", 1);
					}
					else if(difficulty == 2)
					{
						PlayerPrefs.SetInt("HardChampionshipUnlocked", 1);
					}
					else if(difficulty == 3)
					{
						PlayerPrefs.SetInt("ChampionsshipCompleted", 1);
					}

				}
				else if(placement == 2)
				{
					reward = (reward/3)*2;
				}
				else
				{
					reward = reward/4;
				}
				
				Account.instance.Money += reward;
				Account.instance.MiniSave();
			
                InterfaceManager.instance.RewardLabel.Text = "You earned: " + Account.instance.ConvertMoney(reward) + " and you unlocked the next level!";
                InterfaceManager.instance.WinnerLabel.Color = InterfaceManager.instance.winColor;
				InterfaceManager.instance.ShowTextLevelUnlocked();
			}
			else
			{
                InterfaceManager.instance.RewardLabel.Text = "Place 3rd or better to claim a reward ";
                InterfaceManager.instance.WinnerLabel.Color = InterfaceManager.instance.loseColor;
			}
            InterfaceManager.instance.ChampionshipLadderScores.IsVisible = false;
            InterfaceManager.instance.EndScreen.IsVisible = true;
		}
		else
		{
			// Stores the ladder in PlayerPrefs
			for(int i = 0; i < Account.instance.currentLadder.Round1.Count; i++)
			{
				PlayerPrefs.SetString("Round1Entry" + i.ToString(), Account.instance.currentLadder.Round1[i]);
			}
			for(int i = 0; i < Account.instance.currentLadder.Round2.Count; i++)
			{
				PlayerPrefs.SetString("Round2Entry" + i.ToString(), Account.instance.currentLadder.Round2[i]);
			}
			for(int i = 0; i < Account.instance.currentLadder.Round3.Count; i++)
			{
				PlayerPrefs.SetString("Round3Entry" + i.ToString(), Account.instance.currentLadder.Round3[i]);
			}
			
			Account.instance.currentLadder.currentRound++;
			PlayerPrefs.SetInt("LadderRound", Account.instance.currentLadder.currentRound);

			// If the player won, the interface's Retry starts the next race. If not, the bracket
			// continues straight to its next round.
			if(Account.instance.currentLadder.playerWins)
			{
				InterfaceManager.instance.Retry();
			}
			else
			{
				StartCoroutine(ShowLadder());
			}
		}
	}

	/// <summary>
	/// Tours the camera over each uncompleted career objective for 2.5 seconds each, or over the
	/// checkpoint in Championship and TimedRun, then hands control back. Each stop snaps the camera
	/// with yaw 0 before setting the yaw it keeps.
	/// </summary>
	private IEnumerator ShowObjectives(){

        InterfaceManager.instance.Interface.IsVisible = false;
        InterfaceManager.instance.ObjectiveWindow.IsVisible = true;
		objectiveCamera.rotationDamping = 0.5f;
        if (Account.instance.gameState == Account.GameState.Career)
        {
            int count = LevelData.instance.Objectives.Count;

            for (int i = 0; i < count; i++)
            {
                if (!LevelData.instance.Objectives[i].Completed)
                {
                    InterfaceManager.instance.SetShowObjectiveDescription(LevelData.instance.Objectives[i].Description);
                    if (LevelData.instance.Objectives[i].Item != null)
                    {
                        objectiveCamera.target = LevelData.instance.Objectives[i].Item.transform;
                        objectiveCamera.distance = 8.4f;
						objectiveCamera.yawAngle = 0;

                        objectiveCamera.InstantLookat();

						objectiveCamera.yawAngle = 100;
                    }
                    else
                    {
                        // Objectives without an item show the player car, and the camera snaps
                        // only if it is not already on it.
                        if (objectiveCamera.target != Player.transform)
                        {
                            objectiveCamera.target = Player.transform;

							objectiveCamera.yawAngle = 0;

                            objectiveCamera.InstantLookat();

							objectiveCamera.yawAngle = 150;
                        }
                    }
                    yield return new WaitForSeconds(2.5f);
                }

            }
        }
        else if (Account.instance.gameState == Account.GameState.Championship || Account.instance.gameState == Account.GameState.TimedRun)
        {
            InterfaceManager.instance.SetShowObjectiveDescription("Collect the Checkpoints!");
            objectiveCamera.target = LevelData.instance.checkPointObject.transform;
			objectiveCamera.yawAngle = 0;
            objectiveCamera.InstantLookat();
			
			objectiveCamera.yawAngle = 100;
            objectiveCamera.distance = 10.4f;
            yield return new WaitForSeconds(2.5f);
		}
		
		StopShowObjectives();

		yield break;
	}

	/// <summary>
	/// Stops the objective tour and puts the camera back behind the player at distance 6.4 with the
	/// original damping. It needs Player to exist.
	/// </summary>
	public void StopShowObjectives(){
		StopCoroutine("ShowObjectives");
		
		objectiveCamera.yawAngle = 0;
		objectiveCamera.target = Player.transform;
		objectiveCamera.rotationDamping = origRotationDamping;
		objectiveCamera.distance = 6.4f;
		objectiveCamera.InstantLookat();
        InterfaceManager.instance.ObjectiveList.IsVisible = true;
        InterfaceManager.instance.ObjectiveWindow.IsVisible = false;
        InterfaceManager.instance.blur.enabled = true;
	}

    /// <summary>
    /// Lifts the car 1.5 units, keeps only its heading and clears all linear and angular velocity,
    /// so it lands upright and at rest.
    /// </summary>
    public void ResetCarPosition()
    {
		Player.transform.position += new Vector3(0,1.5f,0);
		Player.transform.eulerAngles = new Vector3(0,Player.transform.eulerAngles.y,0);
		playerRigidbody.angularVelocity = Vector3.zero;
		playerRigidbody.velocity = Vector3.zero;
	}
}
