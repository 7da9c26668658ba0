// Stand-in of the method editor's framework, written from the plug-in's calls: collision energy converter and editor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic.Editors
{
	/// <summary>
	/// Converts CollisionEnergies to and from text: one or more energies separated by ',' (';' where ',' is
	/// the decimal separator), each bare or with a unit of Units, e.g. "25, 30, 35" or "30 eV".
	/// </summary>
	public class CollisionEnergyConverter : TypeConverter
	{
		static readonly IList<IUnit> g_bare = Unit.ParseUnits("");

		public CollisionEnergyConverter()
		{
			FractionalDigits = 1;
			Minimum = 0m;
			Maximum = decimal.MaxValue;
			CountMinimum = 1;
			CountMaximum = 1;
			DefaultEnergyType = CollisionEnergyMode.Default;
		}

		public int FractionalDigits { get; set; }

		public decimal Minimum { get; set; }

		public decimal Maximum { get; set; }

		/// <summary>Fewest energies accepted.</summary>
		public int CountMinimum { get; set; }

		/// <summary>Most energies accepted (stepped energies).</summary>
		public int CountMaximum { get; set; }

		/// <summary>Kind of energy a bare number means.</summary>
		public CollisionEnergyMode DefaultEnergyType { get; set; }

		/// <summary>The preferred mode unless it is Default, then the alternative.</summary>
		public static CollisionEnergyMode CalculateDefaultEnergyType(CollisionEnergyMode preferred, CollisionEnergyMode alternative)
		{
			return preferred != CollisionEnergyMode.Default ? preferred : alternative;
		}

		/// <summary>Units accepted after a number; the first is the one shown. Base: bare numbers only.</summary>
		protected virtual IList<IUnit> Units
		{
			get { return g_bare; }
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		/// <summary>The separator between energies in a culture.</summary>
		public static string Separator(CultureInfo culture)
		{
			return (culture ?? CultureInfo.CurrentCulture).NumberFormat.NumberDecimalSeparator == "," ? ";" : ",";
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != typeof(string))
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}
			culture = culture ?? CultureInfo.CurrentCulture;
			decimal[] energies;
			switch (value)
			{
				case null:
					return "";
				case CollisionEnergies collisionEnergies:
					energies = collisionEnergies.Energies ?? new decimal[0];
					break;
				case decimal[] array:
					energies = array;
					break;
				case string text:
					return text;
				default:
					energies = new[] { Convert.ToDecimal(value, culture) };
					break;
			}
			IUnit unit = Units.FirstOrDefault();
			decimal factor = unit == null ? 1m : unit.Factor;
			string unitText = unit == null || unit.Name.Length == 0 ? "" : " " + unit.Name;
			return string.Join(Separator(culture) + " ", energies.Select(e => (e / factor).ToString("F" + Math.Max(0, FractionalDigits), culture) + unitText));
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			decimal[] energies = Parse(text, culture);
			return new CollisionEnergies(FindInstrumentValues(context), energies);
		}

		/// <summary>
		/// Parses the energies of a text, checking count and limits; throws FormatException or
		/// ArgumentException with the reason.
		/// </summary>
		public decimal[] Parse(string text, CultureInfo culture)
		{
			culture = culture ?? CultureInfo.CurrentCulture;
			var parts = (text ?? "").Split(new[] { Separator(culture)[0], ';' }, StringSplitOptions.None).Select(p => p.Trim()).ToList();
			if (parts.Count == 1 && parts[0].Length == 0)
			{
				parts.Clear();
			}
			if (parts.Any(p => p.Length == 0))
			{
				throw new FormatException("an energy is missing in '" + text.Trim() + "'");
			}
			if (parts.Count < CountMinimum)
			{
				throw new ArgumentException(CountMinimum == 1 ? "an energy is required" : "at least " + CountMinimum + " energies are required");
			}
			if (parts.Count > CountMaximum)
			{
				throw new ArgumentException(parts.Count + " energies are too many; at most " + CountMaximum + (CountMaximum == 1 ? " is" : " are") + " allowed");
			}
			var energies = new decimal[parts.Count];
			IList<IUnit> units = Units.Count > 0 ? Units : g_bare;
			for (int i = 0; i < parts.Count; i++)
			{
				decimal energy = Link.PropertyGrids.NumberText.ParseWithUnit(parts[i], units, culture);
				energy = Math.Round(energy, Math.Max(0, FractionalDigits), MidpointRounding.AwayFromZero);
				if (energy < Minimum)
				{
					throw new ArgumentException("the energy " + Link.PropertyGrids.NumberText.Plain(energy, culture) + " is below the minimum " + Link.PropertyGrids.NumberText.Plain(Minimum, culture));
				}
				if (energy > Maximum)
				{
					throw new ArgumentException("the energy " + Link.PropertyGrids.NumberText.Plain(energy, culture) + " is above the maximum " + Link.PropertyGrids.NumberText.Plain(Maximum, culture));
				}
				energies[i] = energy;
			}
			return energies;
		}

		/// <summary>The instrument values of the node whose view is being edited, when known.</summary>
		static InstrumentValues FindInstrumentValues(ITypeDescriptorContext context)
		{
			object instance = context == null ? null : context.Instance;
			var view = instance as PrometheusActionView;
			if (view != null && view.Node != null)
			{
				return view.Node.InstrumentValues;
			}
			return instance as InstrumentValues;
		}
	}

	/// <summary>
	/// Editor of collision energies in the grid. Without a window to show, editing is typing the text,
	/// which the CollisionEnergyConverter parses; the editor hands the value back unchanged.
	/// </summary>
	public class CollisionEnergyEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.None;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			return value;
		}
	}
}
