/*
 * Checks how SilentUpdate.Run fails: a missing --app argument throws before any progress report,
 * and a missing embedded installer throws right after the first report.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace AlviVo
{
    public class SilentUpdateTests
    {
        // Progress<T> reports on the thread pool; this one records at once, in order.
        private sealed class Steps : IProgress<(int Percent, string Status, bool Working)>
        {
            public readonly List<(int Percent, string Status, bool Working)> Reported = new();

            public void Report((int Percent, string Status, bool Working) value)
            {
                Reported.Add(value);
            }
        }

        [Fact]
        public void RunWithoutAppPathFailsBeforeAnyStep()
        {
            var steps = new Steps();
            Assert.Throws<ArgumentException>(() => SilentUpdate.Run(new[] { "--silent-update" }, steps, false));
            // Run checks for --app before its first Report call, so nothing is recorded.
            Assert.Empty(steps.Reported);
        }

        [Fact]
        public void RunWithoutPayloadFailsAfterUnpackStep()
        {
            // The test assembly carries no installer, as a build without src/Payload/Setup.exe.
            var steps = new Steps();
            // The app path need not exist, since Run fails before it checks for the file.
            Assert.Throws<InvalidOperationException>(() => SilentUpdate.Run(
                new[] { "--silent-update", "--app=C:\\Apps\\NORNETRA.exe" }, steps, true));
            // The English flag selects the English status text, and WriteInstaller throws on the
            // missing resource before the 55 percent step.
            Assert.Equal(new[] { (10, "Unpacking the installer.", true) }, steps.Reported);
        }
    }
}
