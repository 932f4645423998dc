/*
 * Holds one note's data: its key code, horizontal position, timing and duration, voice, part and
 * staff, step, octave, alter, accidental, notehead, and guitar fret and string. The copy
 * constructor copies every field one by one, so changing a field of the copy leaves the source
 * unchanged.
 */
using UnityEngine;


using Melvotra;


public class VisualNote
{
    public string Accidental;
    public int Alter;
    public float Duration;
    public int GFret; //Guitar Fret placement of the note
    public int GString; // Guitar string placement of the note
    public int KeyCode;
    public string NoteHead;
    public int Octave;
    public int Part;
    public float PosX;
    public int Staff; 
    public string Step;
    public bool Tied;
    public float Timing; 
    public int Voice;

    /// <summary>
    /// Arguments are positional, with fifteen of them, so callers must keep this exact order; for
    /// example, gFret comes before gString.
    /// </summary>
    public VisualNote(int keyCode, float posX, float timing, float duration, int voice, bool tied, int part, int staff, string step, int octave, int alter, string accidental, int gFret, int gString, string noteHead)
    {
        KeyCode = keyCode;
        PosX = posX;
        Timing = timing;
        Duration = duration;
        Voice = voice;
        Tied = tied;
        Part = part;
        Staff = staff;
        Step = step;
        Octave = octave;
        Alter = alter;
        Accidental = accidental;
        GFret = gFret;
        GString = gString;
        NoteHead = noteHead;
    }

    public VisualNote(VisualNote vn)
    {
        KeyCode = vn.KeyCode;
        PosX = vn.PosX;
        Timing = vn.Timing;
        Duration = vn.Duration;
        Voice = vn.Voice;
        Tied = vn.Tied;
        Part = vn.Part;
        Staff = vn.Staff;
        Step = vn.Step;
        Octave = vn.Octave;
        Alter = vn.Alter;
        Accidental = vn.Accidental;
        GFret = vn.GFret;
        GString = vn.GString;
        NoteHead = vn.NoteHead;
    }

    /// <summary>
    /// The name is built from KeyCode and Alter alone; Step, Octave and Accidental are not used.
    /// </summary>
    public string GetName()
    {
        return NoteNameUtils.GetNoteName(KeyCode, Alter);
    }
}
