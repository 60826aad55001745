/*
 * Server macro that lets a user pick one of the FTP profiles their access attribute allows, select
 * a file on the client, and upload it through FTPSession. Its static settings (the host name list
 * and the attribute name) are filled by Utilities' configuration reader, and the static
 * constructor only triggers that reading. run resolves the user's access flag and filters the
 * profiles. When several remain it asks the user to choose one, then fetches the file, strips a
 * session prefix from its name, uploads it and reports the result in message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Viewer;
using Flynet.SCWebControls;
using System.Collections.Specialized;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace FVMacros {
    public class SendFile : ServerMacro {
    public static string IAMAttribute;
    public static List<string> s_hostNames;

    static SendFile() {
        string configFile = Utilities.configFile; // DO NOT DELETE: This forces Utilities' static constructor to run first, so the config file is read before any of SendFile's static constructor code runs
    }

    /// <summary>
    /// Splits a comma list, drops empty entries and trims each item. For example, "A, B,,C" gives
    /// A, B, C. An entry made only of spaces survives the split and becomes "" after trimming.
    /// </summary>
    internal static void ParseProfiles(string profiles) {
        var ivprofiles = profiles.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        s_hostNames = new List<string>();
        foreach (var profile in ivprofiles) {
            s_hostNames.Add(profile.Trim());
        }
    }
    public override double version => 1.5;
    /// <summary>
    /// Stays null when the configuration has no ivprofiles line.
    /// </summary>
    public override List<string> hostNames => s_hostNames;
    public override string name => "SendFile";
    public override string description => "Select and Send a File";

    public SendFile() : base() { }
    public SendFile(MacroHost host) : base(host) { }

    public override MacroRunResult run() {
            // "*" is the value used when no IAMAttribute is configured, and it makes every profile
            // available. When the attribute is configured but the user lacks it, the value becomes
            // null and the macro stops with a message.
            string accessFlag = "*";
            FTPProfile profile = null;
            try {
                if (IAMAttribute != null) {
                    if (host.userAttributes == null || !host.userAttributes.TryGetValue(IAMAttribute, out accessFlag)) {
                        accessFlag = null;
                    }
                }
                List<FTPProfile> profiles = (accessFlag != null ? FTPProfile.GetFTPProfiles(accessFlag) : null);
                if (accessFlag == null || profiles.Count == 0) {
                    ClientMessageBox("Sorry, your UserID has no active FTP Profiles so this macro is not active", "User Has No FTP Profiles", MacroMessageType.mmError, MacroButtons.mbOK, 300000, false);
                    return MacroRunResult.mrOK;
                }
                if (profiles.Count > 1) {
                    // Keys are list indexes as strings, and run parses the chosen key back into an
                    // index into profiles. An empty selection counts as "0". An index outside the
                    // list throws and is reported by the catch below.
                    OrderedDictionary options = new OrderedDictionary();
                    int i = 0;
                    foreach (FTPProfile item in profiles) {
                        options.Add(i.ToString(), "+" + item.profileTitle + "|" + item.profileDescription);
                        i++;
                    }
                    parms = new MacroParms("FTP Upload Type", "Please Select the Upload you wish to Perform", new MacroParm[] {
                    new MacroParm("Upload", "opt", "0", "Select Upload", FVInpEnum.fvSingleList, options)
                });
                    if (ClientParms(MacroButtons.mbOKCancel, MacroMessageType.mmQuestion, 300000, false) == MacroDialogRC.dcOK) {
                        string targetOption = parms["opt"].text;
                        if (string.IsNullOrEmpty(targetOption))
                            targetOption = "0";
                        profile = null;
                        i = -1;
                        if (!Int32.TryParse(targetOption, out i)) {
                            ClientMessageBox("Failed to parse your selected option (" + targetOption + ")!", "Macro Cancelled", MacroMessageType.mmInformation, MacroButtons.mbOK, 300000, false);
                            return MacroRunResult.mrOK;
                        }
                        profile = profiles[i];
                    } else {
                        ClientMessageBox("OK no FTP upload...", "Macro Cancelled", MacroMessageType.mmInformation, MacroButtons.mbOK, 300000, false);
                        return MacroRunResult.mrOK;
                    }
                } else {
                    profile = profiles[0];
                }
                if (profile == null) {
                    ClientMessageBox("Could not determine selected FTP Profile", "Macro Cancelled", MacroMessageType.mmInformation, MacroButtons.mbOK, 300000, false);
                    return MacroRunResult.mrError;
                }
            } catch (Exception ex1) {
                ClientMessageBox("Exception During File Upload Setup: " + ex1.Message, "Error During FTP Upload", MacroMessageType.mmError, MacroButtons.mbOK, 300000, false);
                return MacroRunResult.mrError;
            }

            Thread.Sleep(500);
            bool fileDone = GetClientFile(profile.fileTemplate, profile.fileDescription, profile.profileDescription, profile.strictFileName);
            // The remote name is the file-name part of the received local path.
            string targetName = Path.GetFileName(xferReceiveFile);
            try {
                if (fileDone) {
                    string userPrefix = profile.GetUserIDPrefix(oConn.owner);
                    // Removes everything up to and including the first underscore. For example,
                    // "Sess12_r.csv" becomes "r.csv". With no underscore IndexOf returns -1, so
                    // Substring(0) keeps the whole name.
                    if (targetName.StartsWith("Sess")) {
                        int pos = targetName.IndexOf('_');
                        targetName = targetName.Substring(pos + 1);
                    }
                    ClientStatus("Uploading " + targetName + " Now...");
                        string errorMsg;
                    // A new session is created for each upload. Construction errors come back
                    // through UploadFile's return value rather than as exceptions.
                    FTPSession ftp = new FTPSession(profile);
                    if (!ftp.UploadFile(userPrefix, profile.userIDSeparator, xferReceiveFile, targetName, out errorMsg)) {
                        ClientMessageBox("File FTP upload failed!!!", "File " + targetName + " Upload Failed (" + errorMsg + ")", MacroMessageType.mmError, MacroButtons.mbOK, 300000, false);
                    } else {
                        ClientMessageBox("File \"" + ((userPrefix == "") ? "" : userPrefix + profile.userIDSeparator) + targetName + "\" was uploaded OK!!!", "File " + xferReceiveName + " Upload Complete", MacroMessageType.mmInformation, MacroButtons.mbOK, 300000, false);
                        // The refresh status is set only after a successful upload.
                        host.macroStatus = MacroStatusEnum.msRefresh;
                    }
                } else {
                    ClientMessageBox("File upload failed or was cancelled!!!", "File " + targetName + " Upload Failed", MacroMessageType.mmError, MacroButtons.mbOK, 300000, false);
                }
            } catch (Exception ex2) {
                ClientMessageBox("Exception During File Upload of " + targetName + ": " + ex2.Message, "Error During FTP Upload", MacroMessageType.mmError, MacroButtons.mbOK, 300000, false);
            }
            return MacroRunResult.mrOK;
        }
    }
}
