// Stand-in for the obfuscator's start-up hook, which HostIdentity and PkcsRsaProvider call.
// The real hook is not part of this project; this one does nothing.
namespace RuntimeBootstrap
{
    internal static class InitHelper
    {
        internal static void Initialize()
        {
        }
    }
}
