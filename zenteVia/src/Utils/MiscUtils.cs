/*
 * Static helpers that identify the machine and the hosting process. They return a network card
 * address, an eight-character name built from the machine and user names, a SHA-256 hex digest of
 * a string, and whether the current process is sldworks. GetUniqueName also supplies the DES key
 * and IV used by XmlSerialization.
 */
using System;
using System.Text;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Diagnostics;

namespace zenteVia.Utils
{
    class MiscUtils
    {
        // Get the mac address of the first network interface
        public static string GetMACAddress()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            String sMacAddress = string.Empty;
            // Keeps the first non-empty address in enumeration order; an adapter whose address
            // string is empty is passed over. With no adapters the result is empty.
            foreach (NetworkInterface adapter in nics)
            {
                if (sMacAddress == string.Empty)
                {
                    sMacAddress = adapter.GetPhysicalAddress().ToString();
                }
            }
            return sMacAddress;
        }

        // Get a unique name using the machine name
        public static string GetUniqueName()
        {
            String sUniqueName;
            String machineName = Environment.MachineName.ToUpper();

            //use machine name
            if (machineName.Length == 8)
                sUniqueName = machineName;
            else if (machineName.Length > 8)
                sUniqueName = machineName.Substring(0, 8);
            else
            {
                String userName = Environment.UserName.ToUpper();
                sUniqueName = machineName + userName;
                if (sUniqueName.Length > 8)
                    sUniqueName = sUniqueName.Substring(0, 8);
                else if (sUniqueName.Length < 8)
                {
                    int nLeft = 8 - sUniqueName.Length;
                    String lastBit = "ROSIDSOWKL";
                    sUniqueName += lastBit.Substring(0, nLeft);
                }
            }
            
            return sUniqueName;
        }

        public static string GetStringHash(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return String.Empty;
            }

            using (SHA256Managed sha256 = new SHA256Managed())
            {
                byte[] textData = System.Text.Encoding.UTF8.GetBytes(text);
                byte[] hash = sha256.ComputeHash(textData);
                // BitConverter gives uppercase hex pairs separated by dashes. Removing the dashes
                // leaves a 64-character string for the 32-byte digest.
                return BitConverter.ToString(hash).Replace("-", String.Empty);
            }
        }

        public static bool IsSWParent()
        {
            bool isSWLaunched = false;
            //below code send the process that is just being started and being loaded
            Process thisProc = Process.GetCurrentProcess(); 
            
            if (thisProc != null)
            {
                DevLog.WriteLine("process.ProcessName :" + thisProc.ProcessName, true, 76, "IsSWParent");
                // Matches on the process name alone, which has no extension, and ignores case.
                if (string.Compare(thisProc.ProcessName, "sldworks", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    isSWLaunched = true;
                }
            }

            return isSWLaunched;
        }
    }
}
