// Stand-ins for the maker's framework libraries: logging, settings, the UI message box, the
// singleton helpers and the wait utilities. Each does the plain work its callers need.
using System;
using System.IO;
using System.Threading;

namespace Common.Log
{
    public enum ErrLevel
    {
        Info,
        Error
    }

    public class MsgInfo
    {
        public string Caption { get; set; }
        public string Content { get; set; }
        public ErrLevel ErrLevel { get; set; }
    }

    public static class LogHelper
    {
        /// <summary>
        /// Writes one line to the console.
        /// </summary>
        public static void WriteLog(MsgInfo info)
        {
            Console.WriteLine("[{0}] {1} {2}", info.ErrLevel, info.Caption, info.Content);
        }
    }
}

namespace Configuration.DataModel
{
    public static class ApplicationConstants
    {
        /// <summary>
        /// The folder that holds V3.txt: FormatBrush under the program's folder unless set.
        /// </summary>
        public static string FormatBrushFolderPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "FormatBrush");
    }
}

namespace Controls.MessageBox
{
    public enum NovaMessageBoxImage
    {
        Information,
        Error
    }

    /// <summary>
    /// Stand-in for the UI message box: writes the image and the text to the console.
    /// </summary>
    public static class NovaMessageBox
    {
        public static void Show(string text, NovaMessageBoxImage image)
        {
            Console.WriteLine("[{0}] {1}", image, text);
        }
    }
}

namespace Singleton
{
    /// <summary>
    /// One instance per T, created on first use.
    /// </summary>
    public class NormalSingleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}

namespace Nova.SampleFrameWork.Common
{
    /// <summary>
    /// The framework's name for the same singleton: both give the same instance.
    /// </summary>
    public class NormalSingleton<T> : Singleton.NormalSingleton<T> where T : class, new()
    {
    }

    public abstract class AbstractService<T>
    {
    }
}

namespace Nova.SampleFrameWork.Utilities
{
    public static class ThreadNewUtils
    {
        /// <summary>
        /// Waits ms milliseconds, stepMs at a time.
        /// </summary>
        public static void Delay(int ms, int stepMs)
        {
            for (int waited = 0; waited < ms; waited += stepMs)
            {
                Thread.Sleep(Math.Min(stepMs, ms - waited));
            }
        }
    }
}

namespace Nova.DMLayer.Common
{
    public static class ThreadUtils
    {
        public static void Delay(int ms, int stepMs)
        {
            Nova.SampleFrameWork.Utilities.ThreadNewUtils.Delay(ms, stepMs);
        }
    }
}
