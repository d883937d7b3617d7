/*
 * Decides whether the entry assembly may use the library, and sets the static Predict and
 * PredictLayerThickness flags as a side effect of Check. Check reads the GUID attribute of the
 * entry assembly, or of the calling assembly when there is no entry assembly. It compares that
 * GUID with four known values and, for some of them, reads hardlock slots through
 * HardlockOptions.Instance. When Check returns false early, the flags keep their previous values,
 * so they are meaningful only after a successful Check.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Garnotix.Interop.Hardlock;

namespace PasSpectrometerLibrarySpectrometerController
{
	internal static class LicenseChecker
	{
		private const PTCHardlockSlots SlotProduct = (PTCHardlockSlots)10;
		private const PTCHardlockSlots SlotPredictLayerThickness = (PTCHardlockSlots)12;
		private const PTCHardlockSlots SlotPredict = (PTCHardlockSlots)13;
		private const PTCHardlockSlots SlotFiberProduct = (PTCHardlockSlots)20;
		private const PTCHardlockSlots SlotDefault = (PTCHardlockSlots)31;

		public static bool PredictLayerThickness { get; private set; }

		public static bool Predict { get; private set; }

		public static bool Check()
		{
			Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
			// Matches the attribute by type name, ignoring case, and takes its first constructor
			// argument as the GUID text.
			CustomAttributeData guidAttribute = assembly.CustomAttributes.FirstOrDefault(e => e.AttributeType.Name.Equals("GuidAttribute", StringComparison.OrdinalIgnoreCase));
			object guidValue = guidAttribute == null ? null : guidAttribute.ConstructorArguments.FirstOrDefault().Value;
			string str = guidValue == null ? null : guidValue.ToString();
			if (string.IsNullOrEmpty(str))
			{
				throw new WarningException("Can't check license");
			}
			// For this GUID the product slot is required; both feature flags then follow their own
			// slots.
			if (str.Equals("2df7df96-112c-449f-892d-246aa02b7171", StringComparison.OrdinalIgnoreCase))
			{
				if (!HardlockOptions.Instance.GetSlot(SlotProduct))
				{
					return false;
				}
				LicenseChecker.Predict = HardlockOptions.Instance.GetSlot(SlotPredict);
				LicenseChecker.PredictLayerThickness = HardlockOptions.Instance.GetSlot(SlotPredictLayerThickness);
				return true;
			}
			if (str.Equals("4ce3a222-6e89-4df6-b190-5d3924413a55", StringComparison.OrdinalIgnoreCase))
			{
				LicenseChecker.Predict = true;
				LicenseChecker.PredictLayerThickness = true;
				return true;
			}
			if (str.Equals("a473801d-9374-4d36-871e-d85245bf809b", StringComparison.OrdinalIgnoreCase))
			{
				// Here one slot governs the result and both flags together.
				bool licensed = HardlockOptions.Instance.GetSlot(SlotFiberProduct);
				LicenseChecker.Predict = licensed;
				LicenseChecker.PredictLayerThickness = licensed;
				return licensed;
			}
			if (str.Equals("3500c69c-84b1-406d-80e5-3de86d8f3ca9", StringComparison.OrdinalIgnoreCase))
			{
				LicenseChecker.Predict = true;
				LicenseChecker.PredictLayerThickness = true;
				return true;
			}
			// Any other GUID is accepted; the default slot only decides the feature flags, so a
			// missing hardlock still returns true with both flags false.
			bool flag = HardlockOptions.Instance.GetSlot(SlotDefault);
			LicenseChecker.Predict = flag;
			LicenseChecker.PredictLayerThickness = flag;
			return true;
		}
	}
}
