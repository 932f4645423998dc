/*
 * Holds a serialized sorting layer id, gives its name through SortingLayer.IDToName and converts
 * implicitly to the int id.
 */
using UnityEngine;

namespace Melvotra.UI.Basic
{
    [System.Serializable]
    public struct SortingLayerPicker
    {
        public int id;
        public string Name => SortingLayer.IDToName(id);

        public static implicit operator int(SortingLayerPicker layerPicker)
        {
            return layerPicker.id;
        }
    }
}
