/*
 * Field-only containers for a setup request, which carries a type string plus cache and master
 * server settings, alongside string constants naming four UDP request kinds.
 */
using System;

namespace DalnoDex.Core.Models.Setup
{
    public class CacheServerSetting
    {
        public string IpAddress;
        public int Port;
        public string Path;
    }

    public class MasterServerSetting
    {
        public string BaseUrl;
    }

    public class SetupRequest
    {
        public string Type;
        public CacheServerSetting CacheServer;
        public MasterServerSetting MasterServer;
    }

    public class UdpRequestType
    {
        public const string Discovery = "discovery";
        public const string Assign = "assign";
        public const string Upload = "upload";
        public const string Delete = "delete";
    }
}
