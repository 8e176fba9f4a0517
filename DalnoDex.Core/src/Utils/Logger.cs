/*
 * Formats log lines and sends them to the console, to LogEvent subscribers, and to a main log file
 * and a per-user log file. Each public entry point funnels into Logging, which captures a stack
 * frame on the calling thread and queues the formatting and writing on Factory. Writes to each
 * file are guarded by their own lock object. UserInfo also registers the current UserPath with
 * UserService once per distinct path.
 */
using DalnoDex.Core.Services.Users;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace DalnoDex.Core.Utils
{
    public class Logger
    {
        /// <summary> ログを残すファイルのパス null の場合は残さない </summary>
        public static string LogPath = null;
        /// <summary> ユーザーログを残すファイルのパス null の場合は残さない </summary>
        public static string UserPath = null;
        /// <summary> ユーザーのID </summary>
        public static string UserId = null;
        /// <summary> コンソールに出力するか エディタからパッケージ化したアプリケーションの実行ではfalse </summary>
        public static bool IsOutput = false;

        public delegate void LogDelegate(string message);
        /// <summary> ログを残した時に呼ばれるイベント 文字列を引数に渡されます </summary>
        public static event LogDelegate LogEvent;

        /// <summary>
        /// Held while appending to LogPath, and UserLock while appending to UserPath, so lines from
        /// concurrent writers never interleave within one file.
        /// </summary>
        public static object WriterLock = new object();
        public static object UserLock = new object();

        public static string SavedUserIndex;
        public static IUserService UserService;

        /// <summary>データベースの初期化ベクトル</summary>
        public static string CommonKey;
        /// <summary> 共通のソルト </summary>
        public static byte[] Salt;

        /// <summary> ログの実行のスケジューラ </summary>
        public static LimitedConcurrencyLevelTaskScheduler Scheduler = new LimitedConcurrencyLevelTaskScheduler(1);
        /// <summary> ログの実行のタスクファクトリ </summary>
        public static TaskFactory Factory = new TaskFactory(Scheduler);

        /// <summary>
        /// メソッドが呼ばれたことのログを残す
        /// </summary>
        /// <param name="memberName"></param>
        public static void Success([CallerMemberName] string memberName = "")
        {
            // Info's caller attributes are filled in here, so the prefix names this method and
            // this file rather than the method given in memberName.
            Info("Success => " + memberName);
        }

        /// <summary>
        /// ログを残す
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="line"></param>
        private static void Logging(string message, string type, string name, string path, int line)
        {
            // Captured before StartNew because the queued delegate runs on another stack. It is
            // only used when path is null, which needs an explicit null argument since
            // CallerFilePath otherwise supplies a value.
            StackFrame traceStack = new StackFrame(2);//１つ前の呼び出し元の情報を取得

            Factory.StartNew(() =>
            {
                // Ten spaces keep the columns aligned when no user is set.
                var user = UserId != null ? ("u=" + UserId) : "".PadLeft(10);

                // Takes the text before the first dot of the file name, so "Foo.Bar.cs" gives
                // "Foo".
                var className = path != null
                    ? Path.GetFileName(path).Split('.').First()
                    : traceStack.GetMethod().ReflectedType?.Name ?? "Unknown";
                var prefix = string.Format("[{0}.{1}():{2}]", className, name, line).PadRight(57);

                // The thread id is that of the thread running the queued task, not the thread that
                // called Error or Info.
                var log = $"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{type.PadRight(5)}] [{Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(2)}] {user} {prefix} {message}";

                try
                {
                    if (IsOutput)
                    {
                        Console.WriteLine(log);
                    }
                    LogEvent?.Invoke(log);

                    // The user log is written only when LogPath is also set, because UserInfo is
                    // called after this check.
                    if (LogPath == null)
                    {
                        return;
                    }

                    // Runs inside the try, so an exception from the user file is swallowed and
                    // also skips the LogPath write below.
                    UserInfo(log);

                    lock (WriterLock)
                    {
                        string directoryPath = Path.GetDirectoryName(LogPath);
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }

                        // FileShare.ReadWrite lets other processes read or append to the log while
                        // it is open.
                        var fileStream = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                        using (var writer = TextWriter.Synchronized(new StreamWriter(fileStream)))
                        {
                            writer.WriteLine(log);
                        }
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }

        public static void Error(string message, [CallerMemberName] string name = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            Logging(message, "ERROR", name, path, line);
        }

        public static void Info(string message, [CallerMemberName] string name = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
            Logging(message, "INFO", name, path, line);
        }

        public static void Debug(string message, [CallerMemberName] string name = "", [CallerFilePath] string path = "", [CallerLineNumber] int line = 0)
        {
        }

        public static void Exception(Exception e)
        {
            // The second argument fills the name parameter, so these lines appear as
            // Logger.Exception() with this file's line number.
            Error("Exception" + Environment.NewLine + e, "Exception");
            if (e.InnerException != null)
            {
                Error("== InnerException ================================================================================", "Exception");
                // Recurses down the InnerException chain. The diagnostic block below runs at every
                // level, so an exception with one inner exception prints it twice.
                Exception(e.InnerException);
            }
            Info("== Diagnostic ====================================================================================", "Exception");
            ManagementUtil.PrintProcessMemoryUsed();
            ManagementUtil.PrintMemoryStatus();
            ManagementUtil.PrintDiskStatus();
        }

        public static void UserInfo(string appendText)
        {
            if (UserPath == null)
            {
                // Clearing the service here means a UserService assigned earlier is dropped and
                // must be set again after UserPath is given.
                UserService = null;
                return;
            }
            // AddUserIndex runs once per distinct UserPath. SavedUserIndex records the last path
            // it was called for.
            if (SavedUserIndex != UserPath && UserService != null)
            {
                UserService.AddUserIndex(UserPath, "logs", null);
                SavedUserIndex = UserPath;
            }
            lock (UserLock)
            {
                var fileStream = new FileStream(UserPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                using (var writer = TextWriter.Synchronized(new StreamWriter(fileStream)))
                {
                    writer.WriteLine(appendText);
                }
            }
        }

        /// <summary>
        /// メソッドが呼ばれたことのログを残す
        /// </summary>
        /// <param name="memberName"></param>
        public static void Failed([CallerMemberName] string memberName = "")
        {
            // As in Success, the prefix shows this method and this file, while memberName carries
            // the caller's name.
            Info("Failed => " + memberName);
        }

    }
}
