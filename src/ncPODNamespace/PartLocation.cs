/*
 * Keeps a part offset as x, y and z, and saves or loads it as the OffsetXf, OffsetYf and OffsetZf
 * entries of the Options section in options.cfg in the application's startup folder.
 */
using System;
using Org.Mentalis.Files;

namespace ncPODNamespace
{
    [Serializable]
    public class PartLocation
    {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// save this section
        /// </summary>
        public void save()
        {
            // Values are written in the current culture's number format, which load parses back
            // using the same culture.
            IniReader iniReader = new IniReader(System.Windows.Forms.Application.StartupPath + @"\options.cfg");
            iniReader.Write("Options", "OffsetXf", x.ToString());
            iniReader.Write("Options", "OffsetYf", y.ToString());
            iniReader.Write("Options", "OffsetZf", z.ToString());
        }

      private static string fileName() {
          return System.Windows.Forms.Application.StartupPath + @"\partlocation.dat";
      }

       //load this section
        public static PartLocation load()
        {
            PartLocation partLocation = new PartLocation();
            // Missing entries default to 0; a read or parse failure is swallowed, leaving that
            // coordinate and any later ones at zero while earlier ones keep their parsed values.
            try {
                IniReader iniReader = new IniReader(System.Windows.Forms.Application.StartupPath + @"\options.cfg");
                partLocation.x = System.Double.Parse(iniReader.ReadString("Options", "OffsetXf", "0"));
                partLocation.y = System.Double.Parse(iniReader.ReadString("Options", "OffsetYf", "0"));
                partLocation.z = System.Double.Parse(iniReader.ReadString("Options", "OffsetZf", "0"));
            } catch (Exception) {
            }
            return partLocation;
        }
    }
}
