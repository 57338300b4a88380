/*
 * Runs a background worker that polls a configured folder for PDF files and converts them one at a
 * time into SWF pages using the external pdf2swf.exe. Start sets the shared state and spawns a
 * thread that loops: SearchPdf finds one file, then ConvertPDFtoSWF converts it, or the thread
 * sleeps when nothing is found. Stop only flips the state, so the loop ends at its next check.
 * Each processed PDF is deleted or renamed to .bak, so later scans do not pick it up again.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.IO;
using Utility;

namespace Bll
{
    public class PDFtoSWF
    {
        /// <summary>
        /// Written by Start and Stop on the caller's thread and read by the worker loop once per
        /// iteration.
        /// </summary>
        private ServiceState state;
        public ServiceState State
        {
            get
            {
                return this.state;
            }
        }

        public PDFtoSWF()
        {
            this.state = ServiceState.Stop;
        }

        public void Start()
        {
            this.state = ServiceState.Start;
            // A new Thread is a foreground thread by default, so the process stays alive until the
            // loop sees Stop.
            Thread convertThread = new Thread(new ThreadStart(this.ConvertThread));
            convertThread.Start();

            SystemLog.CurrentLogger.Debug("服务启动成功。");
        }

        private void ConvertThread()
        {
            while (this.state != ServiceState.Stop)
            {
                try
                {
                    string pdfFile = this.SearchPdf();
                    if (string.IsNullOrEmpty(pdfFile))
                    {
                        // Interval is in seconds; for example, an Interval of 5 gives a 5000 ms
                        // wait before the next scan.
                        Thread.Sleep(AppConfiguration.Interval * 1000);
                    }
                    else
                    {
                        this.ConvertPDFtoSWF(pdfFile);
                    }
                }
                catch (Exception err)
                {
                    SystemLog.CurrentLogger.Debug("转换出现异常：\r\n" + err.ToString());
                    // Waiting after an error keeps a failure that recurs on every scan from
                    // spinning the loop.
                    Thread.Sleep(AppConfiguration.Interval * 1000);
                }
            }

            SystemLog.CurrentLogger.Debug("服务关闭成功。");
        }

        private void ConvertPDFtoSWF(string pdfFile)
        {
            using (Process converterProcess = new Process())
            {
                SystemLog.CurrentLogger.Debug(string.Format("正在处理 {0} ...", pdfFile));

                string converterExePath = "pdf2swf.exe";
                string savePath = this.GetSavePathFromName(pdfFile);

                // With pdfFile "C:\in\a.pdf" and SwfPath "D:\swf\", the output is
                // "D:\swf\a\a%.swf", and pdf2swf writes one file per page in place of %. Replace
                // removes every ".pdf" in the name, not only the extension.
                string converterArgs = "  -t \"" + pdfFile + "\"  -o \"" + savePath
                   + pdfFile.Split('\\', '/').Last().Replace(".pdf", "") + "%.swf\"" + " -s drawonlyshapes -s flashversion=9";

                converterProcess.StartInfo.FileName = converterExePath;
                converterProcess.StartInfo.Arguments = converterArgs;
                converterProcess.StartInfo.UseShellExecute = false;
                converterProcess.StartInfo.RedirectStandardOutput = false;
                converterProcess.StartInfo.CreateNoWindow = true;
                converterProcess.Start();
                try
                {
                    // The priority can only be set while the process runs, so a converter that
                    // exits at once throws here, and that is caught.
                    converterProcess.PriorityClass = ProcessPriorityClass.High;
                }
                catch (InvalidOperationException)
                {
                    // 转换程序已退出
                }
                // Blocking here makes conversions strictly serial on the worker thread.
                converterProcess.WaitForExit();

                SystemLog.CurrentLogger.Debug(string.Format("{0} 处理完成。", pdfFile));

                // A nonzero exit code, or a setting that disables deletion, leads to a rename
                // instead. The ".bak" name no longer ends with ".pdf", so SearchPdf skips it.
                if (AppConfiguration.DeleteConvertedPdf && converterProcess.ExitCode == 0)
                {
                    File.Delete(pdfFile);

                    SystemLog.CurrentLogger.Debug(string.Format("{0} 已删除。", pdfFile));
                }
                else
                {
                    File.Move(pdfFile, pdfFile + ".bak");

                    SystemLog.CurrentLogger.Debug(string.Format("{0} 已重命名。", pdfFile));
                }
            }
        }

        /// <summary>
        /// 获得存储路径
        /// </summary>
        /// <param name="pdfFile">pdf文件路径</param>
        private string GetSavePathFromName(string pdfFile)
        {
            string swfPath = AppConfiguration.SwfPath;
            // SwfPath is concatenated directly, so it must end with a separator. Each PDF gets its
            // own subfolder named after the file.
            string filePath = swfPath + pdfFile.Split('\\', '/').Last().Replace(".pdf", "") + Path.DirectorySeparatorChar;

            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            return filePath;
        }

        private string SearchPdf()
        {
            string pdfFileName = "";
            string pdfPath = AppConfiguration.PdfPath;

            if (!Directory.Exists(pdfPath))
            {
                Directory.CreateDirectory(pdfPath);
            }

            // Takes the first match in whatever order GetFiles returns. The EndsWith check is
            // case-sensitive, so ".PDF" files are not picked up, and an empty string means none
            // was found.
            string[] filenames = Directory.GetFiles(pdfPath);

            for (int i = 0; i < filenames.Length; i++)
            {
                if (filenames[i].EndsWith(".pdf"))
                {
                    pdfFileName = filenames[i];

                    break;
                }
            }

            return pdfFileName;
        }

        public void Stop()
        {
            SystemLog.CurrentLogger.Debug("服务开始关闭...");

            // Returns at once without waiting; a running conversion or sleep finishes first.
            this.state = ServiceState.Stop;
        }
    }

    public enum ServiceState
    {
        Start = 0,
        Stop = 1
    }
}
