using Microsoft.Win32;

namespace zenteVia
{
    /// <summary>
    /// Reads the host application's settings of one section under
    /// HKCU\Software\SolidWorks\SOLIDWORKS 2026.
    /// </summary>
    class TbReg
    {
        private readonly string sectionKey;

        public TbReg(string section)
        {
            sectionKey = @"Software\SolidWorks\SOLIDWORKS 2026\" + section;
        }

        /// <summary>
        /// Sets value and returns true when the setting holds a number; otherwise value is left as
        /// it was and the result is false.
        /// </summary>
        public bool GetIntValue(string name, ref int value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sectionKey))
            {
                object regValue = key == null ? null : key.GetValue(name);
                int parsed;
                if (regValue == null || !int.TryParse(regValue.ToString(), out parsed))
                    return false;
                value = parsed;
                return true;
            }
        }
    }
}
