/*
 * Returns the fixed major, minor and build numbers given at construction (build defaults to 0) as
 * a new three-element array on each call.
 */
namespace DalnoDex.Core.Domains.Checkers
{
    public class DummyOsVersionDetector : IOsVersionDetector
    {
        private readonly int _major;

        private readonly int _minor;

        private readonly int _build;

        public DummyOsVersionDetector(int major, int minor, int build = 0)
        {
            _major = major;
            _minor = minor;
            _build = build;
        }

        public int[] Detect()
        {
            return new[] { _major, _minor, _build };
        }
    }
}
