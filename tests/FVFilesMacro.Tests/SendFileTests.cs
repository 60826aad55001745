/*
 * Runs SendFile end to end against a local pyftpdlib FTP server. Through IClassFixture, FtpServer
 * starts once per test class and creates the folders the shipped profiles upload into. A test that
 * stops it restarts it before leaving, so later tests still find it running. Each test builds a
 * user with given access flags and feeds the macro's prompts from a string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using FVMacros;
using Viewer;
using Xunit;

namespace FVFilesMacro.Tests
{
    // Debian's pyftpdlib on 127.0.0.1, serving the shipped settings' user from a temporary folder.
    public sealed class FtpServer : IDisposable
    {
        public readonly string root = Directory.CreateTempSubdirectory("fvftp").FullName;
        private Process server;

        public FtpServer()
        {
            Directory.CreateDirectory(Path.Combine(root, "invoices"));
            Directory.CreateDirectory(Path.Combine(root, "reports", "alice_example_com"));
            Start();
        }

        public void Start()
        {
            // "-w" grants write access to user fvftp, which the shipped settings connect as on
            // port 2121.
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m pyftpdlib -i 127.0.0.1 -p 2121 -w -u fvftp -P fvftp-pw -d {root}") { RedirectStandardError = true });
            // Standard error is read and dropped so that a full pipe cannot block the server.
            server.ErrorDataReceived += (_, _) => { };
            server.BeginErrorReadLine();
            // Polls for up to about ten seconds, 100 tries 100 ms apart, until a TCP connection
            // succeeds.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                try { new TcpClient("127.0.0.1", 2121).Dispose(); return; } catch (SocketException) { }
            throw new Exception("pyftpdlib did not start");
        }

        public void Stop()
        {
            // Waiting for exit makes sure the old process is gone before Start runs again.
            server.Kill();
            server.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(root, true);
        }
    }

    public class SendFileTests : IClassFixture<FtpServer>
    {
        private readonly FtpServer ftp;
        /// <summary>
        /// The space in the name is kept in the uploaded path, both as shown and as stored.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), "report 1.txt");

        public SendFileTests(FtpServer ftp)
        {
            this.ftp = ftp;
            File.WriteAllText(file, "Q4 figures");
        }

        /// <summary>
        /// A null flags string leaves out the access attribute entirely rather than giving it an
        /// empty value.
        /// </summary>
        private static MacroHost User(string flags) =>
            new MacroHost("alice@example.com", flags == null ? new Dictionary<string, string>() : new Dictionary<string, string> { ["ftpAccess"] = flags });

        [Fact]
        public void MacroIsListedWithItsSettings()
        {
            var macro = new SendFile(User("I"));
            Assert.Equal(("SendFile", "Select and Send a File", 1.5), (macro.name, macro.description, macro.version));
            Assert.Equal(new[] { "IVHost1", "IVHost2" }, macro.hostNames);
        }

        [Fact]
        public void FileChosenProfileLandsInTheUsersFolder()
        {
            MacroHost host = User("IR");
            // Answer "1" picks the second listed profile, reports, since invoices is listed as 0;
            // reports puts the file under the user's own folder.
            string shown = Macro.Run(host, "1\n" + file + "\n", out MacroRunResult result);
            Assert.Contains("0 +Invoices|Send an invoice file", shown);
            Assert.Contains("File \"alice_example_com/report 1.txt\" was uploaded OK!!!", shown);
            Assert.Equal("Q4 figures", File.ReadAllText(Path.Combine(ftp.root, "reports", "alice_example_com", "report 1.txt")));
            Assert.Equal((MacroRunResult.mrOK, MacroStatusEnum.msRefresh), (result, host.macroStatus));
        }

        [Theory]
        [InlineData(null, "", "Sorry, your UserID has no active FTP Profiles")]
        [InlineData("IR", "cancel\n", "OK no FTP upload...")]
        [InlineData("I", "\n", "File upload failed or was cancelled!!!")]
        public void RefusalsUploadNothing(string flags, string answers, string message)
        {
            MacroHost host = User(flags);
            Assert.Contains(message, Macro.Run(host, answers, out MacroRunResult result));
            // A refusal still returns mrOK but leaves status msNone, unlike the upload above.
            Assert.Equal((MacroRunResult.mrOK, MacroStatusEnum.msNone), (result, host.macroStatus));
        }

        [Fact]
        public void UploadToAStoppedServerReportsTheError()
        {
            ftp.Stop();
            try
            {
                string shown = null;
                string log = Macro.NewLogLines(() => shown = Macro.Run(User("I"), file + "\n", out _));
                Assert.Contains("Upload Failed (Exception:  ", shown);
                Assert.Contains("File FTP upload failed!!!", shown);
                Assert.Contains("Exception", log);
            }
            finally
            {
                // Restarts even after a failed assertion, as the fixture is shared by the class.
                ftp.Start();
            }
        }
    }
}
