// Stand-ins for the Google Universal Analytics plug-in and the ad network: they print what was sent or shown.
using System;

public class Analytics
{
	public static Analytics gua = new Analytics();

	public void sendEventHit(string category, string action)
	{
		Console.WriteLine("Analytics event: " + category + " / " + action);
	}
}

public static class Advertisement
{
	public static void Show()
	{
		Console.WriteLine("Ad shown");
	}
}
