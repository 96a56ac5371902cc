/*
 * Builds the whole scene in code: a buggy with four wheel colliders, one manager object carrying
 * the game, account, level, score and interface behaviours, the interface labels, and the level's
 * spawn, checkpoint, props and objectives. Load empties the engine first, so calling it again
 * replaces the scene. Every object is made through Child, which names it and hangs it under an
 * optional parent.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Level
{
	public static void Load()
	{
		// Only the objects and the pending scene request are dropped; static instance fields and
		// PlayerPrefs survive a reload.
		Engine.Clear();
		GameObject car = new GameObject("Buggy");
		car.AddComponent<Rigidbody>();
		car.AddComponent<CarControllerV2>();
		Transform wheels = Child("WheelColliders", car.transform);
		for (int i = 0; i < 4; i++) Child("Wheel" + i, wheels).gameObject.AddComponent<WheelCollider>();

		GameObject manager = new GameObject("GameManager");
		GameManager game = manager.AddComponent<GameManager>();
		Account account = manager.AddComponent<Account>();
		account.Cars = new[] { Car(car, 120, 400, 1f), Car(car, 160, 550, 1.5f) };
		account.PowerPerUpgrade = 10;
		account.TorquePerUpgrade = 40;
		account.GripPerUpgrade = 0.1f;
		account.publicationCodes = new Account.PublicationCodes { FACEBOOK_APP_ID = "100000000000001" };
		string[] opponents = { "Rusty", "Viper", "Nomad", "Blaze", "Dingo", "Cobra", "Sandy", "Hawk", "Mako", "Ranger", "Jet" };
		account.currentLadder.Round1.Add("Player");
		// The range [..7] takes indices 0 to 6, so round one holds eight names: the player and
		// seven opponents. LevelManager gets all eleven.
		account.currentLadder.Round1.AddRange(opponents[..7]);
		manager.AddComponent<LevelManager>().Opponents = opponents;
		manager.AddComponent<ScoreManager>();
		BuildInterface(manager.AddComponent<InterfaceManager>());

		LevelData level = new GameObject("LevelData").AddComponent<LevelData>();
		level.Name = "Dust Valley";
		level.spawn = Child("Spawn", null);
		level.spawn.position = new Vector3(10, 0, 5);
		level.spawn.eulerAngles = new Vector3(0, 90, 0);
		level.checkPointObject = Child("Checkpoint", null).gameObject;
		level.checkPointObject.transform.position = new Vector3(60, 0, 40);
		level.PointsForFirstPlace = 5000;
		level.PointsPerPlacement = 1000;
		// Each prop's vertices are set here, before Engine.Start, so DeformableCar.Start records
		// them as the shape to restore.
		level.Deformables = new[] { Prop("Barrel"), Prop("Crate") };
		Transform ramp = Child("Ramp", null);
		ramp.position = new Vector3(-30, 0, 80);
		level.Objectives = new List<LevelData.Objective> {
			new LevelData.Objective { Description = "Jump over the ramp", Item = ramp.gameObject },
			new LevelData.Objective { Description = "Drift for 5 seconds" } };

		game.spawnPosition = level.spawn;
		game.objectiveCamera = new GameObject("Camera").AddComponent<CarCameras>();
	}

	static Account.Car Car(GameObject model, float power, float torque, float scoreMultiplier)
	{
		return new Account.Car { Model = model, StartPower = power, StartTorque = torque, scoreMultiplier = scoreMultiplier,
			ForwardFriction = new WheelFrictionCurve { stiffness = 1 }, SidewaysFriction = new WheelFrictionCurve { stiffness = 0.8f } };
	}

	static DeformableCar Prop(string name)
	{
		GameObject prop = new GameObject(name);
		prop.AddComponent<MeshFilter>().mesh.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 1) };
		return prop.AddComponent<DeformableCar>();
	}

	static void BuildInterface(InterfaceManager ui)
	{
		// Array fields fail the dfControl test and are filled below. Each matching field gets its
		// own root object named after the field.
		foreach (FieldInfo field in typeof(InterfaceManager).GetFields())
			if (typeof(dfControl).IsAssignableFrom(field.FieldType)) field.SetValue(ui, Child(field.Name, null).gameObject.AddComponent(field.FieldType));
		ui.EndScoreEntries = Labels("EndScoreEntry", 10, i => null);
		foreach (dfLabel entry in ui.EndScoreEntries) Child(entry.gameObject.name + "Name", entry.transform).gameObject.AddComponent<dfLabel>();
		// Needs Round2 and Round3 from the reflection loop above. Entries 0 to 7 sit at the root,
		// 8 to 11 under Round2, and 12 and 13 under Round3, giving rounds of eight, four and two.
		ui.LadderEntries = Labels("LadderEntry", 14, i => i < 8 ? null : (i < 12 ? ui.Round2 : ui.Round3).transform);
		ui.ObjectiveEntries = Labels("ObjectiveEntry", 4, i => null);
		ui.winColor = new Color(0, 1, 0);
		ui.loseColor = new Color(1, 0, 0);
		ui.blur = Child("Blur", null).gameObject.AddComponent<MonoBehaviour>();
		ui.MinimapCamera = Child("MinimapCamera", null);
		ui.MinimapCheckpoint = Child("MinimapCheckpoint", null);
	}

	/// <summary>
	/// Names the labels name0, name1 and so on. Parent is asked once per index, and null leaves a
	/// label at the root.
	/// </summary>
	static dfLabel[] Labels(string name, int count, Func<int, Transform> parent)
	{
		dfLabel[] labels = new dfLabel[count];
		for (int i = 0; i < count; i++) labels[i] = Child(name + i, parent(i)).gameObject.AddComponent<dfLabel>();
		return labels;
	}

	static Transform Child(string name, Transform parent)
	{
		Transform transform = new GameObject(name).transform;
		transform.parent = parent;
		return transform;
	}
}
