/*
 * Registers itself, then returns the scene's first LevelData, or null when there is none.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour {

	public static LevelManager instance;

	public string[] Opponents;

	public LevelData StartLevelManager(){
		instance = this;
		return (LevelData)FindObjectOfType(typeof(LevelData));
	}
}
