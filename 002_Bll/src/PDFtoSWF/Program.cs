/*
 * Runs the converter; Ctrl+C is intercepted so Stop runs instead of the process being killed.
 */
using System;

namespace Bll
{
    public class Program
    {
        public static void Main()
        {
            PDFtoSWF pdfToSwf = new PDFtoSWF();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                pdfToSwf.Stop();
            };
            pdfToSwf.Start();
        }
    }
}
