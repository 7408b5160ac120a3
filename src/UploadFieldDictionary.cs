/*
 * Serializable list of upload fields that can be read by position or by field name. Only the
 * backing list is a data member, so it alone is serialized.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
	[DataContract]
	public class UploadFieldDictionary : IUploadFieldDictionary
	{
		[DataMember]
		private List<UploadFieldInfo> _fields;

		public UploadFieldDictionary()
		{
			_fields = new List<UploadFieldInfo>();
		}

		private UploadFieldInfo GetFieldByName(string name)
		{
			// The scan stops at the first case-insensitive match, so later fields with the same
			// name cannot be reached by name. With no match the result is
			// default(UploadFieldInfo).
			UploadFieldInfo f = default(UploadFieldInfo);
			foreach (var item in _fields)
			{
				if (string.Compare(item.FieldName, name, true) == 0)
				{
					f = item;
					break;
				}
			}
			return f;
		}

		public void Add(UploadFieldInfo upload_field)
		{
			_fields.Add(upload_field);
		}

		public UploadFieldInfo this[string field_name]
		{
			get { return GetFieldByName(field_name); }
		}

		public UploadFieldInfo this[int index]
		{
			get { return _fields[index]; }
			set { _fields[index] = value; }
		}

		public int Count
		{
			get { return _fields.Count; }
		}
	}
}
