using System;
using System.IO;
using Xunit;
using PriraTor.Connectors.HPRecordsManager.Library;

// The stand-in's store is one per process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecordsManagerClient.Tests
{
    internal static class TestSupport
    {
        internal const string MainDatabase = "45";
        internal const string LegacyDatabase = "71";

        internal static PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient Connect(string database_id = MainDatabase, string login = "")
        {
            var client = new PriraTor.Connectors.HPRecordsManager.Library.RecordsManagerClient();
            string error_message;
            Assert.True(client.Connect(database_id, login, out error_message), error_message);
            return client;
        }

        /// <summary>
        /// A new file in its own temporary folder.
        /// </summary>
        internal static string WriteFile(string name, string content)
        {
            string folder = Path.Combine(Path.GetTempPath(), "rmc-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The stand-in's own record, for what the library's calls do not show.
        /// </summary>
        internal static Interop.TRIMSDK.Record StoredRecord(int uri)
        {
            return Interop.TRIMSDK.Store.Instance.Find<Interop.TRIMSDK.Record>(uri);
        }
    }
}
