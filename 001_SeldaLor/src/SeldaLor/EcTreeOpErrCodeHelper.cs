/*
 * Maps each ETreeOpErrCode to display text from the resource strings, as an extension method
 * callable as code.GetName(). Eight codes have their own strings, and every other value shares a
 * single fallback.
 */
namespace SeldaLor
{
    public static class EcTreeOpErrCodeHelper
    {
        public static string GetName(this ETreeOpErrCode input)
        {
            switch (input)
            {
                case ETreeOpErrCode.EBuildSubTree:
                    return AppStrings.ResourceStrings.fL();
                case ETreeOpErrCode.EInvalidSubTree:
                    return AppStrings.ResourceStrings.fl();
                case ETreeOpErrCode.EInvalidRefSlaveCount:
                    return AppStrings.ResourceStrings.fM();
                case ETreeOpErrCode.EInvalidConnectionCount:
                    return AppStrings.ResourceStrings.fm();
                case ETreeOpErrCode.EMissingGroupMembers:
                    return AppStrings.ResourceStrings.fN();
                case ETreeOpErrCode.ENoCompatiblePortFound:
                    return AppStrings.ResourceStrings.fn();
                case ETreeOpErrCode.ESlaveConnectedToHcGroup:
                    return AppStrings.ResourceStrings.fO();
                case ETreeOpErrCode.ESlaveHasCopyLinks:
                    return AppStrings.ResourceStrings.fo();
                // Codes not listed above, including any added to the enum later, fall back to fP()
                // rather than throwing.
                default:
                    return AppStrings.ResourceStrings.fP();
            }

        }
    }
}
