// The host's part: starts the update server stand-in, puts CodeUpdate on a GameObject and plays
// Unity's frame calls, Start and then Update once a frame, until the code update ends.
using System;
using System.IO;
using System.Threading;
using UnityEngine;

class Program
{
	static int Main()
	{
		UpdateServer server = new UpdateServer(Path.Combine(AppContext.BaseDirectory, "www"));
		server.Start(new Uri(GameSetup.instance.url).GetLeftPart(UriPartial.Authority));

		GameObject go = new GameObject("CodeUpdate");
		go.AddComponent<CodeUpdate>();
		go.SendMessage("Start");
		string[] before = Directory.GetFiles(CHelper.persistentPath);
		DateTime end = DateTime.Now.AddSeconds(30);
		while (!CHelper.codeUpdateFinish && Coder.instance.error == Coder.ErrorType.None
			&& Coder.instance.type == Coder.UpdateType.None && DateTime.Now < end)
		{
			go.SendMessage("Update");
			Thread.Sleep(16);
		}
		server.Stop();

		Console.WriteLine();
		Console.WriteLine("Data folder: " + CHelper.persistentPath);
		foreach (string name in Coder.instance.list)
		{
			bool present = Array.IndexOf(before, CHelper.persistentPath + name) >= 0;
			Console.WriteLine("  " + name + (present ? " already present" : " downloaded"));
		}
		if (CHelper.codeUpdateFinish)
		{
			Console.WriteLine("Code update finished: code version " + CHelper.Version() + ", " + Coder.instance.downloaded + " of " + Coder.instance.total + " files.");
			return 0;
		}
		Console.WriteLine("Code update ended: error " + Coder.instance.error + ", update " + Coder.instance.type + ".");
		return 1;
	}
}
