/*
 * Holds the career state: cars with their upgrade levels, money, game mode, current level and
 * championship ladder. It turns that state into display strings and upgraded wheel grip.
 * startAccount registers the shared instance and loads saved values; MiniSave writes back only the
 * money.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class Account : MonoBehaviour {

	public static Account instance;

	public enum GameState { Career, TimedRun, Championship }

	[System.Serializable]
	public class Car {
		public GameObject Model;
		public float StartPower;
		public int PowerUpgrade;
		public float StartTorque;
		public int TorqueUpgrade;
		public int NitroUpgrade;
		public float scoreMultiplier = 1f;
		public WheelFrictionCurve ForwardFriction;
		public WheelFrictionCurve SidewaysFriction;
	}

	[System.Serializable]
	public class Session {
		public int currentLevel;
	}

	[System.Serializable]
	public class Ladder {
		public List<string> Round1 = new List<string>();
		public List<string> Round2 = new List<string>();
		public List<string> Round3 = new List<string>();
		public int currentRound;
		public bool playerWins;
		public string winner;
	}

	[System.Serializable]
	public class PublicationCodes {
		public string FACEBOOK_URL = "https://www.facebook.com/dialog/feed";
		public string FACEBOOK_APP_ID;
	}

	public Car[] Cars;
	public int CurrentCar;
	public GameState gameState;
	public int Money;
	public float PowerPerUpgrade;
	public float TorquePerUpgrade;
	public float GripPerUpgrade;
	public PublicationCodes publicationCodes;
	public Session currentSession = new Session();
	public Ladder currentLadder = new Ladder();

	/// <summary>
	/// Needs Cars filled first. Missing keys read as 0, so a fresh start has no money, car 0,
	/// Career and no upgrades. Per-car keys carry the index, as in Car1TorqueUpgrade.
	/// </summary>
	public void startAccount(){
		instance = this;

		Money = PlayerPrefs.GetInt("Money");
		CurrentCar = PlayerPrefs.GetInt("CurrentCar");
		gameState = (GameState)PlayerPrefs.GetInt("GameState");
		currentSession.currentLevel = PlayerPrefs.GetInt("SessionLevel");
		currentLadder.currentRound = PlayerPrefs.GetInt("LadderRound");

		for(int i = 0; i < Cars.Length; i++)
		{
			Cars[i].PowerUpgrade = PlayerPrefs.GetInt("Car" + i.ToString() + "PowerUpgrade");
			Cars[i].TorqueUpgrade = PlayerPrefs.GetInt("Car" + i.ToString() + "TorqueUpgrade");
			Cars[i].NitroUpgrade = PlayerPrefs.GetInt("Car" + i.ToString() + "NitroUpgrade");
		}
	}

	public void MiniSave(){
		PlayerPrefs.SetInt("Money", Money);
	}

	/// <summary>
	/// 1234567 gives 1,234,567 whatever the machine culture; ConvertMoney turns it into $1,234,567.
	/// </summary>
	public string ConvertScore(int score){
		return score.ToString("N0", CultureInfo.InvariantCulture);
	}

	public string ConvertMoney(int money){
		return "$" + ConvertScore(money);
	}

	/// <summary>
	/// The struct is copied, so the stored curve stays as it is: stiffness 1, GripPerUpgrade 0.1
	/// and upgrade 3 give 1.3. The sideways getter below works the same way.
	/// </summary>
	public WheelFrictionCurve getForwardWheelCollider(int car, int upgrade){
		WheelFrictionCurve curve = Cars[car].ForwardFriction;
		curve.stiffness += upgrade * GripPerUpgrade;
		return curve;
	}

	public WheelFrictionCurve getSidewardWheelCollider(int car, int upgrade){
		WheelFrictionCurve curve = Cars[car].SidewaysFriction;
		curve.stiffness += upgrade * GripPerUpgrade;
		return curve;
	}
}
