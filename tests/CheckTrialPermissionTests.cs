/*
 * Tests the trial check under a fresh Mono registry folder, and each test uses a new GUID as the
 * application name so stored values never collide. One test expects a first run to report the full
 * 30 days and a later run 29. The other writes setup and usage values straight to the registry and
 * expects the check to refuse them.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CTrailPermission;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class CheckTrialPermissionTests
    {
        static CheckTrialPermissionTests()
        {
            //Mono keeps HKEY_LOCAL_MACHINE in this folder; it must be set before the first registry use
            string registry = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(registry);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
        }

        private static CheckTrialPermission NewCheck(string strApp)
        {
            CheckTrialPermission check = new CheckTrialPermission();
            check.strAPPLICATION = strApp;
            check.iTRIALDAYS = 30;
            return check;
        }

        [Fact]
        public void GrantsTheTrialAndCountsTheDaysLeft()
        {
            string strApp = Guid.NewGuid().ToString();

            CheckTrialPermission first = NewCheck(strApp);
            Assert.True(first.CheckTrialDate());
            Assert.Equal(30, first.iLEFTDAYS);

            // The second check starts more than a second after the first, and by then the test
            // expects the count to drop from 30 to 29.
            Thread.Sleep(1100);
            CheckTrialPermission second = NewCheck(strApp);
            Assert.True(second.CheckTrialDate());
            Assert.Equal(29, second.iLEFTDAYS);
        }

        [Theory]
        [InlineData(31, 0, true)]   //the trial is over
        [InlineData(1, 2, true)]    //the clock was set back
        [InlineData(1, 0, false)]   //the stored values are not its own
        public void RefusesStoredValues(int iSetupDaysAgo, int iUsedDays, bool bEncrypt)
        {
            string strApp = Guid.NewGuid().ToString();
            string strSetup = DateTime.Now.AddDays(-iSetupDaysAgo).ToString("yyyy-MM-dd HH:mm:ss");
            // The usage value is a TimeSpan string one second past the used days, so iUsedDays 2
            // gives "2.00:00:01" and 0 gives "00:00:01".
            string strUsed = (TimeSpan.FromDays(iUsedDays) + TimeSpan.FromSeconds(1)).ToString();
            // Reaches the class's private static Encrypt so the planted values take the same form
            // the class itself stores.
            MethodInfo encrypt = typeof(CheckTrialPermission).GetMethod("Encrypt", BindingFlags.NonPublic | BindingFlags.Static);
            RegistryKey appKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\" + strApp);
            // With bEncrypt false the values are stored as plain text, which the check must not
            // accept as its own.
            appKey.SetValue("SetupTime", bEncrypt ? encrypt.Invoke(null, new object[] { strSetup }) : strSetup);
            appKey.SetValue("UsedTimes", bEncrypt ? encrypt.Invoke(null, new object[] { strUsed }) : strUsed);

            Assert.False(NewCheck(strApp).CheckTrialDate());
        }
    }
}
