/*
 * Enforces a trial period by keeping two encrypted values, the first-run time and the last-seen
 * elapsed time, under a subkey of HKEY_LOCAL_MACHINE\SOFTWARE. Callers set the trial length and
 * subkey name through the properties, then call CheckTrialDate. On first run it creates the
 * values; on later runs it decrypts and compares them, updating the elapsed time and the
 * remaining-day count. Encrypt and Decrypt share one static key and the same DES settings, so each
 * reverses the other.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;

namespace CTrailPermission
{
    public class CheckTrialPermission
    {
        /// <summary>
        /// Its UTF-16 bytes serve as both the DES key and the IV in Encrypt and Decrypt, so DES
        /// needs them to come to eight bytes.
        /// </summary>
        private static string encryptKey = "XXXX";

        int iTrialDays;		//试用天数	
        string strApp;		//自定义软件名称
        /// <summary>
        /// Set only by CheckTrialDate, and only on paths that return true.
        /// </summary>
        int iLeftDays;		//剩余天数

        public int iTRIALDAYS
        {
            get { return iTrialDays; }
            set { iTrialDays = value; }

        }
        public string strAPPLICATION
        {
            get { return strApp; }
            set { strApp = value; }
        }
        public int iLEFTDAYS
        {
            get { return iLeftDays; }
            set { iLeftDays = value; }
        }

        private void CreateRegister()
        {
            //打开注册表中的HKEY_LOCAL_MACHINE项
            RegistryKey localKey = Registry.LocalMachine;
            RegistryKey lm = localKey.OpenSubKey("SOFTWARE", true);//写权限
            //新建项控件信息
            RegistryKey newKey = lm.CreateSubKey(strApp);

            newKey.SetValue("SetupTime", Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
            // A one-second span, written as "00:00:01", so that the TotalSeconds > 0 test in
            // CheckTrialDate passes on the next run.
            TimeSpan ts = new DateTime(2017, 1, 1, 00, 00, 01) - new DateTime(2017, 1, 1, 00, 00, 00);
            newKey.SetValue("UsedTimes", Encrypt(ts.ToString()));
        }

        public bool CheckTrialDate()
        {
            //打开注册表中的HKEY_LOCAL_MACHINE项
            RegistryKey localKey = Registry.LocalMachine;
            RegistryKey lm = localKey.OpenSubKey("SOFTWARE", true);//写权限

            RegistryKey appKey = lm.OpenSubKey(strApp, true);
            object setupValue = appKey == null ? null : appKey.GetValue("SetupTime");
            object usedValue = appKey == null ? null : appKey.GetValue("UsedTimes");
            // appKey is null when the subkey is absent; if it or either value is missing,
            // CreateRegister rewrites both values and the full trial is granted.
            if (setupValue == null || usedValue == null)
            {
                CreateRegister();
                iLeftDays = iTrialDays;
                return true;
            }

            // Tampered or unreadable values make Decrypt or Parse throw, and the catch turns that
            // into false.
            try
            {
                DateTime dtSetup = DateTime.Parse(Decrypt(setupValue.ToString()));
                TimeSpan usedTimes = TimeSpan.Parse(Decrypt(usedValue.ToString()));
                DateTime now = DateTime.Now;
                TimeSpan ts = (now - dtSetup);

                if (ts.TotalDays > iTrialDays)
                {
                    return false;
                }
                else if (usedTimes.TotalSeconds > 0 && usedTimes.TotalDays <= iTrialDays && ts > usedTimes)
                {
                    // Reached only when the stored time is positive, within the trial, and less
                    // than the current elapsed time, so a clock set back before the previous run
                    // returns false.
                    usedTimes = DateTime.Now - dtSetup;
                    appKey.SetValue("UsedTimes", Encrypt(usedTimes.ToString()));
                    int iUsedDays = (now - dtSetup).Days;
                    // Counts whole days only: with 30 trial days and setup 10.5 days ago, Days is
                    // 10 and 19 days remain.
                    iLeftDays = iTrialDays - iUsedDays - 1;
                    return true;
                }
                else
                {
                    return false;

                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Encodes the text as UTF-16, DES-encrypts it with the shared key as both key and IV, and
        /// returns Base64; Decrypt reverses each step.
        /// </summary>
        private static string Encrypt(string str)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            byte[] key = System.Text.Encoding.Unicode.GetBytes(encryptKey);
            byte[] data = System.Text.Encoding.Unicode.GetBytes(str);

            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateEncryptor(key, key), CryptoStreamMode.Write);
            encStream.Write(data, 0, data.Length);
            encStream.FlushFinalBlock();

            return Convert.ToBase64String(ms.ToArray());
        }

        private static string Decrypt(string str)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();

            byte[] key = System.Text.Encoding.Unicode.GetBytes(encryptKey);
            byte[] data = Convert.FromBase64String(str);
            MemoryStream ms = new MemoryStream();
            CryptoStream encStream = new CryptoStream(ms, des.CreateDecryptor(key, key), CryptoStreamMode.Write);

            encStream.Write(data, 0, data.Length);
            encStream.FlushFinalBlock();

            return System.Text.Encoding.Unicode.GetString(ms.ToArray());
        }
    }
}
