/*
 * Deserialized reply to the app version check; all four values are kept as plain strings.
 */
using DalnoDex.Core.Models;
using System;

namespace DalnoDex.Core.Clients
{
    public class CheckVersionResponse : ICbtResponse
    {
        public string Status
        {
            get;
            set;
        }
        public string Version
        {
            get;
            set;
        }
        public string Url
        {
            get;
            set;
        }
        public string Filename
        {
            get;
            set;
        }
    }
}
