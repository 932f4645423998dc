/*
 * Shared data of every annotation kind: a random GUID string, a position and a line id. GetCopy is
 * a shallow memberwise clone, so the copy has the same UniqueId. GetHash combines only position
 * and line id, so the id does not affect the hash.
 */
using System;
using UnityEngine;


namespace Melvotra.Model.Studio
{
    [Serializable]
    public class AnnotationDataBase
    {
        public string UniqueId = Guid.NewGuid().ToString();
        public Vector2 Position;
        public int LineId;

        public virtual AnnotationDataBase GetCopy() => (AnnotationDataBase)this.MemberwiseClone();

        public virtual int GetHash() =>
            (unchecked(7853
                * 71) + Position.GetHashCode()) * 59 + LineId.GetHashCode();
    }
}
