/*
 * Singleton that drives start-up downloads and reports progress through state, error, total and
 * downloaded, which callers poll. ApplySetup fetches the setup text for a channel and sets state
 * to Setup once GameSetup accepts it. After Initialize has stored the download root, base URL and
 * expected version, Apply fetches the index named by the plugin and passes it to CHelper.LoadCode.
 * It then either flags a required client update or lists the entries, queues a download for each
 * entry not found on disk or in Resources, and sets state to Update or Finish. Each OnCode
 * completion stores one file and sets state to Finish once every entry has been counted.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using UnityEngine;

class Coder
{
	public enum ErrorType
	{
		None = 0,
		NetAnomaly = 1, // 网络异常
		LackDisk = 2, // 减磁盘
		ParseError = 3,  // 解析index错误
	}
	public enum StateType
	{
		None = 0,     // 空
		Setup = 1,    // 配置
		Update = 2,   // 更新
		Finish = 3,   // 成功
		Shutdown = 4, // 关闭
	}
	public enum UpdateType
	{
		None = 0,
		Required = 1,
	}
	
	private ErrorType m_error            = ErrorType.None;
	private StateType m_state            = StateType.None;
	private UpdateType m_type            = UpdateType.None;
	private uint    m_version            = 0;
	private int     m_total              = 0;
	private int     m_downloaded         = 0;
	private string  m_url                = string.Empty;
	private string  m_path               = string.Empty;
	/// <summary>
	/// Entry names from the last parsed index, filled by OnIndex.
	/// </summary>
	private List<string> m_list          = new List<string>();
	
	private static Coder ms_instance     = new Coder();
	public static Coder instance
	{
		get{ return ms_instance; }
	}
	
	public Coder()
	{
	}
	
	public StateType state
	{
		get{ return m_state; }
	}
	
	public UpdateType type
	{
		get{ return m_type; }
	}
	
	public ErrorType error
	{
		get{ return m_error; }
	}
	
	public uint version
	{
		get{ return m_version; }
	}
	
	public int total
	{
		get{ return m_total; }
	}
	
	public int downloaded
	{
		get{ return m_downloaded; }
	}
	
	public List<string> list
	{
		get{ return m_list; }
	}
	
	/// <summary>
	/// Must run before Apply. path is the folder entries are saved to and is concatenated directly
	/// with names, so it needs a trailing separator; url is the base for both the index and each
	/// entry.
	/// </summary>
	public void Initialize(string path, string url, uint version)
	{
		m_url           = url;
		m_path          = path;
		m_version       = version;
	}
		
	/// <summary>
	/// Decodes bytes up to the first zero byte, or the whole array if there is none; for example, a
	/// buffer holding the bytes for ab followed by zeros gives ab.
	/// </summary>
	public static string ToString(byte[] array)
	{
		int length = 0;
		foreach(byte c in array)
		{
			if(c == 0)
				break;
			length += 1;
		}
		return Encoding.UTF8.GetString(array, 0, length);
	}
	
	/// <summary>
	/// Index URL: the base URL plus the name that CHelper.CodeName writes into a 100-byte buffer,
	/// cut at its first zero byte.
	/// </summary>
	private string url
	{
		get
		{
			byte[] hash = new byte[100];
			CHelper.CodeName(hash);
			return m_url + ToString(hash);
		}
	}
	
	public void Apply()
	{
		Reset();
		Logger.Debug("=================== apply index ===================");
		Httper.instance.Apply(url, OnIndex);
	}
	
	/// <summary>
	/// m_total and m_list keep their old values until OnIndex replaces them.
	/// </summary>
	public void Reset()
	{
		m_error = ErrorType.None;
		m_state = StateType.None;
		m_type = UpdateType.None;
		m_downloaded = 0;
	}
	
	/// <summary>
	/// Only sets the state; requests already issued still complete, and OnCode can later overwrite
	/// the state with Finish.
	/// </summary>
	public void Shutdown()
	{
		m_state = StateType.Shutdown;
	}
	
	private void OnIndex(byte[] data, object param, bool error)
	{
		Logger.Debug("=================== on index ===================");
		if(error || data == null || data.Length <= 0)
		{
			m_error = ErrorType.NetAnomaly;
			return;
		}
		if(!CHelper.LoadCode(data, data.Length))
		{
			m_error = ErrorType.ParseError;
			return;
		}
		// If the plugin version differs from the one given to Initialize, processing stops with
		// type Required and the update dialog is shown with exitGame set; state stays None.
		if(CHelper.Version() != m_version)
		{
			m_type = UpdateType.Required;
			Logger.Debug("================ Required.... version, chelper version = {0}, {1}", m_version, CHelper.Version());
			CHelper.UpdateApk("对不起，您需要更新你的客户端才能进入游戏，点击确定自动更新到最新版本", "确定", "取消", GameSetup.instance.clientUrl, true);
			return;
		}
		m_list.Clear();
		// GetCode yields one 32-byte entry per call until it returns false; any entry whose path
		// would resolve outside m_path aborts the whole parse as ParseError.
		while(true)
		{
			byte[] hash = new byte[32];
			if(!CHelper.GetCode(hash))
			{
				break;
			}
			string entry = Encoding.UTF8.GetString(hash, 0, hash.Length);
			if(!InBase(entry))
			{
				m_error = ErrorType.ParseError;
				return;
			}
			m_list.Add(entry);
		}
		// Entries already present count as downloaded at once; for example, with 5 entries of
		// which 3 exist, downloaded is 3, two requests go out, and state stays Update until both
		// succeed.
		m_total = m_list.Count;
		bool complete = true;
		foreach(string name in m_list)
		{
			if(!Exist(name))
			{
				Httper.instance.Apply(m_url + name, OnCode, name);
				complete = false;
			}
			else
			{
				m_downloaded += 1;
			}
		}
		m_state = complete ? StateType.Finish : StateType.Update;
	}
	
	/// <summary>
	/// Handles one entry download, with the entry name in param. An existing target file is counted
	/// without being rewritten. Otherwise the data goes to a .tmp file that is moved to the final
	/// name only after the write completes. A write or move failure counts nothing and marks the
	/// download window as disk full, so state cannot reach Finish through this entry.
	/// </summary>
	private void OnCode(byte[] data, object param, bool error)
	{
		string name = (string)param;
		if(error || data == null || data.Length <= 0)
		{
			m_error = ErrorType.NetAnomaly;
			Logger.Error("Download file failed: {0}", name);
			return;
		}
		if(!InBase(name))
		{
			m_error = ErrorType.ParseError;
			Logger.Error("Invalid file name: {0}", name);
			return;
		}
		string path = m_path + name;
		if(System.IO.File.Exists(path))
		{
			m_downloaded += 1;
		}
		else
		{
			string tmp = path + ".tmp";
			FileStream fs = System.IO.File.Open(tmp, FileMode.Create, FileAccess.Write);
			try
			{
				fs.Write(data, 0, data.Length);
				fs.Close();
				fs.Dispose();
				System.IO.File.Move(tmp, path);
				m_downloaded += 1;
			}
			catch(System.Exception ex)
			{
				Logger.Error("Coder file error: {0}", ex);
				fs.Dispose();
				if(DownLoadCodeWindow.instance != null)
					DownLoadCodeWindow.instance.type = DownLoadCodeWindow.FunctionType.TypeDiskFull;
			}
		}
		// Finish is set once successful downloads plus entries already present reach the total
		// counted in OnIndex.
		if(m_total <= m_downloaded)
		{
			m_state = StateType.Finish;
		}
	}
	
	/// <summary>
	/// True only when m_path + name resolves inside m_path's directory. root is the directory of a
	/// dummy child of m_path with a trailing separator, and the full path must start with it by
	/// ordinal comparison. For example, with m_path /data/app/, a.bin gives /data/app/a.bin and
	/// passes, while ../a.bin gives /data/a.bin and fails; any path exception also returns false.
	/// </summary>
	private bool InBase(string name)
	{
		try
		{
			string root = Path.GetDirectoryName(Path.GetFullPath(m_path + "_"));
			string full = Path.GetFullPath(m_path + name);
			root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return full.StartsWith(root, System.StringComparison.Ordinal);
		}
		catch(System.Exception)
		{
			return false;
		}
	}
	
	/// <summary>
	/// An entry counts as present if it is saved under m_path or can be loaded from Resources by
	/// the same name.
	/// </summary>
	private bool Exist(string name)
	{
		string path = m_path + name;
		if(File.Exists(path))
		{
			return true;
		}
		if(Resources.Load(name) != null)
		{
			return true;
		}
		return false;
	}
		
	/// <summary>
	/// The query is appended directly, so GameSetup.url must already end where a query parameter
	/// can start; for example, channel 10 and subchannel 2 append channel=10&amp;subchannel=2.
	/// </summary>
	public void ApplySetup(int channel, int subchannel)
	{
		Reset();
		Logger.Debug("=================== apply setup: {0} {1}", channel, subchannel);
		string url = GameSetup.instance.url + "channel=" + channel.ToString() + "&subchannel=" + subchannel.ToString();
		Httper.instance.Apply(url, OnSetup);
	}
	
	/// <summary>
	/// Success requires a non-empty response that GameSetup.Load accepts as UTF-8 text; a failure
	/// sets error and leaves state at None after Reset.
	/// </summary>
	private void OnSetup(byte[] data, object param, bool error)
	{
		Logger.Debug("=================== on setup ===================");
		if(error || data == null || data.Length <= 0)
		{
			m_error = ErrorType.NetAnomaly;
			return;
		}
		if(!GameSetup.instance.Load(Encoding.UTF8.GetString(data, 0, data.Length)))
		{
			m_error = ErrorType.ParseError;
			return;
		}
		m_state = StateType.Setup;
	}
}
