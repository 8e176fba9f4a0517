/*
 * Read-through file cache in front of another IExaminationRepository: Load returns the file at
 * _path when it exists, otherwise loads from the wrapped repository, writes that text to _path and
 * returns it, so later calls and later runs read the file instead.
 */
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Repositories
{
    public class CacheExaminationRepository : IExaminationRepository
    {
        private readonly IExaminationRepository _examinationRepository;
        private readonly string _path;

        public CacheExaminationRepository(IExaminationRepository examinationRepository, string path)
        {
            _examinationRepository = examinationRepository;
            _path = path;
        }

        public string Load()
        {
            // Any existing file counts as a hit, even an empty one.
            if (File.Exists(_path))
            {
                return File.ReadAllText(_path);
            }
            var response = _examinationRepository.Load();
            var directoryPath = Path.GetDirectoryName(_path);
            if (directoryPath != null)
            {
                Directory.CreateDirectory(directoryPath);
            }
            File.AppendAllText(_path, response);
            return response;
        }

        public Task<string> LoadAsync()
        {
            return Task.Run(() => Load());
        }

        public string Name
        {
            get;
            set;
        }
    }
}
