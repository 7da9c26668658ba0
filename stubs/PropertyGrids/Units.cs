// Stand-in of the method editor's framework, written from the plug-in's calls: units, unit lists and display keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
	/// <summary>
	/// One unit of a unit list: a name and the factor that turns a value in this unit into the base unit.
	/// </summary>
	public interface IUnit
	{
		/// <summary>Name as typed and shown ("" for a bare number).</summary>
		string Name { get; }

		/// <summary>Value in the base unit = value in this unit * Factor.</summary>
		decimal Factor { get; }
	}
}

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// A unit of a unit list, parsed from texts like "s;ms=0.001;min=60".
	/// </summary>
	public class Unit : IUnit
	{
		public Unit(string name, decimal factor)
		{
			if (factor <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(factor), "A unit factor must be positive.");
			}
			Name = name ?? "";
			Factor = factor;
		}

		public string Name { get; }

		public decimal Factor { get; }

		/// <summary>
		/// Parses "name[=factor];name[=factor];..." (factor in invariant culture, 1 when left out).
		/// The first unit is the one values are shown in. An empty name stands for a bare number.
		/// </summary>
		public static IList<IUnit> ParseUnits(string text)
		{
			var units = new List<IUnit>();
			if (text == null)
			{
				return units;
			}
			foreach (string part in text.Split(';'))
			{
				string name = part;
				decimal factor = 1m;
				int equals = part.IndexOf('=');
				if (equals >= 0)
				{
					name = part.Substring(0, equals);
					string factorText = part.Substring(equals + 1).Trim();
					if (!decimal.TryParse(factorText, NumberStyles.Float, CultureInfo.InvariantCulture, out factor))
					{
						throw new FormatException("The unit factor '" + factorText + "' of unit '" + name.Trim() + "' is not a number.");
					}
				}
				units.Add(new Unit(name.Trim(), factor));
			}
			return units;
		}

		public override string ToString()
		{
			return Factor == 1m ? Name : Name + "=" + Factor.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Unit names used in property attributes.
	/// </summary>
	public static class Units
	{
		public const string Electronvolts = "eV";
		public const string Mz = "m/z";
		public const string Milliseconds = "ms";
		public const string Seconds = "s";
	}

	/// <summary>
	/// Texts the property grid shows for special values.
	/// </summary>
	public static class Constants
	{
		/// <summary>Shown for "none / off".</summary>
		public const string NoKey = "―";

		/// <summary>Shown for an automatic value.</summary>
		public const string AutoKey = "auto";
	}
}
