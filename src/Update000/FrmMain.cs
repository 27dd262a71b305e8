/*
 * Runs a timer-driven state machine that fetches an update list from Program.WebRoot and then
 * works through it one entry at a time, downloading any file that is missing, has a different
 * size, is older than the server's "last" time, or (for .dll/.exe) has a lower assembly version.
 * TimeRunIndex holds the current step. Worker threads and WebClient callbacks never touch
 * controls; they write NewTitle and NewBai, and each tick copies those into the caption and
 * progress bar. Every finished or skipped entry advances XArr_Index and sets step 20, where the
 * next tick starts the next entry or finishes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CYLARIO;
using System.Threading;
using System.Net;
using System.IO;
using System.Reflection;
//这个软件就是存固定服务器的地址,然后就是下载最新的版本

namespace 升级程序
{
    public partial class FrmMain : Form
    {
        /// <summary>
        /// Parsed update list; entries are read as objects with "length", "last", "rawurl" and
        /// "ver".
        /// </summary>
        public JSON XArr;
        public int XArr_Index;
        /// <summary>
        /// Sum of all entry lengths, used as the denominator for progress.
        /// </summary>
        public long MaxLength;

        /// <summary>
        /// Bytes of entries already written or skipped.
        /// </summary>
        public long ThisLength;
        /// <summary>
        /// The completion callback reads TempLength and TempFile, so they describe the current
        /// entry until its download ends.
        /// </summary>
        public long TempLength;
        public string BaseTitle;
        public string BasePath;
        public string TempFile;
        /// <summary>
        /// 0 setup, 1–2 list fetch, 3 start totals, 10 waiting for totals, 20 dispatch, 21 waiting
        /// on one entry, 100 done, -1 step in progress.
        /// </summary>
        public int TimeRunIndex;//主程序执行步骤

        /// <summary>
        /// Kept between entries so the previous client can be disposed before the next download.
        /// </summary>
        public System.Net.WebClient WcHttp;
        public Thread Thr;

        /// <summary>
        /// NewTitle and NewBai are pending caption and percentage set off the UI thread and applied
        /// by the timer.
        /// </summary>
        public string NewTitle;
        public int NewBai;
        public FrmMain()
        {
            InitializeComponent();
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // The first tick comes after 300 ms, and step 0 then shortens the interval to 100 ms.
            TimRun.Interval = 300;
            TimRun.Enabled = true;
        }

        private void TimRun_Tick(object sender, EventArgs e)
        {
            if (this.TimeRunIndex == 0)
            {
                // While a step runs, -1 matches no branch, so the step runs only once.
                this.TimeRunIndex = -1;
                // Status text is appended to the original caption, e.g. "在线升级 - 下载列表".
                this.BaseTitle = this.Text + " - ";
                this.BasePath = Application.StartupPath;
                this.TimRun.Interval = 100;
                this.TimeRunIndex = 1;
            }
            else if (this.TimeRunIndex == 1)
            {
                this.TimeRunIndex = -1;
                //获取XArray 升级列表
                using (System.Net.WebClient WcHttp = new System.Net.WebClient())
                {
                    WcHttp.Encoding = System.Text.UTF8Encoding.UTF8;
                    string s = null;
                    try
                    {
                        // A synchronous download, so the form waits for the reply.
                        s = WcHttp.DownloadString(Program.WebRoot);
                    }
                    catch { }//连不上服务器时 XArr 为空，报升级失败
                    this.XArr = JSON.Parse(s);
                }
                this.TimeRunIndex = 2;
            }
            else if (this.TimeRunIndex == 2)
            {
                // Fetches the list again and replaces XArr from step 1; this result is the one
                // used afterwards.
                this.TimeRunIndex = -1;
                using (System.Net.WebClient WcHttp = new System.Net.WebClient())
                {
                    WcHttp.Encoding = System.Text.UTF8Encoding.UTF8;
                    string s = null;
                    try
                    {
                        s = WcHttp.DownloadString(Program.WebRoot);
                    }
                    catch { }//连不上服务器时 XArr 为空，报升级失败
                    this.XArr = JSON.Parse(s);
                }
                // 8% marks that the list was retrieved.
                this.PBar.Value = 8;
                this.Text = this.BaseTitle + "下载列表";
                this.TimeRunIndex = 3;
            }
            else if (this.TimeRunIndex == 3)
            {
                // Set before the thread starts so that the thread's later write of 20 is not
                // overwritten; on failure it stays 10 and keeps showing the failure title.
                this.TimeRunIndex = 10;

                this.NewTitle = this.Text;
                this.NewBai = this.PBar.Value;
                // Only a JSON array starts the update; anything else shows failure code 1.
                if (this.XArr != null && this.XArr.IsArray)
                {
                    this.Thr = new Thread(new ThreadStart(this.DoUpdateFile_First));
                    this.Thr.IsBackground = true;
                    this.Thr.Start();
                }
                else
                {
                    this.Text = this.NewTitle = this.BaseTitle + "升级失败，代码为1，请关闭重试";
                }
            }
            else if (this.TimeRunIndex == 10)
            {
                // Step 10 only mirrors progress until DoUpdateFile_First moves to 20.
                if (this.NewTitle != this.Text)
                {
                    this.Text = this.NewTitle;
                }
                if (this.NewBai != this.PBar.Value)
                {
                    this.PBar.Value = this.NewBai;
                }
            }
            else if (this.TimeRunIndex == 20)
            {
                if (this.NewTitle != this.Text)
                {
                    this.Text = this.NewTitle;
                }
                if (this.NewBai != this.PBar.Value)
                {
                    this.PBar.Value = this.NewBai;
                }
                if (this.XArr_Index < this.XArr.Count)
                {
                    // Set to 21 before starting the worker so later ticks do not start a second
                    // one for the same entry.
                    this.TimeRunIndex = 21;
                    if (this.Thr != null)
                    {
                        try
                        {
                            this.Thr.Abort();
                        }
                        catch { }
                    }
                    this.Thr = new Thread(new ThreadStart(this.DoUpdateFile_Run));
                    this.Thr.IsBackground = true;
                    this.Thr.Start();
                }
                else
                {
                    // Every entry has been handled, so step 100 shows the finished state.
                    this.NewBai = 100;
                    this.NewTitle = this.BaseTitle + "升级完毕";
                    this.TimeRunIndex = 100;
                }

            }
            else if (this.TimeRunIndex == 21)
            {
                // Waits here until the worker or the download callback sets 20 again; after a
                // failed download it stays here showing code 2.
                if (this.NewTitle != this.Text)
                {
                    this.Text = this.NewTitle;
                }
                if (this.NewBai != this.PBar.Value)
                {
                    this.PBar.Value = this.NewBai;
                }
            }
            else if (this.TimeRunIndex == 100)
            {
                if (this.NewTitle != this.Text)
                {
                    this.Text = this.NewTitle;
                }
                this.PBar.Value = 100;
                // Stops the state machine; the button now only closes the form.
                this.TimRun.Enabled = false;
                this.BCance.Text = "关闭";

            }
        }

        private void BCance_Click(object sender, EventArgs e)
        {
            this.Close();
        }


        private void DoUpdateFile_First()
        {
            // Runs on a worker thread. Entries that are not objects add nothing to the total.
            MaxLength = 0;
            ThisLength = 0;
            for (int i = 0; i < this.XArr.Count; i++)
            {
                JSON.JObject xRow = this.XArr[i] as JSON.JObject;
                if (xRow != null)
                {
                    this.MaxLength += JSON.ToInt(xRow["length"], 0);
                }
            }
            this.NewBai = 10;
            this.NewTitle = this.BaseTitle + "初始化";
            this.XArr_Index = 0;
            // Set last so the timer dispatches only after the totals are ready.
            this.TimeRunIndex = 20;
        }

        public void DoUpdateFile_Run()
        {
            // Non-object entries are skipped without counting toward ThisLength.
            JSON.JObject xRow = this.XArr[this.XArr_Index] as JSON.JObject;
            if (xRow == null)
            {
                this.XArr_Index++;
                this.TimeRunIndex = 20;
                return;
            }

            DateTime LastWrite = DateTime.Parse(xRow["last"]?.ToString() + string.Empty);
            // The null-conditional plus empty string turns a missing field into "" instead of
            // null.
            string rawUrl = xRow["rawurl"]?.ToString() + string.Empty;
            TempLength = JSON.ToInt(xRow["length"], 0);
            // Example: BasePath "C:\App" and rawurl "/bin/a.dll" give "C:\App\bin\a.dll"; the
            // leading slash supplies the separator.
            TempFile = this.BasePath + rawUrl.Replace("/", "\\");
            // A path such as "/../x.exe" resolves outside the folder; it is skipped but its length
            // is still counted so the bar can reach 100.
            if (!this.IsInsideBasePath(TempFile))
            {
                this.NewTitle = this.BaseTitle + "跳过" + rawUrl;
                this.ThisLength += TempLength;
                this.XArr_Index++;
                this.TimeRunIndex = 20;
                return;
            }
            string extName = Path.GetExtension(TempFile).ToLower();
            FileInfo FI = new FileInfo(TempFile);
            // Checks run in this order: file missing, size differs, server time newer, then the
            // version compare below.
            bool NeedAndUpdate = !FI.Exists;
            if (!NeedAndUpdate && FI.Length != TempLength)
            {
                NeedAndUpdate = true;
            }
            if (!NeedAndUpdate && LastWrite > FI.LastWriteTime)
            {
                NeedAndUpdate = true;
            }
            if (!NeedAndUpdate)
            {
                if (extName == ".dll" || extName == ".exe")
                {
                    try
                    {
                        // Any error reading the assembly or parsing "ver" is ignored and the file
                        // is kept.
                        if (AssemblyName.GetAssemblyName(TempFile).Version < new Version(xRow["ver"]?.ToString() + string.Empty))
                        {
                            NeedAndUpdate = true;
                        }
                    }
                    catch { }
                }
            }
            if (NeedAndUpdate)
            {
                this.NewTitle = this.BaseTitle + "替换" + rawUrl;
                // Disposes the previous client so only one download is active.
                if (this.WcHttp != null)
                {
                    try
                    {
                        this.WcHttp.Dispose();
                    }
                    catch { }
                }
                WcHttp = new WebClient();
                // Creates missing folders so WriteAllBytes can create the file.
                DirectoryInfo DI = new DirectoryInfo(Path.GetDirectoryName(TempFile));
                if (!DI.Exists)
                {
                    DI.Create();
                }
                WcHttp.DownloadDataCompleted += new DownloadDataCompletedEventHandler(WcHttp_DownloadDataCompleted);
                WcHttp.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WcHttp_DownloadProgressChanged);
                WcHttp.DownloadDataAsync(new Uri(Program.WebRoot + "?" + rawUrl));

            }
            else
            {
                this.NewTitle = this.BaseTitle + "跳过" + rawUrl;
                this.ThisLength += TempLength;
                this.XArr_Index++;
                this.TimeRunIndex = 20;
            }
            // Example: ThisLength 500 and MaxLength 1000 give 500*90/1000+10 = 55.
            this.NewBai = (int)((ThisLength * 90 / MaxLength) + 10);
        }

        private bool IsInsideBasePath(string path)
        {
            // A trailing separator keeps "C:\App2\x" from matching root "C:\App"; the comparison
            // ignores case.
            string root = Path.GetFullPath(this.BasePath);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void WcHttp_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Adds the bytes received so far for the current file, so the bar moves during a
            // download.
            this.NewBai = (int)(((ThisLength + e.BytesReceived) * 90 / MaxLength) + 10);
        }

        private void WcHttp_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            ((WebClient)sender).DownloadProgressChanged -= WcHttp_DownloadProgressChanged;//完成后不再计入迟到的进度
            if (e.Error != null || e.Cancelled)
            {
                // TimeRunIndex stays 21, so the timer keeps showing this title and does not move
                // on.
                this.NewTitle = this.BaseTitle + "升级失败，代码为2，请关闭重试";//下载失败，不写文件，停在这里
                return;
            }
            // The file is written only after the whole download succeeds, overwriting any existing
            // copy.
            File.WriteAllBytes(TempFile, e.Result);//创建文件 并将指定字节写入
            this.ThisLength += TempLength;
            this.XArr_Index++;
            this.TimeRunIndex = 20;
        }
    }
}
