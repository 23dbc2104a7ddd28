/*
 * Checks CHelper.LoadIndex and CHelper.Find against the index file bundled under Resources. The
 * index file starts with a version and then has one name and 32-character hash per line. A disk
 * copy of higher version is kept, a lower one is replaced by the bundled text, and a malformed one
 * makes loading fail. Each test gets a fresh temporary streamingAssetsPath, so no disk copy
 * carries over between tests.
 */
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 1 and 2: the start-up path, the local index on disk and the lookup, through the service stand-in.
public class IndexTests
{
	private const string Login = "ui/login.assetbundle";
	/// <summary>
	/// This is the hash the bundled index gives for Login.
	/// </summary>
	private const string BundledLogin = "ad48128508469593276a56dec229f94c";

	private string m_bundled;
	private string m_disk;

	public IndexTests()
	{
		Application.platform = RuntimePlatform.WindowsEditor;
		Application.streamingAssetsPath = Directory.CreateTempSubdirectory().FullName;
		CHelper.CreatePath();
		m_bundled = File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Resources", "xuanyuan_android_sd.bytes"));
		// In the editor, persistentPath is streamingAssetsPath plus "/", so the disk copy lives in
		// the temporary folder.
		m_disk = CHelper.persistentPath + CHelper.indexWithBytes;
	}

	[Fact]
	public void FirstRunWritesTheDiskCopyAndFindAnswersFromIt()
	{
		Assert.True(CHelper.LoadIndex());

		Assert.Equal(Application.streamingAssetsPath + "/", CHelper.persistentPath);
		Assert.Equal(m_bundled, File.ReadAllText(m_disk));
		Assert.Equal(BundledLogin, CHelper.Find(Login));
		// An unknown name gives "" rather than null.
		Assert.Equal("", CHelper.Find("ui/none.assetbundle"));
	}

	[Fact]
	public void ADiskCopyOfAHigherVersionIsLoaded()
	{
		// Version 2 in the header ranks above the bundled index, so this copy wins.
		File.WriteAllText(m_disk, "2 code_sd\n" + Login + " 0123456789abcdef0123456789abcdef\n");

		Assert.True(CHelper.LoadIndex());

		Assert.Equal("0123456789abcdef0123456789abcdef", CHelper.Find(Login));
	}

	[Fact]
	public void ADiskCopyOfALowerVersionIsOverwritten()
	{
		// Version 0 ranks below the bundled index, so the bundled text is written over this copy.
		File.WriteAllText(m_disk, "0 code_sd\n" + Login + " 0123456789abcdef0123456789abcdef\n");

		Assert.True(CHelper.LoadIndex());

		Assert.Equal(m_bundled, File.ReadAllText(m_disk));
		Assert.Equal(BundledLogin, CHelper.Find(Login));
	}

	[Fact]
	public void AnUnreadableDiskCopyIsNotLoaded()
	{
		// Version 9 would win, but "short" is not a 32-character hash, so LoadIndex returns false.
		File.WriteAllText(m_disk, "9 code_sd\n" + Login + " short\n");

		Assert.False(CHelper.LoadIndex());
	}
}
