/*
 * Declares the logging sink that Process.Log forwards to, plus an external data target and a
 * logging switch.
 */
using System;

namespace ZenvoTra
{
    public interface ILogger
    {
        /**
         * set external data
         **/
        IExternalData ExternalData { get; set; }

        /**
         * LOG
         **/
        void Log(string comment, Object data, string type);

        /**
         * is logging
         **/
        bool IsLogging { get; set; }


    }
}
