/*
 * Static bridge between the game and two native layers: a plugin named service that loads,
 * compares, enumerates and looks up the code index, and an Android Java helper class that supplies
 * device, channel, SD-card, audio and update-dialog functions. CreatePath must run first to pick
 * the writable root that LoadIndex and other callers read through persistentPath. LoadIndex then
 * chooses between the bundled index resource and the copy saved under that root, and passes the
 * chosen bytes to LoadLocal. Most Java-backed members return fixed defaults or do nothing in the
 * Windows editor, and several also do so when GameSetup's platform flag is off. Crash, exception
 * and voice uploads post a form field named data through Httper.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using UnityEngine;

public class CHelper
{
	/// <summary>
	/// Prefix of the bundled index resource name built by index.
	/// </summary>
	private const string ms_name = "xuanyuan";
    
	/// <summary>
	/// Native entry points in the service plugin; callers allocate every byte[] buffer and read it
	/// after the call, sizing it themselves (32 bytes for code hashes, 100 for CodeName).
	/// </summary>
	[DllImportAttribute("service", EntryPoint="OpenLog")]
	public static extern void OpenLog(string filename);

	[DllImportAttribute("service", EntryPoint="Version")]
	public static extern uint Version();

	[DllImportAttribute("service", EntryPoint="GetCode")]
	public static extern bool GetCode(byte[] hash);

	[DllImportAttribute("service", EntryPoint="CodeName")]
	public static extern void CodeName(byte[] hash);

	[DllImportAttribute("service", EntryPoint="Scan")]
	public static extern bool Scan(string path, bool same);
	
	[DllImportAttribute("service", EntryPoint="LoadCode")]
	public static extern bool LoadCode(byte[] data, int size);
	
	[DllImportAttribute("service", EntryPoint="LoadLocal")]
	public static extern bool LoadLocal(byte[] data, int size);
	
	[DllImportAttribute("service", EntryPoint="FindLocal")]
	public static extern bool FindLocal(uint crc, byte[] hash);

	/// <summary>
	/// LoadIndex branches on the returned int: 0 keeps the bundled index, -1 switches to the saved
	/// file, and any other value overwrites the saved file with the bundle.
	/// </summary>
	[DllImportAttribute("service", EntryPoint="CheckChange")]
	public static extern int CheckChange(byte[] data, int size, string filename);

	public static string name
	{
		get{ return ms_name; }
	}
	
	private static string ms_persistent_path = string.Empty;
	public static string persistentPath
	{
		get{ return ms_persistent_path; }
		// Assigning through the property logs the new root; CreatePath writes the field directly
		// and does not log.
		set
		{
			ms_persistent_path = value;
			Logger.Debug("============= PersistentPath: {0}", ms_persistent_path);
		}
	}
	private static byte[] ms_local = null;
	public static byte[] local
	{
		get{ return ms_local; }
		set{ ms_local = null; }
	}
	
	private static bool ms_code_update_finish = false;
	public static bool codeUpdateFinish
	{
		get{ return ms_code_update_finish; }
		set{ ms_code_update_finish = value; }
	}
	
	// 发布时必须修改
	private static string ms_platform	= "android";
	public static string platform
	{
		get{ return ms_platform; }
	}
	
	/// <summary>
	/// Resource name of the bundled index, for example xuanyuan_android_hd when GameSetup reports
	/// hd, otherwise ending in _sd; reading it requires GameSetup.instance to exist.
	/// </summary>
	public static string index
	{
		get{ return name + "_" + platform + (GameSetup.instance.hd ? "_hd" : "_sd");}
	}
	
	/// <summary>
	/// File name of the saved copy of the index under persistentPath.
	/// </summary>
	public static string indexWithBytes
	{
		get{ return index + ".bytes";}
	}
	
	/// <summary>
	/// Outside the Windows editor the root starts at the app's persistent data path. If the Java
	/// helper reports an SD card, it switches to a fixed subdirectory of the card and creates that
	/// subdirectory if missing. In the editor the root is the streaming assets folder. The result
	/// always ends with a slash, so file names can be appended directly.
	/// </summary>
	public static void CreatePath()
	{
		Logger.Debug("================= CHelper::CreatePath ===================");
		if(Application.platform != RuntimePlatform.WindowsEditor)
		{
			ms_persistent_path = Application.persistentDataPath;
			if(sdCardExist)
			{
				ms_persistent_path = sdCardPath;
				ms_persistent_path += "/pelsalin/xuanyuan";
				if(!System.IO.Directory.Exists(ms_persistent_path))
				{
					System.IO.Directory.CreateDirectory(ms_persistent_path);
				}
			}
			ms_persistent_path += "/";
		}
		else
		{
			ms_persistent_path = Application.streamingAssetsPath + "/";
		}
	}
	
	/// <summary>
	/// Looks up a name in the loaded local index by the CRC32 of the name. On a hit, all 32 bytes
	/// that FindLocal fills are decoded as UTF-8, including any trailing zero bytes; on a miss the
	/// result is an empty string.
	/// </summary>
	public static string Find(string filename)
	{
		byte[] hash = new byte[32];
		if(FindLocal(Crc.Crc32(filename), hash))
		{
			return Encoding.UTF8.GetString(hash, 0, hash.Length);
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Reads the file with a single Read call into a buffer sized to the stream length.
	/// </summary>
	public static byte[] ReadFile(string filename)
	{
		FileStream fs = System.IO.File.OpenRead(filename);
		byte[] data = new byte[fs.Length];
		fs.Read(data, 0, data.Length);
		fs.Close();
		fs.Dispose();
		return data;
	}
	
	/// <summary>
	/// FileMode.Create truncates an existing file, so any earlier contents are replaced.
	/// </summary>
	public static void WriteFile(string filename, byte[] data)
	{
		FileStream fs = System.IO.File.Open(filename, FileMode.Create, FileAccess.Write);
		fs.Write(data, 0, data.Length);
		fs.Close();
		fs.Dispose();
	}
	
	/// <summary>
	/// Always loads the bundled index first and keeps its bytes in ms_local; when updates are
	/// enabled, the saved copy under persistentPath decides which bytes LoadLocal receives. The
	/// return value is whatever LoadLocal reports.
	/// </summary>
	public static bool LoadIndex()
	{
		Logger.Debug("================= CHelper::LoadIndex ===================");
		// asset is used without a null check, so the resource named by index must exist as a text
		// asset.
		TextAsset asset = Resources.Load(index) as TextAsset;
		ms_local = asset.bytes;
		byte[] data = ms_local;
		if(GameSetup.instance.update)
		{
			string filename = persistentPath + indexWithBytes;
			// On first run there is no saved copy, so the bundle is written out and loaded
			// immediately.
			if(!System.IO.File.Exists(filename))
			{
				WriteFile(filename, ms_local);
				return LoadLocal(ms_local, ms_local.Length);
			}
			else
			{
				// -1 loads the previously saved file instead of the bundle; any other nonzero
				// value replaces the saved file with the bundle, which data still holds.
				int result = CheckChange(ms_local, ms_local.Length, filename);
				if(result != 0)
				{
					if(result == -1)
					{
						data = ReadFile(filename);
					}
					else
					{
						Logger.Debug("update local index.");
						WriteFile(filename, data);
					}
				}
			}
		}
		return LoadLocal(data, data.Length);
	}
	
	/// <summary>
	/// Each Java-backed member creates a new instance of the helper class per call and invokes the
	/// named method on it.
	/// </summary>
	public static bool sdCardExist
	{
		get
		{
			if(Application.platform == RuntimePlatform.WindowsEditor)
				return false;
			AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
			return c.CallStatic<bool>("sdCardExist");
		}
	}
	
	public static string sdCardPath
	{
		get
		{
			AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
			return c.CallStatic<string>("sdCardPath");
		}
	}
	
	/// <summary>
	/// On device with the platform flag on, this asks the Java helper; an exception from that call
	/// is logged and mapped to 1, the same default the editor gets.
	/// </summary>
	public static int netsp
	{
		get
		{
			if(Application.platform == RuntimePlatform.WindowsEditor || !GameSetup.instance.platform)
				return 1;
			try
			{
				AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
				return c.CallStatic<int>("netsp");
			}
			catch(Exception ex)
			{
				Logger.Warning("========== helper netsp exception ex = {0}",ex);
				return 1;
			}
		}
	}

	/// <summary>
	/// Defaults to 10 in the editor or when the platform flag is off; unlike netsp, exceptions from
	/// the Java call propagate to the caller.
	/// </summary>
	public static int channel
	{
		get
		{
			if(Application.platform == RuntimePlatform.WindowsEditor || !GameSetup.instance.platform)
				return 10;
			AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
			return c.CallStatic<int>("channel");
		}
	}
	
	/// <summary>
	/// The off-device fallback is GameSetup's type value rather than a constant.
	/// </summary>
	public static int subchannel
	{
		get
		{
			if(Application.platform == RuntimePlatform.WindowsEditor || !GameSetup.instance.platform)
				return GameSetup.instance.type;
			AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
			return c.CallStatic<int>("subchannel");
		}
	}
	
	public static int platformId
	{
		get
		{
			if(Application.platform == RuntimePlatform.WindowsEditor || !GameSetup.instance.platform)
				return 0;
			AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
			return c.CallStatic<int>("platformId");
		}
	}
	
	/// <summary>
	/// Returns an empty string off-device; on device it returns the result of the helper's getIMEI
	/// method.
	/// </summary>
	public static string deviceId
	{
		get
		{
			if(Application.platform == RuntimePlatform.WindowsEditor || !GameSetup.instance.platform)
				return String.Empty;
			AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
			return c.CallStatic<string>("getIMEI");
		}
	}
	
	/// <summary>
	/// Uses an instance call rather than a static one and forwards exitGame to the dialog; does
	/// nothing in the editor.
	/// </summary>
	public static void UpdateApk(string msg, string confirmStr, string cancelStr, string url, bool exitGame)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.Call("showUpdateDialog", msg, confirmStr, cancelStr, url, exitGame);
	}
	
	/// <summary>
	/// This and the audio wrappers below each forward one static call to the Java helper, return
	/// nothing to C#, and do nothing in the editor.
	/// </summary>
	public static void startRecordAudio(int max_time)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("startRecordAudio", max_time);
	}
	
	public static void stopRecordAudio()
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("stopRecordAudio");
	}
	
	public static void startDownloadAudio(string url)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("startDownloadAudio", url);
	}
	
	public static void setAudioPlayDisable()
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("setAudioPlayDisable");
	}
	
	public static void setAudioPlayEnable()
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("setAudioPlayEnable");
	}
	
	public static void startPlayAudio(string url)
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("startPlayAudio", url);
	}
	
	public static void stopPlayAudio()
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		c.CallStatic("stopPlayAudio");
	}

	/// <summary>
	/// Returns 0 in the editor, otherwise the helper's getProvidersType value.
	/// </summary>
	public static int provider()
	{
		if(Application.platform == RuntimePlatform.WindowsEditor)
			return 0;
		AndroidJavaObject c = new AndroidJavaObject("com.good.xuanyuan.Helper");
		return c.CallStatic<int>("getProvidersType");
	}

	/// <summary>
	/// Posts msg as the data field to GameSetup's crash URL with no completion handler.
	/// </summary>
	public static void CommitCrash(string msg)
	{
		WWWForm form = new WWWForm();
		form.AddField("data", msg);
		Httper.instance.Apply(GameSetup.instance.crashUrl, form, null, null);
	}
	
	public static void CommitExcept(string msg)
	{
		WWWForm form = new WWWForm();
		form.AddField("data", msg);
		Logger.Debug(GameSetup.instance.exceptUrl + " *************************************************");
		Httper.instance.Apply(GameSetup.instance.exceptUrl, form, null, null);
	}

	/// <summary>
	/// Posts the bytes as binary form data named data and routes the response to handle along with
	/// param.
	/// </summary>
	public static void CommitData(string url, byte[] data, Httper.Loader.Handle handle, object param)
	{
		WWWForm wf = new WWWForm();
		wf.AddBinaryData("data", data);
		Logger.Debug("保存地址数据data="+data+"  url=="+url);
		Httper.instance.Apply(url, wf, handle, param);
	}

	public delegate void Handle(byte[] data, bool error, object param);
	
	/// <summary>
	/// Carries the caller's callback and state through Httper's param slot so that OnSendVoice can
	/// reach them.
	/// </summary>
	public class Voice
	{
		public Voice()
		{
			
		}
		public object param;
		public Handle handle;
		public delegate void Handle(string url, bool error, object param);
	}
	
	/// <summary>
	/// Uploads voice bytes to GameSetup's voice URL; OnSendVoice adapts the reply for the caller.
	/// </summary>
	public static void SendVoice(byte[] data, Voice.Handle handle, object param)
	{
		Voice v = new Voice();
		v.param = param;
		v.handle = handle;
		CommitData(GameSetup.instance.voiceUrl, data, new Httper.Loader.Handle(OnSendVoice), v);
	}
	
	/// <summary>
	/// Converts Httper's (data, param, error) callback into Voice.Handle. On error the caller gets
	/// an empty string; otherwise the response body, decoded as UTF-8, is passed as the url
	/// argument with the original param.
	/// </summary>
	private static void OnSendVoice(byte[] data, object param, bool error)
	{
		Logger.Debug("======================= CHelper::OnSendVoice: {0}", data == null ? "null" : Encoding.UTF8.GetString(data, 0, data.Length));
		Voice v = (Voice)param;
		if(error)
		{
			v.handle(string.Empty, true, v.param);
		}
		else
		{
			v.handle(Encoding.UTF8.GetString(data, 0, data.Length), false, v.param);
		}
	}
	
	/// <summary>
	/// Requests url without a form and passes the response straight to handle.
	/// </summary>
	public static void ApplyVoice(string url, Httper.Loader.Handle handle, object param)
	{
		Httper.instance.Apply(url, handle, param);
	}

}
