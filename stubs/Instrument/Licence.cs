// Stand-in of the method editor's framework, written from the plug-in's calls: the privilege
// roles and the licence check. The licence stand-in always refuses: no key, setting, environment
// variable or date passes it.
using System;
using System.Globalization;

namespace Brimerel.Prometheus.Privileges
{
	/// <summary>
	/// The licensed feature sets (roles) of the editor.
	/// </summary>
	public static class Role
	{
		/// <summary>A licensed feature set.</summary>
		public enum Set
		{
			None = 0,
			vDIA,
		}

		/// <summary>The user-visible name of a feature set.</summary>
		public static string GetUiNameOf(Set set, CultureInfo culture)
		{
			switch (set)
			{
				case Set.vDIA:
					return "Variable Data Independent Acquisition (vDIA)";
				default:
					return set.ToString();
			}
		}

		/// <summary>The feature set of a feature name such as "vDia" (case ignored); None when unknown.</summary>
		public static Set OfFeature(string feature)
		{
			Set set;
			if (!string.IsNullOrEmpty(feature) && Enum.TryParse(feature, true, out set) && Enum.IsDefined(typeof(Set), set))
			{
				return set;
			}
			return Set.None;
		}
	}

	/// <summary>
	/// The licence stand-in. There is no licence server here, so every feature is refused.
	/// </summary>
	public static class Licence
	{
		/// <summary>Whether a feature is licensed: always false.</summary>
		public static bool IsLicensed(string feature)
		{
			return false;
		}

		/// <summary>Whether a feature set is licensed: always false.</summary>
		public static bool IsLicensed(Role.Set set)
		{
			return false;
		}
	}
}
