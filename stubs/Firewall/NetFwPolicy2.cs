// Stand-in for the Windows Firewall's rule API, which is part of the OS: the rules are read from
// FirewallRules.txt in the app data folder, one rule a line as name|enabled|profiles|action, where
// enabled is true or false, profiles the sum of the profile flags and action 1 to allow, 0 to block.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Storage;

namespace NetFwTypeLib
{
    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_ALLOW = 1,
    }

    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4,
    }

    public interface INetFwRule
    {
        string Name { get; }

        bool Enabled { get; }

        int Profiles { get; }

        NET_FW_ACTION_ Action { get; }
    }

    public interface INetFwRules : IEnumerable
    {
    }

    public interface INetFwPolicy2
    {
        INetFwRules Rules { get; }
    }

    public class NetFwPolicy2 : INetFwPolicy2
    {
        public INetFwRules Rules
        {
            get
            {
                var path = Path.Combine(ApplicationData.Current.LocalFolder.Path, "FirewallRules.txt");
                var lines = File.Exists(path) ? File.ReadAllLines(path) : new string[0];
                return new RuleList(lines.Select(line => line.Split('|')).Where(fields => fields.Length == 4).Select(fields => new Rule
                {
                    Name = fields[0],
                    Enabled = bool.Parse(fields[1]),
                    Profiles = int.Parse(fields[2]),
                    Action = (NET_FW_ACTION_)int.Parse(fields[3]),
                }).ToList());
            }
        }

        private sealed class Rule : INetFwRule
        {
            public string Name { get; set; }

            public bool Enabled { get; set; }

            public int Profiles { get; set; }

            public NET_FW_ACTION_ Action { get; set; }
        }

        private sealed class RuleList : INetFwRules
        {
            private readonly List<Rule> rules;

            public RuleList(List<Rule> rules)
            {
                this.rules = rules;
            }

            public IEnumerator GetEnumerator() => rules.GetEnumerator();
        }
    }
}
