/*
 * Holds a texture name and a shader name; it has no behaviour.
 */
using UnityEngine;

public class TextureReflect : MonoBehaviour
{
    public string texName = string.Empty;
    public string shaderName = string.Empty;	
}
