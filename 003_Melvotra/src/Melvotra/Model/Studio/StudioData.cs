/*
 * Bundles a song id, song and composer names as VocabularyTerm values, its Score and a PitchScore
 * string, stored as given without copying.
 */
namespace Melvotra.Model.Studio {
    public class StudioData {
        public int SongId;
        public VocabularyTerm SongName;
        public VocabularyTerm ComposerName;
        public Score Score;
        public string PitchScore;
        
        public StudioData(int songId, VocabularyTerm songName, VocabularyTerm composerName, Score score, string pitchScore) {
            SongId = songId;
            SongName = songName;
            ComposerName = composerName;
            Score = score;
            PitchScore = pitchScore;
        }
    }
}
