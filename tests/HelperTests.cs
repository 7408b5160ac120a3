/*
 * Exercises the library's static helpers with no connection. They cover barcode encoding, decoding
 * and validation, the "name -lu uri" location string format, parsing of record identifiers,
 * joining of caveats, parsing of access types, the list of upload field types, the ClientResult
 * wrapper and the named-pipe remoting address builders. Each test pins exact output text, so any
 * change to one of these formats breaks these assertions first.
 */
using System;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;
using PriraTor.Connectors.HPRecordsManager.Library.Remoting;

namespace RecordsManagerClient.Tests
{
    public class HelperTests
    {
        [Fact]
        public void BarcodeEncodeAndDecodeRoundTrip()
        {
            string barcode = BarcodeUtil.EncodeValue("R", "45", 100);
            string type = "", database_id = "";
            int uri = 0;

            // The expected barcode is fixed text, so any change to the encoding shows up here;
            // decoding and ExtractUri must then recover type "R", database id "45" and uri 100
            // unchanged.
            Assert.Equal("R45000002S", barcode);
            Assert.True(BarcodeUtil.DecodeValue(barcode, ref type, ref database_id, ref uri));
            Assert.Equal(("R", "45", 100), (type, database_id, uri));
            Assert.Equal(100, BarcodeUtil.ExtractUri(barcode));
        }

        [Fact]
        public void BarcodeValidateReportsEachProblem()
        {
            string message = "";

            // Validation ignores letter case. Each failing barcode below has a single fault and
            // gets a message that names the bad part and the required value, or the required
            // length of 10.
            Assert.True(BarcodeUtil.Validate("r45000002s", "R", "45", ref message));
            Assert.False(BarcodeUtil.Validate("L45000002S", "R", "45", ref message));
            Assert.Equal("The barcode type 'L' is invalid - 'R' is required", message);
            Assert.False(BarcodeUtil.Validate("R71000002S", "R", "45", ref message));
            Assert.Equal("The barcode DBID '71' is invalid - '45' is required", message);
            Assert.False(BarcodeUtil.Validate("R45", "R", "45", ref message));
            Assert.Equal("Invalid barcode detected - value should be 10 characters in length", message);
        }

        [Fact]
        public void LocationAndUserStrings()
        {
            var location = new LocationInfo { Uri = 7, SortName = "Smith, John", FullFormattedName = "Mr John Smith" };
            string name;
            int uri;

            // GetLocationString uses the sort name and GetUserString the full formatted name, each
            // followed by " -lu " and the uri. Parsing splits that suffix back off; a string
            // without it comes back whole as the name with uri 0, and a bare number is read as a
            // uri.
            Assert.Equal("Smith, John -lu 7", CommonFunctions.GetLocationString(location));
            Assert.Equal("Mr John Smith -lu 7", CommonFunctions.GetUserString(location));
            CommonFunctions.GetInfoFromLocationString("Smith, John -lu 7", out name, out uri);
            Assert.Equal(("Smith, John", 7), (name, uri));
            CommonFunctions.GetInfoFromLocationString("Smith, John", out name, out uri);
            Assert.Equal(("Smith, John", 0), (name, uri));
            Assert.Equal(12, CommonFunctions.GetUriFromLocationString("12"));
        }

        [Fact]
        public void RecordIdentifierExtraction()
        {
            string number;
            int uri;

            // A trailing " - n" with a numeric n, or a "uri=n" form, gives that uri and an empty
            // number. Anything else, including a trailing part that is not numeric, is returned
            // whole as the number with uri 0.
            CommonFunctions.ExtractRecordIdentifierFromValue("Budget forecast - 3", out number, out uri);
            Assert.Equal(("", 3), (number, uri));
            CommonFunctions.ExtractRecordIdentifierFromValue("uri=42", out number, out uri);
            Assert.Equal(("", 42), (number, uri));
            CommonFunctions.ExtractRecordIdentifierFromValue("D3", out number, out uri);
            Assert.Equal(("D3", 0), (number, uri));
            CommonFunctions.ExtractRecordIdentifierFromValue("Report - Draft", out number, out uri);
            Assert.Equal(("Report - Draft", 0), (number, uri));
        }

        [Fact]
        public void JoinSecurityCaveats()
        {
            var caveats = new ISecurityCaveatInfo[] { new SecurityCaveatInfo { Name = "Legal" }, new SecurityCaveatInfo { Name = "Medical" } };

            // Caveat names are joined with the triple-bar separator, and a null array yields an
            // empty string rather than an exception.
            Assert.Equal("Legal|||Medical", CommonFunctions.JoinSecurityCaveats(caveats));
            Assert.Equal("", CommonFunctions.JoinSecurityCaveats(null));
        }

        [Fact]
        public void RecordAccessTypesParse()
        {
            // Parsing matches the access enum name without its "dx" prefix and ignores case; an
            // unknown name throws ArgumentException.
            Assert.Equal(Interop.TRIMSDK.dxRecordAccess.dxViewDocument, RecordAccessTypes.Parse("viewdocument"));
            Assert.Throws<ArgumentException>(() => RecordAccessTypes.Parse("ReadEverything"));
        }

        [Fact]
        public void UploadFieldTypeNamesListsEveryType()
        {
            // The expected count of 10 must change whenever a field type constant is added or
            // removed.
            Assert.Equal(10, UploadFieldTypeNames.GetAllTypes().Length);
            Assert.Contains(UploadFieldTypeNames.LOCATION_BARCODE, UploadFieldTypeNames.GetAllTypes());
        }

        [Fact]
        public void ClientResultCarriesValueOrError()
        {
            Assert.True(ClientResult.Success(5).IsSuccess);
            var error = ClientResult.Error<int>(new InvalidOperationException("broken"));
            Assert.False(error.IsSuccess);
            // An error result keeps the exception's message and its full type name as plain
            // strings.
            Assert.Equal(("broken", "System.InvalidOperationException"), (error.Error.Message, error.Error.TypeName));
        }

        [Fact]
        public void RemotingAddresses()
        {
            // Both the pipe address and the command-line argument embed the client process id, so
            // each client process gets its own address.
            Assert.Equal("net.pipe://localhost/PriraTor/ClientProcessId=12/HPRecordsManager/Client", RemotingConstants.GetEndpointAddress(12));
            Assert.Equal("--ClientProcessId=12", RemotingConstants.GetCommandLineArguments(12));
        }
    }
}
