/*
 * Reads the whole text of one local file, either synchronously or on a thread-pool task; Name is
 * only the label passed to the constructor and stays null when it is omitted.
 */
using System.IO;
using System.Threading.Tasks;

namespace DalnoDex.Core.Repositories
{
    public class FileExaminationRepository : IExaminationRepository
    {
        private readonly string _filePath;

        public FileExaminationRepository(string filePath, string name = null)
        {
            _filePath = filePath;
            Name = name;
        }

        public string Load()
        {
            // A missing file surfaces as the StreamReader's exception, because nothing is caught
            // here.
            using (var reader = new StreamReader(_filePath))
            {
                return reader.ReadToEnd();
            }
        }

        public Task<string> LoadAsync()
        {
            return Task.Run(async () =>
            {
                using (var reader = File.OpenText(_filePath))
                {
                    return await reader.ReadToEndAsync();
                }
            });
        }

        public string Name { get; private set; }
    }
}
