/*
 * Holds the scene's labels, controls and minimap transforms, and offers small methods that set
 * their text, visibility and position from GameManager and LevelData. startInterfaceManager
 * registers the shared instance and hides the end, score, countdown, loading and objective
 * windows. Retry and ShowObjectives pass through to GameManager.
 */
using UnityEngine;

public class InterfaceManager : MonoBehaviour {

	public static InterfaceManager instance;

	public dfLabel Timer;
	public dfLabel CountDown;
	public dfLabel WinnerLabel;
	public dfLabel ScoreLabel;
	public dfLabel Rank;
	public dfLabel EndHeader;
	public dfLabel RewardLabel;
	public dfLabel Combo;
	public dfLabel CheckpointScore;
	public dfLabel InfoText;
	public dfLabel ObjectiveDescription;
	public dfLabel[] EndScoreEntries;
	public dfLabel[] LadderEntries;
	public dfLabel[] ObjectiveEntries;
	public dfControl LoadingScreen;
	public dfControl RetryButton;
	public dfControl EndScreen;
	public dfControl Interface;
	public dfControl ScoreSelection;
	public dfControl NextScoreButton;
	public dfControl EndCareerButton;
	public dfControl EndScores;
	public dfControl ChampionshipEndScores;
	public dfControl NextLadderButton;
	public dfControl Round2;
	public dfControl Round3;
	public dfControl ChampionshipLadderScores;
	public dfControl ObjectiveWindow;
	public dfControl ObjectiveList;
	public Color winColor;
	public Color loseColor;
	public MonoBehaviour blur;
	public Transform MinimapCamera;
	public Transform MinimapCheckpoint;

	public void startInterfaceManager(){
		instance = this;

		EndScreen.IsVisible = false;
		EndScores.IsVisible = false;
		ChampionshipEndScores.IsVisible = false;
		ChampionshipLadderScores.IsVisible = false;
		CountDown.IsVisible = false;
		LoadingScreen.IsVisible = false;
		ObjectiveWindow.IsVisible = false;
	}

	public void SetObjectiveEntries(){
		for(int i = 0; i < ObjectiveEntries.Length; i++)
		{
			// Shows one label per objective and hides the rest. With two objectives and four
			// labels, entries 0 and 1 get text and entries 2 and 3 are hidden; objectives beyond
			// the label count are not shown.
			ObjectiveEntries[i].IsVisible = i < LevelData.instance.Objectives.Count;
			if(ObjectiveEntries[i].IsVisible){
				ObjectiveEntries[i].Text = LevelData.instance.Objectives[i].Description;
			}
		}
	}

	public void SetCheckpointScore(){
		CheckpointScore.Text = "Checkpoints: " + GameManager.instance.checkpointCounter.ToString();
	}

	public void SetCheckpoint(Transform checkpoint){
		MinimapCheckpoint.position = checkpoint.position;
	}

	public void SetCombo(int score, int multiplier){
		// Score 250 with multiplier 3 shows 250 x3; ScoreManager.EndCombo hides it again.
		Combo.Text = score.ToString() + " x" + multiplier.ToString();
		Combo.IsVisible = true;
	}

	public void UpdateMinimap(){
		// Keeps the minimap camera 100 units straight above the player, so
		// GameManager.instance.Player must be set.
		MinimapCamera.position = GameManager.instance.Player.transform.position + new Vector3(0, 100, 0);
	}

	public void ShowAd(){
		Advertisement.Show();
	}

	public void ShowTextFinish(){
		ShowText("Finish!");
	}

	public void ShowTextTimesUp(){
		ShowText("Time's up!");
	}

	public void ShowTextLevelUnlocked(){
		ShowText("Level unlocked!");
	}

	private void ShowText(string text){
		InfoText.Text = text;
		InfoText.IsVisible = true;
	}

	public void Retry(){
		GameManager.instance.Retry();
	}

	public void SetShowObjectiveDescription(string text){
		ObjectiveDescription.Text = text;
	}

	public void ShowObjectives(){
		// Starts GameManager's own method named ShowObjectives as a coroutine, so it runs on the
		// GameManager and can be stopped there by name.
		GameManager.instance.StartCoroutine("ShowObjectives");
	}
}
