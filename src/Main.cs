/*
 * Empty component that declares no fields or behaviour.
 */
using U3D.Res;
using U3D.Res.Loader;
using UnityEngine;

public class Main : MonoBehaviour
{
}
