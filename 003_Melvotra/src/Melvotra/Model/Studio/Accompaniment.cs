/*
 * Holds the settings of one accompaniment: a name term, an audio address, timing XML text, a
 * default volume and two integer pitch-shift values.
 */
using UnityEngine;


namespace Melvotra.Model.Studio
{
    public class Accompaniment
    {
        public VocabularyTerm Name;
        public string AudioAddress;

        public string TimingXML;
        public float DefaultVolume;
        public int PitchShiftBlocked;
        public int BasePitchShift;

        public Accompaniment(VocabularyTerm name, string audioAddress, string timingXML, float defaultVolume, int pitchShiftBlocked, int basePitchShift)
        {
            Name = name;
            AudioAddress = audioAddress;
            TimingXML = timingXML;
            DefaultVolume = defaultVolume;
            PitchShiftBlocked = pitchShiftBlocked;
            BasePitchShift = basePitchShift;
        }

        /// <summary>
        /// Copies each field; Name is the same VocabularyTerm instance in both objects, so changing
        /// that term affects both.
        /// </summary>
        public Accompaniment(Accompaniment accompaniment)
        {
            Name = accompaniment.Name;
            AudioAddress = accompaniment.AudioAddress;
            TimingXML = accompaniment.TimingXML;
            DefaultVolume = accompaniment.DefaultVolume;
            PitchShiftBlocked = accompaniment.PitchShiftBlocked;
            BasePitchShift = accompaniment.BasePitchShift;
        }

       
    }

    public class AccompanimentAudio
    {
    }
}
