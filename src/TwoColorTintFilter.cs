/*
 * When a shader is assigned, each rendered frame is blitted through a material created on first
 * use, with colorA and colorB set as _ColorA and _ColorB; otherwise the frame is copied unchanged.
 */
using UnityEngine;

public class TwoColorTintFilter : MonoBehaviour {
    
    public Shader twoColorTint;
    private Material mMaterial;
    
    public Color colorA;
    public Color colorB;
    
    private Material material
    {
        get
        {
            if (mMaterial == null)
            {
                mMaterial = new Material(twoColorTint);
                // HideAndDontSave keeps the generated material out of the hierarchy and out of
                // saved scenes.
                mMaterial.hideFlags = HideFlags.HideAndDontSave;
            }

            return mMaterial;
        }
    }

    private void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
    {
        if (twoColorTint != null)
        {
            material.SetColor("_ColorA", colorA);
            material.SetColor("_ColorB", colorB);
            
            Graphics.Blit(sourceTexture, destTexture, material);
        }
        else
        {
            Graphics.Blit(sourceTexture, destTexture);
        }
    }
}
