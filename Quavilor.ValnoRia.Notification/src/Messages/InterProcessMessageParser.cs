using System.Collections.Generic;
using System.Linq;

namespace Quavilor.ValnoRia.Notification.Messages
{
    using System;
    using Quavilor.Foundation.Diagnostics;

    /// <summary>
    /// parser for message which is used interprocess communication
    /// </summary>
    public class InterProcessMessageParser
    {
        /// <summary>
        /// make arguments to dictionary
        /// </summary>
        /// <param name="argument">string value of argument</param>
        /// <returns>dictionary</returns>
        public static Dictionary<string, string> ArgumentToDictionary(string argument)
        {
            // A null argument yields null here and falls through to an empty dictionary below.
            var split = GetPartialArgument(argument);

            // Any part lacking exactly one '=' rejects the whole argument, so "a=1;b" or "a=1=2"
            // both give an empty result.
            if (!IsVaildParts(split))
            {
                return new Dictionary<string, string>();
            }

            // Duplicate keys such as "a=1;a=2" make ToDictionary throw ArgumentException, which is
            // not caught here.
            return split.ToDictionary(
                parameters => parameters[0],
                parameters => parameters[1]);
        }

        /// <summary>
        /// get argument by split with ';' and '='
        /// </summary>
        /// <param name="argument">string data</param>
        /// <returns>Array of splited string array</returns>
        private static IEnumerable<string[]> GetPartialArgument(string argument)
        {
            try
            {
                // The split is lazy; it runs again on each enumeration in IsVaildParts and
                // ToDictionary.
                return argument?.Split(';').Select(part => part.Split('='));
            }
            catch (ArgumentNullException exception)
            {
                LogManager.Instance.Write(exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Is string[] (from deserializing reult) is vaild parameter?
        /// </summary>
        /// <param name="parts">Array of splited string array</param>
        /// <returns>is vaild</returns>
        private static bool IsVaildParts(IEnumerable<string[]> parts)
        {
            // Null parts compare as false here, so null is rejected by the check below instead.
            if (parts?.Count() <= 0)
            {
                return false;
            }

            // A trailing ';' leaves an empty last part of length 1, which fails this check.
            return parts?.All(part => part.Length == 2) == true;
        }
    }
}
