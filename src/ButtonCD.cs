/*
 * Holds inspector-set data with no behaviour of its own: a target collider, an integer duration
 * and a visibility flag.
 */
using UnityEngine;

public class ButtonCD : MonoBehaviour
{
	public BoxCollider target;

	public int duration;

	public bool visible;
}
