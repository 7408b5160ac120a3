/*
 * Copies a lookup set's name and uri into a serializable class; FromLookupSet returns null for
 * null input and converts the uri with Convert.ToInt32.
 */
using System;
using System.Runtime.Serialization;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	[DataContract]
	public class LookupSetInfo : ILookupSetInfo
	{
		#region internal methods
		internal static LookupSetInfo FromLookupSet(Interop.TRIMSDK.ILookupSet lookupset)
		{
			if (lookupset == null)
			{
				return (null);
			}

			LookupSetInfo lookupset_info = new LookupSetInfo
			{
				Name = lookupset.Name,
				Uri = Convert.ToInt32(lookupset.Uri)
			};

			return (lookupset_info);
		}
		#endregion

		#region public properties
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public int Uri { get; set; }
		#endregion
	}
}
