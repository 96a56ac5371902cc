/*
 * Per-level settings and objectives. startLevelData registers the shared instance, which
 * InterfaceManager reads for the objective list, so it must run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelData : MonoBehaviour {

	public static LevelData instance;

	[System.Serializable]
	public class Objective {
		public string Description;
		public GameObject Item;
		public bool Completed;
	}

	public string Name;
	public Transform spawn;
	public GameObject checkPointObject;
	public int PointsForFirstPlace;
	public int PointsPerPlacement;
	public DeformableCar[] Deformables;
	public List<Objective> Objectives;

	public void startLevelData(){
		instance = this;
	}
}
