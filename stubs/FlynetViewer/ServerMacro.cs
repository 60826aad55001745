// Stand-in for the Flynet Viewer server's macro API (namespace Viewer), written from this macro's calls.
// The real server shows the client calls in the user's browser; this stand-in uses the console.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;

namespace Viewer
{
    public enum MacroRunResult { mrOK, mrError }
    public enum MacroMessageType { mmError, mmInformation, mmQuestion }
    public enum MacroButtons { mbOK, mbOKCancel }
    public enum MacroDialogRC { dcOK, dcCancel }
    public enum MacroStatusEnum { msNone, msRefresh }
    public enum FVInpEnum { fvSingleList }

    public class MacroParm
    {
        public string label, name, text;
        public OrderedDictionary options;

        public MacroParm(string label, string name, string text, string hint, FVInpEnum type, OrderedDictionary options)
        {
            this.label = label; this.name = name; this.text = text; this.options = options;
        }
    }

    public class MacroParms
    {
        public string title, prompt;
        public MacroParm[] parms;

        public MacroParms(string title, string prompt, MacroParm[] parms)
        {
            this.title = title; this.prompt = prompt; this.parms = parms;
        }

        public MacroParm this[string name] => parms.First(p => p.name == name);
    }

    // The user's session connection; owner is the logged-in user's ID.
    public class MacroConnection
    {
        public string owner;
    }

    public class MacroHost
    {
        public Dictionary<string, string> userAttributes;
        public MacroStatusEnum macroStatus;
        public MacroConnection oConn;

        public MacroHost(string userID, Dictionary<string, string> userAttributes)
        {
            oConn = new MacroConnection { owner = userID };
            this.userAttributes = userAttributes;
        }
    }

    public abstract class ServerMacro
    {
        private static int s_session;
        public MacroHost host;
        public MacroParms parms;
        public string xferReceiveFile, xferReceiveName;

        public ServerMacro() { }
        public ServerMacro(MacroHost host) { this.host = host; }

        public abstract double version { get; }
        public abstract List<string> hostNames { get; }
        public abstract string name { get; }
        public abstract string description { get; }
        public abstract MacroRunResult run();

        public MacroConnection oConn => host.oConn;

        public void ClientMessageBox(string message, string title, MacroMessageType type, MacroButtons buttons, int timeout, bool modal)
        {
            Console.WriteLine("[" + title + "] " + message);
        }

        public void ClientStatus(string text)
        {
            Console.WriteLine("Status: " + text);
        }

        // Shows the parms and reads one line for each: an empty line keeps its text; end of input or "cancel" cancels.
        public MacroDialogRC ClientParms(MacroButtons buttons, MacroMessageType type, int timeout, bool modal)
        {
            Console.WriteLine("[" + parms.title + "] " + parms.prompt);
            foreach (MacroParm parm in parms.parms)
            {
                Console.WriteLine(parm.label + ":");
                if (parm.options != null)
                    foreach (System.Collections.DictionaryEntry option in parm.options)
                        Console.WriteLine("  " + option.Key + " " + option.Value);
                string answer = Console.ReadLine()?.Trim();
                if (answer == null || answer == "cancel") return MacroDialogRC.dcCancel;
                if (answer != "") parm.text = answer;
            }
            return MacroDialogRC.dcOK;
        }

        // Asks for a local file and copies it into the transfer folder as Sess<number>_<name>, as the server does with a received file.
        public bool GetClientFile(string fileTemplate, string fileDescription, string profileDescription, bool strictFileName)
        {
            Console.WriteLine("Send a file: " + profileDescription + " " + fileDescription + " (" + fileTemplate + ")");
            string path = Console.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FVTermXfer")).FullName;
            xferReceiveName = Path.GetFileName(path);
            xferReceiveFile = Path.Combine(folder, "Sess" + Interlocked.Increment(ref s_session) + "_" + xferReceiveName);
            File.Copy(path, xferReceiveFile, true);
            return true;
        }
    }
}
