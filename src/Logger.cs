using UnityEngine;

/// <summary>
/// Writes formatted lines through the engine's Debug log. Debug lines are dropped when
/// ClientDef.publish is true.
/// </summary>
public class Logger
{
	public static void Debug(string format, params object[] args)
	{
		if(ClientDef.publish)
			return;
		UnityEngine.Debug.Log(string.Format(format, args));
	}

	public static void Warning(string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(string.Format(format, args));
	}

	public static void Error(string format, params object[] args)
	{
		UnityEngine.Debug.LogError(string.Format(format, args));
	}
}
