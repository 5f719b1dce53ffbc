/*
 * Error codes for tree operations, implicitly numbered 0 to 8; EUnknown, at 0, is the default
 * value.
 */
namespace SeldaLor
{
    public enum ETreeOpErrCode
    {
        EUnknown,
        EBuildSubTree,
        EInvalidSubTree,
        EInvalidRefSlaveCount,
        EInvalidConnectionCount,
        EMissingGroupMembers,
        ENoCompatiblePortFound,
        ESlaveConnectedToHcGroup,
        ESlaveHasCopyLinks
    }
}
