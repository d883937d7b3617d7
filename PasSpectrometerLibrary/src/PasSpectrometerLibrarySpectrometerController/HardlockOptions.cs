/*
 * Wraps a single hardlock interop object behind a lazily created instance and exposes its license
 * data with fallbacks. The Instance getter builds the object on first use and runs InitHardlock
 * once. If opening the hardlock throws, the wrapped object stays null, and every member then
 * returns a default (false, 0, an empty string, or null for Report) without calling it.
 * LicenseChecker reads license slots through GetSlot on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Garnotix.Interop.Hardlock;

namespace PasSpectrometerLibrarySpectrometerController
{
	internal class HardlockOptions
	{
		private const PTCHardlockApplications HardlockApplication = (PTCHardlockApplications)131072;
		private const PTCLicenseSourceType AnyLicenseSource = unchecked((PTCLicenseSourceType)(-1));

		/// <summary>
		/// Null when the hardlock could not be created or opened; every member tests it before use.
		/// </summary>
		private IHardlockProtection6 m_hardlock;
		private static HardlockOptions m_instance;
		/// <summary>
		/// Set in InitHardlock's finally block, so a failed open is not retried on later Instance
		/// calls.
		/// </summary>
		private bool m_initialized;

		public bool HardlockPresent
		{
			get
			{
				if (this.m_hardlock == null)
					return false;
				else
					return true;
			}
		}

		public int SerialNumber
		{
			get
			{
				if (this.m_hardlock == null)
					return 0;
				else
					return this.m_hardlock.SerialNumber;
			}
		}

		public int MaintenanceExpirationDate
		{
			get
			{
				if (this.m_hardlock == null)
					return 0;
				else
					return this.m_hardlock.MaintenanceExpirationDate;
			}
		}

		public string Warning
		{
			get
			{
				if (this.m_hardlock == null)
					return string.Empty;
				else
					return this.m_hardlock.Warning ?? string.Empty;
			}
		}

		public IEnumerable<string> Report
		{
			get
			{
				// Returns null, not an empty sequence, when there is no hardlock.
				if (this.m_hardlock == null)
					return null;
				IHardlockProtection6 mHardlock = this.m_hardlock;
				char[] chArray1 = new char[1] { '\n' };
				string[] strArray = mHardlock.Report.Split(chArray1);
				// Each line with exactly two tabs loses its first tab, e.g. "a\tb\tc" becomes
				// "ab\tc"; other lines are returned unchanged.
				for (int index = 0; index < strArray.Length; ++index)
				{
					string text = strArray[index];
					if (text.Count(c => c == '\t') == 2)
						strArray[index] = text.Remove(text.IndexOf('\t'), 1);
				}
				return strArray;
			}
		}

		public string LicensedToMessage
		{
			get
			{
				IHardlockProtection6 mHardlock = this.m_hardlock;
				string str = "";
				// Unlike Warning, a null from the hardlock is passed through here unchanged.
				if (mHardlock != null)
				{
					str = mHardlock.LicensedToMessage;
				}
				return str;
			}
		}

		public string LicensedTo
		{
			get
			{
				IHardlockProtection6 mHardlock = this.m_hardlock;
				string str = "";
				if (mHardlock != null)
				{
					str = mHardlock.LicensedTo;
				}
				return str;
			}
		}

		public static HardlockOptions Instance
		{
			get
			{
				if (HardlockOptions.m_instance == null)
					HardlockOptions.m_instance = new HardlockOptions();
				if (!HardlockOptions.m_instance.m_initialized)
					HardlockOptions.m_instance.InitHardlock();
				return HardlockOptions.m_instance;
			}
		}

		private void InitHardlock()
		{
			if (this.m_initialized)
				return;
			try
			{
				this.m_hardlock = new Garnotix.Interop.Hardlock.HardlockClass();
				this.m_hardlock.OpenEx(HardlockApplication, 2002U, AnyLicenseSource);
				this.m_hardlock.PeriodicVerification = true;
			}
			catch (Exception)
			{
				this.m_hardlock = null;
			}
			finally
			{
				this.m_initialized = true;
			}
		}

		/// <summary>
		/// Any nonzero slot value counts as set; without a hardlock every slot reads false.
		/// </summary>
		public bool GetSlot(PTCHardlockSlots slot)
		{
			if (this.m_hardlock == null)
				return false;
			else
				return this.m_hardlock.get_Slot(slot) != 0;
		}

		public string Advertisement(int date)
		{
			// Rejecting negatives first keeps the later cast to uint from turning a negative date
			// into a large positive value.
			if (date < 0)
				throw new ArgumentOutOfRangeException("date");
			if (this.m_hardlock == null)
				return string.Empty;
			else
				return this.m_hardlock.get_Advertisement((uint)date);
		}
	}
}
