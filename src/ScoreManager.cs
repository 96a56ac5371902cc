/*
 * Registers itself in Awake, adds points to Score, and ends a drift combo by hiding Combo.
 */
using UnityEngine;

public class ScoreManager : MonoBehaviour {

	public static ScoreManager instance;

	public int Score;

	void Awake(){
		instance = this;
	}

	public void GiveDirectScore(int points){
		Score += points;
	}

	public void EndCombo(){
		GameManager.instance.driftStarted = false;
		InterfaceManager.instance.Combo.IsVisible = false;
	}
}
