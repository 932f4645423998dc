/*
 * Reports a finished annotation sheet upload to the analytics manager as two events: one
 * describing the sheet and its contents, and one giving how long the upload request took. The
 * current score and song are read from other persistent singletons, so those must exist when this
 * runs. AnnotationService calls it only after a successful upload.
 */
using System.Collections.Generic;
using System.Globalization;
using Melvotra.Model.Studio;
using Melvotra.Framework;

namespace Events
{
    public static class AnnotationEventManager
    {
        
        public static void TrackAnnotationUpload(MelvotraRequest annotationUploadRequest, AnnotationSheet annotationSheet)
        {
             // SharingStatus 1 maps to "Shared by me", 2 maps to "Shared with me", and any other
             // value is reported as "Personal".
             var sharingState = "Personal";
            if (annotationSheet.SharingStatus == 1)
                sharingState = "Shared by me";
            else if (annotationSheet.SharingStatus == 2)
                sharingState = "Shared with me";
                
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AnnotationSheetEdited,
                new Dictionary<string, string>
                {
                    {"Score Id", PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.CurrentScore.ScoreId.ToString()},
                    {"Song Id", PersistentSingletonPrefab<ProductDownloaderBehaviour>.Instance.CurrentSongId.ToString()},
                    {"Sheet Id", annotationSheet.ServerId.ToString()},
                    {"Sheet Name", annotationSheet.Name.Get()},
                    {"Sheet Sharing Status", sharingState},
                    {"Numebr of annotations", annotationSheet.Annotations.Count.ToString()},
                    {"Numebr of texts", annotationSheet.TextAnnotations.Count.ToString()},
                    {"Numebr of lines", annotationSheet.Lines.Count.ToString()},
                    {"Numebr of notes", annotationSheet.CommentBoxes.Count.ToString()},
                });
                
            // The duration is formatted with the invariant culture, so 1.5 seconds is sent as
            // "1.5" even on locales that use a decimal comma.
            PersistentSingletonPrefab<MixPanelManagerBehaviour>.Instance.TrackEvent(MixPanelEvents.AnnotationSynchronizationTiming,
                new Dictionary<string, string>
                {
                    {"Upload sheet changes time",((float)annotationUploadRequest.RequestDuration.TotalSeconds).ToString(CultureInfo.InvariantCulture)}
                });
        }
    }
}
