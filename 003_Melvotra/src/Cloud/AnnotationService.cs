/*
 * Uploads an edited annotation sheet for a score and updates the local copy from the server's
 * reply. UploadAndSaveSheetChangesAsync builds the upload model, taking the sender role and an
 * optional score id from the two static helpers. It sends the model through a MelvotraRequest
 * owned by the CloudManager and awaits its coroutine. A reply that parses as a JSON array sets the
 * sheet's server id, name and edit date and stores the sync date in PlayerPrefs. A failed request
 * or a non-array reply instead marks the sheet as modified offline.
 */
using System;
using Cysharp.Threading.Tasks;
using Events;
using Newtonsoft.Json;
using Melvotra.Cloud.Models;
using Melvotra.Framework;
using Melvotra.Model.Studio;
using Melvotra.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace Cloud
{
    public class AnnotationService
    {
        private CloudManager _cloudManager;
        public AnnotationService(CloudManager cloudManager) => _cloudManager = cloudManager;

        public async UniTask UploadAndSaveSheetChangesAsync(int scoreId, AnnotationSheet annotationSheet)
        {
            var annotationSheetUploadModel = new AnnotationSheetUploadModel
            {
                Action = "iSetAnnotationSheet",
                ScoreId = scoreId,
                SheetId = annotationSheet.ServerId,
                LastSyncDate = annotationSheet.LastEditDate,
                Email = PlayerPrefs.GetString("UserEmail", ""),
                Data = AnnotationSheetUtils.GetEncodedAnnotationSheetData(annotationSheet),
                Sender = GetSender(),
                SetId = GetScoreId(scoreId),
            };
            
            if (Application.isEditor)
                Debug.Log(JsonConvert.SerializeObject(annotationSheetUploadModel));
            
            var annotationUploadRequest = new MelvotraRequest(_cloudManager,annotationSheetUploadModel.ToWWWForm(), "", annotationSheetUploadModel.Action);

            await annotationUploadRequest.coroutine.ToUniTask(_cloudManager);

            // A transport failure and a reply that is not a JSON array are both treated as
            // failure: no exception is raised, the sheet is recorded as an offline change, and the
            // method returns before the final yield.
            if (annotationUploadRequest.Result != UnityWebRequest.Result.Success || !new JSONObject(annotationUploadRequest.Response).IsArray)
            {
                Debug.Log("ERROR !!!");
                Debug.Log("AnnotationSynchronizerBehaviour: iSetAnnotationSheet error: " + annotationUploadRequest.Error);
                SaveOfflineModifiedSheet(annotationSheet);
                return;
            }
            
            AnnotationEventManager.TrackAnnotationUpload(annotationUploadRequest, annotationSheet);
            var jsonString = new JSONObject(DownloadManager.FixCharacterEncoding(annotationUploadRequest.Response));

            // The reply is read by position: element 0 is the server id, 1 the encoded name and 2
            // the edit date. int.Parse throws on a non-numeric id before any sheet field is
            // changed.
            var serverId = int.Parse(jsonString.list[0].str);
            var newNameEncoded = jsonString.list[1].str;
            var lastEditDate = jsonString.list[2].str;
            annotationSheet.ServerId = serverId;
            annotationSheet.Name = new VocabularyTerm(newNameEncoded);
            annotationSheet.LastEditDate = lastEditDate;
            // The key holds the server id just assigned, so id 34 is stored under the key ending
            // in WithId34, and each sheet keeps its own last sync date.
            PlayerPrefs.SetString("SharedAnnotationSheetLocalSynchDateWithId" + annotationSheet.ServerId,
                annotationSheet.LastEditDate);
            PlayerPrefs.Save();
            await UniTask.Yield();
        }

        private void SaveOfflineModifiedSheet(AnnotationSheet annotationSheet, int asServerIdToOpen = 0)
        {
            // The sheet's date is replaced with the current UTC time in SETTINGS.DATE_FORMAT.
            annotationSheet.LastEditDate = DateTime.UtcNow.ToString(SETTINGS.DATE_FORMAT);
            
            // Only sheets that already have a server id are queued. Ids are appended to a list in
            // which each id ends with a pipe, so "12|" with id 34 becomes "12|34|". No check is
            // made for an id that is already present.
            if (annotationSheet.ServerId > 0) 
            {
                PlayerPrefs.SetString("OfflineModifiedScoreIds",PlayerPrefs.GetString("OfflineModifiedScoreIds", "") + annotationSheet.ServerId.ToString(System.Globalization.CultureInfo.InvariantCulture)+"|");
                PlayerPrefs.Save();
            }
        }

        private static int? GetScoreId(int scoreId)
        {
            // A null or empty DefaultPitch sends a null SetId; otherwise the score id is sent
            // again as SetId.
            return string.IsNullOrEmpty(PersistentSingletonPrefab<StudioDataHolderBehaviour>.Instance.DefaultPitch) ? null : scoreId;
        } 

        private static string GetSender()
        {
             // Verified teachers map to "teacher" and students to "student"; every other user type
             // falls back to "friend".
             var sender = "friend";
            if (AccessManager.Instance.UserType == AccessManager.UserTypes.TeacherVerified)
                sender = "teacher";
            else if (AccessManager.Instance.UserType == AccessManager.UserTypes.Student)
                sender = "student";
            return sender;
        }
    }
}
