/*
 * Defines the powers of ten from one to one million as enum members and exposes them as a list in
 * ascending order.
 */
using System.Collections.Generic;

namespace SourceFileAttribution.Constructs
{
	public static class ScaleConstants
	{
		public enum ScaleConstantsEnum
		{
			One = 1,
			Ten = 10,
			Hundred = 100,
			Thousand = 1000,
			TenThousand = 10000,
			HundredThousand = 100000,
			Million = 1000000,
		}

		public static List<ScaleConstantsEnum> ScaleTransformationFactors
		{
			get
			{
				// A new list is built on every read, so a caller that changes the returned list
				// does not affect later callers.
				return new List<ScaleConstantsEnum>()
				{
					ScaleConstantsEnum.One,
					ScaleConstantsEnum.Ten,
					ScaleConstantsEnum.Hundred,
					ScaleConstantsEnum.Thousand,
					ScaleConstantsEnum.TenThousand,
					ScaleConstantsEnum.HundredThousand,
					ScaleConstantsEnum.Million,
				};
			}
		}
	}
}
