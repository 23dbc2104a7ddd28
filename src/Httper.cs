using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends requests over WWW. Update, called once a frame, hands each finished request to its
/// handle with its param; the data is null on an error.
/// </summary>
public class Httper
{
	public class Loader
	{
		public delegate void Handle(byte[] data, object param, bool error);

		public WWW www;
		public Handle handle;
		public object param;
	}

	private List<Loader> m_loaders = new List<Loader>();

	private static Httper ms_instance = new Httper();
	public static Httper instance
	{
		get{ return ms_instance; }
	}

	public void Apply(string url, Loader.Handle handle, object param = null)
	{
		Add(new WWW(url), handle, param);
	}

	public void Apply(string url, WWWForm form, Loader.Handle handle, object param)
	{
		Add(new WWW(url, form), handle, param);
	}

	private void Add(WWW www, Loader.Handle handle, object param)
	{
		Loader loader = new Loader();
		loader.www = www;
		loader.handle = handle;
		loader.param = param;
		m_loaders.Add(loader);
	}

	public void Update()
	{
		// Handles may apply again, so the finished ones are taken out first.
		List<Loader> done = new List<Loader>();
		foreach(Loader loader in m_loaders)
		{
			if(loader.www.isDone)
				done.Add(loader);
		}
		foreach(Loader loader in done)
		{
			m_loaders.Remove(loader);
			bool error = !string.IsNullOrEmpty(loader.www.error);
			if(error)
				Logger.Warning("Httper error: {0}", loader.www.error);
			if(loader.handle != null)
				loader.handle(error ? null : loader.www.bytes, loader.param, error);
		}
	}
}
