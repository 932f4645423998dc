/*
 * Image drawn through a copy of its normal material with stencil comparison NotEqual, so it
 * renders only where the stencil doesn't match.
 */
using UnityEngine;
using UnityEngine.UI;

public class InverseMaskUI : Image
{
    override public Material materialForRendering
    {
        get
        {
            Material defaultUISpriteMaskMaterial = new Material(base.materialForRendering);
            defaultUISpriteMaskMaterial.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return defaultUISpriteMaskMaterial;
        }
    }
}
