/*
 * Holds a note-name label: position, line id, key code, alteration, x position, measure y and
 * height, and instrument id. The line id is taken as given, not looked up. MinNeighbourDistance
 * stays 0 until SetMinNeighbourDistance sets it.
 */
using UnityEngine;

namespace Melvotra.Model.Studio {
    public class NoteName : AnnotationDataBase {
        public int KeyCode;
        public int Alter;
        public float PosX;
        public float MeasurePosY;
        public float MeasureHeight;
        public float MinNeighbourDistance;
        public int InstrumentId;

        public NoteName(Vector2 position, int lineId, int keyCode, int alter, float posX, float measurePosY, float measureHeight, int instrumentId) {
            Position = position;
            LineId = lineId;
            KeyCode = keyCode;
            Alter = alter;
            PosX = posX;
            MeasurePosY = measurePosY;
            MeasureHeight = measureHeight;
            InstrumentId = instrumentId;
        }

        public void SetMinNeighbourDistance(float minNeighbourDistance) {
            MinNeighbourDistance = minNeighbourDistance;
        }
    }
}
