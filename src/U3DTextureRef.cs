/*
 * Serializable description of a shader and its properties. Each property holds a name, a texture
 * name, a color, a vector and a float, tagged by an integer type.
 */
using System.Collections.Generic;
using UnityEngine;

public class U3DTextureRef : MonoBehaviour
{
    [System.Serializable]
	public class U3DShaderProperty
	{
		public int type;
		public string propName = string.Empty;
		public string texture = string.Empty;
		public Color color = Color.white;
		public Vector4 vec4 = Vector4.zero;
		public float fval;
    }
    public string shaderName = string.Empty;
	public List<U3DShaderProperty> propertys = new List<U3DShaderProperty>();	
}
