using UnityEngine;

/// <summary>
/// The start. Start finds the data folder, loads the local index and asks for the setup; Update,
/// every frame, delivers the answers and moves the code update and its window along. Httper goes
/// on delivering after the update has finished.
/// </summary>
public class CodeUpdate : MonoBehaviour
{
	/// <summary>
	/// A copy of a loaded prefab, as DownLoadCodeWindow builds its window from.
	/// </summary>
	public static GameObject instantie(Object obj)
	{
		return Object.Instantiate(obj) as GameObject;
	}

	void Start()
	{
		CHelper.CreatePath();
		CHelper.LoadIndex();
		Coder.instance.ApplySetup(CHelper.channel, CHelper.subchannel);
	}

	void Update()
	{
		Httper.instance.Update();
		DownLoadCodeWindow window = DownLoadCodeWindow.instance;
		if(window == null)
			return;
		Coder coder = Coder.instance;
		if(coder.error == Coder.ErrorType.NetAnomaly)
		{
			window.type = DownLoadCodeWindow.FunctionType.TypeNetAnomaly;
		}
		else if(coder.error == Coder.ErrorType.ParseError)
		{
			window.type = DownLoadCodeWindow.FunctionType.TypeParseError;
		}
		else if(coder.state == Coder.StateType.Setup)
		{
			coder.Initialize(CHelper.persistentPath, GameSetup.instance.codeUrl, GameSetup.instance.version);
			coder.Apply();
			window.type = DownLoadCodeWindow.FunctionType.TypeDownLoadCode;
		}
		else if(coder.state == Coder.StateType.Finish)
		{
			CHelper.codeUpdateFinish = true;
			window.Close();
			coder.Shutdown();
			return;
		}
		window.Update();
	}
}
