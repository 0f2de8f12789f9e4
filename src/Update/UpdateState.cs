/*
 * Names update stages; NONE, declared first, is the enum's zero default.
 */
namespace Branevan.Update
{
    public enum UpdateState
    {
        NONE,
        CHECKING,
        CHECKING_UPDATER,
        DOWNLOADING_UPDATER,
        DOWNLOADING_UPDATE,
        VERIFYING_UPDATER,
        VERIFYING_UPDATE_PACKAGE,
        NEED_RESTART
    }
}
