// Stand-in for the MegaFiers mesh modifiers: only the members that BallBounce uses. No mesh is changed.
using UnityEngine;

public class MegaStretch : MonoBehaviour
{
	public float amount;
}

public class MegaModifyObject : MonoBehaviour
{
}
