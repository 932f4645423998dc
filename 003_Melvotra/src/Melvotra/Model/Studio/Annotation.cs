/*
 * An image annotation at a position on the sheet, whose line id is either given or worked out from
 * its y coordinate. Comparison and hashing extend the base data with the image id.
 */
using UnityEngine;


namespace Melvotra.Model.Studio
{
    public class Annotation : AnnotationDataBase
    {
        public int ImageId;            

        public Annotation(int imageId, Vector2 position, int lineId = -1)
        {
            ImageId = imageId;            
            Position = position;

            // The default -1, or any negative id, means SETTINGS.GetLineId picks the line from
            // position.y.
            if (lineId >= 0)
            {
                LineId = lineId;
            }
            else
            {
                LineId = SETTINGS.GetLineId(position.y);
            }
        }

        /// <summary>
        /// This copy keeps the default fresh UniqueId from the base initializer instead of the
        /// source's id.
        /// </summary>
        public Annotation(Annotation annotation)
        {
            ImageId = annotation.ImageId;
            Position = annotation.Position;
            LineId = annotation.LineId;
        }

        /// <summary>
        /// UniqueId is left out, so two separately created annotations with equal data compare
        /// equal; Unity's Vector2 == also treats nearly equal positions as equal.
        /// </summary>
        public bool IsEqualTo(Annotation other)
        {
            bool arg1 = ImageId == other.ImageId;
            bool arg2 = Position == other.Position;
            bool arg3 = LineId == other.LineId;

            return 
                arg1
                &&
                arg2
                &&
                arg3;
        }

        /// <summary>
        /// Extends the base position and line hash by 67 and adds ImageId; overflow wraps in the
        /// default unchecked context.
        /// </summary>
        public override int GetHash() =>
            base.GetHash() * 67
            + ImageId.GetHashCode();
    }
}
