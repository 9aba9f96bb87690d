// Stand-in for Windows.System.UserProfile.GlobalizationPreferences: the user's one preferred
// language is the current UI culture, or en-US when that is the invariant culture.
using System.Collections.Generic;
using System.Globalization;

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static IReadOnlyList<string> Languages
        {
            get
            {
                string name = CultureInfo.CurrentUICulture.Name;
                return new[] { name.Length > 0 ? name : "en-US" };
            }
        }
    }
}
