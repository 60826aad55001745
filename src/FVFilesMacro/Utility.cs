/*
 * Ensures the log folder exists, finds the .cfg file beside the executing assembly and parses it
 * once, in the static constructor. Parsing fills the FTPHost and FTPProfile registries and
 * SendFile's static settings. The file is order-dependent: host properties apply to the most
 * recent ftphost line and profile properties to the most recent ftpprofile line. Any exception
 * while reading is logged and ends the parse at that line, and the objects built before it stay
 * registered. WriteToLog appends time-stamped lines to a single log file, which every class here
 * uses for errors and results.
 */
using System;
using System.Linq;
using System.IO;
using Flynet.SCWebControls;
using System.Reflection;

namespace FVMacros
{
    public class Utilities
    {
        private const string loggingFolder = @"c:\programdata\alnevo\FVTerm\Logs"; // All log messages of this macro are written to the FVFilesMacro.log file in this folder

        public static string configFile;

        static Utilities()  // Called by C# framework the first time any FVFilesUtils.cs code (including, e.g., SendFile) is executed, i.e., whenever the mechanism of the server macro is executed
        {
            // Ensure that the logging folder exists
            if (!System.IO.Directory.Exists(loggingFolder))
                System.IO.Directory.CreateDirectory(loggingFolder);
            // Get the form parameter values from the configuration (.cfg) file
            configFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IVFTPMacro.cfg");
            ReadConfigFile();
        }
        /// <summary>
        /// Guards against a property line appearing before its parent object. The exception reaches
        /// ReadConfigFile's catch, so every line after it is ignored.
        /// </summary>
        private static void CheckParm(object dependent, string parentName, string parmName)    // Ensure that required parms were entered in the proper order in the configuration file
        {
            if (dependent == null)
            {
                string message = "In the Configuration file you have defined a " + parmName + " property " +
                                "without having defined a " + parentName + " Object--please correct the " +
                                 @"FVFilesMacro.cfg file";
                Utilities.WriteToLog(message);
                throw new Exception(message);
            }
        }

