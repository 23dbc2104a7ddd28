/*
 * Scrolls texture offsets on the renderer's material over time. Each LateUpdate re-reads the
 * material, advances a running clock and applies every animation. Each animation writes the
 * fractional part of clock times factor into the offset of each texture property it lists.
 */
using UnityEngine;

public class TextureUVAnimation : MonoBehaviour
{ 
    [System.Serializable]
    public class UVAnimation
    {
        public string[] propNames;
        public float xFactor;
        public float yFactor;
    }
    public Material		bindMat;
    public UVAnimation[]  anims;
    float				m_curTime = 0;

    void Awake()
    {
        GetMaterial();
    }

    void GetMaterial()
    {
        if (renderer != null)
        {
            bindMat = renderer.material;          
        }
    }

    void LateUpdate()
    {
        GetMaterial();
        m_curTime += Time.deltaTime;
        for (int i = 0; i < anims.Length; i++)
        {
            SetAnim(anims[i]);
        }
    }

    void SetAnim(UVAnimation anim)
    {
        if (bindMat == null || anim == null)
        {
            return;
        }
        float uFactor = m_curTime * anim.xFactor;
        // Keeping only the fractional part wraps the offset; e.g. clock 5 with factor 0.3 gives
        // 1.5, which becomes 0.5.
        uFactor = uFactor - (int)uFactor;
        float vFactor = m_curTime * anim.yFactor;
        vFactor = vFactor - (int)vFactor;
        for (int i = 0; i < anim.propNames.Length; i++)
        {
            string propName = anim.propNames[i];
            if (!bindMat.HasProperty(propName))
            {
                return;
            }
            Vector2 offset = bindMat.GetTextureOffset(propName);
            // A zero factor keeps that axis at the property's current offset rather than forcing
            // it to zero.
            if (anim.yFactor == 0)
            {
                vFactor = offset.y;
            }
            if (anim.xFactor == 0)
            {
                uFactor = offset.x;
            }            
            bindMat.SetTextureOffset(propName, new Vector2(uFactor, vFactor));
        }

    }
}
