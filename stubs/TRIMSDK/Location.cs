// Stand-in for the records-manager server's COM SDK: locations (people, organisations and their
// logins, addresses and e-mail addresses) and their collection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Interop.TRIMSDK
{
    public class Location : BaseObject, ILocation
    {
        private readonly List<string> _caveats = new List<string>();
        private readonly List<string> _permissions = new List<string>();

        public override btyBaseObjectTypes Type => btyBaseObjectTypes.btyLocation;
        public lcLocationType LocType { get; set; }
        public string Surname { get; set; }
        public string GivenNames { get; set; }
        public string Honorific { get; set; }
        public string Initials { get; set; }
        public string IdNumber { get; set; }
        public string LogsInAs { get; set; }
        public bool IsActive { get; set; }
        public bool IsWithin { get; set; }
        public string PhoneNo { get; set; }
        public string MobileNo { get; set; }
        public string AhPhoneNo { get; set; }
        public string FaxNo { get; set; }
        public DateTime DateOfBirth { get; set; }
        public gnGender Gender { get; set; }
        public string JobDescription { get; set; }
        public LocEAddresses LocEAddresses { get; } = new LocEAddresses();
        public LocAddresses LocAddresses { get; } = new LocAddresses();

        public string SortName => string.IsNullOrEmpty(GivenNames) ? Surname : Surname + ", " + GivenNames;
        public string FormattedName => Join(GivenNames, Surname);
        public string FullFormattedName => Join(Honorific, GivenNames, Surname);
        internal override IEnumerable<string> Names => new[] { SortName, FormattedName, FullFormattedName, LogsInAs };

        /// <summary>The first mail address; setting it replaces that address or adds one.</summary>
        public string EmailAddress
        {
            get { return LocEAddresses.Items.FirstOrDefault(a => a.EAddressType == etEAddressType.etMail)?.EAddress; }
            set
            {
                LocEAddress address = LocEAddresses.Items.FirstOrDefault(a => a.EAddressType == etEAddressType.etMail) ?? LocEAddresses.New();
                address.EAddress = value;
            }
        }

        public string CaveatNames
        {
            get { return string.Join("|", _caveats); }
            set { _caveats.Clear(); _caveats.AddRange(value.Split('|')); }
        }

        public string Permissions
        {
            get { return string.Join("|", _permissions); }
            set { _permissions.Clear(); _permissions.AddRange(value.Split('|')); }
        }

        internal bool HoldsCaveat(SecurityCaveat caveat) => _caveats.Contains(caveat.Name, StringComparer.OrdinalIgnoreCase);

        public bool HasPermission(prmUserPermissions permission) => _permissions.Contains(permission.ToString());

        private static string Join(params string[] parts)
        {
            return string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// A location needs a surname (a name, for an organisation).
        /// </summary>
        public override void Save()
        {
            if (string.IsNullOrWhiteSpace(Surname))
                Fail("A location needs a name.");
            else
                base.Save();
        }
    }

    public class LocEAddress
    {
        public string EAddress { get; set; }
        public etEAddressType EAddressType { get; set; }
    }

    /// <summary>
    /// A location's own list of addresses.
    /// </summary>
    public abstract class AddressList<T> where T : new()
    {
        internal readonly List<T> Items = new List<T>();

        public T New()
        {
            var address = new T();
            Items.Add(address);
            return address;
        }
    }

    public class LocEAddresses : AddressList<LocEAddress> { }

    public class LocAddress
    {
        public atAddressTypes AddressType { get; set; }
        public string AddressLines { get; set; }
        public string Suburb { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Postcode { get; set; }
        public string Country { get; set; }
    }

    public class LocAddresses : AddressList<LocAddress> { }

    /// <summary>
    /// The Select calls named "And" narrow the current selection; the others replace it.
    /// </summary>
    public class Locations : TrimCollection<Location>
    {
        private Func<Location, bool> _statusFilter = l => true;
        private ptLocationPurpose _purpose = ptLocationPurpose.ptAny;

        internal override bool Filter(Location item)
        {
            return _statusFilter(item) && (_purpose != ptLocationPurpose.ptWorkflowAssignee || !string.IsNullOrEmpty(item.LogsInAs));
        }

        public void SetStatusFilter(bool active, bool inactive, bool within, bool external, bool unused)
        {
            // The unused argument is ignored here, so whether a location is unused never affects
            // the result, as it does in the SDK. Only the active and within flags are tested.
            _statusFilter = l => (l.IsActive ? active : inactive) && (l.IsWithin ? within : external);
        }

        /// <summary>
        /// Only the workflow-assignee purpose changes what Filter keeps in this stub, by requiring
        /// a login, and purpose_extra is ignored. The SDK filters by the other purposes too.
        /// </summary>
        public void SetPurposeFilter(ptLocationPurpose purpose, object purpose_extra)
        {
            _purpose = purpose;
        }

        public void SelectAndIdNumber(string id_number) => Narrow(l => string.Equals(l.IdNumber, id_number, StringComparison.OrdinalIgnoreCase));
        public void SelectAndLogin(string login) => Narrow(l => string.Equals(l.LogsInAs, login, StringComparison.OrdinalIgnoreCase));
        public void SelectAndEmailAddress(string address) => Narrow(l => l.LocEAddresses.Items.Any(a => string.Equals(a.EAddress, address, StringComparison.OrdinalIgnoreCase)));

        public void SelectAndUserField(FieldDefinition field, object value, object value_to)
        {
            // value_to is ignored in this stub, so no range is searched. The field matches only
            // when its text form equals the value's text form, ignoring case.
            Narrow(l => string.Equals(Convert.ToString(l.GetUserField(field)), Convert.ToString(value), StringComparison.OrdinalIgnoreCase));
        }

        public void SelectByUris(string uris)
        {
            var wanted = uris.Split(',').Select(u => int.Parse(u.Trim())).ToList();
            Narrow(l => wanted.Contains(l.Uri));
        }

        /// <summary>
        /// Names matching the text: any of the location's names starting with it, "*" matching
        /// any run of characters.
        /// </summary>
        public void SelectNamesMatching(string text, bool include_given_names)
        {
            var pattern = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(text).Replace("\\*", ".*"), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            Narrow(l => l.Names.Any(n => n != null && pattern.IsMatch(n)));
        }

        /// <summary>
        /// Organisation name, or surname and given names; empty arguments match anything.
        /// </summary>
        public void SelectNamesDetailed(string organisation, string position, string surname, string given_names, string initials,
            string id_number, string login, DateTime born_after, DateTime born_before)
        {
            // position, initials, born_after and born_before are ignored by this stub, so they
            // never narrow the result as they do in the SDK's detailed name search. Unlike the And
            // selections, this replaces the current selection.
            Func<string, string, bool> fits = (wanted, value) => string.IsNullOrEmpty(wanted) || string.Equals(wanted, value, StringComparison.OrdinalIgnoreCase);
            Select(Source.Where(l => (string.IsNullOrEmpty(organisation) || (l.LocType == lcLocationType.lcOrganization && fits(organisation, l.Surname)))
                && (string.IsNullOrEmpty(surname) || (l.LocType == lcLocationType.lcPerson && fits(surname, l.Surname)))
                && fits(given_names, l.GivenNames) && fits(id_number, l.IdNumber) && fits(login, l.LogsInAs)));
        }
    }
}
