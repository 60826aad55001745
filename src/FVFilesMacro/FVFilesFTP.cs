/*
 * Defines FTP upload targets read from configuration and sends files to them through FluentFTP.
 * Each FTPHost registers itself in a static dictionary keyed by host ID, and each FTPProfile does
 * the same in its own dictionary keyed by profile ID; a profile points at one host. A host builds
 * its credential and its auto-detected FluentFTP connection profile lazily, on first read.
 * FTPSession configures an FtpClient from the profile's host, and it stores any failure during
 * construction instead of throwing it. UploadFile reports that stored failure, or else connects,
 * uploads with overwrite and disconnects on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using FluentFTP;
using Flynet.SCWebControls;
using FluentFTP.Model.Functions;

namespace FVMacros
{
    public class FTPHost
    {
        private string m_hostID;
        /// <summary>
        /// Stays null until fluentProfile is first read, then caches the auto-detected settings for
        /// every later session to this host.
        /// </summary>
        private FtpProfile m_fluentProfile;
        private NetworkCredential m_credential;
        public string URI { get; set; }
        public int port { get; set; }
        public string hostID { get { return m_hostID; } }
        internal string userID { get; set; }
        internal string pw { get; set; }
        internal bool autoConnect { get; set; }
        internal bool validateAnyCertificate { get; set; }
        internal string clientCertificate { get; set; }

        internal FtpProfile fluentProfile
        {
            get
            {
                // The first read runs a live auto-detect against the server, so URI, port, userID
                // and pw must already be set. Later changes to those values do not affect the
                // cached result.
                if (m_fluentProfile == null)
                {
                    m_fluentProfile = FTPSession.GetHostPreference(URI, port, credential);
                    Utilities.WriteToLog("Profile Code=" + m_fluentProfile.ToCode());
                }
                return m_fluentProfile;
            }
        }

        public NetworkCredential credential
        {
            get
            {
                // The credential is built once from userID and pw. If either is null it logs and
                // throws, and FTPSession's constructor catches that. Later edits to userID or pw
                // are not picked up.
                if (m_credential == null)
                {
                    if ((userID == null) || (pw == null))
                    {
                        string message = "Error accessing FTPHost credential for Host " + this.hostID +
                                    "--the " + this.hostID + ".userID or " + this.hostID +
                                    ".pw is missing / not set in configuration file";
                        Utilities.WriteToLog(message);
                        throw new Exception(message);
                    }
                    m_credential = new NetworkCredential(userID, pw);
                }
                return m_credential;
            }
        }

        /// <summary>
        /// The defaults set here hold until the configuration reader overwrites them with later
        /// lines for this host. A duplicate ID is logged and throws before registration, so the
        /// first host with that ID stays in ftpHosts.
        /// </summary>
        public FTPHost(string hostID)
        {
            m_hostID = hostID;
            port = 21;
            clientCertificate = null;
            validateAnyCertificate = false;
            autoConnect = true;
            if (ftpHosts.ContainsKey(hostID))
            {
                string message = "FTPHost " + hostID +
                            " has already been defined--please make sure that each FTPHost has a unique ID";
                Utilities.WriteToLog(message);
                throw new Exception(message);
            }
            ftpHosts.Add(hostID, this);
        }

        /// <summary>
        /// Shared registry read by FTPProfile's constructor, which uses it for the default target,
        /// and by SetTargetHost.
        /// </summary>
        public static Dictionary<string, FTPHost> ftpHosts = new Dictionary<string, FTPHost>();
    }

    public class FTPProfile
    {
        public enum IDPrependEnum { yes, idOnly, no }
        private FTPHost m_targetHost = null;
        private string m_profileID;
        public static string flagAttributeName { get; set; }

        /// <summary>
        /// Matches on substrings: a profile qualifies when the caller passes "*", the profile's
        /// flag is "*", or the caller's flags contain the profile's flag. For example, flags "AB"
        /// picks profiles flagged "A", "B" or "AB" but not "C". flags must be non-null unless it
        /// equals "*". The resulting list order gives the indexes that SendFile.run offers in its
        /// selection dialog.
        /// </summary>
        public static List<FTPProfile> GetFTPProfiles(string flags)
        {
            // See if this user has any FTP profiles they're authorized to use
            List<FTPProfile> profiles = new List<FTPProfile>();
            foreach (FTPProfile profile in FTPprofiles.Values)
            {
                if (flags == "*" || (profile.accessFlag == "*") || flags.Contains(profile.accessFlag))
                    profiles.Add(profile);
            }
            return profiles;
        }
        #region properties
        public string accessFlag { get; set; }
        public string fileTemplate { get; set; }
        public bool strictFileName { get; set; }
        public string fileDescription { get; set; }
        public string profileTitle { get; set; }
        public string profileDescription { get; set; }
        public FTPHost targetHost { get { return m_targetHost; } }
        public string targetFolder { get; set; }
        public IDPrependEnum prePendID { get; set; }
        public bool userIDAsFolder { get; set; }
        /// <summary>
        /// With "/" the user prefix becomes a subfolder, and with "_" it joins the file name. For
        /// example, prefix "ab" and file "r.csv" give "ab/r.csv" or "ab_r.csv".
        /// </summary>
        public string userIDSeparator
        {
            get
            {
                return userIDAsFolder ? @"/" : @"_";
            }
        }
        public static Dictionary<string, FTPProfile> FTPprofiles = new Dictionary<string, FTPProfile>();
        private string profileID { get { return m_profileID; } }
        #endregion properties
        #region constructors
        public FTPProfile()
        {
        }
        /// <summary>
        /// Defaults to prepending the full user ID and to access flag "*", which makes the profile
        /// visible to every user. The target host defaults to the first host in the registry, so a
        /// profile defined before any FTPHost has a null target until SetTargetHost runs.
        /// </summary>
        public FTPProfile(string profileID)
        {
            m_profileID = profileID;
            prePendID = IDPrependEnum.yes;
            strictFileName = false;
            if (FTPprofiles.ContainsKey(profileID))
            {
                string message = "FTPProfile " + profileID +
                            " has already been defined--please make sure that each FTPProfile has a unique ID";
                Utilities.WriteToLog(message);
                throw new Exception(message);
            }
            if (FTPHost.ftpHosts.Count > 0)
                m_targetHost = FTPHost.ftpHosts.Values.First();
            accessFlag = "*";
            FTPprofiles.Add(profileID, this);
        }
        #endregion constructors
        /// <summary>
        /// When the ID is unknown, TryGetValue assigns null to m_targetHost before the throw, so
        /// the default host chosen in the constructor is also lost.
        /// </summary>
        public void SetTargetHost(string targetHostID)
        {
            if (!FTPHost.ftpHosts.TryGetValue(targetHostID, out m_targetHost))
            {
                string message = "Error setting FTPHost " + targetHostID +
                            " for Profile " + profileID +
                            "--FTPHost " + targetHostID + " has not been defined.";
                Utilities.WriteToLog(message);
                throw new Exception(message);
            }
        }

        public string GetUserIDPrefix(string userID)
        {
            string name = null;
            switch (prePendID)
            {
                case IDPrependEnum.no:
                    return "";
                case IDPrependEnum.yes:
                    name = userID;
                    break;
                case IDPrependEnum.idOnly:
                    name = userID;
                    int atPos = name.IndexOf('@');
                    if (atPos >= 0)
                        name = name.Substring(0, atPos);
                    break;
            }
            return (name.Replace(@"\", "_").Replace("/", "_").Replace(":", "_").Replace("@", "_").Replace(" ", "_").Replace(".", "_"));
        }
    }

    public class FTPSession
    {
        /// <summary>
        /// Shared by every host's auto-detection. FirstOnly makes AutoDetect stop at the first
        /// working configuration.
        /// </summary>
        private static FtpAutoDetectConfig s_autoConfig = null;
        private string constructionError = null;
        private FtpClient ftp;
        private FTPProfile profile;

        private static FtpAutoDetectConfig autoConfig
        {
            get
            {
                if (s_autoConfig == null)
                {
                    s_autoConfig = new FtpAutoDetectConfig();
                    s_autoConfig.FirstOnly = true;
                }
                return s_autoConfig;
            }
        }
        /// <summary>
        /// Opens a throwaway client only to probe the server, and returns the first detected
        /// profile. An empty result makes profiles[0] throw ArgumentOutOfRangeException.
        /// </summary>
        public static FtpProfile GetHostPreference(string hostURI, int port, NetworkCredential credential)
        {
            FtpClient client = new FtpClient(hostURI, credential, port);
            List<FtpProfile> profiles = client.AutoDetect(autoConfig);
            client.Dispose();
            return profiles[0];
        }


        /// <summary>
        /// Loading the detected profile comes first, so the ValidateAnyCertificate and
        /// client-certificate settings applied afterwards take precedence over it.
        /// clientCertificate is a value passed to X509Certificate2. Any exception, including a
        /// missing credential, is kept in constructionError for UploadFile to return.
        /// </summary>
        public FTPSession(FTPProfile profile)
        {
            try
            {
                this.profile = profile;
                ftp = new FtpClient(profile.targetHost.URI, profile.targetHost.credential,
                                                profile.targetHost.port);
                if (profile.targetHost.autoConnect) {
                    ftp.LoadProfile(profile.targetHost.fluentProfile);
                }
                ftp.Config.ValidateAnyCertificate = profile.targetHost.validateAnyCertificate;
                if (profile.targetHost.clientCertificate != null)
                    ftp.Config.ClientCertificates.Add(new System.Security.Cryptography.X509Certificates.X509Certificate2(profile.targetHost.clientCertificate));
            }
            catch (Exception ex)
            {
                constructionError = "Exception:  " + ex.Message + " (" + ex.InnerException + ")";
                Utilities.WriteToLog(string.Format("Exception Creating FTPSession using profile {0} to host {1}: {2}",
                                profile, profile.targetHost.hostID, constructionError));
            }
        }
        /// <summary>
        /// Builds the remote path from the profile's folder, the user prefix and the target name.
        /// For example, folder "in", prefix "ab", "/" and "r.csv" give "./in/ab/r.csv". With no
        /// folder the same inputs give "ab/r.csv", which the next step turns into "./ab/r.csv".
        /// With "_" and no folder the result is "ab_r.csv", left unchanged. errorMessage is null on
        /// success and holds the exception text on failure.
        /// </summary>
        public bool UploadFile(string userPrefix, string userSeparator, string fileName, string targetName, out string errorMessage)
        {
            string uploadName = null;
            if (constructionError != null)
            {
                errorMessage = constructionError;
                return false;
            }
            errorMessage = null;
            try
            {

                uploadName = (string.IsNullOrEmpty(profile.targetFolder) ? "" : ("./" + profile.targetFolder + "/")) +
                                ((userPrefix == "") ? "" : userPrefix + userSeparator) + targetName;
                if (userPrefix != "" && userSeparator == @"/" && !uploadName.StartsWith("./")) uploadName = "./" + uploadName;
                ftp.Connect();
                ftp.UploadFile(fileName,
                                uploadName, 
                                FtpRemoteExists.Overwrite);
                ftp.Disconnect();
                Utilities.WriteToLog("Successfully Uploaded " + fileName + " to " + uploadName);
                return true;
            }
            catch (Exception ex)
            {
                string more = "Exception:  " + ex.Message + " (" + ex.InnerException + ")";
                errorMessage = more;
                Utilities.WriteToLog("Exception Uploading " + fileName + " to " + uploadName + ": " + more);
                return false;
            }
        }

        /// <summary>
        /// After this call ftp is null, so a later UploadFile fails inside its try block and
        /// returns false.
        /// </summary>
        public void EndSession()
        {
            if (ftp != null)
            {
                ftp.Disconnect();
                ftp.Dispose();
                ftp = null;
            }
        }
    }
}
