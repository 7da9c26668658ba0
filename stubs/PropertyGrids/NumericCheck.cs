// Stand-in of the method editor's framework, written from the plug-in's calls: NumericCheck and its number handling.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
	/// <summary>
	/// Limits, digits, units and substitute texts of a numeric property. Minimum, maximum and the
	/// increments are numbers (invariant culture) or names of members of the view.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public sealed class NumericCheckAttribute : Attribute
	{
		public NumericCheckAttribute(string minimum, string maximum)
			: this(minimum, maximum, 0, null, null)
		{
		}

		public NumericCheckAttribute(string minimum, string maximum, double fractionalDigits)
			: this(minimum, maximum, fractionalDigits, null, null)
		{
		}

		public NumericCheckAttribute(string minimum, string maximum, double fractionalDigits, string increment)
			: this(minimum, maximum, fractionalDigits, increment, null)
		{
		}

		public NumericCheckAttribute(string minimum, string maximum, double fractionalDigits, string increment, string minimumIncrement)
		{
			Minimum = minimum;
			Maximum = maximum;
			FractionalDigits = (int)fractionalDigits;
			Increment = increment;
			MinimumIncrement = minimumIncrement;
		}

		/// <summary>Number or member name.</summary>
		public string Minimum { get; }

		/// <summary>Number or member name.</summary>
		public string Maximum { get; }

		public int FractionalDigits { get; }

		/// <summary>Step of the up/down buttons: number or member name (null: one unit of the last digit).</summary>
		public string Increment { get; }

		/// <summary>Granularity of values: number or member name; values are rounded to a multiple of it.</summary>
		public string MinimumIncrement { get; }

		/// <summary>Unit list "base;other=factor;..."; values are shown in the first unit.</summary>
		public string Units { get; set; }

		/// <summary>Texts for the minimum, separated by ';'. The first is shown, each one is accepted ("" = empty entry).</summary>
		public string MinimumSubstitutes { get; set; }

		/// <summary>Texts for fixed values, "text=value;...": shown for the value, accepted regardless of the limits.</summary>
		public string Substitutes { get; set; }

		/// <summary>"e+": scientific notation with FractionalDigits digits of mantissa.</summary>
		public string Format { get; set; }

		public decimal GetMinimum(object owner)
		{
			return NumberText.Limit(owner, Minimum, decimal.MinValue);
		}

		public decimal GetMaximum(object owner)
		{
			return NumberText.Limit(owner, Maximum, decimal.MaxValue);
		}

		public decimal GetIncrement(object owner)
		{
			decimal step = NumberText.Limit(owner, Increment, 0m);
			return step > 0 ? step : NumberText.Power10(-FractionalDigits);
		}

		public IList<IUnit> GetUnits()
		{
			return string.IsNullOrEmpty(Units) ? new List<IUnit>() : Unit.ParseUnits(Units);
		}

		/// <summary>(text, value) pairs of Substitutes.</summary>
		public IList<ValueReplacement> GetSubstitutes()
		{
			var result = new List<ValueReplacement>();
			if (string.IsNullOrEmpty(Substitutes))
			{
				return result;
			}
			foreach (string part in Substitutes.Split(';'))
			{
				int equals = part.LastIndexOf('=');
				if (equals < 0)
				{
					continue;
				}
				result.Add(new ValueReplacement(part.Substring(0, equals).Trim(),
					decimal.Parse(part.Substring(equals + 1), NumberStyles.Float, CultureInfo.InvariantCulture)));
			}
			return result;
		}

		/// <summary>The texts standing for the minimum.</summary>
		public IList<string> GetMinimumSubstitutes()
		{
			if (MinimumSubstitutes == null)
			{
				return new List<string>();
			}
			return MinimumSubstitutes.Split(';').Select(s => s.Trim()).ToList();
		}

		/// <summary>The text shown for a value; a value at or below the minimum (a stored "auto") shows the minimum's text.</summary>
		public string FormatValue(object owner, decimal? value, CultureInfo culture)
		{
			if (!value.HasValue)
			{
				return "";
			}
			foreach (var substitute in GetSubstitutes())
			{
				if (substitute.Value == value.Value && substitute.Name.Length > 0)
				{
					return substitute.Name;
				}
			}
			var minimumTexts = GetMinimumSubstitutes();
			if (minimumTexts.Count > 0 && minimumTexts[0].Length > 0 && value.Value <= GetMinimum(owner))
			{
				return minimumTexts[0];
			}
			var units = GetUnits();
			IUnit shown = units.FirstOrDefault();
			decimal number = shown == null ? value.Value : value.Value / shown.Factor;
			string text = NumberText.Format(number, FractionalDigits, Format, culture);
			if (shown != null && shown.Name.Length > 0)
			{
				text += " " + shown.Name;
			}
			return text;
		}

		/// <summary>
		/// Parses a text into a value within the limits. Throws FormatException or ArgumentException
		/// with the reason.
		/// </summary>
		public decimal ParseValue(object owner, string text, CultureInfo culture)
		{
			string trimmed = (text ?? "").Trim();
			decimal minimum = GetMinimum(owner);
			decimal maximum = GetMaximum(owner);
			// The minimum's own text first, so what is shown for the minimum reads back as the minimum
			// (Sim_MsMsView's dynamic exclusion names "auto" in both lists).
			foreach (string name in GetMinimumSubstitutes())
			{
				if (string.Equals(name, trimmed, StringComparison.CurrentCultureIgnoreCase))
				{
					return minimum;
				}
			}
			foreach (var substitute in GetSubstitutes())
			{
				if (string.Equals(substitute.Name, trimmed, StringComparison.CurrentCultureIgnoreCase))
				{
					return substitute.Value;
				}
			}
			if (trimmed.Length == 0)
			{
				throw new FormatException("a value is required");
			}
			decimal value = NumberText.ParseWithUnit(trimmed, GetUnits(), culture);
			value = NumberText.Round(value, FractionalDigits, Format);
			decimal granularity = NumberText.Limit(owner, MinimumIncrement, 0m);
			if (granularity > 0)
			{
				value = Math.Round(value / granularity, 0, MidpointRounding.AwayFromZero) * granularity;
			}
			NumberText.CheckLimits(value, minimum, maximum, culture);
			return value;
		}
	}

	/// <summary>
	/// Reads members of views by name: properties, fields and parameterless methods of any visibility.
	/// </summary>
	internal static class MemberValues
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		public static bool Exists(object owner, string name)
		{
			return Find(owner, name) != null;
		}

		public static object Read(object owner, string name)
		{
			if (owner == null)
			{
				throw new ArgumentNullException(nameof(owner));
			}
			MemberInfo member = Find(owner, name);
			switch (member)
			{
				case PropertyInfo property:
					return property.GetValue(owner, null);
				case FieldInfo field:
					return field.GetValue(owner);
				case MethodInfo method:
					return method.Invoke(owner, null);
			}
			throw new MissingMemberException(owner.GetType().Name, name);
		}

		static MemberInfo Find(object owner, string name)
		{
			if (owner == null || string.IsNullOrEmpty(name))
			{
				return null;
			}
			for (Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				var property = type.GetProperties(All | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
				if (property != null)
				{
					return property;
				}
				var field = type.GetField(name, All | BindingFlags.DeclaredOnly);
				if (field != null)
				{
					return field;
				}
				var method = type.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0 && m.ReturnType != typeof(void));
				if (method != null)
				{
					return method;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Number texts: formatting with digits, parsing with units, limit checks.
	/// </summary>
	internal static class NumberText
	{
		const NumberStyles Styles = NumberStyles.Float | NumberStyles.AllowThousands;

		/// <summary>A limit given as a number (invariant) or a member name; fallback when null or empty.</summary>
		public static decimal Limit(object owner, string limit, decimal fallback)
		{
			if (string.IsNullOrEmpty(limit))
			{
				return fallback;
			}
			decimal number;
			if (decimal.TryParse(limit, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				return number;
			}
			object value = MemberValues.Read(owner, limit);
			return value == null ? fallback : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
		}

		public static decimal Power10(int exponent)
		{
			decimal result = 1m;
			for (int i = 0; i < Math.Abs(exponent); i++)
			{
				result = exponent > 0 ? result * 10m : result / 10m;
			}
			return result;
		}

		/// <summary>Shows a number with a fixed count of decimals, or in "e+" notation.</summary>
		public static string Format(decimal value, int digits, string format, CultureInfo culture)
		{
			if (format == "e+")
			{
				return value.ToString("0." + new string('0', Math.Max(digits, 0)) + "e+0", culture).Replace(".e", "e");
			}
			if (!string.IsNullOrEmpty(format))
			{
				return value.ToString(format, culture);
			}
			return value.ToString("F" + Math.Max(digits, 0), culture);
		}

		/// <summary>A number without trailing zeros, for messages.</summary>
		public static string Plain(decimal value, CultureInfo culture)
		{
			return value.ToString("0.############", culture);
		}

		/// <summary>Rounds to the digits shown (for "e+", to the digits of the mantissa).</summary>
		public static decimal Round(decimal value, int digits, string format)
		{
			if (format == "e+")
			{
				if (value == 0)
				{
					return 0;
				}
				int exponent = (int)Math.Floor(Math.Log10((double)Math.Abs(value)));
				decimal scale = Power10(exponent - digits);
				return Math.Round(value / scale, 0, MidpointRounding.AwayFromZero) * scale;
			}
			return Math.Round(value, Math.Max(0, Math.Min(28, digits)), MidpointRounding.AwayFromZero);
		}

		public static bool TryParse(string text, CultureInfo culture, out decimal value)
		{
			text = (text ?? "").Trim();
			if (decimal.TryParse(text, Styles, culture, out value))
			{
				return true;
			}
			return !ReferenceEquals(culture, CultureInfo.InvariantCulture)
				&& culture.NumberFormat.NumberDecimalSeparator != "."
				&& culture.NumberFormat.NumberGroupSeparator != "."
				&& decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}

		/// <summary>
		/// Parses "number [unit]" into the base unit. A bare number is in the unit named "" when the list
		/// has one, else in bareFactor (the first unit when not given).
		/// </summary>
		public static decimal ParseWithUnit(string text, IList<IUnit> units, CultureInfo culture, decimal? bareFactor = null)
		{
			decimal factor;
			decimal number;
			if (TryParseWithUnit(text, units, culture, out number, out factor, out bool hadUnit))
			{
				if (!hadUnit && bareFactor.HasValue)
				{
					factor = bareFactor.Value;
				}
				return number * factor;
			}
			string unitNames = string.Join(", ", units.Where(u => u.Name.Length > 0).Select(u => u.Name));
			throw new FormatException("'" + text.Trim() + "' is not a number" + (unitNames.Length > 0 ? " (units: " + unitNames + ")" : ""));
		}

		/// <summary>Splits off a unit name (longest first, ignoring case) and parses the number.</summary>
		public static bool TryParseWithUnit(string text, IList<IUnit> units, CultureInfo culture, out decimal number, out decimal factor, out bool hadUnit)
		{
			text = (text ?? "").Trim();
			hadUnit = false;
			foreach (IUnit unit in units.Where(u => u.Name.Length > 0).OrderByDescending(u => u.Name.Length))
			{
				if (text.EndsWith(unit.Name, StringComparison.CurrentCultureIgnoreCase)
					&& TryParse(text.Substring(0, text.Length - unit.Name.Length), culture, out number))
				{
					factor = unit.Factor;
					hadUnit = true;
					return true;
				}
			}
			IUnit bare = units.FirstOrDefault(u => u.Name.Length == 0) ?? units.FirstOrDefault();
			factor = bare == null ? 1m : bare.Factor;
			return TryParse(text, culture, out number);
		}

		public static void CheckLimits(decimal value, decimal minimum, decimal maximum, CultureInfo culture)
		{
			if (value < minimum)
			{
				throw new ArgumentException(Plain(value, culture) + " is below the minimum " + Plain(minimum, culture));
			}
			if (value > maximum)
			{
				throw new ArgumentException(Plain(value, culture) + " is above the maximum " + Plain(maximum, culture));
			}
		}
	}
}
