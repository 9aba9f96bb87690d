using System;
using NetFwTypeLib;
using Quavilor.Foundation.Diagnostics;

namespace Quavilor.Security
{
    /// <summary>
    /// Reads the rules of the Windows Firewall.
    /// </summary>
    public sealed class Firewall
    {
        private const int AllProfiles = (int)(NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_DOMAIN
            | NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PRIVATE | NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_PUBLIC);

        /// <summary>
        /// True when a rule of that name is enabled, allows the traffic and covers the domain,
        /// private and public profiles.
        /// </summary>
        public static bool RuleIsEnabledAndAllowedAllProfile(string ruleName)
        {
            try
            {
                INetFwPolicy2 policy = new NetFwPolicy2();
                foreach (INetFwRule rule in policy.Rules)
                {
                    if (rule.Name == ruleName && rule.Enabled && rule.Action == NET_FW_ACTION_.NET_FW_ACTION_ALLOW
                        && (rule.Profiles & AllProfiles) == AllProfiles)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Instance.Write("Exception : " + ex.Message);
            }

            return false;
        }
    }
}
