/*
 * Plays tuning notes through a rotating pool of audio sources and closes its popup on Escape,
 * Enter, Space or Return.
 */
using UnityEngine;
using System.Collections.Generic;

public class TuningForBehaviour : MonoBehaviour {

    public AudioClip[] TuningNotes;
    public List<AudioSource> MyAudios;
    private int ASIterator;

	void Start () {
	}
	
	void Update () {
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.KeypadEnter) || Input.GetKeyUp(KeyCode.Space) || Input.GetKeyUp(KeyCode.Return))
        {
            BasicObjects.Instance.PopupInitializer.ClosePopup(GetComponent<Canvas>());
        }
	}

    public void OnTuningForkPress(int noteIndex)
    {
        if (noteIndex >= TuningNotes.Length)
        {
            UnityEngine.Debug.Log("noteIndex >= TuningNotes.Length");
        }
        // Each press uses the next source in MyAudios and wraps to zero, so a note is cut off only
        // MyAudios.Count presses later.
        MyAudios[ASIterator].Stop();
        MyAudios[ASIterator].clip = TuningNotes[noteIndex];
        MyAudios[ASIterator].Play();
        ASIterator++;
        if (ASIterator >= MyAudios.Count)
        {
            ASIterator = 0;
        }
    }
}
