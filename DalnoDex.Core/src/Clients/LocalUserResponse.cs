/*
 * Reads and writes a per-user index file and checks for a per-user success file. Both paths come
 * from Client.EnvironmentService, using LocalUser.UserId and LocalUser.MacAddress. Add is the main
 * path: it loads the index or starts an empty one, then finds or creates the entry for one file.
 * It then calls Save, which writes the JSON and calls LocalUser.Add. Any failure inside Add is
 * logged and rethrown as a CbtException of type CantUpdateUserIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using System.Security.Cryptography;
using System.IO;

namespace DalnoDex.Core.Clients
{
    public class LocalUserUserIndex : LocalServiceBase
    {
        public LocalUser LocalUser { get; }

        public LocalUserUserIndex(LocalUser localUser)
            : base(localUser.Client)
        {
            LocalUser = localUser;
        }

        public System.IO.FileStream OpenRead()
        {
            // Unlike Load, this does not check for the file first, so a missing index surfaces as
            // the exception from File.OpenRead.
            return System.IO.File.OpenRead(Client.EnvironmentService.GetUserIndexPath(LocalUser.UserId, LocalUser.MacAddress));
        }

        public DalnoDex.Core.Models.UserData.UserIndex Load()
        {
            var path = Client.EnvironmentService.GetUserIndexPath(LocalUser.UserId, LocalUser.MacAddress);
            // A missing index is not an error here; Add relies on this null to start a fresh
            // UserIndex.
            if (!FileUtil.Exists(path)) return null;
            var s = FileUtil.ReadAllText(path);
            return CoreJsonConverter.DeserializeObject<DalnoDex.Core.Models.UserData.UserIndex>(s);
        }

        public void Save(DalnoDex.Core.Models.UserData.UserIndex userIndex)
        {
            var path = Client.EnvironmentService.GetUserIndexPath(LocalUser.UserId, LocalUser.MacAddress);
            var s = CoreJsonConverter.SerializeObject(userIndex);
            FileUtil.WriteAllText(path, s);
            // LocalUser.Add runs only after the write returns, so it is skipped when writing
            // throws.
            LocalUser.Add();
        }

        public void AddResponse(string path, string hash = null)
        {
            Add(DalnoDex.Core.Models.UserData.UserIndexType.Responses, path, hash);
        }

        public void Add(DalnoDex.Core.Models.UserData.UserIndexType type, string path, string hash)
        {
            try
            {
                var userIndex = Load() ?? new DalnoDex.Core.Models.UserData.UserIndex();
                // With no hash given, the file at path is read and the HashUtil.Sha1Digest result
                // upper-cased, so path must then exist and be readable. A caller-supplied hash is
                // stored as given, with no case change.
                hash = hash ?? HashUtil.Sha1Digest(FileUtil.ReadAllBytes(path)).ToUpper();
                List<DalnoDex.Core.Models.UserData.UserIndexEntry> entries = null;
                switch (type)
                {
                    case DalnoDex.Core.Models.UserData.UserIndexType.Responses:
                        // Each list is created on first use and stored back on the index, so a
                        // null list in the JSON becomes an empty one instead of failing.
                        entries = userIndex.Responses ??= new List<DalnoDex.Core.Models.UserData.UserIndexEntry>();
                        break;
                    case DalnoDex.Core.Models.UserData.UserIndexType.Sounds:
                        entries = userIndex.Sounds ??= new List<DalnoDex.Core.Models.UserData.UserIndexEntry>();
                        break;
                    case DalnoDex.Core.Models.UserData.UserIndexType.Logs:
                        entries = userIndex.Logs ??= new List<DalnoDex.Core.Models.UserData.UserIndexEntry>();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type));
                }

                var file = System.IO.Path.GetFileName(path);
                // Entries are matched by file name only, so /a/x.json and /b/x.json share one
                // entry and the later call overwrites its hash.
                var entry = entries.FirstOrDefault(e => e.File == file);
                if (entry != null)
                {
                    entry.Hash = hash;
                }
                else
                {
                    entries.Add(new DalnoDex.Core.Models.UserData.UserIndexEntry { File = file, Hash = hash });
                }
                Save(userIndex);
            }
            catch (System.IO.IOException e)
            {
                Logger.Exception(e);
                throw new CbtException(CbtExceptionType.CantUpdateUserIndex, e);
            }
            catch (Exception e)
            {
                // This also catches the ArgumentOutOfRangeException thrown above for an unknown
                // type, so callers see CantUpdateUserIndex for that case too.
                Logger.Exception(e);
                throw new CbtException(CbtExceptionType.CantUpdateUserIndex, e);
            }
        }
    }

    public class LocalUserSuccess : LocalServiceBase
    {
        public LocalUser LocalUser { get; }

        public LocalUserSuccess(LocalUser localUser)
            : base(localUser.Client)
        {
            LocalUser = localUser;
        }

        public bool Exists()
        {
            var path = Client.EnvironmentService.GetUserSuccessPath(LocalUser.UserId, LocalUser.MacAddress);
            return FileUtil.Exists(path);
        }
    }
}
