/*
 * Button whose integer Id and CABINET_SORTING value are kept equal, whether SetData or an
 * inspector edit sets them.
 */
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class CabinetSortingButtonBehaviour : SelectOptionButtonBehaviour
{
    public CABINET_SORTING Sorting;

    public override void OnValidate()
    {
        // Keeps Id equal to the enum's integer value after an inspector change.
        Id = (int)Sorting;
    }

    public void SetData(CABINET_SORTING sorting, string name,
        Texture2D texture, ISelectButtonController controller)
    {
        Sorting = sorting;
        base.SetData((int) sorting, name, texture, controller);
    }

    public override void SetData(int id, string name, Texture2D texture, ISelectButtonController controller)
    {
        base.SetData(id, name, texture, controller);
        Sorting = (CABINET_SORTING) id;
    }
}
