/*
 * Gathers a snapshot of a Windows machine from WMI queries and the registry and renders it as
 * plain text. Initialize fills the private fields through single-property lookups (GetOSInfo,
 * GetBIOSInfo and GetBaseBoardInfo with a category argument). It then joins those fields into the
 * two "::"-separated identifiers that SystemHWID and SystemSWID return, so Initialize must run
 * before those properties mean anything. The public Get...Info methods each run their own query
 * and build a CRLF-separated report with one block per returned object. GetSoftwareInfo and
 * GetEventInfo take the property names to print from the public SWTypes and EventTypes arrays
 * filled by the constructor. Many per-object failures go to ErrorHandler, which writes to the
 * event log or falls back to a message box, and a "Not provided" placeholder takes the value's
 * place.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;
using System.Xml.Xsl;

namespace Utility.SystemSettings
{
    /// <summary>
    /// Holds cached machine values and query helpers; an instance does no WMI work until Initialize
    /// or one of the Get...Info methods is called.
    /// </summary>
    public class SystemSettings
    {
	    /// <summary>
	    /// Operating-system values cached by Initialize, each read from one Win32_OperatingSystem
	    /// property and trimmed; osLastBoot is formatted date text, while osInstallDate keeps the
	    /// raw WMI datetime text.
	    /// </summary>
	    private string osName, osServicePack, osLang, osLocale, osLicense, osVersion, osInstallDate, osLastBoot;
	    /// <summary>
	    /// Manufacturer and SMBIOSBIOSVersion of Win32_BIOS, filled by Initialize and part of
	    /// systemHWID.
	    /// </summary>
	    private string biosManufacturer, biosVersion;
	    /// <summary>
	    /// Manufacturer of Win32_BaseBoard, filled by Initialize and the first part of systemHWID.
	    /// </summary>
	    private string mbManufacturer;
        /// <summary>
        /// Logical processor count from Environment.ProcessorCount as text; it is set in both the
        /// constructor and Initialize, so it has a value before Initialize runs.
        /// </summary>
        private string procCount;
        /// <summary>
        /// Built by Initialize as "board maker::BIOS maker::BIOS version::processor count", for
        /// example "X::Y::1.2::8".
        /// </summary>
        private string systemHWID;
        /// <summary>
        /// Built by Initialize from the seven OS values in the order name, service pack, language,
        /// locale, licence serial, version, install date, joined with "::".
        /// </summary>
        private string systemSWID;

        /// <summary>
        /// Property names GetEventInfo prints for each event, one line each in this order; a
        /// "&lt;date&gt;" prefix marks a WMI datetime to be reformatted. The field is public, so
        /// callers may replace the list before calling.
        /// </summary>
        public string[] EventTypes;
        /// <summary>
        /// Property names GetSoftwareInfo prints for each Win32_Product object, with the same
        /// "&lt;date&gt;" convention as EventTypes.
        /// </summary>
        public string[] SWTypes;
  
        /// <summary>
        /// Writes the exception's full ToString text to the Windows event log under the source
        /// "Application", registering that source first when it does not exist. Registering a
        /// source needs administrative rights, so on a limited account the SourceExists or
        /// CreateEventSource call can fail. Any failure in logging is reported through a modal
        /// message box instead, and control then returns to the caller, which carries on with its
        /// loop.
        /// </summary>
        private void ErrorHandler(Exception Exp)
        {
            try
            {
                // Create an instance of EventLog
                System.Diagnostics.EventLog evtLog = new System.Diagnostics.EventLog();
                // The same name is used as the source and, on creation, as the log name.
                string sSource = "Application";
                string sMessage = "Message: " + Exp.ToString();

                // Check if the event source exists. If not create it.
                if (!System.Diagnostics.EventLog.SourceExists(sSource))
                    System.Diagnostics.EventLog.CreateEventSource(sSource, sSource);

                // Set the source name for writing log entries.
                evtLog.Source = sSource;

                // Set the source name for writing log entries.
                evtLog.Source = sSource;

                // Write the entry to the event log.
                evtLog.WriteEntry(sMessage);

                // Close the Event Log
                evtLog.Close();

                // Clean up the log object.
                evtLog.Dispose();
            }
            catch (Exception SecExp)
            {
                // This runs when logging itself fails; it shows the logging error, not the
                // original exception.
                MessageBox.Show("Message: An error occurred while trying to write an application event:\r\n" + SecExp.ToString());
            }
        }

        /// <summary>
        /// Worked trace: characters 8-13 "093000" become the time "09:30:00", and characters 4-5,
        /// 6-7 and 0-3 become month/day/year in that order.
        /// </summary>
        private DateTime WMIDateStringToDate(string strDateTime)
        {
            // Characters 0-3, 4-5, 6-7, 8-9, 10-11 and 12-13 of a WMI CIM_DATETIME value
            // (yyyymmddHHMMSS.ffffff followed by a UTC offset) are rearranged into month/day/year
            // hour:minute:second. The fractional seconds and the UTC offset are dropped.
            // Convert.ToDateTime parses that text with the invariant culture. A value shorter than
            // 14 characters throws ArgumentOutOfRangeException, and a null value throws
            // NullReferenceException.
            return System.Convert.ToDateTime(strDateTime.Substring(4, 2) + "/" + strDateTime.Substring(6, 2) + "/" + strDateTime.Substring(0, 4) + " " + strDateTime.Substring(8, 2) + ":" + strDateTime.Substring(10, 2) + ":" + strDateTime.Substring(12, 2), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a WMI datetime through WMIDateStringToDate and renders it with the format chosen
        /// by index i from the table below. i must be in 0..18, or the array access throws
        /// IndexOutOfRangeException. Every caller in this class passes 5, "G", which under the
        /// invariant culture gives MM/dd/yyyy HH:mm:ss, for example "09:30:00" at the end.
        /// </summary>
        private string DateTimetoString(string strDateTime, int i)
        {
            DateTime dateTime = WMIDateStringToDate(strDateTime);
            // Indexes 0-13 are standard .NET date format specifiers, and 14-18 are custom
            // patterns; for example, index 18 gives day-month-two-digit-year separated by dashes.
            string[] format = new string[] { "d", "D", "f", "F", "g", "G", "m", "r", "s", "t", "T", "u", "U", "y", "dddd, MMMM dd yyyy", "ddd, MMM d \"\'\"yy", "dddd, MMMM dd", "M/yy", "dd-MM-yy" };
            string retVal = "";

            // The invariant culture keeps the output the same on every machine, whatever its
            // regional settings.
            retVal = dateTime.ToString(format[i], System.Globalization.DateTimeFormatInfo.InvariantInfo);
            return retVal;
        }

        /// <summary>
        /// Lists installed programs from the HKLM uninstall key as one line per subkey, in the form
        /// "DisplayName : DisplayVersion : InstallDate : InstallLocation". Subkeys without a
        /// DisplayName are skipped, and empty or missing parts read "Not provided". If the key
        /// cannot be opened, rnk is null and GetSubKeyNames throws outside any try. The result
        /// starts as null and stays null when no subkey has a DisplayName.
        /// </summary>
        private string GetReginstalledSoftware()
        {
            string retVal = null;
            string UninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (Microsoft.Win32.RegistryKey rnk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(UninstallRegistryKey))
            {
                // Only the first level of subkeys is read; each is opened and disposed in turn.
                foreach (String SubKeyName in rnk.GetSubKeyNames())
                {
                    using (Microsoft.Win32.RegistryKey rk = rnk.OpenSubKey(SubKeyName))
                    {
                        try
                        {
                            if (rk.GetValue("DisplayName") != null)
                            {
                                retVal += rk.GetValue("DisplayName") + " : ";
                                // Convert.ToString turns a missing value (null) into an empty
                                // string, so both missing and empty values take the "Not provided"
                                // branch.
                                if (Convert.ToString(rk.GetValue("DisplayVersion")) != "")
                                    retVal += rk.GetValue("DisplayVersion") + " : ";
                                else
                                    retVal += "Not provided : ";
                                if (Convert.ToString(rk.GetValue("InstallDate")) != "")
                                    retVal += rk.GetValue("InstallDate") + " : ";
                                else
                                    retVal += "Not provided : ";
                                if (Convert.ToString(rk.GetValue("InstallLocation")) != "")
                                    retVal += rk.GetValue("InstallLocation") + "\r\n";
                                else
                                    retVal += "Not provided\r\n";
                            }
                        }
                        catch (Exception Exp)
                        {
                            // A failing subkey is logged and the loop moves on; text already
                            // appended for it stays in the result.
                            ErrorHandler(Exp);
                        }
                    }
                }
            }
            // Lines end in CRLF, so the result is ready for a multi-line text box.
            return retVal;
        }

        /// <summary>
        /// These accessors only read and write the cached fields. A setter does not rebuild
        /// SystemHWID or SystemSWID, and a later Initialize overwrites every value set here.
        /// </summary>
        public string OSName
        {
          get
          {
              return osName;
          }
          set
          {
              osName = value;
          }
        }

        public string OSServicePack
        {
          get
          {
              return osServicePack;
          }
          set
          {
              osServicePack = value;
          }
        }

        public string OSLang
        {
          get
          {
              return osLang;
          }
          set
          {
              osLang = value;
          }
        }

        public string OSLocale
        {
          get
          {
              return osLocale;
          }
          set
          {
              osLocale = value;
          }
        }

        public string OSLicense
        {
          get
          {
              return osLicense;
          }
          set
          {
              osLicense = value;
          }
        }

        public string OSVersion
        {
          get
          {
              return osVersion;
          }
          set
          {
              osVersion = value;
          }
        }

        public string OSInstallDate
        {
          get
          {
              return osInstallDate;
          }
          set
          {
              osInstallDate = value;
          }
        }

        public string OSLastBoot
        {
          get
          {
              return osLastBoot;
          }
          set
          {
              osLastBoot = value;
          }
        }

        public string BIOSManufacturer
        {
          get
          {
              return biosManufacturer;
          }
          set
          {
              biosManufacturer = value;
          }
        }

        public string BIOSVersion
        {
          get
          {
              return biosVersion;
          }
          set
          {
              biosVersion = value;
          }
        }


        public string MBManufacturer
        {
          get
          {
              return mbManufacturer;
          }
          set
          {
              mbManufacturer = value;
          }
        }

        public string ProcCount
        {
            get
            {
                return procCount;
            }
            set
            {
                procCount = value;  
            }
        }

        /// <summary>
        /// Setting this property replaces the composed identifier without changing the fields it
        /// was built from.
        /// </summary>
        public string SystemHWID
        {
            get
            {
                return systemHWID;
            }
            set
            {
                systemHWID = value;
            }
        }

        public string SystemSWID
        {
            get
            {
                return systemSWID;
            }
            set
            {
                systemSWID = value;
            }
        }
        
        /// <summary>
        /// Runs eleven separate WMI queries (eight OS, two BIOS, one baseboard), one per value, and
        /// then composes the two identifiers. The composition must come last because it reads the
        /// fields set above it. A baseboard failure raises a message box, and a failed OS lookup
        /// stores "Not provided".
        /// </summary>
        public void Initialize()
        {
            osName = GetOSInfo("Caption");
            osServicePack = GetOSInfo("ServicePackMajorVersion");
            osLang = GetOSInfo("OSLanguage");
            osLocale = GetOSInfo("Locale");
            osLicense = GetOSInfo("SerialNumber");
            osVersion = GetOSInfo("Version");
            // Unlike the last boot time, the install date is stored as raw WMI datetime text, so
            // it also appears that way in systemSWID.
            osInstallDate = GetOSInfo("InstallDate");
            // The last boot time is reformatted with format 5 ("G"). The outer {0:g} leaves the
            // text as it is, because string is not IFormattable. If the lookup fails, the trimmed
            // "Not provided" is only 12 characters long, so the Substring in WMIDateStringToDate
            // throws and Initialize stops here.
            osLastBoot = string.Format("{0:g}", DateTimetoString(GetOSInfo("LastBootUpTime"), 5));
            biosManufacturer = GetBIOSInfo("Manufacturer");
            biosVersion = GetBIOSInfo("SMBIOSBIOSVersion");
            mbManufacturer = GetBaseBoardInfo("Manufacturer");
            // Refreshed here as well as in the constructor so that systemHWID uses the current
            // count.
            procCount = Environment.ProcessorCount.ToString();
            // Example: board maker "X", BIOS maker "Y", version "1.2" and 8 processors give
            // "X::Y::1.2::8".
            systemHWID = string.Format("{0}::{1}::{2}::{3}", mbManufacturer, biosManufacturer, biosVersion, procCount);
            systemSWID = string.Format("{0}::{1}::{2}::{3}::{4}::{5}::{6}", osName, osServicePack, osLang, osLocale, osLicense, osVersion, osInstallDate); 
        }

        /// <summary>
        /// For each Win32_Product object, writes one line per SWTypes entry and then a blank line,
        /// so every product block has SWTypes.Length lines. A null property value makes ToString
        /// throw, and a name the class lacks makes GetPropertyValue throw a ManagementException.
        /// Either way the entry is logged and replaced by "Not provided", so the line count per
        /// block stays fixed.
        /// </summary>
        public string GetSoftwareInfo()
        {
            string tempData = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Product");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                foreach (string s in SWTypes)
                {
                    try
                    {
                        // Entries prefixed "<date>" name a WMI datetime property. The prefix is
                        // stripped for both lookups, and the value is rendered with format 5.
                        if (s.Contains("<date>"))
                        {
                            // Example: the entry "<date>InstallDate" reads the InstallDate
                            // property and passes its text through DateTimetoString with format 5;
                            // an empty value prints "Not provided".
                            if (queryObj.GetPropertyValue(s.Replace("<date>", "")).ToString() != "")
                                tempData += DateTimetoString(queryObj.GetPropertyValue(s.Replace("<date>","")).ToString(), 5) + "\r\n";
                            else
                                tempData += "Not provided\r\n";
                        }
                        else
                        {
                            if (queryObj.GetPropertyValue(s).ToString() != "")
                                tempData += queryObj.GetPropertyValue(s).ToString() + "\r\n";
                            else
                                tempData += "Not provided\r\n";
                        }
                    }
                    catch (Exception Exp)
                    {
                        ErrorHandler(Exp);
                        // The placeholder keeps this product's lines aligned with SWTypes even
                        // after a failure.
                        tempData += "Not provided\r\n";
                    }
                }
                // The extra CRLF separates one product's block from the next.
                tempData += "\r\n";
            }
            return tempData;
        }

        /// <summary>
        /// Reports every non-Information entry from the Win32_NTLogEvent classic event logs written
        /// in the last 30 days. Each event gets one line per EventTypes entry followed by a blank
        /// line, laid out the same way as GetSoftwareInfo.
        /// </summary>
        public string GetEventInfo()
        {
            string tempData = "";

            // TimeSpan(30, 0, 0, 0) is 30 days, so the cut-off is local time now minus exactly 30
            // days.
            DateTime epoch = DateTime.Now - new TimeSpan(30, 00, 00, 00);

            // The cut-off is written into the WQL text as a WMI datetime (DMTF), whatever the
            // current culture. Every event type except Information is returned.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_NTLogEvent Where TimeWritten >= '" + ManagementDateTimeConverter.ToDmtfDateTime(epoch) + "' and Type <> 'Information'");
            // One block per matching event; with many events the report text can grow large.
            foreach (ManagementObject queryObj in searcher.Get())
            {
                foreach (string s in EventTypes)
                {
                    try
                    {
                        if (s.Contains("<date>"))
                        {
                            if (queryObj.GetPropertyValue(s.Replace("<date>", "")).ToString() != "")
                                tempData += DateTimetoString(queryObj.GetPropertyValue(s.Replace("<date>", "")).ToString(), 5) + "\r\n";
                            else
                                tempData += "Not provided\r\n";
                        }
                        else
                        {
                            if (queryObj.GetPropertyValue(s).ToString() != "")
                                tempData += queryObj.GetPropertyValue(s).ToString() + "\r\n";
                            else
                                tempData += "Not provided\r\n";
                        }
                    }
                    catch (Exception)
                    {
                        // Unlike the other methods, failures here are not passed to ErrorHandler,
                        // so a null property value only shows as "Not provided".
                        tempData += "Not provided\r\n";
                    }
                }
                tempData += "\r\n";
            }
            return tempData;
        }

        /// <summary>
        /// Writes eight lines per process, then a blank line: name, CPU seconds, process ID,
        /// working set, page file usage, process ID again, page faults and executable path. All
        /// eight share one try. If a later property is null (ExecutablePath, for example), the
        /// lines already written stay, and "Not provided" plus a blank line takes the place of the
        /// rest.
        /// </summary>
        public string GetProcessInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Process");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += queryObj.GetPropertyValue("Name").ToString() + "\r\n";
                    // Kernel and user times are counts of 100-nanosecond units, so dividing their
                    // sum by 10,000,000 gives seconds; for example, 25,000,000 + 5,000,000 gives
                    // 3. The float conversion can round very large counts.
                    retVal += ((Convert.ToSingle(queryObj.GetPropertyValue("KernelModeTime")) + Convert.ToSingle(queryObj.GetPropertyValue("UserModeTime"))) / 10000000).ToString() + "\r\n";
                    retVal += queryObj.GetPropertyValue("ProcessID").ToString() + "\r\n";
                    retVal += queryObj.GetPropertyValue("WorkingSetSize").ToString() + "\r\n";
                    retVal += queryObj.GetPropertyValue("PageFileUsage").ToString() + "\r\n";
                    retVal += queryObj.GetPropertyValue("ProcessID").ToString() + "\r\n";
                    retVal += queryObj.GetPropertyValue("PageFaults").ToString() + "\r\n";
                    retVal += queryObj.GetPropertyValue("ExecutablePath").ToString() + "\r\n\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n\r\n";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes five lines per Plug and Play device: ID, description, manufacturer, service, and
        /// a status line followed by a blank line. Each value has its own try, so one null property
        /// costs only that line and keeps the block's line count fixed.
        /// </summary>
        public string GetDeviceInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPEntity");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += queryObj.GetPropertyValue("DeviceID").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("Description").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("Manufacturer").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("Service").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    // ConfigManagerErrorCode 0 prints "OK"; any other code, whatever its meaning,
                    // prints "Non-Functional".
                    if (queryObj.GetPropertyValue("ConfigManagerErrorCode").ToString() == "0")
                        retVal += "OK\r\n\r\n";
                    else
                        retVal += "Non-Functional\r\n\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n\r\n";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes eight lines per signed driver: device ID, description, location, INF name,
        /// manufacturer, version, date and class GUID. Each value is read in its own try, so a null
        /// property affects only its own line.
        /// </summary>
        public string GetDriverInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPSignedDriver");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += queryObj.GetPropertyValue("DeviceID").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided:";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("Description").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("Location").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("InfName").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("Manufacturer").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("DriverVersion").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    // DriverDate is printed as raw WMI datetime text, not passed through
                    // DateTimetoString.
                    retVal += queryObj.GetPropertyValue("DriverDate").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

                try
                {
                    retVal += queryObj.GetPropertyValue("ClassGuid").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n\r\n";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes three labelled lines per Win32_BIOS object: manufacturer, trimmed serial number
        /// and SMBIOS version. They share one try, so on failure the lines already written stay and
        /// one "Not provided" line follows.
        /// </summary>
        public string GetBIOSInfo()
        {
            string retVal = "";

            string serial = "";
            string biosVendor = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    serial = queryObj.GetPropertyValue("SerialNumber").ToString().Trim();
                    biosVendor = queryObj.GetPropertyValue("Manufacturer").ToString();
                    retVal += "Product: " + biosVendor + "\r\n";
                    retVal += "Serial Number: " + serial + "\r\n";
                    retVal += "BIOS: " + queryObj.GetPropertyValue("SMBIOSBIOSVersion").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns one property of Win32_BIOS as trimmed text. When several objects match, the last
        /// one wins because each pass overwrites tempOut, and no match returns "".
        /// </summary>
        public string GetBIOSInfo(string Category)
        {
            string tempOut = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    tempOut = queryObj.GetPropertyValue(Category).ToString();
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    // This appends rather than assigns, so a failure after no earlier value yields
                    // "Not provided" once the trailing Trim removes the CRLF.
                    tempOut += "Not provided\r\n";
                }
            }
            return tempOut.Trim();
        }

        /// <summary>
        /// Reads MS_SystemInformation from root\wmi. Any exception is logged, and the method
        /// returns the partial text to its caller.
        /// </summary>
        public string GetProductInfo()
        {
            string retVal = "";

            try
            {

                // MS_SystemInformation lives in root\wmi, not root\CIMV2. A query failure here, as
                // with any property failure below, drops to the single catch.
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\wmi", "SELECT * FROM MS_SystemInformation");

                foreach (ManagementObject queryObj in searcher.Get())
                {
                    // Each instance adds ten labelled lines. A null value makes ToString throw and
                    // ends the whole listing at that point, including any later instances.
                    retVal += "SystemProductName: " + queryObj.GetPropertyValue("SystemProductName").ToString() + "\r\n";
                    retVal += "SystemVersion: " + queryObj.GetPropertyValue("SystemVersion").ToString() + "\r\n";
                    retVal += "SystemManufacturer: " + queryObj.GetPropertyValue("SystemManufacturer").ToString() + "\r\n";
                    retVal += "SystemFamily: " + queryObj.GetPropertyValue("SystemFamily").ToString() + "\r\n";
                    retVal += "BaseBoardProduct: " + queryObj.GetPropertyValue("BaseBoardProduct").ToString() + "\r\n";
                    retVal += "BaseBoardVersion: " + queryObj.GetPropertyValue("BaseBoardVersion").ToString() + "\r\n";
                    retVal += "BaseBoardManufacturer: " + queryObj.GetPropertyValue("BaseBoardManufacturer").ToString() + "\r\n";
                    retVal += "BIOSVersion: " + queryObj.GetPropertyValue("BIOSVersion").ToString() + "\r\n";
                    retVal += "BIOSReleaseDate: " + queryObj.GetPropertyValue("BIOSReleaseDate").ToString() + "\r\n";
                    retVal += "BIOSVendor: " + queryObj.GetPropertyValue("BIOSVendor").ToString() + "\r\n";
                }
            }
            catch (Exception Exp)
            {
                ErrorHandler(Exp);
                retVal += "Not provided\r\n";
            }
            return retVal;
        }

        /// <summary>
        /// Combines two queries. The first adds one "Processors:" line from
        /// Win32_ComputerSystem.NumberOfProcessors, a physical count that can differ from the
        /// logical ProcCount. The second adds one "Max Clock Speed:" line (in MHz) for each
        /// Win32_Processor object.
        /// </summary>
        public string GetProcessorInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_ComputerSystem");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += "Processors: " + queryObj.GetPropertyValue("NumberOfProcessors").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }

            }

            // The variable is reused for the second query; the first searcher is not disposed
            // before this.
            searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += "Max Clock Speed: " + queryObj.GetPropertyValue("MaxClockSpeed").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes one "BankLabel: Capacity" line per installed memory module, with capacity as a
        /// raw byte count.
        /// </summary>
        public string GetMemoryInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemory");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += queryObj.GetPropertyValue("BankLabel").ToString() + ": ";
                    // Capacity is printed as WMI returns it, in bytes and without unit conversion.
                    retVal += queryObj.GetPropertyValue("Capacity").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not provided\r\n";
                }
            }

            searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PhysicalMemoryArray");

            foreach (ManagementObject queryObj in searcher.Get())
            {
            }

            return retVal;
        }

        /// <summary>
        /// Writes four lines per logical disk: a drive type description, the name, the size and the
        /// free space. Size and free space are raw byte counts. For a drive with no media, those
        /// values can be null, so the lines already written stay and "Not available" follows.
        /// </summary>
        public string GetDiskInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_LogicalDisk");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal += "Drive Type: ";
                    // The numeric DriveType is compared as text; for example, 3 becomes "Local
                    // disk drive". Code 1 and unlisted codes print nearly the same message.
                    switch (queryObj.GetPropertyValue("DriveType").ToString())
                    {
                        case "1":
                            retVal += "Drive type could not be determined\r\n";
                            break;
                        case "2":
                            retVal += "Removable drive\r\n";
                            break;
                        case "3":
                            retVal += "Local disk drive\r\n";
                            break;
                        case "4":
                            retVal += "Network drive\r\n";
                            break;
                        case "5":
                            retVal += "CDROM drive\r\n";
                            break;
                        case "6":
                            retVal += "Ram drive\r\n";
                            break;
                        default:
                            retVal += "Drive type could not be determined.\r\n";
                            break;
                    }
                    // Name is the drive letter with its colon, for example "C:".
                    retVal += "Drive letter: " + queryObj.GetPropertyValue("Name").ToString() + "\r\n";
                    retVal += "Size: ";
                    retVal += queryObj.GetPropertyValue("Size").ToString() + "\r\n";
                    retVal += "Free space: ";
                    retVal += queryObj.GetPropertyValue("FreeSpace").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    retVal += "Not available\r\n";
                }
            }


            return retVal;
        }

        public string GetBatteryInfo()
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\wmi", "SELECT * FROM BatteryCycleCount");

            foreach (ManagementObject queryObj in searcher.Get())
            {
            }
            return retVal;
        }

        /// <summary>
        /// Writes eight labelled OS lines per Win32_OperatingSystem object, converting the install
        /// and last boot dates with format 5. All lines share one try, so a failing date conversion
        /// keeps the lines before it and adds one "Not provided".
        /// </summary>
        public string GetOSInfo()
        {
            string tempout = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    tempout += "Operating System: " + queryObj.GetPropertyValue("Caption").ToString() + "\r\n";
                    tempout += "Service Pack: " + queryObj.GetPropertyValue("ServicePackMajorVersion").ToString() + "\r\n";
                    tempout += "Language: " + queryObj.GetPropertyValue("OSLanguage").ToString() + "\r\n";
                    tempout += "Locale: " + queryObj.GetPropertyValue("Locale").ToString() + "\r\n";
                    tempout += "OS License: " + queryObj.GetPropertyValue("SerialNumber").ToString() + "\r\n";
                    tempout += "OS Version: " + queryObj.GetPropertyValue("Version").ToString() + "\r\n";
                    tempout += "OS Install Date: " + DateTimetoString(queryObj.GetPropertyValue("InstallDate").ToString(), 5) + "\r\n";
                    tempout += "OS Last boot: " + DateTimetoString(queryObj.GetPropertyValue("LastBootUpTime").ToString(), 5) + "\r\n";
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    tempout += "Not provided\r\n";
                }
            }
            return tempout;
        }

        /// <summary>
        /// Returns one Win32_OperatingSystem property as trimmed text, taken from the last object
        /// returned. Numeric properties come back as decimal text, and a missing or null property
        /// is logged and yields "Not provided" once Trim drops the CRLF.
        /// </summary>
        public string GetOSInfo(string Category)
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_OperatingSystem");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal = queryObj.GetPropertyValue(Category).ToString();
                }
                catch (Exception Exp)
                {
                    ErrorHandler(Exp);
                    // This assigns rather than appends, so the result after a failure is exactly
                    // "Not provided", whatever was read before.
                    retVal = "Not provided\r\n";
                }
            }
            return retVal.Trim();
        }

        /// <summary>
        /// Writes one "Manufacturer:" line per baseboard. Failures are not logged: they show a
        /// modal message box with the exception message, which blocks the calling thread until
        /// dismissed, and nothing is appended.
        /// </summary>
        public string GetBaseBoardInfo()
        {
            string tempout = "";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    tempout += "Manufacturer: " + queryObj.GetPropertyValue("Manufacturer").ToString() + "\r\n";
                }
                catch (Exception Exp)
                {
                    MessageBox.Show(Exp.Message);
                }
            }
            return tempout;
        }

        /// <summary>
        /// Returns one Win32_BaseBoard property as trimmed text from the last object. On failure it
        /// shows a message box and returns whatever an earlier object gave, or "".
        /// </summary>
        public string GetBaseBoardInfo(string Category)
        {
            string retVal = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");

            foreach (ManagementObject queryObj in searcher.Get())
            {
                try
                {
                    retVal = queryObj.GetPropertyValue(Category).ToString();
                }
                catch (Exception Exp)
                {
                    MessageBox.Show(Exp.Message);
                }
            }
            return retVal.Trim();
        }

        /// <summary>
        /// Sets every cached field to an empty string so the properties never return null before
        /// Initialize, and records the processor count. It also fills the default column lists; no
        /// WMI query runs here.
        /// </summary>
        public SystemSettings()
        {
            osName = "";
            osServicePack = "";
            osLang = "";
            osLocale = "";
            osLicense = "";
            osVersion = "";
            osInstallDate = "";
            osLastBoot = "";
            biosManufacturer = "";
            biosVersion = "";
            mbManufacturer = "";
            procCount = Environment.ProcessorCount.ToString();
            systemHWID = "";
            systemSWID = "";


            // Default columns for GetEventInfo; "<date>TimeWritten" is printed as a formatted date
            // and is the same property the WQL filter uses.
            EventTypes = new string[] { "Category", "ComputerName", "EventCode", "Message", "RecordNumber", "SourceName", "Type", "User", "<date>TimeWritten" };
            // Default columns for GetSoftwareInfo; "<date>InstallDate" is printed as a formatted
            // date, and a name the product lacks prints "Not provided".
            SWTypes = new string[] { "Name", "Vendor", "Version", "InstallLocation", "<date>InstallDate", "SourceName", "Type", "User" };

        }
    }
}
