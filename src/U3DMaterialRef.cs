/*
 * Pairs shader property names with textures and names a shader; it holds data only.
 */
using UnityEngine;

public class U3DMaterialRef : MonoBehaviour
{
    public string[] propNames;
    public Texture[] textures;
    public string shaderName = string.Empty;
}
