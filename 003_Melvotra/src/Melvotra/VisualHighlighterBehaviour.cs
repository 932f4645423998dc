/*
 * Shows one of two objects according to the static AnnotationsManagerBehaviour.NoteNamesOn flag.
 * It sets them at Start and, on each frame, switches only when the flag differs from the last
 * applied state.
 */
using UnityEngine;

namespace Melvotra
{
    public class VisualHighlighterBehaviour : MonoBehaviour
    {
        public GameObject    WithNoteNames;
        public GameObject NoNoteNames;
        
        private bool LastState;
        
        // Start is called before the first frame update
        void Start()
        {
            UpdateVisual();
        }

        void UpdateVisual()
        {
            // Recording the applied value lets Update skip frames where nothing changed.
            LastState = AnnotationsManagerBehaviour.NoteNamesOn;

            WithNoteNames.SetActive(LastState);
            NoNoteNames.SetActive(!LastState);
        }

        // Update is called once per frame
        void Update()
        {
            if (LastState != AnnotationsManagerBehaviour.NoteNamesOn)
            {
                UpdateVisual();
            }
        }
    }
}
