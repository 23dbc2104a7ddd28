using UnityEngine;

public class CodeUpdate : MonoBehaviour
{
	/// <summary>
	/// A copy of a loaded prefab, as DownLoadCodeWindow builds its window from.
	/// </summary>
	public static GameObject instantie(Object obj)
	{
		return Object.Instantiate(obj) as GameObject;
	}
}
