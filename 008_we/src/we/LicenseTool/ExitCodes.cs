/*
 * Numeric exit codes; AlreadyActivated shares 0 with Success, so both outcomes reach a caller as
 * the same code, and converting 0 back to a name cannot tell them apart.
 */
namespace we.LicenseTool
{
    public enum ExitCodes
    {
        Success = 0,
        AlreadyActivated = 0,
        ModuleDoesNotExist = 1,
        CannotOpenFile = 2,
        CannotFindFileOrModuleForSerial = 3,
        UnsupportedLicenseFile = 4,
        InvalidSerialNumber = 5,
        CopyProtectionError = 6,
        ConnectionFailed = 7,
        MaximumUsageExceeded = 8,
        ModuleWasNotActivated = 9,
        UnknownError = 10,
        InvalidArguments = 11,
        AppIsInTrialMode = 12,
        AppIsNotActivated = 13
    }
}
