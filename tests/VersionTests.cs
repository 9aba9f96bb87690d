/*
 * Checks whether VersionChecker accepts a phone's notification version, the NeedToUpdate URI it
 * writes to the console when it doesn't, and that SmartViewVersion refuses the check on the
 * desktop. Output is captured by swapping the process-wide Console.Out, which relies on test
 * parallelization being disabled for the assembly.
 */
using System;
using System.IO;
using Quavilor.ValnoRia.Exceptions;
using Quavilor.ValnoRia.Version;
using Xunit;

namespace Tests
{
    public class VersionTests
    {
        /// <summary>
        /// The finally restores the original writer even when an assertion inside action throws, so
        /// later output doesn't land in this StringWriter.
        /// </summary>
        private static string CaptureOutput(Action action)
        {
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(original);
            }

            return output.ToString();
        }

        [Fact]
        public void AvailablePhoneVersionLaunchesNothing()
        {
            var checker = new VersionChecker();
            checker.SetTargetDeviceNotificationVersion(13);

            // Empty output means nothing was launched for an accepted version.
            var output = CaptureOutput(() => Assert.True(checker.IsAvailableNotificationVersion().Result));

            Assert.Equal(string.Empty, output);
            // Version 13 lies at or above MultiFileTransfer but below CtrDynamicIv.
            Assert.True(checker.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(NotificationVersion.Notification2024AprVersion_MultiFileTransfer));
            Assert.False(checker.IsTargetDeviceNotificationVersionEqualOrHigherThanThisVersion(NotificationVersion.Notification2024OctVersion_CtrDynamicIv));
        }

        [Fact]
        public void UnavailablePhoneVersionLaunchesTheNeedToUpdateUri()
        {
            var checker = new VersionChecker();

            // One checker is reused, each set replacing the version: too high a version yields
            // Target=PCValnoRia, too low one Target=PhoneValnoRia, both carrying the phone
            // version.
            checker.SetTargetDeviceNotificationVersion(15);
            var output = CaptureOutput(() => Assert.False(checker.IsAvailableNotificationVersion().Result));
            Assert.Contains("sec-uap-valnoria:NeedToUpdate?Target=PCValnoRia&PhoneVersion=15", output);

            checker.SetTargetDeviceNotificationVersion(8);
            output = CaptureOutput(() => Assert.False(checker.IsAvailableNotificationVersion().Result));
            Assert.Contains("sec-uap-valnoria:NeedToUpdate?Target=PhoneValnoRia&PhoneVersion=8", output);
        }

        [Fact]
        public void MirroringPhoneVersionCannotBeCheckedOnTheDesktop()
        {
            Assert.Throws<DesktopAppAccessNotSupportException>(() => SmartViewVersion.Create().IsAvailableVersion());
        }
    }
}
