/*
 * Holds application-wide static state and the program entry point. Main loads settings, makes sure
 * the work folder exists, runs the main window until it closes, and then saves settings. The log
 * writer appends timestamped lines to a file in that same work folder.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FarPoint.Win.Spread;

namespace Itipro8
{
    /// <summary>
    /// アプリケーション全体で共有する値と起動処理
    /// </summary>
    internal static class ItiApp
    {
        /// <summary>
        /// メインウィンドウ
        /// </summary>
        public static MainFrame MainFrame;

        /// <summary>
        /// 作業フォルダ（区切り文字で終わる）
        /// </summary>
        public static string WorkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Itipro8") + Path.DirectorySeparatorChar;

        /// <summary>
        /// コマンドライン処理中の場合、true
        /// </summary>
        public static bool IsProcessCommandLine = false;

        /// <summary>
        /// コマンドライン処理用の数式シート
        /// </summary>
        public static SheetView fpSheetForFormula = new SheetView();

        public static bool DontRefresh = false;

        /// <summary>
        /// true の間、オブジェクトの複製はIndexを引き継ぐ
        /// </summary>
        public static bool bNoIncreaseIndex = false;

        [STAThread]
        static void Main()
        {
            // Settings are loaded before the main window is built and saved only after
            // Application.Run returns, that is, after the main window has closed.
            ItiRegistry.Load();
            // Creates the work folder so later files such as rendered PDF pages and
            // SelectedTwain.dat have somewhere to go. It does nothing if the folder already
            // exists.
            Directory.CreateDirectory(WorkPath);
            Application.EnableVisualStyles();
            MainFrame = new MainFrame();
            Application.Run(MainFrame);
            ItiRegistry.Save();
        }

        /// <summary>
        /// 作業フォルダのログファイルに1行追加する
        /// </summary>
        public static void WriteEVNETECLogFile(string message)
        {
            // Every exception is swallowed so that logging can be called from catch blocks such as
            // Decode's without throwing again.
            try
            {
                Directory.CreateDirectory(WorkPath);
                // Each line is a "yyyy/MM/dd HH:mm:ss " timestamp followed by the message. The
                // folder is recreated first in case it was removed while the program ran.
                File.AppendAllText(WorkPath + "Itipro8.log", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
