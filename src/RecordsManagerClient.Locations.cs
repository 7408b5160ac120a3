/*
 * Turns delimited text from incoming field values into Records Manager SDK objects and applies
 * them to a record: new locations, contacts, classification, access controls, record actions and
 * retention schedule. Location text uses "||" between key and value and between pairs, and "|||"
 * between whole entries. ApplyLocation splits the field with SplitLocationsString and resolves
 * each entry by barcode, by field search or with ExtractLocation. It then hands the entry to
 * ApplyLocation_Internal, where the first entry counts as the primary contact. Each Apply and Set
 * method reports failure through its return value and error_message rather than throwing, and
 * stops at the first failing entry, leaving earlier entries applied.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using I = Interop.TRIMSDK;

namespace PriraTor.Connectors.HPRecordsManager.Library
{
    public partial class RecordsManagerClient : IRecordsManagerClient, IDisposable
    {
        /// <summary>
        /// Builds and saves a new location from alternating key and value parts, e.g.
        /// "TYPE||PERSON||SURNAME||Smith" gives the pairs TYPE=PERSON and SURNAME=Smith. It returns
        /// true only when Save reports ErrorCode 0. Any exception, such as an unknown TYPE, is
        /// logged and gives false. In that case location may still hold the unsaved object created
        /// before the failure.
        /// </summary>
        private bool CreateNewLocation(string location_search, out I.Location location)
        {
            bool saved = false;
            // Both address objects start null and are created only when the first key for that
            // address type appears, so a location gets at most one street and one postal address.
            I.LocAddress location_address_postal = null;
            I.LocAddress location_address_street = null;
            location = null;

            try
            {
                // StringSplitOptions.None keeps empty parts, so an empty value still occupies its
                // slot and the pairing of keys and values does not shift.
                string[] search_parts = location_search.Split(new string[] { "||" }, StringSplitOptions.None);

                _debugLog.LogInfoNormalMessage(string.Format("Creating new location: {0}", location_search));
                location = _database.NewLocation();

                // The loop steps by two and stops before the last element, so a trailing key with
                // no value, as in "TYPE||PERSON||SURNAME", is ignored.
                for (int i = 0; i < search_parts.Length - 1; i += 2)
                {
                    string key = search_parts[i];
                    string value = search_parts[i + 1];
                    // Keys are matched case-insensitively via ToUpper. Keys with no case here are
                    // skipped silently because the switch has no default.
                    switch (key.ToUpper())
                    {
                        case "TYPE":
                            // Only COMPANY and PERSON are accepted. Any other value throws, which
                            // aborts the whole creation in the catch below.
                            switch (value.ToUpper())
                            {
                                case "COMPANY":
                                    _debugLog.LogInfoNormalMessage("Location Type = Organisation");
                                    location.LocType = I.lcLocationType.lcOrganization;
                                    break;
                                case "PERSON":
                                    _debugLog.LogInfoNormalMessage("Location Type = Person");
                                    location.LocType = I.lcLocationType.lcPerson;
                                    break;
                                default:
                                    throw new Exception("Unknown location type specified - " + value);
                            }
                            break;

                        case "EMAILADDRESS":
                            // Each EMAILADDRESS pair adds a separate mail-type electronic address,
                            // so repeating the key adds several addresses.
                            I.LocEAddress email_address = location.LocEAddresses.New();
                            email_address.EAddress = value;
                            email_address.EAddressType = I.etEAddressType.etMail;
                            break;

                        case "STREETADDRESS":
                            // The ref call creates the street address on first use and reuses it
                            // afterwards, so STREETADDRESS, CITY, STATE and the other street keys
                            // all fill the same object.
                            InitialiseAddressContainer(ref location_address_street, I.atAddressTypes.atStreet, location);
                            location_address_street.AddressLines = value;

                            break;

                        // CITY is written to Suburb and REGION to City, and the P_ keys follow the
                        // same mapping on the postal address.
                        case "CITY":
                            InitialiseAddressContainer(ref location_address_street, I.atAddressTypes.atStreet, location);
                            location_address_street.Suburb = value;

                            break;

                        case "STATE":
                            InitialiseAddressContainer(ref location_address_street, I.atAddressTypes.atStreet, location);
                            location_address_street.State = value;

                            break;

                        case "POSTCODE":
                            InitialiseAddressContainer(ref location_address_street, I.atAddressTypes.atStreet, location);
                            location_address_street.Postcode = value;

                            break;

                        case "COUNTRY":
                            InitialiseAddressContainer(ref location_address_street, I.atAddressTypes.atStreet, location);
                            location_address_street.Country = value;

                            break;

                        case "REGION":
                            InitialiseAddressContainer(ref location_address_street, I.atAddressTypes.atStreet, location);
                            location_address_street.City = value;

                            break;

                        case "P_STREETADDRESS":
                            // P_ keys fill a separate postal-type address, created lazily in the
                            // same way as the street one.
                            InitialiseAddressContainer(ref location_address_postal, I.atAddressTypes.atPostal, location);
                            location_address_postal.AddressLines = value;

                            break;

                        case "P_CITY":

                            InitialiseAddressContainer(ref location_address_postal, I.atAddressTypes.atPostal, location);
                            location_address_postal.Suburb = value;

                            break;

                        case "P_STATE":

                            InitialiseAddressContainer(ref location_address_postal, I.atAddressTypes.atPostal, location);
                            location_address_postal.State = value;

                            break;

                        case "P_POSTCODE":

                            InitialiseAddressContainer(ref location_address_postal, I.atAddressTypes.atPostal, location);
                            location_address_postal.Postcode = value;

                            break;

                        case "P_COUNTRY":

                            InitialiseAddressContainer(ref location_address_postal, I.atAddressTypes.atPostal, location);
                            location_address_postal.Country = value;

                            break;

                        case "P_REGION":

                            InitialiseAddressContainer(ref location_address_postal, I.atAddressTypes.atPostal, location);
                            location_address_postal.City = value;

                            break;

                        case "INTERNAL":
                            // Any value beginning with Y in any case, such as "Yes" or "y", marks
                            // the location as internal. Every other value, including an empty one,
                            // sets it to not internal.
                            location.IsWithin = value.ToUpper().StartsWith("Y");
                            break;

                        case "IDNUMBER":
                            location.IdNumber = value;
                            break;

                        case "HONORIFIC":
                            location.Honorific = value;
                            break;

                        case "INITIALS":
                            location.Initials = value;
                            break;

                        case "GIVENNAMES":
                            location.GivenNames = value;
                            break;

                        case "SURNAME":
                            location.Surname = value;
                            break;

                        case "BUSINESSPHONE":
                            location.PhoneNo = value;
                            break;

                        case "MOBILE":
                            location.MobileNo = value;
                            break;

                        case "HOMEPHONE":
                            location.AhPhoneNo = value;
                            break;

                        case "FAX":
                            location.FaxNo = value;
                            break;

                        case "DOB":

                            // A value that DateTime.TryParse cannot read, under the current
                            // culture, leaves DateOfBirth untouched without any error.
                            if (DateTime.TryParse(value, out DateTime dob))
                                location.DateOfBirth = dob;
                            break;

                        case "GENDER":
                            location.Gender = GetGenderFromString(value);
                            break;

                        case "COMPANYNAME":
                            // COMPANYNAME writes to the same Surname property as SURNAME, so
                            // whichever of the two comes later in the string wins.
                            location.Surname = value;
                            break;

                        case "JOBTITLE":
                            location.JobDescription = value;
                            break;
                    }
                }

                _debugLog.LogInfoNormalMessage("Saving new location");
                location.Save();
                // The SDK reports save failures through ErrorCode rather than by throwing, so
                // success must be checked explicitly after Save.
                if (location.ErrorCode == 0)
                {
                    _debugLog.LogInfoDetailMessage("Save new location success");
                    saved = true;
                }
                else
                {
                    _debugLog.LogWarnSevereMessage("Save new location failed: " + location.ErrorMessage);
                    // On a failed save the COM reference in location is released before false is
                    // returned.
                    Marshal.ReleaseComObject(location);
                    saved = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
            }

            return saved;
        }
        /// <summary>
        /// Maps free text to a gender by its first letter, ignoring case under the current culture.
        /// Null or empty gives gnUnspecified, "M..." gives gnMale and "F..." gives gnFemale. Any
        /// other non-empty text, e.g. "X", gives gnUnknown.
        /// </summary>
        private I.gnGender GetGenderFromString(string gender_string)
        {
            I.gnGender gender = I.gnGender.gnUnspecified;
            if (!string.IsNullOrEmpty(gender_string))
            {
                if (gender_string.StartsWith("M", StringComparison.CurrentCultureIgnoreCase))
                {
                    gender = I.gnGender.gnMale;
                }
                else if (gender_string.StartsWith("F", StringComparison.CurrentCultureIgnoreCase))
                {
                    gender = I.gnGender.gnFemale;
                }
                else
                {
                    gender = I.gnGender.gnUnknown;
                }
            }

            return gender;
        }

        /// <summary>
        /// Creates the address on the location only when the ref variable is still null, and sets
        /// its type once at creation. Later calls with the same variable leave it as it is.
        /// </summary>
        private static void InitialiseAddressContainer(ref I.LocAddress location_address, I.atAddressTypes address_type, I.Location location)
        {
            if (location_address == null)
            {
                location_address = location.LocAddresses.New();
                location_address.AddressType = address_type;
            }
        }

        /// <summary>
        /// Splits a field holding several location entries on "|||" while leaving the "||"
        /// separators inside each entry intact. For example "A||B|||C||D" becomes ["A||B", "C||D"].
        /// The regex swaps a qualifying "|||" for a NUL character, and the result is then split on
        /// NUL.
        /// </summary>
        private static string[] SplitLocationsString(string locations_string)
        {
            string temp_string = locations_string;
            // Regex.Replace does not revisit text it has already matched, so the replacement is
            // repeated until the string stops changing to catch separators the previous pass
            // skipped.
            do
            {
                locations_string = temp_string;
                // A "|||" is replaced only when it is followed by a non-pipe or the end, and
                // preceded by the start, a non-pipe or a run of two or three pipes. A run such as
                // "A||||B" is therefore left unsplit.
                temp_string = System.Text.RegularExpressions.Regex.Replace(locations_string, @"(?<=[\|]{2,3}|[^\|]|^)\|\|\|(?=[^\|]|$)", "\0");
            }
            while (temp_string != locations_string);
            // Empty and whitespace-only pieces are dropped, so leading, trailing or doubled
            // separators produce no blank entries.
            return locations_string.Split(new char[] { '\0' }).Where(location => !string.IsNullOrWhiteSpace(location)).ToArray();
        }

        /// <summary>
        /// Resolves each location entry in field_value and applies it to record under field_name.
        /// Entries are tried in order, and the loop stops at the first one that cannot be resolved
        /// or applied. field_type "Location Barcode" selects barcode lookup. Otherwise an entry
        /// containing "||" is treated as a field search, and anything else goes to ExtractLocation.
        /// </summary>
        private bool ApplyLocation(string field_name, string field_value, string field_type, I.Record record, ref string error_message)
        {
            bool ok = true;
            // Whether the caller supplied a field name is captured once, because field_name is
            // overwritten per entry when it has to be derived.
            bool empty_name = string.IsNullOrEmpty(field_name);

            error_message = "";

            try
            {
                string[] locations_split = SplitLocationsString(field_value);

                for (int loc_idx = 0; loc_idx < locations_split.Length && ok; loc_idx++)
                {
                    I.Location location = null;

                    // Resets field_name to empty before each entry when none was supplied, so
                    // every entry derives its own contact type instead of reusing the previous
                    // entry's.
                    field_name = empty_name ? "" : field_name;

                    if (field_type == "Location Barcode")
                    {
                        _debugLog.LogInfoDetailMessage("Extracting location from barcode value");
                        string barcode_error = "";
                        // The barcode must validate against the "L" kind and the current database
                        // before its Uri is extracted. On failure ok is cleared here, so the null
                        // check below does not overwrite this error message.
                        if (BarcodeUtil.Validate(locations_split[loc_idx], "L", CurrentDatabaseID, ref barcode_error))
                        {
                            int uri = BarcodeUtil.ExtractUri(locations_split[loc_idx]);
                            location = _database.GetLocation(uri);
                        }
                        else
                        {
                            _debugLog.LogWarnSevereMessage("Location barcode validation failed - " + barcode_error);
                            error_message = String.Format("Unresolved {0} location {1}", field_name, locations_split[loc_idx]);
                            ok = false;
                        }
                    }
                    else if (!string.IsNullOrEmpty(locations_split[loc_idx]) && locations_split[loc_idx].Contains("||"))
                    {
                        // A failed search clears location, which the check below reports as
                        // unresolved.
                        if (!FindLocationByField(locations_split[loc_idx], out location)) location = null;
                    }
                    else
                    {
                        _debugLog.LogInfoDetailMessage("Extracting location from location string");
                        // Entries without "||" are plain location text resolved by
                        // ExtractLocation. A null result is reported as unresolved below.
                        location = ExtractLocation(locations_split[loc_idx]);
                    }

                    if (ok && location == null)
                    {
                        error_message = String.Format("Unresolved {0} location {1}", field_name, locations_split[loc_idx]);
                        ok = false;
                    }

                    if (ok)
                    {
                        _debugLog.LogInfoNormalMessage(string.Format("Checking Field Name: {0}", field_name));
                        _debugLog.LogInfoDetailMessage(string.Format("Location String: {0}", locations_split[loc_idx]));
                        // With no field name, the target field comes from a CONTACTTYPE pair
                        // inside the entry itself, e.g. "...||CONTACTTYPE||Author" targets
                        // AuthorLoc.
                        if (string.IsNullOrEmpty(field_name))
                        {
                            _debugLog.LogInfoNormalMessage("Field name is empty - searching location string for value");
                            field_name = ExtractContactTypeFromLocation(locations_split[loc_idx]);
                            _debugLog.LogInfoNormalMessage(string.Format("New Field Name: {0}", field_name));
                        }
                        // Only the first entry of the field is flagged as the primary contact.
                        // That flag affects only the Custom contact types in
                        // ApplyLocation_Internal.
                        bool is_primary_contact = loc_idx == 0;
                        ApplyLocation_Internal(field_name, record, location, is_primary_contact);
                    }
                }
            }
            catch (Exception ex)
            {
                // ApplyLocation_Internal throws when the SDK rejects a value, so its failure
                // arrives here and becomes the returned error message.
                _debugLog.LogException(ex);
                error_message = ex.Message;
                ok = false;
            }

            return ok;
        }        

        /// <summary>
        /// Finds a CONTACTTYPE element in any position of the "||"-split entry, compared
        /// case-insensitively. It maps the element that follows it to a field id, e.g.
        /// "TYPE||PERSON||CONTACTTYPE||Client" gives "ClientLoc". With no such element the result
        /// is an empty string.
        /// </summary>
        private string ExtractContactTypeFromLocation(string location_string)
        {
            string contact_type = "";
            string[] parameters = location_string.Split(new string[] { "||" }, StringSplitOptions.None);

            int index = Array.FindIndex(parameters, t => string.Equals(t, "CONTACTTYPE", StringComparison.InvariantCultureIgnoreCase));
            if (index >= 0)
            {
                contact_type = ContactTypeNameToID(parameters[index + 1]);
            }
            return contact_type;


        }

        /// <summary>
        /// Maps a contact type name to its record field id by exact, case-sensitive match.
        /// Unmatched names are returned unchanged, so "AuthorLoc" passes through as itself while
        /// "author" passes through unmapped.
        /// </summary>
        private string ContactTypeNameToID(string contact_type_name)
        {
            string id;
            switch (contact_type_name)
            {
                case "Author":
                    id = "AuthorLoc";
                    break;
                case "Addressee":
                    id = "AddresseeLoc";
                    break;
                case "Client":
                    id = "ClientLoc";
                    break;
                case "Current":
                    id = "CurrentLoc";
                    break;
                case "Home":
                    id = "HomeLoc";
                    break;
                case "Other":
                    id = "OtherLoc";
                    break;
                case "Owner":
                    id = "OwnerLoc";
                    break;
                case "Custom1":
                    id = "Custom1Loc";
                    break;
                case "Custom2":
                    id = "Custom2Loc";
                    break;
                case "Custom3":
                    id = "Custom3Loc";
                    break;
                case "Custom4":
                    id = "Custom4Loc";
                    break;
                case "Custom5":
                    id = "Custom5Loc";
                    break;
                case "Custom6":
                    id = "Custom6Loc";
                    break;
                case "Custom7":
                    id = "Custom7Loc";
                    break;
                case "Custom8":
                    id = "Custom8Loc";
                    break;
                case "Custom9":
                    id = "Custom9Loc";
                    break;
                case "Custom10":
                    id = "Custom10Loc";
                    break;
                default:
                    id = contact_type_name;
                    break;
            }

            return id;
        }


        /// <summary>
        /// Sets the location into the record field named by field_name. A field name that matches
        /// no case changes nothing and falls through to the error check. If the record's ErrorCode
        /// is non-zero afterwards, this throws with the upper-cased field name.
        /// </summary>
        private void ApplyLocation_Internal(
            string field_name, I.Record record, I.Location location, bool is_primary_contact)
        {
            switch (field_name)
            {
                case "AddresseeLoc":

                    // Addressee, Author, Client and Other hold a single location. The first
                    // location fills the field, and any later one is attached as an extra
                    // non-primary contact of the same type.
                    if (record.AddresseeLoc == null)
                        record.AddresseeLoc = location;
                    else
                        record.AttachContact(location, I.ctContactType.ctAddressee, false, DateTime.Now);
                    break;

                case "AuthorLoc":

                    if (record.AuthorLoc == null)
                        record.AuthorLoc = location;
                    else
                        record.AttachContact(location, I.ctContactType.ctAuthor, false, DateTime.Now);
                    break;
                case "ClientLoc":

                    if (record.ClientLoc == null)
                        record.ClientLoc = location;
                    else
                        record.AttachContact(location, I.ctContactType.ctClient, false, DateTime.Now);
                    break;
                case "CurrentLoc":
                    // Current, Home and Owner go through setter methods, so a later location
                    // replaces the earlier one instead of being attached beside it.
                    record.SetCurrentLocation(location, new DateTime(1899, 12, 30));
                    break;
                case "HomeLoc":
                    record.SetHomeLocation(location);
                    break;
                case "OwnerLoc":
                    record.SetOwnerLocation(location);
                    break;
                case "OtherLoc":
                    if (record.OtherLoc == null)
                        record.OtherLoc = location;
                    else
                        record.AttachContact(location, I.ctContactType.ctOther, false, DateTime.Now);
                    break;
                case "Custom1Loc":
                    // Custom contact types are always attached as contacts, and the primary flag
                    // comes from the entry's position in ApplyLocation.
                    record.AttachContact(location, I.ctContactType.ctCustom1, is_primary_contact, DateTime.Now);
                    break;
                case "Custom2Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom2, is_primary_contact, DateTime.Now);
                    break;
                case "Custom3Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom3, is_primary_contact, DateTime.Now);
                    break;
                case "Custom4Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom4, is_primary_contact, DateTime.Now);
                    break;
                case "Custom5Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom5, is_primary_contact, DateTime.Now);
                    break;
                case "Custom6Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom6, is_primary_contact, DateTime.Now);
                    break;
                case "Custom7Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom7, is_primary_contact, DateTime.Now);
                    break;
                case "Custom8Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom8, is_primary_contact, DateTime.Now);
                    break;
                case "Custom9Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom9, is_primary_contact, DateTime.Now);
                    break;
                case "Custom10Loc":
                    record.AttachContact(location, I.ctContactType.ctCustom10, is_primary_contact, DateTime.Now);
                    break;
            }

            // The SDK signals failure through the record's ErrorCode, so the check after the
            // switch covers every branch at once.
            if (record.ErrorCode == 0)
            {
                _debugLog.LogInfoNormalMessage(string.Format("Field {0} set to {1}", field_name, location.Uri));
            }
            else
            {
                throw new Exception("Failed to apply location value to field " + field_name.ToUpper());
            }
        }

        /// <summary>
        /// Resolves a classification from a " - " separated path and sets it on the record. For
        /// "Finance - Invoices" it finds "Finance" among the top-level terms, then "Invoices" among
        /// Finance's children. Names are compared case-insensitively at each level.
        /// </summary>
        private bool ApplyClassificationType(string field_name, string field_value, I.Record record, ref string error_message)
        {
            error_message = "";

            try
            {
                I.Classifications classifications = _database.MakeClassifications();
                classifications.SelectTopLevels();
                classifications.Start();
                // Splitting with StringSplitOptions.None always yields at least one segment, so
                // target is set whenever the loop finishes without returning.
                string[] classification_name_split = field_value.Split(new string[] { " - " }, StringSplitOptions.None);

                I.Classification target = null;

                for (int i = 0; i < classification_name_split.Length; i++)
                {
                    string name = classification_name_split[i];
                    // path is the prefix up to the current segment and is used only in log and
                    // warning text, e.g. "Finance" and then "Finance - Invoices".
                    string path = String.Join(" - ", classification_name_split.Take(i + 1));

                    _debugLog.LogInfoDetailMessage("Searching for term: Name='" + name + "', Path='" + path + "'");

                    bool found = false;
                    // The found flag ends the scan as soon as a term matches. This stops the loop
                    // from reading the collection after it has been switched to the matched term's
                    // children.
                    for (int c = 0; c < classifications.Count && found == false; c++)
                    {
                        I.Classification cl = classifications.Item(c);
                        if (string.Equals(cl.Name, classification_name_split[i], StringComparison.CurrentCultureIgnoreCase))
                        {
                            _debugLog.LogInfoDetailMessage("Found term '" + path + "'");
                            target = cl;
                            found = true;
                            // Only intermediate segments switch the collection to children. The
                            // last match stays as the result without a further selection.
                            if (i < classification_name_split.Length - 1)
                            {
                                classifications.SelectByChildClassifications(target);
                                classifications.Start();
                            }
                        }
                    }

                    if (found == false)
                    {
                        _debugLog.LogWarnNormalMessage("Could not find classification term: Name='" + name + "', Path='" + path + "'");
                        error_message = "Could not find classification term '" + name + "'";
                        // A missing segment returns at once with that segment's name, leaving the
                        // record's classification unchanged.
                        return false;
                    }
                }

                _debugLog.LogInfoNormalMessage(string.Format("Attaching classification: Title='{0}' Uri='{1}'", target.Title, target.Uri));
                record.Classification = target;
                // Setting Classification does not throw on rejection, so the record's ErrorCode
                // decides success.
                if (record.ErrorCode == 0)
                {
                    _debugLog.LogInfoDetailMessage(string.Format("Classification set to {0}", target.Uri));
                    return true;
                }
                else
                {
                    _debugLog.LogWarnNormalMessage("Failed to attach classification - " + record.ErrorMessage);
                    error_message = "Failed to attach classification '" + target.Title + "'. Error = " + record.ErrorMessage;
                    return false;
                }

            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Applies access controls given as "|||"-separated entries, each "AccessType||Setting" or
        /// "AccessType||Setting||Locations". Null or empty input applies nothing and returns true.
        /// Entries are applied in order, and processing stops at the first failure, so earlier
        /// entries stay applied. An exception returns false with a "SetAccessControls: " prefix.
        /// </summary>
        private bool SetAccessControls(string requested_access_controls, I.Record record, ref string error_message)
        {
            bool ok = false;

            error_message = "";

            try
            {
                bool continue_processing = true;

                if (!string.IsNullOrEmpty(requested_access_controls))
                {
                    _debugLog.LogInfoNormalMessage("Attempting to set access controls on " + record.Number);
                    _debugLog.LogInfoNormalMessage("Requested access controls = " + requested_access_controls);

                    // RemoveEmptyEntries here drops empty entries from doubled or trailing "|||"
                    // separators, unlike the inner "||" split.
                    string[] parsed_access_controls = requested_access_controls.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);

                    _debugLog.LogInfoNormalMessage("Parsing access control values");

                    for (int ac_idx = 0; ac_idx < parsed_access_controls.Length && continue_processing; ac_idx++)
                    {
                        _debugLog.LogInfoNormalMessage("Control index = " + (ac_idx + 1).ToString());

                        string[] access_control = parsed_access_controls[ac_idx].Split(new string[] { "||" }, StringSplitOptions.None);

                        if (continue_processing)
                        {
                            // Any entry with other than two or three parts, e.g. "ViewDocument",
                            // stops processing with a format message.
                            if (access_control.Length != 2 && access_control.Length != 3)
                            {
                                error_message = "Invalid access control parameters " + parsed_access_controls[ac_idx] + " , should be in format AccessType||AccessSetting||OptionalLocation (e.g. ViewDocument||Private||Records Manager)";
                                continue_processing = false;
                            }
                        }

                        if (continue_processing && access_control.Length == 2)
                        {
                            I.dxRecordAccess access_type = RecordAccessTypes.Parse(access_control[0]);
                            I.asAccessControlSettings access_setting = AccessControlSettings.Parse(access_control[1]);

                            // With two parts the control is set with no location list, passed as
                            // null.
                            record.SetAccessControlDetails(access_type, access_setting, null);

                            if (record.ErrorCode != 0)
                            {
                                _debugLog.LogWarnSevereMessage("Failed to set access control - " + record.ErrorMessage);
                                error_message = "Failed to set access control " + parsed_access_controls[ac_idx];
                                continue_processing = false;
                            }
                        }

                        if (continue_processing && access_control.Length == 3)
                        {
                            I.dxRecordAccess access_type = RecordAccessTypes.Parse(access_control[0]);
                            I.asAccessControlSettings access_setting = AccessControlSettings.Parse(access_control[1]);

                            // now you can put all the UIDs of the locations in a pipe delimitted string
                            // for example: 10048|10038|10034
                            string[] access_locations = access_control[2].Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

                            string[] parsed_locations = new string[access_locations.Length];
                            // Each pipe-separated location is resolved through ExtractLocation and
                            // stored as its Uri text. The Uris are joined with commas for the SDK,
                            // so "10048|10038" becomes "<uri1>,<uri2>" once resolved.
                            for (int j = 0; j < access_locations.Length; j++)
                            {
                                I.Location access_location = ExtractLocation(access_locations[j]);
                                // An unresolved location clears the flag, but the loop keeps
                                // resolving the remaining ones. The control is then skipped and
                                // the last unresolved name is reported.
                                if (access_location == null)
                                {
                                    _debugLog.LogWarnSevereMessage("Unable to resolve location " + access_locations[j]);
                                    error_message = "Set access controls failed - unable to resolve location " + access_locations[j];
                                    continue_processing = false;
                                }
                                else
                                {
                                    parsed_locations[j] = access_location.Uri.ToString();
                                }
                            }

                            if (continue_processing)
                            {
                                record.SetAccessControlDetailsEx(access_type, access_setting, string.Join(",", parsed_locations));
                                if (record.ErrorCode != 0)
                                {
                                    _debugLog.LogWarnSevereMessage("Failed to set access control - " + record.ErrorMessage);
                                    error_message = "Failed to set access control " + parsed_access_controls[ac_idx];
                                    continue_processing = false;
                                }
                            }
                        }

                        _debugLog.LogInfoNormalMessage("Processing next access control");
                    }
                }

                ok = continue_processing;
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = "SetAccessControls: " + ex.Message;
            }

            return ok;
        }

        /// <summary>
        /// Attaches record actions given as "|||"-separated entries in the form "Name || Locations
        /// || Days || Hours || Minutes". Processing stops at the first entry that fails, and
        /// earlier entries stay attached. A non-numeric duration makes int.Parse throw, and the
        /// catch returns that message.
        /// </summary>
        private bool ApplyRecordAction(string field_name, string field_value, I.Record record, ref string error_message)
        {
            bool ok = true;
            error_message = "";

            try
            {
                string[] record_action_array = field_value.Split(new string[] { "|||" }, StringSplitOptions.None);

                for (int ra_idx = 0; ra_idx < record_action_array.Length && ok; ra_idx++)
                {
                    // The inner separator is " || " with spaces on both sides, unlike the bare
                    // "||" used elsewhere, so "Review||Smith||1||0||0" does not split into five
                    // parts.
                    string[] split = record_action_array[ra_idx].Split(new string[] { " || " }, StringSplitOptions.None);

                    I.ActionDef action = null;
                    string action_name = "";
                    int action_days = 0;
                    int action_hours = 0;
                    int action_minutes = 0;

                    if (split.Length != 5)
                    {
                        error_message = "Invalid Record Action syntax specified: " + record_action_array[ra_idx];
                        _debugLog.LogWarnNormalMessage(error_message);
                        ok = false;
                    }

                    if (ok)
                    {
                        _debugLog.LogInfoNormalMessage("Processing record action #" + (ra_idx + 1).ToString());

                        action_name = split[0];
                        action_days = int.Parse(split[2]);
                        action_hours = int.Parse(split[3]);
                        action_minutes = int.Parse(split[4]);

                        _debugLog.LogInfoNormalMessage("Getting action definition:" + action_name);
                        action = _database.GetActionDef(action_name);

                        if (action == null)
                        {
                            error_message = "Unresolved Record Action " + action_name;
                            _debugLog.LogWarnNormalMessage(error_message);
                            ok = false;
                        }
                    }



                    if (ok)
                    {
                        // Durations replace the action definition's own values only when their sum
                        // is positive, so "0 || 0 || 0" keeps the definition's defaults.
                        if (action_days + action_hours + action_minutes > 0)
                        {
                            _debugLog.LogInfoNormalMessage(String.Format("Setting Action Days={0} Hours={1} Minutes={2}", action_days, action_hours, action_minutes));
                            action.Days = action_days;
                            action.Hours = action_hours;
                            action.Minutes = action_minutes;
                        }

                        // If the responsible location should be set
                        if (action.RespLocation == null)
                        {
                            // Several responsible locations can be listed with ";", and the same
                            // action is attached once per location, in order. If the list is
                            // empty, nothing is attached and the entry still succeeds.
                            string[] sub_locations_in_field = split[1].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                            for (int loc_idx = 0; loc_idx < sub_locations_in_field.Length && ok; loc_idx++)
                            {
                                I.Location target_location = ExtractLocation(sub_locations_in_field[loc_idx]);

                                if (target_location == null)
                                {
                                    error_message = "Unresolved location " + sub_locations_in_field[loc_idx];
                                    _debugLog.LogWarnNormalMessage(error_message);
                                    ok = false;
                                }

                                if (ok)
                                {
                                    // An inactive location stops processing, and the message
                                    // quotes the whole location part rather than the single
                                    // failing name.
                                    if (target_location.IsActive == false)
                                    {
                                        error_message = "Inactive location " + split[1];
                                        _debugLog.LogWarnNormalMessage(error_message);
                                        ok = false;
                                    }
                                }

                                if (ok)
                                {
                                    _debugLog.LogInfoNormalMessage(string.Format("Attaching record action = {0}", action.ActionName));
                                    record.AttachAction(action, target_location);
                                    _debugLog.LogInfoNormalMessage(string.Format("Record action set to = {0}, responsible location set to = {1}", action.ActionName, target_location.SortName));
                                }
                            }
                        }
                        else
                        {
                            _debugLog.LogInfoNormalMessage(string.Format("Attaching record action = {0}", action.ActionName));
                            record.AttachAction(action, action.RespLocation);
                            _debugLog.LogInfoNormalMessage(string.Format("Record action set to = {0}, responsible location set to = {1}", action.ActionName, action.RespLocation.SortName));
                        }
                    }


                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = ex.Message;
                ok = false;
            }

            return ok;
        }

        /// <summary>
        /// Looks up a retention schedule by the name in field_value and sets it on the record. A
        /// lookup returning null gives false with a message that a valid schedule is required, and
        /// an exception gives false with the SDK message appended.
        /// </summary>
        private bool ApplyRetentionSchedule(string field_name, string field_value, I.Record record, ref string error_message)
        {
            bool ok = true;
            error_message = "";

            try
            {
                I.Schedule drs = _database.GetSchedule(field_value);
                if (drs != null)
                {
                    record.RetSchedule = drs;
                    _debugLog.LogInfoNormalMessage("Retention schedule set to = " + drs.Name);
                }
                else
                {
                    error_message = "A valid retention schedule must be selected to create a document";
                    ok = false;
                }
            }
            catch (Exception ex)
            {
                _debugLog.LogException(ex);
                error_message = "Apply retention schedule failed - " + ex.Message;
                ok = false;
            }

            return ok;
        }

    }
}
