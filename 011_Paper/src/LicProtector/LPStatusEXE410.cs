/*
 * Defines the LicProtector status codes as a COM-visible enumeration. The TypeIdentifier and Guid
 * attributes let the runtime treat this local declaration as the same type as one declared with
 * those identifiers in another assembly.
 */
namespace LicProtector
{
	// Summary:
	//     Specifies the enumeration with LicProtector status codes.
	[System.Runtime.InteropServices.TypeIdentifier("2faa767a-6585-4ae0-b9f4-ea12c6c12a7c", "LicProtector.LPStatusEXE410")]
	[System.Runtime.InteropServices.Guid("9B8F3157-9E51-44F0-995D-3B4AA2CB26AE")]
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
		lpKeyAlreadyUsed = 257,
		lpKeyNotReadable = 258,
		lpNoItem = 4097,
		/// <summary>
		/// 16383 is 0x3FFF, so it shares bits with every code from 1 to 8192. The same happens with
		/// 257, which is 256 | 1. Compare statuses by equality, not by bitwise tests.
		/// </summary>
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
	}
}