        private static void ReadConfigFile()  // Called by the static constructor, and is responsible for interpreting the lines in the .cfg file
        {
            try
            {
                if (File.Exists(configFile))
                {
                    // Each entry is a string array. Element 0 is the name, and the value is the
                    // second element only when there are exactly two elements; otherwise it is
                    // null.
                    var lines = DebugLogs.ReadConfigFile(configFile, null);
                    FTPHost currentHost = null;
                    FTPProfile currentProfile = null;
                    // Shared across all hosts. TryParse writes 0 here on failure, just before the
                    // throw.
                    int hostPort = 21;
                    foreach (string[] sArray in lines)
                    {
                        // Only the name is lower-cased, so names are case-insensitive and match
                        // the lower-case case labels. Values keep their case unless a case
                        // lower-cases them.
                        string parm = sArray[0].ToLower();
                        string value = (sArray.Length == 2 ? sArray[1] : null);
                        // Lines whose name starts with '#' are comments. An empty name would make
                        // parm[0] throw and end the parse.
                        if (parm[0] == '#') continue;
                        switch (parm)
                        {
                            case "ivprofiles":
                                SendFile.ParseProfiles(value);
                                break;
                            case "iamattribute":
                                SendFile.IAMAttribute = value;
                                break;
                            case "ftphost":
                                // A host line sends all following host properties to this new
                                // host. Its ID must be unique, or the constructor throws and
                                // reading stops.
                                currentHost = new FTPHost(value);
                                break;
                            case "uri":
                                CheckParm(currentHost, "FTPHost", "URI");
                                currentHost.URI = value;
                                break;
                            case "userid":
                                CheckParm(currentHost, "FTPHost", "userID");
                                currentHost.userID = value;
                                break;
                            case "pw":
                                CheckParm(currentHost, "FTPHost", "PW");
                                currentHost.pw = value;
                                break;
                            case "autoconnect":
                                CheckParm(currentHost, "FTPHost", "autoConnect");
                                // This compares the raw value, so "True" or "YES" give false.
                                // strictfilename and useridasfolder lower-case the value first.
                                currentHost.autoConnect = (value == "true" || value == "yes");
                                break;
                            case "validateanycertificate":
                                CheckParm(currentHost, "FTPHost", "ValidateAnyCertificate");
                                currentHost.validateAnyCertificate = (value == "true" || value == "yes");
                                break;
                            case "clientcertificate":
                                CheckParm(currentHost, "FTPHost", "clientcertificate");
                                currentHost.clientCertificate = value;
                                break;
                            case "port":
                                CheckParm(currentHost, "FTPHost", "port");
                                if (!int.TryParse(value, out hostPort))
                                {
                                    string message = "When setting the port for FTPHost " + currentHost.hostID +
                                                    ", the value " + value +
                                                    " is an invalid integer--please set port to a valid integer like 21 or 22";
                                    Utilities.WriteToLog(message);
                                    throw new Exception(message);
                                }
                                currentHost.port = hostPort;
                                break;
                            case "ftpprofile":
                                // A profile created here takes the first registered host as its
                                // default target, so its targethost line only matters when several
                                // hosts are defined.
                                currentProfile = new FTPProfile(value);
                                break;
                            case "targethost":
                                CheckParm(currentProfile, "FTPProfile", "targetHost");
                                currentProfile.SetTargetHost(value);
                                break;
                            case "targetfolder":
                                CheckParm(currentProfile, "FTPProfile", "targetFolder");
                                currentProfile.targetFolder = value;
                                break;
                            case "accessflag":
                                CheckParm(currentProfile, "FTPProfile", "accessFlag");
                                currentProfile.accessFlag = value;
                                break;
                            case "filetemplate":
                                CheckParm(currentProfile, "FTPProfile", "fileTemplate");
                                currentProfile.fileTemplate = value;
                                break;
                            case "strictfilename":
                                CheckParm(currentProfile, "FTPProfile", "strictFileName");
                                currentProfile.strictFileName = (value.ToLower() == "yes" || value.ToLower() == "true");
                                break;
                            case "prependuserid":
                                CheckParm(currentProfile, "FTPProfile", "prePendUserID");
                                // Any value other than true, yes or idonly, such as "no", turns
                                // prefixing off. A missing value makes ToLower throw.
                                switch (value.ToLower())
                                {
                                    case "true":
                                    case "yes":
                                        currentProfile.prePendID = FTPProfile.IDPrependEnum.yes;
                                        break;
                                    case "idonly":
                                        currentProfile.prePendID = FTPProfile.IDPrependEnum.idOnly;
                                        break;
                                    default:
                                        currentProfile.prePendID = FTPProfile.IDPrependEnum.no;
                                        break;
                                }
                                break;
                            case "useridasfolder":
                                CheckParm(currentProfile, "FTPProfile", "userIDAsFolder");
                                currentProfile.userIDAsFolder = (value.ToLower() == "yes" || value.ToLower() == "true");
                                break;
                            case "filedescription":
                                CheckParm(currentProfile, "FTPProfile", "fileDescription");
                                currentProfile.fileDescription = value;
                                break;
                            case "profiletitle":
                                CheckParm(currentProfile, "FTPProfile", "profileTitle");
                                currentProfile.profileTitle = value;
                                break;
                            case "profiledescription":
                                CheckParm(currentProfile, "FTPProfile", "profileDescription");
                                currentProfile.profileDescription = value;
                                break;
                            // Unknown names are skipped silently.
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the static constructor still completes with
                // whatever was registered before the failure.
                WriteToLog("During reading the configuration file, exception: " + ex.ToString());
            }
        }

        /// <summary>
        /// Returns false instead of throwing on any I/O failure, so the callers that log just
        /// before throwing their own exception are not interrupted. Each line holds the abbreviated
        /// month name, the day, 24-hour time with milliseconds, a space, the separator and the
        /// text.
        /// </summary>
        public static bool WriteToLog(string text, char separator = '\t', string extension = ".log")
        // Writes a date-time stamped message to the FVFilesMacro log file in folder loggingFolder
        //    The messages are separated from the date-time stamp by the specified separator character
        {
            string logName = "FVFilesMacro";
            try
            {
                lock (loggingFolder)   // A C# synchronization statement that ensures that for each log file at most one thread at a time can write (even to different log files)
                {
                    // Opens in append mode, which creates the file on first use and keeps earlier
                    // entries.
                    using (StreamWriter sw = new StreamWriter(Path.Combine(loggingFolder, logName + extension), true))
                    {
                        sw.WriteLine(String.Format("{0:MMMdd-HH:mm:ss.fff} {1}{2}", DateTime.Now, separator, text));
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
