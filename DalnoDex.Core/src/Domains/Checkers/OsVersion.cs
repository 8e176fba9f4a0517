/*
 * Holds a major, minor and build version number as settable properties.
 */
namespace DalnoDex.Core.Domains.Checkers
{
    public class OsVersion
    {
        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }
    }
}
