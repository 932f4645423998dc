/*
 * Drives the note-name settings panel: it reads the ShowNoteNames and MelvotraNotationType
 * preferences into a toggle and a row of highlighted notation buttons, and it writes them back
 * when the user acts. It then pushes each change to the note names currently shown in the studio,
 * either through the annotation manager or by updating each NoteNameBehaviour directly.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melvotra
{
    public class NoteNamesSettingGroupBehaviour : MonoBehaviour
    {
        public Toggle ShowNoteNames;
        public List<RawImage> NoteNamesBGs;
        public List<TMP_Text> NoteNamesTexts;
        
        private Color Grey = new Color(246f / 255f, 246f / 255f, 246f / 255f);
        private Color Green = new Color(6f / 255f, 176f / 255f, 163f / 255f);

        // Start is called before the first frame update
        void Start()
        {
        }

        public void OnOpened()
        {
            UpdateVisuals();
        }

        void UpdateVisuals()
        {
            bool enabled = UnityEngine.PlayerPrefs.GetInt("ShowNoteNames", 0) == 1;
            // Sets the toggle without raising its onValueChanged event, so showing the stored
            // state does not count as a user change.
            ShowNoteNames.SetIsOnWithoutNotify(enabled);
            
            int noteNamesType = UnityEngine.PlayerPrefs.GetInt("MelvotraNotationType", 
                (int)NoteNameUtils.GetDefaultNotation());

            // Button position i is highlighted when it equals the stored notation number, which
            // follows the NotationTypes order; NoteNamesTexts needs at least as many entries as
            // NoteNamesBGs.
            for (int i = 0; i < NoteNamesBGs.Count; i++)
            {
                NoteNamesBGs[i].color = (i == noteNamesType) ? Green : Grey;
                NoteNamesTexts[i].color = (i == noteNamesType) ? Color.white : SETTINGS.RedesignBlack;
            }
        }

        public void OnShowNoteNamesToggle()
        {
            UnityEngine.PlayerPrefs.SetInt("ShowNoteNames", ShowNoteNames.isOn ? 1 : 0);
            UnityEngine.PlayerPrefs.Save();

            UpdateVisuals();

            BasicObjects.Instance.StudioMenu.AnnotationManager.UpdateNoteNamesIndication();
            // With paging on, the scroller redraws its annotations. Otherwise, turning names off
            // destroys the note-name objects already created and skips entries that are already
            // destroyed, since those compare equal to null in Unity.
            if (StudioInitializerBehaviour.PPagingOn)
            {
                BasicObjects.Instance.StudioMenu.AnnotationManager.StudioInitializer.StudioPlayer.PScroller.UpdateAnnotations();
            }
            else if (!ShowNoteNames.isOn)
            {
                for (int i = 0; i < BasicObjects.Instance.StudioMenu.AnnotationManager.currentNoteNameBehaviours.Count; i++)
                {
                    if (BasicObjects.Instance.StudioMenu.AnnotationManager.currentNoteNameBehaviours[i] != null)
                    {
                        Destroy(BasicObjects.Instance.StudioMenu.AnnotationManager.currentNoteNameBehaviours[i].gameObject);
                    }
                }
            }
        }
        
        public void OnNotationSelected(int mode)
        {
            // mode is saved as given, so it should be a NotationTypes value for NoteNameUtils to
            // read.
            UnityEngine.PlayerPrefs.SetInt("MelvotraNotationType", mode);
            UnityEngine.PlayerPrefs.Save();
            
            UpdateVisuals();
            
            // update all name behaviours that exist right now
            UpdateExistingNoteNames();
        }

        public void UpdateExistingNoteNames()
        {
            // This overload finds only active loaded objects.
            var nameBehaviors = FindObjectsOfType<NoteNameBehaviour>();

            foreach (var nameRef in nameBehaviors)
            {
                nameRef.UpdateMyself();
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
