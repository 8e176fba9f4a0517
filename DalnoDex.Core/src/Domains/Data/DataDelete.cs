/*
 * Removes the environment's data folder or users folder, including everything inside it. Each
 * removal logs the path, logs a note when the folder is absent, and logs completion. The async
 * variants run the same synchronous work on a thread-pool task.
 */
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Domains.Data
{
    public class DataDelete
    {
        private readonly IEnvironmentService _environmentService;

        public DataDelete(IEnvironmentService environmentService)
        {
            _environmentService = environmentService;
        }

        public void DeleteDataFolder()
        {
            var dataFolder = _environmentService.GetDataFolder();
            Logger.Info($"Admin.Delete DataFolder={dataFolder}");
            // Checking first means a missing folder is only logged instead of making
            // Directory.Delete throw.
            if (Directory.Exists(dataFolder))
            {
                // The recursive flag removes all files and subfolders; without it a non-empty
                // folder would throw.
                Directory.Delete(dataFolder, true);
            }
            else
            {
            Logger.Info($"Admin.Delete Not Exist={dataFolder}");
            }
            Logger.Info($"Admin.Delete Complete");
        }

        public Task DeleteDataFolderAsync()
        {
            // Runs the blocking delete off the caller's thread; any IO exception surfaces when the
            // returned task is awaited.
            return Task.Run(() =>
            {
                this.DeleteDataFolder();
            });
        }

        public void DeleteUsersFolder()
        {
            var usersFolder = _environmentService.GetUsersFolder();
            Logger.Info($"Admin.Delete UsersFolder={usersFolder}");
            if (Directory.Exists(usersFolder))
            {
                Directory.Delete(usersFolder, true);
            }
            else
            {
            Logger.Info($"Admin.Delete Not Exist={usersFolder}");
            }
            Logger.Info($"Admin.Delete Complete");
        }

        public Task DeleteUsersFolderAsync()
        {
            return Task.Run(() =>
            {
                this.DeleteUsersFolder();
            });
        }
    }
}
