/*
 * Checks that CHelper sends crash and exception reports and voice clips over HTTP to the local
 * server that ServerTest runs, and that device calls and values go through AndroidJavaObject only
 * when Application.platform is Android. The constructor loads GameSetup from the "setup" file in
 * m_www before any test reads CHelper values. Stored finds posted data by matching file contents
 * in m_www. The voice tests must call Httper.instance.Update inside each Until poll so that the
 * upload and download callbacks fire. AndroidJavaObject.calls records each call, and
 * AndroidJavaObject.answers supplies the values the device returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

// Jobs 6 to 8: reports and voice through Httper to the server stand-in, device calls to the
// AndroidJavaObject stand-in.
public class HelperTests : ServerTest
{
	/// <summary>
	/// This prefix goes before every method name in the recorded calls and in the answer keys, so
	/// expected entries and answers are built from it.
	/// </summary>
	private const string Helper = "com.good.xuanyuan.Helper.";

	public HelperTests()
	{
		// Loading the setup first matters because the off-device subchannel is expected to equal
		// GameSetup.instance.type.
		GameSetup.instance.Load(File.ReadAllText(Path.Combine(m_www, "setup")));
	}

	/// <summary>
	/// Returns the first file in m_www whose whole text equals the given text, or null, so a posted
	/// body is found without knowing its file name.
	/// </summary>
	private string Stored(string text)
	{
		foreach (string file in Directory.GetFiles(m_www))
		{
			if (File.ReadAllText(file) == text)
				return file;
		}
		return null;
	}

	[Fact]
	public void ReportsArePostedAsTheFieldData()
	{
		CHelper.CommitCrash("crash: stack");
		CHelper.CommitExcept("except: null reference");

		// Each report must turn up unchanged as the full text of a stored file.
		Until(delegate { return Stored("crash: stack") != null && Stored("except: null reference") != null; });
	}

	[Fact]
	public void AVoiceComesBackAsTheUrlTheServerAnswered()
	{
		// The 250 checks that a byte above 127 survives the round trip.
		byte[] voice = new byte[] { 0, 1, 2, 250 };
		string url = null;
		byte[] fetched = null;
		// The last argument comes back as param in the callback, and the nested ApplyVoice fetches
		// the answered URL again. Note that its callback takes its arguments in a different order:
		// data, param, error.
		CHelper.SendVoice(voice, delegate(string answer, bool error, object param)
		{
			Assert.False(error);
			Assert.Equal("mine", param);
			url = answer;
			CHelper.ApplyVoice(answer, delegate(byte[] data, object p, bool e) { fetched = data; }, null);
		}, "mine");

		// The loop ends only after both the upload and the download have called back.
		Until(delegate { Httper.instance.Update(); return fetched != null; });

		Assert.StartsWith("http://127.0.0.1:18090/", url);
		Assert.Equal(voice, fetched);
	}

	[Fact]
	public void AFailedVoiceUploadGivesNoUrlAndAnError()
	{
		// With the server stopped, the upload cannot succeed.
		m_server.Stop();
		string url = null;
		bool failed = false;
		CHelper.SendVoice(new byte[] { 1 }, delegate(string answer, bool error, object param) { url = answer; failed = error; }, null);

		// A failed upload still answers with "", which is not null, so this loop ends on failure
		// too.
		Until(delegate { Httper.instance.Update(); return url != null; });

		Assert.Equal("", url);
		Assert.True(failed);
	}

	/// <summary>
	/// Calls each device method once, in the same order as the expected list below.
	/// </summary>
	private static void CallTheDevice()
	{
		CHelper.startRecordAudio(60);
		CHelper.stopRecordAudio();
		CHelper.startDownloadAudio("http://voice/1");
		CHelper.setAudioPlayDisable();
		CHelper.setAudioPlayEnable();
		CHelper.startPlayAudio("http://voice/2");
		CHelper.stopPlayAudio();
		CHelper.UpdateApk("update", "yes", "no", "http://client", true);
	}

	[Fact]
	public void DeviceCallsReachTheHelperOnAndroidOnly()
	{
		CallTheDevice();
		// Before the platform is set to Android, none of these calls reaches AndroidJavaObject.
		Assert.Empty(AndroidJavaObject.calls);

		Application.platform = RuntimePlatform.Android;
		CallTheDevice();

		// The seven audio calls are static calls. UpdateApk is an instance Call of
		// showUpdateDialog, and its bool is written as True.
		Assert.Equal(new List<string>
		{
			"CallStatic " + Helper + "startRecordAudio(60)",
			"CallStatic " + Helper + "stopRecordAudio()",
			"CallStatic " + Helper + "startDownloadAudio(http://voice/1)",
			"CallStatic " + Helper + "setAudioPlayDisable()",
			"CallStatic " + Helper + "setAudioPlayEnable()",
			"CallStatic " + Helper + "startPlayAudio(http://voice/2)",
			"CallStatic " + Helper + "stopPlayAudio()",
			"Call " + Helper + "showUpdateDialog(update, yes, no, http://client, True)",
		}, AndroidJavaObject.calls);
	}

	[Fact]
	public void DeviceValuesComeFromTheCodeOffDeviceAndFromTheDeviceOnAndroid()
	{
		object[] editor = { CHelper.netsp, CHelper.channel, CHelper.subchannel, CHelper.platformId, CHelper.deviceId, CHelper.provider(), CHelper.sdCardExist };
		// Off the device, the values are fixed: netsp 1, channel 10, subchannel from the setup
		// type, platformId 0, deviceId "", provider 0 and no SD card.
		Assert.Equal(new object[] { 1, 10, GameSetup.instance.type, 0, "", 0, false }, editor);

		Application.platform = RuntimePlatform.Android;
		AndroidJavaObject.answers[Helper + "getProvidersType"] = 2;
		// On Android with GameSetup.platform still false, channel stays 10 while provider already
		// asks the device.
		Assert.Equal(10, CHelper.channel);
		Assert.Equal(2, CHelper.provider());

		// Once the platform flag is set, channel, subchannel, platformId and deviceId come from
		// the device answers.
		GameSetup.instance.platform = true;
		AndroidJavaObject.answers[Helper + "channel"] = 21;
		AndroidJavaObject.answers[Helper + "subchannel"] = 3;
		AndroidJavaObject.answers[Helper + "platformId"] = 7;
		AndroidJavaObject.answers[Helper + "getIMEI"] = "860000000000001";
		// With no netsp answer set, netsp still reads 1.
		Assert.Equal(1, CHelper.netsp);
		AndroidJavaObject.answers[Helper + "netsp"] = 4;
		object[] device = { CHelper.netsp, CHelper.channel, CHelper.subchannel, CHelper.platformId, CHelper.deviceId };
		Assert.Equal(new object[] { 4, 21, 3, 7, "860000000000001" }, device);
	}

	[Fact]
	public void CreatePathOnADeviceWithAnSdCardUsesItsGameFolder()
	{
		string card = Directory.CreateTempSubdirectory().FullName;
		Application.platform = RuntimePlatform.Android;
		AndroidJavaObject.answers[Helper + "sdCardExist"] = true;
		AndroidJavaObject.answers[Helper + "sdCardPath"] = card;

		CHelper.CreatePath();

		// The game folder under the card path ends with a slash, and CreatePath creates it.
		Assert.Equal(card + "/pelsalin/xuanyuan/", CHelper.persistentPath);
		Assert.True(Directory.Exists(CHelper.persistentPath));
	}
}
