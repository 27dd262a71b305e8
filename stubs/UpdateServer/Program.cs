// 替身（stub）：代替升级服务器。真正的升级服务器不在本项目的代码里，也无从获得，
// 这里只是一个可以在本机试用和测试的小替身，用 HttpListener 提供一个文件夹里的文件。
// 用法：mono UpdateServer.exe <文件夹> <地址，如 http://127.0.0.1:8080/>
//   GET <地址>          文件列表（JSON 数组），每次请求时由文件夹里的真实文件生成
//   GET <地址>?<rawurl> 该文件的内容，没有该文件时回答 404
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using CYLARIO;

namespace UpdateServer
{
    static class Program
    {
        static void Main(string[] Args)
        {
            string root = Path.GetFullPath(Args[0]).TrimEnd(Path.DirectorySeparatorChar);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Args[1]);
            listener.Start();
            Console.WriteLine("升级服务器替身：" + root + " -> " + Args[1]);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                try
                {
                    string query = ctx.Request.Url.Query;
                    byte[] body;
                    if (query.Length > 1)
                    {
                        //单个文件
                        string rawurl = Uri.UnescapeDataString(query.Substring(1));
                        string file = Path.GetFullPath(root + rawurl);
                        if (!file.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(file))
                        {
                            ctx.Response.StatusCode = 404;
                            continue;
                        }
                        body = File.ReadAllBytes(file);
                    }
                    else
                    {
                        //文件列表
                        ctx.Response.ContentType = "application/json; charset=utf-8";
                        body = Encoding.UTF8.GetBytes(List(root).ToString());
                    }
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                finally
                {
                    ctx.Response.Close();
                }
            }
        }

        static JSON List(string root)
        {
            JSON.JArray xArr = new JSON.JArray();
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                FileInfo FI = new FileInfo(file);
                JSON.JObject xRow = new JSON.JObject();
                xRow["rawurl"] = file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                xRow["length"] = FI.Length;
                xRow["last"] = FI.LastWriteTime;
                string extName = FI.Extension.ToLower();
                if (extName == ".dll" || extName == ".exe")
                {
                    try
                    {
                        xRow["ver"] = AssemblyName.GetAssemblyName(file).Version.ToString();
                    }
                    catch { }
                }
                xArr.Add(xRow);
            }
            return xArr;
        }
    }
}
