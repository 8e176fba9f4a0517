using System.Collections.Generic;

namespace DalnoDex.Core.Models.Media
{
    /// <summary>
    /// The /media/check_version reply
    /// </summary>
    public class MediaResponse
    {
        public List<MediaItem> Medias { get; set; } = new List<MediaItem>();
    }

    /// <summary>
    /// One media file; Hash is the SHA-1 of its bytes.
    /// </summary>
    public class MediaItem
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Hash { get; set; }
    }
}
