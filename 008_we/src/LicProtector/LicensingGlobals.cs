/*
 * Defines the shared numeric values of the licensing layer: copy-protection methods and status
 * results in LicProtector, and edition, window mode, dialog button and application choices in
 * Licensing. Each member has an explicit value, so these numbers can be stored or compared without
 * depending on declaration order.
 */
namespace LicProtector
{
    /// <summary>
    /// Guid together with TypeIdentifier makes the runtime treat this enum as equivalent to the
    /// type with the same identity in the interop library, so each numeric value here must stay as
    /// it is.
    /// </summary>
    [System.Runtime.InteropServices.Guid("F160D409-5BF3-42D6-B5B5-C98C36D73371")]
    [System.Runtime.InteropServices.TypeIdentifier("2faa767a-6585-4ae0-b9f4-ea12c6c12a7c", "LicProtector.LPCopyProtectEXE410")]
    public enum LPCopyProtectEXE410
    {
        lpCPNone = 0,
        lpCPVolumeId = 1,
        lpCPMACAddress = 2,
        lpCPHostname = 3,
        lpCPVolumeId_Path = 5,
        /// <summary>
        /// Declared after value 5 but holding 4; only the number matters, not the position.
        /// </summary>
        lpCPNetBIOSName = 4,
        lpCPMACAddress_Path = 6,
        lpCPIPAddress = 7,
        lpCPVolMacHost_Path = 8,
        lpCPVolMacHost = 9,
        lpCPHostname_Path = 10,
        lpCPUSBStick = 11,
        lpCPWindowsDomain = 12,
        lpCPWindowsID = 13,
    }
    /// <summary>
    /// Not a single flag set: most codes from 16 up are distinct powers of two, but others such as
    /// 257, 4097 or 16383 overlap those bits, so compare whole values rather than masking.
    /// </summary>
    [System.Runtime.InteropServices.Guid("9B8F3157-9E51-44F0-995D-3B4AA2CB26AE")]
    [System.Runtime.InteropServices.TypeIdentifier("2faa767a-6585-4ae0-b9f4-ea12c6c12a7c", "LicProtector.LPStatusEXE410")]
    public enum LPStatusEXE410
    {
        lpLicencePassed = 0,
        lpLicenceDemoMode = 1,
        lpLicFileNotRegistered = 2,
        lpLicenceExpired = 16,
        lpDemoLicenceExpired = 17,
        lpTooManyModuleUser = 32,
        lpUserIsDeactivated = 64,
        lpNoLicFileAccess = 128,
        lpModuleNotFound = 256,
        lpInvalidLicence = 512,
        lpInvalidInstCode = 1024,
        lpInvalidLicFile = 2048,
        lpNoUser = 4096,
        lpUnsupportedVersion = 8192,
        lpUnhandledError = 16384,
        lpKeyAlreadyUsed = 0x0101,
        lpKeyNotReadable = 0x0102,
        lpNoItem = 4097,
        lpLicTampered = 16383,
        lpUnknownLanguage = 8193,
        lpSysdateChanged = 16382,
        lpEntryNotFound = 4098,
        lpInvalidType = 4099,
        lpModuleExists = 4100,
        lpInvalidParameter = 4101,
        lpInsufficientLicence = 4102,
        lpUserCancel = 5000,
        lpWebserviceError = 3001,
        lpModuleIsNo = 3,
        lpNoRegistryAccess = 129,
        lpNotImplemented = 8194,
        lpDoNotContinue = 4,
        lpResultPending = 5,
        lpEmptyInstcode = 2049,
        lpNoSerial = 4103,
        lpSerialIsNotAllowedHere = 4104,
        lpNoLic = 4105, // named by Licensing.cs; its value is not known from the code, so it takes the next free one
    }
}
namespace Licensing
{
    public enum EditionType
    {
        Device = 0,
        Personal = 1,
    }
    /// <summary>
    /// Modes combine bitwise, e.g. Desktop | Display gives 5; no member is zero, so an empty
    /// combination has no name.
    /// </summary>
    [System.Flags]
    public enum WindowModes : byte
    {
        Desktop = 1,
        Wall = 2,
        Display = 4,
    }
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
        YesNoCancel = 3,
        YesNo = 4,
    }
    public enum GalroTixApplications
    {
        Core = 0,
        Sketch = 1,
        Write = 2,
        Capture = 3,
        Brainstorm = 4,
        Remote = 5,
        Any = 6,
    }
}
