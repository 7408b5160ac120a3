/*
 * Converts interop SDK objects (action definitions, classifications, saved record searches,
 * security levels, security caveats, schedules) into plain data-contract snapshots, and defines
 * option, field and result types that can be serialized. Each From... converter returns null for a
 * null source, and its numeric conversions copy the SDK Uri into an int. ClientResult wraps either
 * a value or error details taken from an exception, keeping the HRESULT for COM and SEH failures.
 * CommonFunctions holds text helpers that build and split "name -lu uri" location strings and tell
 * a numeric record URI apart from a record number in entered text, plus COM release and
 * message-box helpers.
 */
namespace PriraTor.Connectors.HPRecordsManager.Library
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    using PriraTor.Connectors.Sdk.Common;
    using Interop.TRIMSDK;

    //***************************************************************************************
    [DataContract]
    public class ActionInfo : IActionInfo
    {
        //-----------------------------------------------------------------------------------
        [DataMember]
        public string ActionName { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public ILocationInfo RespLocation { get; set; }

        //-----------------------------------------------------------------------------------
        internal static ActionInfo FromActionDef(IActionDef action)
        {
            // A null action gives null rather than an empty ActionInfo, so callers must check the
            // result before reading ActionName.
            if (action == null)
                return null;

            // The responsible location is converted through LocationInfo.FromLocation, so the
            // snapshot holds no reference to the SDK location object.
            return new ActionInfo
            {
                ActionName = action.ActionName,
                RespLocation = LocationInfo.FromLocation(action.RespLocation)
            };
        }
    }

    //***************************************************************************************
    [DataContract]
    public class ApplyRecordNotesOptions
    {
        [DataMember]
        public bool AdhocOcrWasPerformed { get; set; }

        [DataMember]
        public string AdhocOcrText { get; set; }

        [DataMember]
        public string NotesAttribute { get; set; }

        [DataMember]
        public string NotesMessage { get; set; }

        [DataMember]
        public bool UseOcrFile { get; set; }

        [DataMember]
        public bool RemoveCRLF { get; set; }

        [DataMember]
        public bool OverWriteOcrText { get; set; }
    }

    //***************************************************************************************
    [DataContract]
    public class ClassificationInfo : IClassificationInfo
    {
        //-----------------------------------------------------------------------------------
        [DataMember]
        public string IdNumber { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public string Name { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public string Title { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public int Uri { get; set; }

        //-----------------------------------------------------------------------------------
        internal static ClassificationInfo FromClassification(IClassification classification)
        {
            // A null classification gives null, the same convention as the other converters here.
            if (classification == null)
                return null;

            // Convert.ToInt32 narrows the SDK Uri to int and throws OverflowException, rather than
            // truncating, if the value lies outside the Int32 range.
            return new ClassificationInfo
            {
                IdNumber = classification.IdNumber,
                Name = classification.Name,
                Title = classification.Title,
                Uri = Convert.ToInt32(classification.Uri)
            };
        }
    }

    //-----------------------------------------------------------------------------------
    public static class AccessControlSettings
    {
        /// <summary>
        /// The constants are upper case because Parse upper-cases its input before matching, so
        /// "public", "Public" and "PUBLIC" all match this case.
        /// </summary>
        public const string Public = "PUBLIC";
        public const string Inherited = "INHERITED";
        public const string Private = "PRIVATE";

        //------------------------------------------------------------------------------
        internal static asAccessControlSettings Parse(string input_value)
        {
            // Matching ignores case, so "Inherited" maps to asInherited. A null input gives null
            // through ?., matches no case and falls to default.
            switch (input_value?.ToUpperInvariant())
            {
                case AccessControlSettings.Public:
                    return asAccessControlSettings.asPublic;
                case AccessControlSettings.Inherited:
                    return asAccessControlSettings.asInherited;
                case AccessControlSettings.Private:
                    return asAccessControlSettings.asPrivate;
                default:
                    // Any other value throws, including null, an empty string and a value with
                    // padding spaces such as " PUBLIC", because no trimming is done; a null input
                    // shows as '' in the message.
                    throw new ArgumentException("Access control setting '" + input_value + "' is not supported");
            }
        }
    }



    //-----------------------------------------------------------------------------------
    public static class CommonFunctions
    {
        /// <summary>
        /// The spaces around -lu are part of the delimiter, so "Finance -lu 12" splits into
        /// "Finance" and "12", while "Finance-lu12" does not split at all.
        /// </summary>
        const string LOCATION_VALUE_DELIMITER = " -lu ";
        const string DOCUMENT_REFERENCES_DELIMITER = "|+|+|";

        //------------------------------------------------------------------------------------
        public static void ShowUserMessage(IntPtr parent_handle, string message, string caption, MessageBoxIcon icon)
    {
        // The raw handle is wrapped so the message box can take it as its owner window. The call
        // is OK-only and blocks until the user closes the box.
        NativeWindow winWrapper = NativeWindow.FromHandle(parent_handle);
        MessageBox.Show(winWrapper,
                     message,
                     caption,
                     MessageBoxButtons.OK,
                     icon);
    }

        //------------------------------------------------------------------------------------
        public static string JoinSecurityCaveats(ISecurityCaveatInfo[] security_caveats)
        {
            // A null or empty caveat array gives an empty string, not null.
            string security_caveat_string = "";

            string[] caveat_names;
            if (security_caveats != null && security_caveats.Length > 0)
            {
                caveat_names = new string[security_caveats.Length];
                for (int i = 0; i < security_caveats.Length; i++)
                {
                    caveat_names[i] = security_caveats[i].Name;
                }

                // Names are joined with "|||", so caveats named A and B give "A|||B"; a caveat
                // whose Name is null adds an empty segment.
                security_caveat_string = string.Join("|||", caveat_names);
            }

            return security_caveat_string;
        }

        //-----------------------------------------------------------------------------------
        public static string GetLocationString(ILocationInfo location_info)
        {
            // location_info must not be null. For example, SortName "Finance" with Uri 12 gives
            // "Finance -lu 12", which GetInfoFromLocationString splits back into its parts.
            return location_info.SortName + LOCATION_VALUE_DELIMITER + location_info.Uri.ToString();
        }

        //------------------------------------------------------------------------------------
        public static string GetUserString(ILocationInfo user_info)
        {
            // Same format as GetLocationString but uses FullFormattedName, so the name part shows
            // the user's display name rather than the sort name.
            return user_info.FullFormattedName + LOCATION_VALUE_DELIMITER + user_info.Uri.ToString();
        }

        //-----------------------------------------------------------------------------------
        public static int GetUriFromLocationString(string location_data)
        {
            //The location field stored on a discrete record database stores both the location name and its URI.
            //To set the value, it must be supplied in the format "[location name] -lu [location URI]".
            //To retrieve just the URI, we must use this function to split the stored location string and return the URI.
            string sort_name = "";
            // The URI stays 0 when none can be parsed: "Finance -lu 12" gives 12, while "Finance"
            // gives 0.
            int location_uri = 0;
            GetInfoFromLocationString(location_data, out sort_name, out location_uri);
            return location_uri;
        }
        //-----------------------------------------------------------------------------------
        public static void GetInfoFromLocationString(string location_data, out string sort_name, out int location_uri)
        {
            //The location field stored on a discrete record database stores both the location name and its URI.
            //To set the value, it must be supplied in the format "[location name] -lu [location URI]".
            //To retrieve just the URI, we must use this function to split the stored location string and return the URI.
            string[] values = location_data.Split(new string[] { LOCATION_VALUE_DELIMITER }, StringSplitOptions.None);
            // Both out values are set before branching so every path returns defined values;
            // location_data must be non-null, or the Split above throws.
            sort_name = "";
            location_uri = 0;

            //If the location string holds both the name and the URI, take each part
            if (values.Length == 2)
            {
                // Only exactly one delimiter counts as name plus URI; a name that itself contains
                // " -lu " produces three or more parts and goes to the else branch.
                sort_name = values[0];
                // If the URI part is not an integer, TryParse leaves location_uri at 0 while the
                // name is still kept.
                int.TryParse(values[1], out location_uri);
            }
            else
            {
                // With no delimiter the whole string fills both outputs: "42" gives URI 42 and
                // name "42", while "Finance" gives URI 0 and name "Finance".
                int.TryParse(location_data, out location_uri);
                sort_name = location_data;   //Take what we got
            }
        }

        //------------------------------------------------------------------------------------
        public static void ExtractRecordIdentifierFromValue(string input_value, out string record_number, out int unique_record_id)
        {
            // Exactly one output carries meaning: either a URI with an empty record number, or a
            // record number with URI 0.
            bool uri_is_numeric = false;
            //If the context identifier has been supplied in 'extracted value' format the context identifier can be extracted from
            //the input value and the selection can be made with confidence
            input_value = CalculateIfFieldValueIsNumericURI(input_value, ref uri_is_numeric);
            // "Annual Report - 1234" gives URI 1234 and record number "". "2020/0001" has no " - "
            // or "uri=" and is returned whole as the record number.
            if (uri_is_numeric)
            {
                // The string returned when the flag is set has already parsed as an int, so this
                // TryParse succeeds.
                int.TryParse(input_value, out unique_record_id);
                record_number = "";
            }
            else
            {
                // input_value now holds whatever CalculateIfFieldValueIsNumericURI returned, which
                // is the whole original text whenever the flag is false.
                record_number = input_value;
                unique_record_id = 0;
            }
        }

        //------------------------------------------------------------------------------------
        public static string CalculateIfFieldValueIsNumericURI(string field_value, ref bool uri_is_numeric)
        {
            // field_value must be non-null. Every branch assigns uri_is_numeric, because Split
            // always returns at least one element, so the caller's starting value does not matter.
            string field_value_uri = "";
            int scratch_number = 0;

            // A value containing " - " is taken as "[name] - [uri]"; the last segment is returned
            // when it parses as a number. Otherwise, e.g. "Report - Draft", the whole value is
            // returned with the flag cleared, to be used as a record number.
            if (field_value.Contains(" - "))
            {
                string[] split_string = field_value.Split(new string[] { " - " }, StringSplitOptions.None);
                if (split_string.Length > 0)
                {
                    // GetUpperBound(0) is the last index, so only the final segment is tested: "A
                    // - B - 7" gives "7".
                    field_value_uri = split_string[split_string.GetUpperBound(0)];
                    uri_is_numeric = int.TryParse(field_value_uri, out scratch_number);
                    uri_is_numeric = uri_is_numeric & split_string.Length > 1;
                    // If the last segment is not numeric, the whole original value is returned so
                    // it can serve as a record number.
                    if (!uri_is_numeric) field_value_uri = field_value;
                }
            }
            else if (field_value.ToLower().Contains("uri="))
            {
                // The " - " branch is checked first, so "X - uri=5" never reaches this branch: its
                // last segment "uri=5" is not numeric and the whole value comes back. Here the key
                // match ignores case, but the text after the last "=" is taken, so "Uri=55" gives
                // "55" with the flag set.
                string[] split_string = field_value.Split(new string[] { "=" }, StringSplitOptions.None);
                if (split_string.Length > 0)
                {
                    field_value_uri = split_string[split_string.GetUpperBound(0)];
                    // Unlike the first branch, the returned text is not reset to the whole value
                    // when parsing fails, so "uri=abc" returns "abc" with the flag false.
                    uri_is_numeric = int.TryParse(field_value_uri, out scratch_number);
                    uri_is_numeric = uri_is_numeric & split_string.Length > 1;
                }
            }
            else
            {
                // Text with neither pattern comes back unchanged and is never treated as a URI,
                // even if it is all digits, such as "1234".
                field_value_uri = field_value;
                uri_is_numeric = false;
            }
            return field_value_uri;
        }

        //------------------------------------------------------------------------------------
        public static void ReleaseComObject(object com_object)
        {
            // A null object is ignored, so callers may pass references that were never assigned.
            if (com_object != null)
            {
                // FinalReleaseComObject drops the runtime wrapper's reference count to zero, so no
                // other holder of this wrapper may use the object afterwards.
                Marshal.FinalReleaseComObject(com_object);
                // A full garbage collection is forced after each release, which is costly when
                // this is called inside a loop.
                GC.Collect();
            }
        }

        //------------------------------------------------------------------------------------
        public static bool Contains(this string source, string search_string, StringComparison compare_type)
        {
            // The caller chooses the comparison, for example OrdinalIgnoreCase. An empty
            // search_string always returns true, because IndexOf("") is 0.
            return source.IndexOf(search_string, compare_type) >= 0;
        }
    }

    //------------------------------------------------------------------------------
    [DataContract]
    public class ClientResult<T>
    {
        /// <summary>
        /// IsSuccess is worked out from Error, not serialized, so after deserialization it reflects
        /// whether Error came through.
        /// </summary>
        [IgnoreDataMember]
        public bool IsSuccess => this.Error == null;

        [DataMember]
        public T Value { get; set; }

        [DataMember]
        public ClientErrorInfo Error { get; set; }
    }

    //------------------------------------------------------------------------------
    [DataContract]
    public class ClientErrorInfo
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string TypeName { get; set; }

        [DataMember]
        public int ErrorCode { get; set; }
    }

    //------------------------------------------------------------------------------
    public static class ClientResult
    {
        public static ClientResult<T> Success<T>(T value)
        {
            // Error stays null, so IsSuccess is true even when value is null or default.
            return new ClientResult<T> { Value = value };
        }

        public static ClientResult<T> Error<T>(Exception ex)
        {
            // ex must be non-null. The exception's full type name is kept so the receiver can tell
            // failure kinds apart without the exception object.
            var errorInfo = new ClientErrorInfo
            {
                Message = ex.Message,
                TypeName = ex.GetType().FullName,
            };

            // COMException and SEHException both expose ErrorCode as an HRESULT; for any other
            // exception type ErrorCode stays 0.
            if (ex is COMException comEx)
            {
                errorInfo.ErrorCode = comEx.ErrorCode;
            }
            else if (ex is SEHException sehEx)
            {
                errorInfo.ErrorCode = sehEx.ErrorCode;
            }

            return new ClientResult<T> { Error = errorInfo };
        }

        public static ClientResult<T> Error<T>(string message)
        {
            // Only the message is set here, so TypeName stays null and ErrorCode stays 0, and a
            // receiver cannot tell this apart from a failure with code 0.
            return new ClientResult<T> { Error = new ClientErrorInfo { Message = message } };
        }
    }

    //***************************************************************************************
    public static class UploadFieldTypeNames
    {
        /// <summary>
        /// These strings are display names, such as "Date/Time" and "Location Barcode", so any
        /// comparison with them must use these exact spellings.
        /// </summary>
        public const string STRING = "String";
        public const string BOOLEAN = "Boolean";
        public const string CURRENCY = "Currency";
        public const string DATE = "Date";
        public const string DATE_TIME = "Date/Time";
        public const string DECIMAL = "Decimal";
        public const string INTEGER = "Integer";
        public const string LOCATION = "Location";
        public const string LOCATION_BARCODE = "Location Barcode";
        public const string TEXT = "Text";

        //------------------------------------------------------------------------------------
        public static string[] GetAllTypes()
        {

            // A new array is built on each call, so callers may change it without affecting later
            // calls; the order follows the constants above.
            return new string[]
            {
                    STRING,
                    BOOLEAN,
                    CURRENCY,
                    DATE,
                    DATE_TIME,
                    DECIMAL,
                    INTEGER,
                    LOCATION,
                    LOCATION_BARCODE,
                    TEXT
            };
        }
    }

    //***************************************************************************************
    [DataContract]
    public class CreateRecordOptions
    {
        [DataMember]
        public string RecordType { get; set; }

        [DataMember]
        public string DefaultTitle { get; set; }

        [DataMember]
        public string DefaultContainer { get; set; }

        [DataMember]
        public string InField { get; set; }

        [DataMember]
        public string UseValue { get; set; }

        [DataMember]
        public string InheritSDFValues { get; set; }

        [DataMember]
        public string InheritUDFValues { get; set; }

        /// <summary>
        /// Held as an int, matching the Int32 Uri values the converters in this namespace produce.
        /// </summary>
        [DataMember]
        public int ParentRecordUri { get; set; }

        [DataMember]
        public RelationshipType ParentRelationship { get; set; }

        [DataMember]
        public ApplyRecordNotesOptions RecordNotesOptions { get; set; }

        [DataMember]
        public bool MakeRecord { get; set; }

        [DataMember]
        public bool DefaultTitleToFileName { get; set; }
    }

    //-----------------------------------------------------------------------------------
    [DataContract]
    public struct CustomField
    {
        /// <summary>
        /// As a struct, a CustomField is copied on assignment, so changing a copy does not change
        /// the original.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Value is kept as text whatever Type says, so any conversion to the named type is left to
        /// the consumer.
        /// </summary>
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Type { get; set; }
    }

    //------------------------------------------------------------------------------------
    [DataContract]
    public class FieldDefinitionInfo
    {
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// FieldType uses the SDK's UserFieldTypes enum directly, unlike the text type names in
        /// UploadFieldTypeNames.
        /// </summary>
        [DataMember]
        public UserFieldTypes FieldType { get; set; }

        [DataMember]
        public int Length { get; set; }

        [DataMember]
        public string LookupSet { get; set; }
    }

    //***************************************************************************************
    [DataContract]
    public class LocationDialogOptions
    {
        [DataMember]
        public bool ShowActiveLocations { get; set; }

        [DataMember]
        public bool ShowInactiveLocations { get; set; }

        [DataMember]
        public bool ShowInternalLocations { get; set; }

        [DataMember]
        public bool ShowExternalLocations { get; set; }

        /// <summary>
        /// InitialSelection uses the LocationSelections enum, while the four Show flags above it
        /// are independent switches.
        /// </summary>
        [DataMember]
        public LocationSelections InitialSelection { get; set; }
    }

    //***************************************************************************************
    [DataContract]
    public class RecordSearchInfo : IRecordSearchInfo
    {
        //-----------------------------------------------------------------------------------
        [DataMember]
        public string Name { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public int Uri { get; set; }

        //-----------------------------------------------------------------------------------
        internal static RecordSearchInfo FromRecordSearch(IRecordSearch record_search)
        {
            // A null search gives null, not an empty RecordSearchInfo.
            if (record_search == null)
                return null;

            // Only the name and Uri are copied; the Uri is narrowed with Convert.ToInt32, which
            // throws when the value lies outside the Int32 range.
            return new RecordSearchInfo
            {
                Name = record_search.Name,
                Uri = Convert.ToInt32(record_search.Uri)
            };
        }
    }

    //***************************************************************************************
    [DataContract]
    public class SearchFilter
    {
        /// <summary>
        /// LogicalOperator sets how this filter joins the filters around it, while Operator and
        /// Value are free text.
        /// </summary>
        [DataMember]
        public LogicalOperators LogicalOperator { get; set; }

        [DataMember]
        public string Field { get; set; }

        [DataMember]
        public string Operator { get; set; }

        [DataMember]
        public string Value { get; set; }
    }

    //***************************************************************************************
    [DataContract]
    public class SecurityLevelInfo : ISecurityLevelInfo
    {
        //-----------------------------------------------------------------------------------
        [DataMember]
        public string Name { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public int Uri { get; set; }

        //-----------------------------------------------------------------------------------
        internal static SecurityLevelInfo FromSecurityLevel(ISecurityLevel security_level)
        {
            // A null security level gives null, not an empty SecurityLevelInfo.
            if (security_level == null)
                return null;

            // The same Int32 narrowing as the other converters applies, so an out-of-range Uri
            // throws instead of wrapping.
            return new SecurityLevelInfo
            {
                Name = security_level.Name,
                Uri = Convert.ToInt32(security_level.Uri)
            };
        }
    }

    //***************************************************************************************
    [DataContract]
    public class SecurityCaveatInfo : ISecurityCaveatInfo
    {
        //-----------------------------------------------------------------------------------
        [DataMember]
        public string Name { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public int Uri { get; set; }

        //-----------------------------------------------------------------------------------
        internal static SecurityCaveatInfo FromSecurityCaveat(ISecurityCaveat security_caveat)
        {
            // A null caveat gives null, so arrays built from these can hold null entries that
            // JoinSecurityCaveats would dereference.
            if (security_caveat == null)
                return null;

            // Name is copied as-is; it is the value JoinSecurityCaveats later joins with "|||".
            return new SecurityCaveatInfo
            {
                Name = security_caveat.Name,
                Uri = Convert.ToInt32(security_caveat.Uri)
            };
        }
    }

    //***************************************************************************************
    [DataContract]
    public class ScheduleInfo : IScheduleInfo
    {
        //-----------------------------------------------------------------------------------
        [DataMember]
        public string Name { get; set; }

        //-----------------------------------------------------------------------------------
        [DataMember]
        public int Uri { get; set; }

        //-----------------------------------------------------------------------------------
        internal static ScheduleInfo FromSchedule(ISchedule schedule)
        {
            // A null schedule gives null, not an empty ScheduleInfo.
            if (schedule == null)
                return null;

            // Uri is narrowed with Convert.ToInt32 and throws OverflowException if it lies outside
            // the Int32 range.
            return new ScheduleInfo
            {
                Name = schedule.Name,
                Uri = Convert.ToInt32(schedule.Uri)
            };
        }
    }
}
