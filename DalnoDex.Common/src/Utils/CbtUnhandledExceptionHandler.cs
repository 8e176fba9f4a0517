using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Utils;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace DalnoDex.Common.Utils
{
    public class CbtUnhandledExceptionHandler
    {
        private readonly string _appName;
        private readonly string _errorMessage;
        private readonly string _errorTitle;

        public CbtUnhandledExceptionHandler(string appName, string errorMessage, string errorTitle)
        {
            _appName = appName;
            _errorMessage = errorMessage;
            _errorTitle = errorTitle;
        }

        /// <summary>
        /// For AppDomain-level exceptions. A CbtException, either direct or wrapped in a
        /// TargetInvocationException, gets its own message; anything else gets the generic message.
        /// </summary>
        public void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            CbtException? cex = null;

            CbtException? cex0 = e.ExceptionObject as CbtException;
            if (cex0 != null)
            {
                cex = cex0;
            }

            TargetInvocationException? tiex = e.ExceptionObject as TargetInvocationException;
            if (tiex != null)
            {
                CbtException? cex1 = tiex.InnerException as CbtException;
                if (cex1 != null)
                {
                    cex = cex1;
                }
            }

            if (cex != null)
            {
                if (cex.ErrorMessageJa != null)
                {
                    Logger.Error("エラーメッセージ：" + cex.ErrorMessageJa);                    
                }
                Logger.Exception(cex);
                MessageBoxUtil.Show(cex.Message, _errorMessage, MessageBoxButton.OK, MessageBoxUtilStatus.Failure);
                // CbtExceptionは何があってもエラーを吐いて終了させる

                AppUtil.Shutdown();
            }

            Logger.Error("未ハンドルの例外:" + e.ExceptionObject);

            MessageBoxUtil.Show(_errorMessage, _errorTitle, MessageBoxButton.OK, MessageBoxUtilStatus.Failure);
            AppUtil.Shutdown();
        }

        public void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Same classification as UnhandledException. e.Handled is never set, so WPF's default
            // handling still applies if Shutdown returns.
            if (e.Exception is CbtException || 
               (e.Exception is TargetInvocationException && ((TargetInvocationException)e.Exception).InnerException is CbtException))
            {
                // The condition above guarantees that one of these two casts succeeds.
                CbtException cex = e.Exception as CbtException ?? (CbtException)e.Exception.InnerException;
                if (cex.ErrorMessageJa != null)
                {
                    Logger.Error("エラーメッセージ：" + cex.ErrorMessageJa);
                    
                }
                Logger.Exception(cex);
                MessageBoxUtil.Show(cex.Message, _errorMessage, MessageBoxButton.OK, MessageBoxUtilStatus.Failure);
                // CbtExceptionは何があってもエラーを吐いて終了させる

                AppUtil.Shutdown();
            }

            Logger.Error("未ハンドルの例外:" + e.Exception);

            MessageBoxUtil.Show(_errorMessage, _errorTitle, MessageBoxButton.OK, MessageBoxUtilStatus.Failure);
            AppUtil.Shutdown();
        }
    }
}
