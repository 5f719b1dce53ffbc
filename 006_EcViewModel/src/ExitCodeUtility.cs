/*
 * Tags an exception with an ExitCode enum value stored in Exception.Data under the key "ExitCode"
 * and reads that tag back. The setters write the tag. GetExitCode turns it into an int, and the
 * two Check methods tell whether it belongs to the general error group or to the DS group.
 * Exceptions that were never tagged read as -1 and fail both checks.
 */
using System;

namespace EcViewModel
{
	public static class ExitCodeUtility
	{
		static readonly string ExceptionExitCodeKey = "ExitCode";

		public enum ExitCode
		{
			DefaultCode = 0,

			CommonErrorCode = -1,
			InstallErrorCode = 2,

			ECATDataVersionErrorCode = 3,
			OpenErrorCode = 4,
			SaveErrorCode = 5,

			/// <summary>
			/// The DS group sets bit 16, so these codes begin at 65537 as ints and cannot clash
			/// with the small codes above.
			/// </summary>
			DS_SepcifiedVersionError = 0x00010001,
			DS_InstallError = 0x00010002,
			DS_EccVersionError = 0x00010003,
			DS_ECATVersionError = 0x00010004,
			DS_LoadError = 0x00010005,
			DS_WriteError = 0x00010006,
		}

		public static int GetExitCode(Exception exception)
		{
			// The cast yields null when the key is missing or holds something other than an
			// ExitCode.
			var exitCode = exception.Data[ExceptionExitCodeKey] as ExitCode?;

			if (exitCode != null && Enum.IsDefined(typeof(ExitCode), exitCode))
				return (int)exitCode;

			// Untagged exceptions and those with values that are not defined members give -1,
			// which is the same number as CommonErrorCode.
			return -1;
		}

		public static bool CheckExitCode(Exception exception)
		{
			var exitCode = exception.Data[ExceptionExitCodeKey] as ExitCode?;

			if (exitCode == null)
				return false;

			// Only Install, ECATDataVersion, Open and Save pass; DefaultCode and CommonErrorCode
			// return false.
			if ((exitCode != ExitCode.InstallErrorCode) &&
				(exitCode != ExitCode.ECATDataVersionErrorCode) &&
				(exitCode != ExitCode.OpenErrorCode) &&
				(exitCode != ExitCode.SaveErrorCode))
				return false;

			return true;
		}

		public static bool CheckDS_ExitCode(Exception exception)
		{
			var exitCode = exception.Data[ExceptionExitCodeKey] as ExitCode?;

			if (exitCode == null)
				return false;

			// Only the six DS_ values pass.
			if ((exitCode != ExitCode.DS_SepcifiedVersionError) &&
				(exitCode != ExitCode.DS_InstallError) &&
				(exitCode != ExitCode.DS_EccVersionError) &&
				(exitCode != ExitCode.DS_ECATVersionError) &&
				(exitCode != ExitCode.DS_LoadError) &&
				(exitCode != ExitCode.DS_WriteError))
				return false;

			return true;
		}

		public static void SetCommonErrorCode(Exception exception)
		{
			// Each setter overwrites any tag already on the exception.
			exception.Data[ExceptionExitCodeKey] = ExitCode.CommonErrorCode;
		}

		public static void SetInstallErrorCode(Exception exception)
		{
			exception.Data[ExceptionExitCodeKey] = ExitCode.InstallErrorCode;
		}

		public static void SetECATDataVersionErrorCode(Exception exception)
		{
			exception.Data[ExceptionExitCodeKey] = ExitCode.ECATDataVersionErrorCode;
		}

		public static void SetOpenErrorCode(Exception exception)
		{
			exception.Data[ExceptionExitCodeKey] = ExitCode.OpenErrorCode;
		}

		public static void SetSaveErrorCode(Exception exception)
		{
			exception.Data[ExceptionExitCodeKey] = ExitCode.SaveErrorCode;
		}


		public static void SetDS_SepcifiedVersionError(Exception exception)
		{
			exception.Data[ExceptionExitCodeKey] = ExitCode.DS_SepcifiedVersionError;
		}

		public static void SetDS_WriteError(Exception exception)
		{
			exception.Data[ExceptionExitCodeKey] = ExitCode.DS_WriteError;
		}
	}
}
