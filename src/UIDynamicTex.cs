/*
 * Empty component that declares no fields or behaviour.
 */
using UnityEngine;

public class UIDynamicTex : MonoBehaviour
{
}
