/*
 * Payload for uploading an annotation sheet. Newtonsoft writes each property under its
 * JsonProperty name.
 */
using Cloud.Models;
using Newtonsoft.Json;

namespace Melvotra.Cloud.Models
{
	[System.Serializable]
	public class AnnotationSheetUploadModel : MelvotraModel
	{
		[JsonProperty("action")]
		public string Action { get; set; }

		[JsonProperty("scoreId")]
		public int ScoreId { get; set; }

		[JsonProperty("sheetId")]
		public int SheetId { get; set; }

		[JsonProperty("lastSynchDate")]
		public string LastSyncDate { get; set; }
		
		[JsonProperty("email")]
		public string Email { get; set; }

		[JsonProperty("data")]
		public string Data { get; set; }

		/// <summary>
		/// NullValueHandling.Ignore leaves sender, and setId below, out of the JSON when null; the
		/// other properties are written even when null.
		/// </summary>
		[JsonProperty("sender", NullValueHandling = NullValueHandling.Ignore)]
		public string Sender { get; set; }

		[JsonProperty("setId", NullValueHandling = NullValueHandling.Ignore)]
		public int? SetId { get; set; }
	}
}
