using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The game's settings. The first values come from Resources/GameSetup; the setup answer of the
/// update server is read by the same Load. Both are "key=value" lines named after the fields.
/// </summary>
public class GameSetup
{
	public string url = string.Empty;        // setup address, ready for the query that Coder appends
	public string codeUrl = string.Empty;    // code download address, handed to Coder.Initialize
	public uint version = 0;                 // client version, the code index must match it
	public bool hd = false;
	public bool update = true;
	public bool platform = false;            // ask the device for channel and ids
	public int type = 0;                     // subchannel off device
	public string clientUrl = string.Empty;
	public string crashUrl = string.Empty;
	public string exceptUrl = string.Empty;
	public string voiceUrl = string.Empty;

	private static GameSetup ms_instance = new GameSetup();
	public static GameSetup instance
	{
		get{ return ms_instance; }
	}

	public GameSetup()
	{
		TextAsset asset = Resources.Load("GameSetup") as TextAsset;
		if(!Load(asset.text))
		{
			Logger.Error("Resources/GameSetup can't be read");
		}
	}

	/// <summary>
	/// Blank lines are skipped. False on a line without "=", an unknown name or a value that does
	/// not fit its field; the lines before it stay applied.
	/// </summary>
	public bool Load(string text)
	{
		foreach(string line in text.Split('\n'))
		{
			string row = line.Trim();
			if(row.Length == 0)
				continue;
			int pos = row.IndexOf('=');
			FieldInfo field = pos > 0 ? GetType().GetField(row.Substring(0, pos).Trim()) : null;
			if(field == null)
			{
				Logger.Error("GameSetup can't read: {0}", row);
				return false;
			}
			try
			{
				field.SetValue(this, Convert.ChangeType(row.Substring(pos + 1).Trim(), field.FieldType, CultureInfo.InvariantCulture));
			}
			catch(Exception)
			{
				Logger.Error("GameSetup can't read: {0}", row);
				return false;
			}
		}
		return true;
	}
}
