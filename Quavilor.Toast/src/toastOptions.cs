namespace Quavilor.Toast
{
    /// <summary>
    /// Names are lower-cased by their first letter when written, so renaming a member changes the
    /// XML value.
    /// </summary>
    public enum ActivationTypeOption
    {
        Foreground,

        Background,

        Protocol,
        System,
    }

    /// <summary>
    /// Only Long is written to the XML. Short is expressed by omitting the attribute.
    /// </summary>
    public enum DurationOption
    {
        Short,

        Long
    }

    /// <summary>
    /// Written as the placement attribute in lower-camel form, e.g. AppLogoOverride becomes
    /// "appLogoOverride".
    /// </summary>
    public enum PlacementOption
    {
        AppLogoOverride, // defines a special tile notification that appears in a small circular image instead of alongside the tile text. Text, image, adaptiveImage, and audio elements are allowed in this binding.

        Inline, //defines an inline toast or individual tile notification. image and text elements are allowed.

        Hero, //defines image that is part of the content area of the toast notification and appears above the headline. Applies only to the ToastGeneric template. Can include either a static image resource or a map image resource.
    }

    /// <summary>
    /// Every value, Default included, is written to the scenario attribute in lower-camel form.
    /// </summary>
    public enum ScenarioOption
    {
        Default,

        Alarm, //A notification that the user requires in a time-sensitive manner. The user receives the alarm sound, even if the user's phone sound setting is set to Silent (unless you set the "silent" attribute to "true"). Visually, the notification remains on the screen until the user takes an action (example: an alarm clock app which rings to wake the user up).
        Reminder, // A notification that the user requires in a time-sensitive manner. The user receives the alarm sound, even if the user's phone sound setting is set to Silent (unless you set the "silent" attribute to "true"). Visually, the notification remains on the screen until the user takes an action or dismisses the notification (example: a calendar app alerting the user of a newly created appointment).
        IncomingCall, //A notification for an incoming call. The user receives the call ringtone, even if the user's phone sound setting is set to Silent (unless you set the "silent" attribute to "true"). Visually, the notification remains on the screen until the user takes an action or dismisses the notification (example: a VoIP communications app alerting the user of an incoming call).   
    }
}
