/*
 * Carries an automated test request (ID, command, file type and file count) between processes,
 * either as a ValueSet or as a launch URI string. ToValueSet and the ValueSet constructor both key
 * entries by the field names through ValueSetConverter, so one can rebuild what the other
 * produced. GetUriString adds command, file type and count to LaunchUri as semicolon-separated
 * pairs.
 */
using System;
using Quavilor.Foundation.Collections;
using Quavilor.Foundation.Diagnostics;
using Windows.Foundation.Collections;

namespace Quavilor.ValnoRia.Notification.Test
{
    public class ValnoRiaTestMessage
    {
        public string ID = "";
        public string Command = "";
        public string FileType = "";
        public int FileCount = 0;

        /// <summary>
        /// Builds the test launch URI from the ID, e.g.
        /// "sec-uap-valnoria:ValnoRiaTest?Tag=AutoTest;ID=abc".
        /// </summary>
        public Uri LaunchUri => new Uri("sec-uap-valnoria:ValnoRiaTest?" + "Tag=AutoTest" + ";" + "ID=" + ID);

        /// <summary>
        /// Only the ID gets a value, a fresh GUID string. The other fields keep their initializers.
        /// </summary>
        public ValnoRiaTestMessage()
        {
            ID = Guid.NewGuid().ToString();
        }

        public ValnoRiaTestMessage(string id, string command)
        {
            ID = id;
            Command = command;
        }

        public ValnoRiaTestMessage(string id, string command, string fileType, int fileCount)
        {
            ID = id;
            Command = command;
            FileType = fileType;
            FileCount = fileCount;
        }

        /// <summary>
        /// Fields are read in order and any exception is only logged. After a failure, fields
        /// already read keep their new values and the rest keep their initializers.
        /// </summary>
        public ValnoRiaTestMessage(ValueSet valueSet)
        {
            try
            {
                // If the stored value is not a string, the as cast yields null rather than
                // throwing.
                ID = ValueSetConverter.GetData(valueSet, () => ID) as string;
                Command = ValueSetConverter.GetData(valueSet, () => Command) as string;
                FileType = ValueSetConverter.GetData(valueSet, () => FileType) as string;
                // Unboxing to int throws for a missing or non-int value. That is caught below,
                // leaving FileCount at 0.
                FileCount = (int)ValueSetConverter.GetData(valueSet, () => FileCount);
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("(ValueSet inputs): " + ex.ToString());
            }
        }

        public ValueSet ToValueSet()
        {
            ValueSet valueSet = new ValueSet();
            ValueSetConverter.AddData(ref valueSet, () => ID, ID);
            ValueSetConverter.AddData(ref valueSet, () => Command, Command);
            ValueSetConverter.AddData(ref valueSet, () => FileType, FileType);
            ValueSetConverter.AddData(ref valueSet, () => FileCount, FileCount);
            return valueSet;
        }

        public string GetUriString()
        {
            // For example, ID "abc", Command "Send", FileType "jpg" and FileCount 2 give
            // "sec-uap-valnoria:ValnoRiaTest?Tag=AutoTest;ID=abc;Command=Send;FileType=jpg;FileCount=2".
            // Values are inserted without escaping.
            return $"{LaunchUri.OriginalString};Command={Command};FileType={FileType};FileCount={FileCount}";
        }
    }
}
