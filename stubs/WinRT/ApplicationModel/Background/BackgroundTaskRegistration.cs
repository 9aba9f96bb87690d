// Stand-in for the background task registrations of Windows.ApplicationModel.Background: the
// tasks are registered by the app (a host), whose stand-in registers none, so there are none.
using System;
using System.Collections.Generic;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTaskRegistration
    {
        string Name { get; }
    }

    public sealed class BackgroundTaskRegistration : IBackgroundTaskRegistration
    {
        private BackgroundTaskRegistration()
        {
        }

        public static IReadOnlyDictionary<Guid, IBackgroundTaskRegistration> AllTasks { get; } = new Dictionary<Guid, IBackgroundTaskRegistration>();

        public string Name { get; }
    }
}
