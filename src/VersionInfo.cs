/*
 * Holds the build version as a const string, which is copied into each use at compile time.
 */
namespace Derelicts
{
    public static class VersionInfo
    {
        public const string BUILD_VERSION = "EA.20171114.9550aeb8";
    }
}
