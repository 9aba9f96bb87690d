/*
 * Keeps a two-way mapping between flow keys and numeric tag strings. GetTag returns a key's stored
 * tag. For a new key, it assigns the current FlowKeyValueCount as the tag, stores and logs the
 * pair, advances the counter and passes the container to JsonDataSerializer.Serialize. GetFlowKey
 * only reads, looking a key up by its tag. Both return an empty string when nothing matches or
 * when an exception is caught and logged.
 */
using Quavilor.Data.Json;
using Quavilor.Foundation.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Quavilor.ValnoRia.Notification.Managers
{
    [DataContract]
    public class FlowKeyDataContract
    {
        [DataMember(Name = "flowKeySet")]
        public List<FlowKeyValueSet> FlowKeySet { get; set; }
    }

    [DataContract]
    public class FlowKeyValueSet
    {
        public FlowKeyValueSet(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }

    public class FlowKeyManager
    {
        /// <summary>
        /// Holds the pairs that GetTag and GetFlowKey search; its list may stay null until
        /// FlowKeyMsgCont is first read.
        /// </summary>
        FlowKeyDataContract flowKeyMsgCont = new FlowKeyDataContract();

        private static FlowKeyManager instance;
        /// <summary>
        /// Created on first access; the public constructor still allows separate instances, each
        /// with its own pairs and counter.
        /// </summary>
        public static FlowKeyManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new FlowKeyManager();
                }
                return instance;
            }
        }

        public FlowKeyManager()
        {
        }

        #region Properties
        public FlowKeyDataContract FlowKeyMsgCont
        {
            get
            {
                // Creating the list here lets a contract with a null list be assigned without
                // breaking the lookups that follow.
                if (this.flowKeyMsgCont.FlowKeySet == null)
                {
                    this.flowKeyMsgCont.FlowKeySet = new List<FlowKeyValueSet>();
                }

                return this.flowKeyMsgCont;
            }

            set
            {
                this.flowKeyMsgCont = value;
            }
        }

        /// <summary>
        /// Next tag to hand out; unless set, it starts at zero, so tags run "0", "1", "2" in order
        /// of first request.
        /// </summary>
        public int FlowKeyValueCount { get; set; }
        #endregion

        #region Methods
        public string GetTag(string flowKey)
        {
            string result = string.Empty;
            try
            {
                // Example: with an empty set and the counter at 0, GetTag("a") returns "0" and
                // GetTag("b") returns "1"; calling GetTag("a") again finds the stored pair and
                // returns "0" without changing the counter.
                if (this.FlowKeyMsgCont.FlowKeySet.Where(x => x.Key == flowKey).Any())
                {
                    result = this.FlowKeyMsgCont.FlowKeySet.Where(x => x.Key == flowKey).FirstOrDefault().Value;
                }
                else
                {
                    result = this.FlowKeyValueCount.ToString();
                    this.FlowKeyMsgCont.FlowKeySet.Add(new FlowKeyValueSet(flowKey, this.FlowKeyValueCount.ToString()));
                    LogManager.Instance.Write($"(Tag Added: ({this.FlowKeyValueCount}))");
                    this.FlowKeyValueCount++;

                    JsonDataSerializer.Serialize(this.FlowKeyMsgCont);
                }

            }
            catch (Exception e)
            {
                LogManager.Instance.Write("Exception : " + e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }

            return result;
        }

        public string GetFlowKey(string tag)
        {
            string result = string.Empty;
            try
            {
                // Matches on Value, so the first pair holding this tag decides which key is
                // returned.
                if (this.FlowKeyMsgCont.FlowKeySet.Where(x => x.Value == tag).Any())
                {
                    result = this.FlowKeyMsgCont.FlowKeySet.Where(x => x.Value == tag).FirstOrDefault().Key;
                }
                else
                {
                    LogManager.Instance.Write("Can't get flowKey. there is not flowkey matching for tag '" + tag + "'");
                }

            }
            catch (Exception e)
            {
                LogManager.Instance.Write(e.Message);
                LogManager.Instance.Write(e.StackTrace);
            }

            return result;
        }
        #endregion
    }
}
