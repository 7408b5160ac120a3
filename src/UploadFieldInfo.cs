/*
 * Carries one upload field's name, allowed and selected types, value, flags and length limits as a
 * serializable struct.
 */
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	[DataContract]
	public struct UploadFieldInfo
	{
		#region public properties
		[DataMember]
		public string FieldName { get; set; }
		[DataMember]
		public string[] FieldTypes { get; set; }
		[DataMember]
		public string SelectedType { get; set; }
		[DataMember]
		public string Value { get; set; }
		[DataMember]
		public bool isIgnored { get; set; }
		[DataMember]
		public bool isUserCustom { get; set; }
		[DataMember]
		public bool IsCustomLookup { get; set; }
		/// <summary>
		/// Neither length limit is checked here, so a default struct holds 0 for each.
		/// </summary>
		[DataMember]
		public int SystemMaxLength { get; set; }
		[DataMember]
		public int UserMaxLengthDefault { get; set; }
		#endregion
	}
}
