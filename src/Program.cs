/*
 * Writes DMSKennung=3 to section OUTPUT of the INI file named by the first argument when a certain
 * HKEY_CLASSES_ROOT key exists, otherwise DMSKennung=1.
 */
namespace GetActiveDMS
{
    class Program
    {
        static void Main(string[] args)
        {
            string iniFile = args[0];
            IniFile cbcFile = new IniFile(iniFile);
            string value = "1";

            if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"ODMA32\DATEVDMS\ACTIVE") != null)
            {                                     
                value = "3";                   
            }

            cbcFile.WriteSetting("OUTPUT", "DMSKennung", value);
        }
    }
}
