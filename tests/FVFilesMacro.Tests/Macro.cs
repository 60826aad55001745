using System;
using System.IO;
using System.Reflection;
using FVMacros;
using Viewer;
using Xunit;

// The macro's settings and the console are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FVFilesMacro.Tests
{
    static class Macro
    {
        /// <summary>
        /// The folder is fixed, so these tests read the log the macro writes there on the machine
        /// running them.
        /// </summary>
        static readonly string logFile = Path.Combine(@"c:\programdata\alnevo\FVTerm\Logs", "FVFilesMacro.log");

        // What the macro writes to FVFilesMacro.log while act runs.
        public static string NewLogLines(Action act)
        {
            long before = File.Exists(logFile) ? new FileInfo(logFile).Length : 0;
            act();
            // Only what act appended is returned, so the log must exist once act has run, or
            // ReadAllText throws.
            return File.ReadAllText(logFile).Substring((int)before);
        }

        // Reads a settings file the way the macro's first use does, in place of the settings read so far.
        public static void ReadSettings(string file)
        {
            // Emptied first, so names read before neither remain nor count as already defined.
            FTPHost.ftpHosts.Clear();
            FTPProfile.FTPprofiles.Clear();
            Utilities.configFile = file;
            // ReadConfigFile is private and static, so reflection reaches it; it takes no
            // arguments and reads Utilities.configFile.
            typeof(Utilities).GetMethod("ReadConfigFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        // Runs SendFile for a user as the host does, answering its dialogs with the given lines; returns what it showed.
        public static string Run(MacroHost host, string answers, out MacroRunResult result)
        {
            var shown = new StringWriter();
            // Console input and output are replaced for the whole process and never restored,
            // hence the non-parallel setting.
            Console.SetOut(shown);
            Console.SetIn(new StringReader(answers));
            result = new SendFile(host).run();
            return shown.ToString();
        }
    }
}
