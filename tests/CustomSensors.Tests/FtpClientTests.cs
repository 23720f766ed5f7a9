/*
 * Drives FtpClient against an in-process FtpPeer whose files live under peer.Root. Each call is
 * checked by its return value and by its effect on that folder. The first test chains the calls so
 * each one builds on the previous one and ends with an empty root. The second test checks that
 * failed uploads return false and write nothing.
 */
using System.IO;
using FtpTransfer;
using Tests.Common;
using Xunit;

namespace CustomSensors.Tests
{
    public class FtpClientTests
    {
        [Fact]
        public void EachCallWorksAgainstAnFtpServer()
        {
            using (FtpPeer peer = new FtpPeer())
            {
                FtpClient ftp = new FtpClient("127.0.0.1:" + peer.Port, "user", "pass", false, true);
                string local = Path.Combine(Run.TempDir(), "a.txt");
                File.WriteAllText(local, "hello ftp");
                Directory.CreateDirectory(Path.Combine(peer.Root, "sub"));

                Assert.True(ftp.UploadFile(local, "a.txt"));
                Assert.True(ftp.UploadFileTo(new FileInfo(local), "sub/b.txt"));
                Assert.Equal("hello ftp", File.ReadAllText(Path.Combine(peer.Root, "sub", "b.txt")));
                // Names are listed in the order "a.txt" then "sub", as the array comparison
                // requires.
                Assert.Equal(new[] { "a.txt", "sub" }, ftp.ListNames("/").ToArray());

                Assert.True(ftp.FileExists("a.txt"));
                Assert.False(ftp.FileExists("none.txt"));
                Assert.True(ftp.DirectoryExists("/sub"));
                Assert.False(ftp.DirectoryExists("/none"));
                // 9 is the length of "hello ftp".
                Assert.Equal(9, ftp.GetFileSize("a.txt"));

                string copy = Path.Combine(Run.TempDir(), "copy.txt");
                Assert.True(ftp.DownloadFile("a.txt", copy, false));
                Assert.Equal("hello ftp", File.ReadAllText(copy));

                Assert.True(ftp.RenameFile("a.txt", "c.txt"));
                Assert.True(File.Exists(Path.Combine(peer.Root, "c.txt")));
                Assert.True(ftp.DeleteFile("c.txt"));
                // A name without "/" is resolved under the base path.
                ftp.SetBasePath("/sub");
                // With the base path "/sub", "b.txt" resolves to the file uploaded earlier as
                // "sub/b.txt".
                Assert.True(ftp.DeleteFile("b.txt"));
                // The folder is empty by now, because its only file was just deleted, so it can be
                // removed and the root is left empty.
                Assert.True(ftp.DeleteDirectory("/sub"));
                Assert.Empty(Directory.GetFileSystemEntries(peer.Root));
            }
        }

        [Fact]
        public void FailedUploadIsNotReportedAsSuccess()
        {
            using (FtpPeer peer = new FtpPeer())
            {
                string local = Path.Combine(Run.TempDir(), "a.txt");
                File.WriteAllText(local, "hello ftp");

                // A folder that the server lacks, and a refused login.
                Assert.False(new FtpClient("127.0.0.1:" + peer.Port, "user", "pass", false, true).UploadFile(local, "none/a.txt"));
                Assert.False(new FtpClient("127.0.0.1:" + peer.Port, "user", "wrong", false, true).UploadFile(local, "a.txt"));
                // Neither failed attempt may leave a file behind on the server.
                Assert.Empty(Directory.GetFileSystemEntries(peer.Root));
            }
        }
    }
}
