/*
 * Drives the scene from the console. Arguments preset PlayerPrefs; then each input line waits,
 * sets a GameManager field, or calls a GameManager or InterfaceManager method, and the visible
 * labels are printed after every step.
 */
using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		foreach (string arg in args)
		{
			string[] pair = arg.Split('=', 2);
			// Money=500 is stored with SetInt; a value that is not an integer goes in as a string.
			if (int.TryParse(pair[1], out int number)) PlayerPrefs.SetInt(pair[0], number);
			else PlayerPrefs.SetString(pair[0], pair[1]);
		}
		Level.Load();
		Engine.Start();
		ShowLabels();

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			string[] assignment = words[0].Split('=', 2);
			// wait 1 runs 50 frames of 0.02 seconds.
			if (words[0] == "wait")
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
			else if (assignment.Length == 2)
			{
				FieldInfo field = typeof(GameManager).GetField(assignment[0]);
				field.SetValue(GameManager.instance, Convert.ChangeType(assignment[1], field.FieldType, CultureInfo.InvariantCulture));
			}
			else
			{
				object target = GameManager.instance;
				// GameManager is searched first. At most one argument is passed, converted from
				// the rest of the line.
				MethodInfo method = typeof(GameManager).GetMethod(words[0]);
				if (method == null)
				{
					target = InterfaceManager.instance;
					method = typeof(InterfaceManager).GetMethod(words[0]);
				}
				ParameterInfo[] parameters = method.GetParameters();
				method.Invoke(target, parameters.Length == 0 ? null : new[] { Convert.ChangeType(words[1], parameters[0].ParameterType, CultureInfo.InvariantCulture) });
				Engine.Run(0.02f);
			}

			// LoadLevelAsync leaves a string, which ends the run. LoadLevel leaves an int, and the
			// level is rebuilt, with Level.Load clearing the request.
			if (Engine.sceneAsked is string scene)
			{
				Console.WriteLine("The " + scene + " scene was asked for: it is not part of this project.");
				return;
			}
			if (Engine.sceneAsked != null)
			{
				Console.WriteLine("Level " + Engine.sceneAsked + " is loaded again.");
				Level.Load();
				Engine.Start();
			}
			ShowLabels();
		}
	}

	static void ShowLabels()
	{
		Console.WriteLine("--");
		foreach (dfLabel label in UnityEngine.Object.FindObjectsOfType(typeof(dfLabel)))
			if (label.IsVisible && label.Text != "") Console.WriteLine("  " + label.gameObject.name + ": " + label.Text);
	}
}
