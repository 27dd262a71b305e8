/*
 * Starts the updater form, letting the first command-line argument replace the default update-list
 * URL.
 */
using System;
using System.Windows.Forms;

namespace 升级程序
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] Args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            #region 获取参数
            // An argument of five characters or fewer is ignored and the default is kept.
            if(Args != null && Args.Length != 0 && Args[0].Length > 5)
            {
                WebRoot = Args[0];
            }
            #endregion
            Application.Run(new FrmMain());
        }

        public static string WebRoot = "https://downloads.example/app/exe_update/";//URL路径

    }

}
