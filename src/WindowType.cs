/// <summary>
/// Kinds of window; Normal, the only member, is zero and so the default.
/// </summary>
public enum WindowType
{
	Normal = 0,
}
