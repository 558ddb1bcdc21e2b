/*
 * Finds the prober's serial port by scanning Windows Plug and Play devices through WMI for a
 * caption containing a fixed device name, then turns the COM number into a ProberPort. Returns 0
 * when nothing matches or the query fails; on failure it first shows a message box.
 */
using System;
using System.Management;

using System.Windows.Forms;
using System.Text.RegularExpressions;
using HuntronProber;
public class MyWMIQuery
{
    static private string huntronName = "HS-20USB";
    public static Prober.ProberPort findProberPort()
    {
        try
        {
            string query = @"SELECT * FROM Win32_PnPEntity";

            ManagementObjectSearcher searcher =
                new ManagementObjectSearcher(@"root\CIMV2", query);

            foreach (ManagementObject queryObj in searcher.Get())
            {
                if (queryObj["Caption"] != null && queryObj["Caption"].ToString().Contains(huntronName))
                {
                    // A caption containing "(COM5)" yields "COM5", then "5", then port value 5; a
                    // failed parse also gives 0.
                    string stringValue = Regex.Match(queryObj["Caption"].ToString(), @"COM?\d+").Value;
                    stringValue = Regex.Match(stringValue, @"\d+").Value;
                    Int32.TryParse(stringValue, out int numberValue);
                    return (Prober.ProberPort)numberValue;
                }
            }
            return 0;
        }
        catch (ManagementException e)
        {
            MessageBox.Show("An error occurred while querying for WMI data: " + e.Message);
            return 0;
        }
    }
}
