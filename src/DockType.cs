/// <summary>
/// Kinds of docking; Center, the only member, is zero and so the default.
/// </summary>
public enum DockType
{
	Center = 0,
}
