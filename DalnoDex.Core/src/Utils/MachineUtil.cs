/*
 * Returns the machine setting stored as JSON at the environment's machine file path, or on first
 * run creates one with a fresh random key and writes it there.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils.Json;
using System;
using System.IO;

namespace DalnoDex.Core.Utils
{
    public static class MachineUtil
    {
        public static MachineSetting LoadOrCreateMachineSetting(IEnvironmentService environmentService)
        {
            string path = environmentService.GetMachineFilePath();
            if (File.Exists(path))
            {
                return CoreJsonConverter.DeserializeObject<MachineSetting>(FileUtil.ReadAllText(path));
            }

            // Format "N" gives 32 hex digits without hyphens.
            var machineKey = Guid.NewGuid().ToString("N");
            var s = new MachineSetting() { MachineKey = machineKey };
            File.WriteAllText(path, CoreJsonConverter.SerializeObject(s));
            return s;
        }
    }
}
