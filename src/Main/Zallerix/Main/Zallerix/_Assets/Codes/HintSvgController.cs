/*
 * Tints and fades every RageSpline under this object while remembering each spline's original
 * colors. The first SetAlpha or SetColor call runs Init, which collects the splines, including
 * inactive ones, and copies their six outline, fill and emboss colors into working and original
 * arrays. Later calls rebuild the working colors from the originals, and Sync writes them back to
 * the splines and refreshes their meshes.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class HintSvgController : MonoBehaviour
{
    private class RageObj
    {
        /// <summary>
        /// Slots 0 to 5 map to outline 1 and 2, fill 1 and 2, and emboss 1 and 2, in the order Sync
        /// uses.
        /// </summary>
        public Color[] colors = new Color[6];
        public Color[] colorsOrigin = new Color[6];
    }

    private RageSpline[] allRageSplines;
    private RageObj[] allObjects;

    private bool hasBeenInit;
    /// <summary>
    /// Starts as transparent white, so the first SetColor call with any other color is applied.
    /// </summary>
    private Color oldColor;
    public Common.UnitType unitType;

    void Init()
    {
        if (hasBeenInit) return;

        allRageSplines = GetComponentsInChildren<RageSpline>(true);
        allObjects = new RageObj[allRageSplines.Length];

        for (var i = 0; i < allObjects.Length; i++)
        {
            allObjects[i] = new RageObj();
        }

        // Reading direction: captures the splines' current colors as both the working and the
        // original values.
        this.Sync(false);
        this.oldColor = Color.white;
        this.oldColor.a = 0f;

        hasBeenInit = true;
    }

    void Sync(bool up = true)
    {
        for (var index = 0; index < allRageSplines.Length; index++)
        {
            var thisObj = allRageSplines[index];
            RageObj thisData = allObjects[index];

            if (up)
            {
                thisObj.outlineColor1 = thisData.colors[0];
                thisObj.outlineColor2 = thisData.colors[1];
                thisObj.fillColor1 = thisData.colors[2];
                thisObj.fillColor2 = thisData.colors[3];
                thisObj.embossColor1 = thisData.colors[4];
                thisObj.embossColor2 = thisData.colors[5];
            }
            else
            {
                thisData.colors[0] = thisData.colorsOrigin[0] = thisObj.outlineColor1;
                thisData.colors[1] = thisData.colorsOrigin[1] = thisObj.outlineColor2;
                thisData.colors[2] = thisData.colorsOrigin[2] = thisObj.fillColor1;
                thisData.colors[3] = thisData.colorsOrigin[3] = thisObj.fillColor2;
                thisData.colors[4] = thisData.colorsOrigin[4] = thisObj.embossColor1;
                thisData.colors[5] = thisData.colorsOrigin[5] = thisObj.embossColor2;
            }

            thisObj.RefreshMesh(false, false, false);
        }
    }

    void ResetAlpha()
    {
        foreach (var data in allObjects)
        {
            for (var index = 0; index < data.colors.Length; index++)
            {
                data.colors[index].a = data.colorsOrigin[index].a;
            }
        }
    }

    public void SetAlpha(float alpha)
    {
        Init();

        foreach (var data in allObjects)
        {
            for (var index = 0; index < data.colors.Length; index++)
            {
                var newColor = data.colorsOrigin[index];
                // Scales each original alpha; for example, an original 0.8 with alpha 0.5 gives
                // 0.4. The original RGB is restored as well, so any tint from SetColor is dropped.
                newColor.a = newColor.a * alpha;
                data.colors[index] = newColor;
            }
        }

        this.Sync();
    }


    public void SetColor(Color newColor)
    {
        Init();

        if (this.oldColor != newColor)
        {
            this.oldColor = newColor;

            foreach (var data in allObjects)
            {
                for (var index = 0; index < data.colors.Length; index++)
                {
                    data.colors[index] = newColor;
                }
            }

            // Keeps the new RGB but restores each slot's original alpha, so both the alpha of
            // newColor and any earlier SetAlpha fade are discarded.
            this.ResetAlpha();
            this.Sync();
        }
    }
}
