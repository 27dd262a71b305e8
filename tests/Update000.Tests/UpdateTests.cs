/*
 * Runs end-to-end tests of the updater against the UpdateServer.exe program started under mono.
 * Each test gets a new instance, which makes a fresh temp folder with server and app subfolders,
 * picks a free loopback port, starts the server there and waits until its list URL answers.
 * Dispose kills the server and deletes the folder. Tests either launch Update000.exe as a separate
 * process or build FrmMain in process and point it at the server through its static WebRoot field.
 * Parallel runs are turned off because that field is shared by all tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CYLARIO;
using Xunit;
using 升级程序;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Update000.Tests
{
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// UpdateServer.exe, Update000.exe and the System.*.dll files are all taken from the test
        /// output folder.
        /// </summary>
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The Guid makes the folder unique per test, and keeping everything under it lets Dispose
        /// remove it in one call.
        /// </summary>
        readonly string Root = Path.Combine(Path.GetTempPath(), "update000-" + Guid.NewGuid().ToString("N"));
        readonly string ServerDir, AppDir, Url;
        readonly Process Server;

        public UpdateTests()
        {
            ServerDir = Directory.CreateDirectory(Path.Combine(Root, "server")).FullName;
            AppDir = Directory.CreateDirectory(Path.Combine(Root, "app")).FullName;
            // Binding to port 0 makes the system pick a free port. The listener is stopped at once
            // so the server can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            Server = Mono(Path.Combine(Bin, "UpdateServer.exe"), ServerDir, Url);
            // Retries a GET of the list URL until it succeeds, so no test starts before the server
            // listens.
            WaitFor(() => { try { new WebClient().DownloadString(Url); return true; } catch { return false; } });
        }

        public void Dispose()
        {
            // The server loops forever, so it has to be killed.
            Server.Kill();
            Directory.Delete(Root, true);
        }

        static Process Mono(string exe, params string[] args)
        {
            // Each argument is wrapped in double quotes so temp paths with spaces pass as one
            // argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + string.Join("\" \"", args) + "\"");
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        /// <summary>
        /// Polls every 50 ms and fails after 60 seconds. DoEvents runs pending Windows Forms
        /// messages so the in-process FrmMain can progress while the test thread waits.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.Elapsed < TimeSpan.FromSeconds(60), "timed out");
                Application.DoEvents();
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// rawurl starts with "/" and is appended to the folder, matching the server's list format.
        /// The write time is set so each test decides which copy is newer.
        /// </summary>
        void Write(string dir, string rawurl, string text, DateTime last)
        {
            string file = dir + rawurl;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            File.SetLastWriteTime(file, last);
        }

        /// <summary>
        /// A missing or unreadable file counts as not holding the text.
        /// </summary>
        bool Holds(string rawurl, string text)
        {
            try { return File.ReadAllText(AppDir + rawurl) == text; } catch { return false; }
        }

        static void SetWebRoot(string url)
        {
            typeof(FrmMain).Assembly.GetType("升级程序.Program").GetField("WebRoot").SetValue(null, url);
        }

        /// <summary>
        /// Presets the list and paths without showing the form, so a test can call DoUpdateFile_Run
        /// directly.
        /// </summary>
        FrmMain Form(string list)
        {
            FrmMain form = new FrmMain();
            form.BasePath = AppDir;
            form.BaseTitle = string.Empty;
            form.XArr = JSON.Parse(list);
            form.MaxLength = 100;
            return form;
        }

        [Fact]
        public void UpdaterBringsItsFolderUpToDate()
        {
            // The server copies are an hour older than the local ones. b.dat must still be
            // replaced, since its length and content differ, while same.txt matches and must stay
            // untouched.
            DateTime hourAgo = DateTime.Now.AddHours(-1);
            Write(ServerDir, "/new/a.txt", "a new file", hourAgo);
            Write(ServerDir, "/sub/b.dat", "the server's copy", hourAgo);
            Write(ServerDir, "/same.txt", "same", hourAgo);
            Write(AppDir, "/sub/b.dat", "old copy", DateTime.Now);
            Write(AppDir, "/same.txt", "same", DateTime.Now);
            DateTime sameTime = File.GetLastWriteTime(AppDir + "/same.txt");
            // The updater runs from inside AppDir with the System DLLs beside it, and gets the
            // server URL as its only argument.
            File.Copy(Path.Combine(Bin, "Update000.exe"), Path.Combine(AppDir, "Update000.exe"));
            foreach (string dll in Directory.GetFiles(Bin, "System.*.dll"))
            {
                File.Copy(dll, Path.Combine(AppDir, Path.GetFileName(dll)));
            }

            Process updater = Mono(Path.Combine(AppDir, "Update000.exe"), Url);
            try
            {
                WaitFor(() => Holds("/new/a.txt", "a new file") && Holds("/sub/b.dat", "the server's copy"));
                // Two seconds after the files arrive, the updater must still be running.
                Thread.Sleep(2000);
                Assert.False(updater.HasExited);
            }
            finally
            {
                updater.Kill();
            }
            // An unchanged write time shows same.txt was not rewritten.
            Assert.Equal(sameTime, File.GetLastWriteTime(AppDir + "/same.txt"));
        }

        [Fact]
        public void EntryOutsideTheFolderIsSkipped()
        {
            // The file sits in Root, one level above AppDir, so "/../x.txt" points outside the app
            // folder. The year 2999 makes the entry newer than any local copy.
            Write(Root, "/x.txt", "outside", DateTime.Now);
            SetWebRoot(Url);
            FrmMain form = Form("[{\"rawurl\":\"/../x.txt\",\"length\":3,\"last\":\"2999-01-01\"}]");
            form.DoUpdateFile_Run();
            // 20 is the value the other tests wait for as the end of a run. The index has moved
            // past the only entry and its length is counted. The half-second pause gives any
            // download time to land before the outside file is checked.
            Assert.Equal(20, form.TimeRunIndex);
            Assert.Equal(1, form.XArr_Index);
            Assert.Equal(3, form.ThisLength);
            Thread.Sleep(500);
            Assert.Equal("outside", File.ReadAllText(Root + "/x.txt"));
        }

        [Fact]
        public void NewerOrLowerVersionFileIsFetchedAgain()
        {
            SetWebRoot(Url);
            Write(ServerDir, "/a.txt", "new!", DateTime.Now);
            Write(AppDir, "/a.txt", "old!", DateTime.Now.AddDays(-1));
            // The list comes from the server, so length and time match the real file.
            FrmMain form = Form(new WebClient().DownloadString(Url));
            form.DoUpdateFile_Run();
            WaitFor(() => form.TimeRunIndex == 20);
            Assert.True(Holds("/a.txt", "new!"));

            // The local lib.dll is a real assembly of the same length as newLib, and the entry's
            // 2000 date is older. Only the higher version 99.0 can trigger the fetch.
            File.Copy(Path.Combine(Bin, "UpdateServer.exe"), AppDir + "/lib.dll");
            string newLib = new string('x', (int)new FileInfo(AppDir + "/lib.dll").Length);
            Write(ServerDir, "/lib.dll", newLib, DateTime.Now);
            form = Form("[{\"rawurl\":\"/lib.dll\",\"length\":" + newLib.Length + ",\"last\":\"2000-01-01\",\"ver\":\"99.0\"}]");
            form.DoUpdateFile_Run();
            WaitFor(() => form.TimeRunIndex == 20);
            Assert.True(Holds("/lib.dll", newLib));
            // Reading the local version must not load an assembly from AppDir into the test's
            // AppDomain.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => !a.IsDynamic && a.Location.StartsWith(AppDir));
        }

        [Fact]
        public void FailedListOrDownloadEndsInFailure()
        {
            // The list is an object instead of an array, which the asserts below expect to end in
            // code 1.
            Write(ServerDir, "/list.json", "{\"rawurl\":\"/a.txt\"}", DateTime.Now);
            SetWebRoot(Url + "?/list.json");
            FrmMain form = new FrmMain();
            form.Show();
            WaitFor(() => form.Text.EndsWith("请关闭重试"));
            Stopwatch sw = Stopwatch.StartNew();
            // After one more second the title must still show code 1.
            WaitFor(() => sw.ElapsedMilliseconds > 1000);
            Assert.Equal("在线升级 - 升级失败，代码为1，请关闭重试", form.Text);
            form.Close();

            // The listed file does not exist on the server, so its download gets a 404, which must
            // end in code 2.
            Write(ServerDir, "/list.json", "[{\"rawurl\":\"/missing.txt\",\"length\":3,\"last\":\"2000-01-01\"}]", DateTime.Now);
            form = new FrmMain();
            form.Show();
            WaitFor(() => form.Text.EndsWith("请关闭重试"));
            Assert.Equal("在线升级 - 升级失败，代码为2，请关闭重试", form.Text);
            form.Close();

            // Nothing listens on port 1, so the list fetch itself fails with code 1.
            SetWebRoot("http://127.0.0.1:1/");
            form = new FrmMain();
            form.Show();
            WaitFor(() => form.Text.EndsWith("请关闭重试"));
            Assert.Equal("在线升级 - 升级失败，代码为1，请关闭重试", form.Text);
            form.Close();
        }
    }
}
