/*
 * Runs the client through one full session: lists the databases, connects to the first, writes a
 * text file to the temp folder and files it as a Document record, reads that record back by
 * number, searches titles for a word in it, prints the queued log messages and disconnects. Each
 * step that can fail sends its message to standard error through Fail, and Main returns Fail's 1
 * as the exit code; a full run returns 0. The using block disposes the client after Disconnect has
 * run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PriraTor.Connectors.HPRecordsManager.Library;

namespace RecordsManagerExample
{
    /// <summary>
    /// The caller's part: lists the databases, connects, files a new document and finds it again.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            using (IRecordsManagerClient client = new RecordsManagerClient())
            {
                string[] names, ids;
                string error_message;
                if (!client.GetDatabases(out names, out ids, out error_message))
                    return Fail(error_message);
                // names and ids are read at the same index, so the two arrays are taken as
                // parallel.
                for (int i = 0; i < ids.Length; i++)
                    Console.WriteLine("Database {0}: {1}", ids[i], names[i]);

                if (!client.Connect(ids[0], "", out error_message))
                    return Fail(error_message);
                Console.WriteLine("Connected to {0} as {1}", client.CurrentDatabaseID, client.CurrentUserID);

                // The file name holds the word the search below looks for; WriteAllText creates
                // the file or overwrites one left by an earlier run.
                string document_path = Path.Combine(Path.GetTempPath(), "Quarterly summary.txt");
                File.WriteAllText(document_path, "Quarterly summary written by the example.");
                var options = new CreateRecordOptions
                {
                    RecordType = "Document",
                    DefaultTitleToFileName = true,
                    DefaultContainer = "F1",
                    RecordNotesOptions = new ApplyRecordNotesOptions { NotesMessage = "Filed by the example" }
                };
                IRecordInfo created;
                // Must be assigned before the call because CreateRecord takes it by ref.
                string create_error = "";
                // Only Success goes on; Error and Cancel both end the run through Fail.
                if (client.CreateRecord(IntPtr.Zero, document_path, options, false, ref create_error, out created) != TrimActionResult.Success)
                    return Fail(create_error);
                Console.WriteLine("Created record {0}: {1}", created.Number, created.Title);

                IRecordInfo read_back = client.GetRecordInfoByNumber(created.Number);
                Console.WriteLine("Read back {0}: {1} ({2}, electronic: {3})", read_back.Number, read_back.Title, read_back.RecordType.Name, read_back.IsElectronic);
                Console.WriteLine("Field CONTAINER.TITLE: {0}", client.GetRecordFieldValue(created.Number, "CONTAINER.TITLE"));

                var filters = new List<SearchFilter> { new SearchFilter { Field = "TITLE", Operator = "ContainsWords", Value = "quarterly" } };
                List<IRecordInfo> hits;
                if (!client.SearchForRecords(null, filters, 10, out hits, out error_message))
                    return Fail(error_message);
                foreach (IRecordInfo hit in hits)
                    Console.WriteLine("Search hit {0}: {1}", hit.Number, hit.Title);

                foreach (MessageInfo message in client.GetQueuedLogMessages())
                    Console.WriteLine("Log {0}: {1}", message.LogLevel, message.LogMessage);

                client.Disconnect();
                // Prints the negation of IsConnected, so True means the disconnect took effect.
                Console.WriteLine("Disconnected: {0}", !client.IsConnected);
            }
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine("Failed: " + message);
            return 1;
        }
    }
}
