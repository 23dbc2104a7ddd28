/*
 * Runs the code update end to end against a local update server that serves a fresh copy of the
 * www data, one test per case. ServerTest resets the Coder and window singletons by reflection,
 * points the data folders at new temporary folders and clears the recorded Java calls, so each
 * test starts as a new process would; Dispose stops the server. Run drives CodeUpdate as the
 * engine would, until the update finishes or stops on an error or a client update.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>A new process as far as the singletons go, the editor, a fresh copy of the server's
/// data served, and new data folders.</summary>
public abstract class ServerTest : IDisposable
{
	protected string m_www;
	protected UpdateServer m_server;

	protected ServerTest()
	{
		// Replacing the static instances drops any state an earlier test left in them;
		// GameSetup.instance is kept, so its url still names the server.
		SetField(typeof(Coder), "ms_instance", new Coder());
		SetField(typeof(DownLoadCodeWindow), "ms_instance", new DownLoadCodeWindow());
		CHelper.codeUpdateFinish = false;
		Application.platform = RuntimePlatform.WindowsEditor;
		GameSetup.instance.platform = false;
		// Fresh folders keep a file written by one test from counting as already present in the
		// next.
		Application.streamingAssetsPath = Directory.CreateTempSubdirectory().FullName;
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		AndroidJavaObject.calls.Clear();
		AndroidJavaObject.answers.Clear();
		m_www = Directory.CreateTempSubdirectory().FullName;
		string data = Path.Combine(AppContext.BaseDirectory, "www");
		foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
		{
			string copy = m_www + file.Substring(data.Length);
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		m_server = new UpdateServer(m_www);
		// Only the scheme, host and port of the setup url are used; the server answers any path by
		// its file.
		m_server.Start(new Uri(GameSetup.instance.url).GetLeftPart(UriPartial.Authority));
	}

	public void Dispose()
	{
		m_server.Stop();
	}

	protected static object Field(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
	}

	protected static void SetField(object target, string name, object value)
	{
		// A Type as target selects a static field of that type, set with a null instance; any
		// other object gets its own instance field set.
		Type type = target as Type ?? target.GetType();
		type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).SetValue(target is Type ? null : target, value);
	}

	/// <summary>
	/// Polls every 5 ms and fails after 10 seconds, so a hanging update shows as a timeout.
	/// </summary>
	protected static void Until(Func<bool> done)
	{
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!done())
		{
			Assert.True(DateTime.Now < end, "timed out");
			Thread.Sleep(5);
		}
	}
}

// Jobs 3 to 5: the start plays the code update against the server stand-in, as the example does.
public class CodeUpdateTests : ServerTest
{
	private const string ClientUrl = "http://127.0.0.1:18090/client/xuanyuan.apk";
	private const string Main = "8a4860306fa1434f2b0d3a670b0f2397";

	/// <summary>Start, then Update once a frame until the update finishes or stops.</summary>
	private static GameObject Run()
	{
		GameObject go = new GameObject("CodeUpdate");
		go.AddComponent<CodeUpdate>();
		go.SendMessage("Start");
		Until(delegate
		{
			go.SendMessage("Update");
			return CHelper.codeUpdateFinish || Coder.instance.error != Coder.ErrorType.None || Coder.instance.type != Coder.UpdateType.None;
		});
		return go;
	}

	private static bool PanelShows(string panel)
	{
		return ((GameObject)Field(DownLoadCodeWindow.instance, panel)).activeSelf;
	}

	[Fact]
	public void AWholeRunDownloadsTheMissingFilesClosesTheWindowAndKeepsDelivering()
	{
		// A copy in the streaming assets must reach the data folder unchanged, not replaced by the
		// server's file, and still counts among the 3 downloaded.
		File.WriteAllText(Path.Combine(Application.streamingAssetsPath, Main), "kept");

		GameObject go = Run();

		Assert.True(CHelper.codeUpdateFinish);
		Assert.Null(DownLoadCodeWindow.instance);
		Assert.Equal(3, Coder.instance.total);
		Assert.Equal(3, Coder.instance.downloaded);
		Assert.Equal("kept", File.ReadAllText(CHelper.persistentPath + Main));
		foreach (string name in Coder.instance.list)
		{
			if (name != Main)
				Assert.Equal(File.ReadAllText(Path.Combine(m_www, "code", name)), File.ReadAllText(CHelper.persistentPath + name));
		}
		// The upload after the update still needs Update calls, since Httper delivers answers only
		// from there.
		string url = null;
		CHelper.SendVoice(new byte[] { 1 }, delegate(string answer, bool error, object param) { url = answer; }, null);
		Until(delegate { go.SendMessage("Update"); return url != null; });
		Assert.StartsWith("http://127.0.0.1:18090/", url);
	}

	[Fact]
	public void ApplyingAgainCountsFromNothing()
	{
		GameObject go = Run();
		File.Delete(CHelper.persistentPath + Coder.instance.list[0]);
		File.Delete(CHelper.persistentPath + Coder.instance.list[1]);

		// Two files are missing now, yet downloaded ends at 3 rather than adding to the 3 of the
		// first run.
		Coder.instance.Apply();
		Until(delegate { go.SendMessage("Update"); return Coder.instance.state == Coder.StateType.Finish; });

		Assert.Equal(3, Coder.instance.downloaded);
		Assert.True(File.Exists(CHelper.persistentPath + Coder.instance.list[1]));
	}

	[Fact]
	public void WithoutTheServerTheNetworkPanelShows()
	{
		// With the server down the setup request fails, and CodeUpdate switches the window to the
		// network panel.
		m_server.Stop();

		Run();

		Assert.Equal(Coder.ErrorType.NetAnomaly, Coder.instance.error);
		Assert.True(PanelShows("m_panel_net_anomaly"));
		Assert.False(PanelShows("m_panel_down_load"));
	}

	[Fact]
	public void AnUnreadableSetupIsAParseError()
	{
		File.WriteAllText(Path.Combine(m_www, "setup"), "<html>busy</html>");

		Run();

		Assert.Equal(Coder.ErrorType.ParseError, Coder.instance.error);
		Assert.Equal(Coder.StateType.None, Coder.instance.state);
	}

	[Fact]
	public void AnEntryThatClimbsOutOfTheDataFolderIsAParseErrorAndNothingIsDownloaded()
	{
		File.WriteAllText(Path.Combine(m_www, "code", "code_sd"), "1\n" + Main + "\n../aaaaaaaaaaaaaaaaaaaaaaaaaaaaa\n");

		Run();

		Assert.Equal(Coder.ErrorType.ParseError, Coder.instance.error);
		Assert.False(File.Exists(CHelper.persistentPath + Main));
	}

	[Fact]
	public void AnotherCodeVersionRequiresTheClientUpdateOnTheDevice()
	{
		// No SD card makes the data folder fall back to the app's persistent path; a first index
		// line of 2 instead of 1 asks for a client update through the device dialog, with the
		// client url and true as its last arguments.
		Application.platform = RuntimePlatform.Android;
		AndroidJavaObject.answers["com.good.xuanyuan.Helper.sdCardExist"] = false;
		File.WriteAllText(Path.Combine(m_www, "code", "code_sd"), "2\n" + Main + "\n");

		Run();

		Assert.Equal(Coder.UpdateType.Required, Coder.instance.type);
		Assert.Equal(Application.persistentDataPath + "/", CHelper.persistentPath);
		Assert.EndsWith(", " + ClientUrl + ", True)", AndroidJavaObject.calls[AndroidJavaObject.calls.Count - 1]);
		Assert.StartsWith("Call com.good.xuanyuan.Helper.showUpdateDialog(", AndroidJavaObject.calls[AndroidJavaObject.calls.Count - 1]);
		Assert.False(File.Exists(CHelper.persistentPath + Main));
	}

	[Fact]
	public void TheWindowShowsProgressKeepsTheCreepingFloorAndQuits()
	{
		// A 1024x768 screen picks the 4:3 layout; the size is restored afterwards, so only
		// building the window depends on it.
		Screen.width = 1024;
		Screen.height = 768;
		DownLoadCodeWindow window = DownLoadCodeWindow.instance;
		window.type = DownLoadCodeWindow.FunctionType.TypeDownLoadCode;
		Screen.width = 1280;
		Screen.height = 720;
		GameObject root = (GameObject)Field(window, "m_win_obj");
		UILabel schedule = (UILabel)Field(window, "m_lab_schedule");
		UISlider slider = (UISlider)Field(window, "m_slider");
		Assert.Equal("Update_1280X960", root.name);
		SetField(Coder.instance, "m_total", 120);

		SetField(Coder.instance, "m_downloaded", 30);
		window.Update();
		Assert.Equal("25", schedule.text);
		Assert.Equal(0.25f, slider.sliderValue);

		// Going to the network panel and back restarts the shown progress, which then creeps above
		// the real 1 of 120; the fore slider stays hidden until the end.
		window.type = DownLoadCodeWindow.FunctionType.TypeNetAnomaly;
		window.type = DownLoadCodeWindow.FunctionType.TypeDownLoadCode;
		SetField(Coder.instance, "m_downloaded", 1);
		window.Update();
		window.Update();
		Assert.Equal("6", schedule.text);
		Assert.Equal(0.0606f, slider.sliderValue, 0.00001f);
		Assert.False(((GameObject)Field(window, "m_go_slider_fore")).activeSelf);

		SetField(Coder.instance, "m_downloaded", 120);
		window.Update();
		Assert.Equal("100", schedule.text);
		Assert.True(((GameObject)Field(window, "m_go_slider_fore")).activeSelf);

		bool quit = false;
		Action onQuit = delegate { quit = true; };
		Application.quitting += onQuit;
		// The second listener in depth-first order is the quit button; its click must raise
		// Application.quitting.
		root.GetComponentsInChildren<UIEventListener>(true)[1].gameObject.SendMessage("OnClick");
		Application.quitting -= onQuit;
		Assert.True(quit);
	}
}
