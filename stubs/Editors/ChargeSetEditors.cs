// Stand-in of the method editor's framework, written from the plug-in's calls: charge-set converter and editor.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;

namespace Brimerel.MethodEditor.Generic.Editors
{
	/// <summary>
	/// Converts a charge-state set (int bit mask: bit 0 = unassigned charge, bit n = charge n, 1..ChargeMaximum)
	/// to and from text such as "unassigned, 1, 3-5, >= 7"; 0 is shown as "―".
	/// </summary>
	public class ChargeSetConverter : TypeConverter
	{
		/// <summary>Text of bit 0.</summary>
		public const string Unassigned = "unassigned";

		/// <summary>Highest charge of the mask (bits 1..25; the ">= 2" mask is 0x3FFFFFC).</summary>
		public const int ChargeMaximum = 25;

		/// <summary>Instrument the sets belong to (its ChargeExclusionMaskDefault is the default set).</summary>
		public InstrumentValues InstrumentValues { get; set; }

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType != typeof(string))
			{
				return base.ConvertTo(context, culture, value, destinationType);
			}
			if (value == null)
			{
				return "";
			}
			if (value is string text)
			{
				return text;
			}
			return Format(Convert.ToInt64(value, CultureInfo.InvariantCulture), culture);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text == null)
			{
				return base.ConvertFrom(context, culture, value);
			}
			return Parse(text, culture);
		}

		/// <summary>The text of a mask.</summary>
		public static string Format(long mask, CultureInfo culture)
		{
			if (mask == 0)
			{
				return Constants.NoKey;
			}
			culture = culture ?? CultureInfo.CurrentCulture;
			var parts = new List<string>();
			if ((mask & 1) != 0)
			{
				parts.Add(Unassigned);
			}
			int charge = 1;
			while (charge <= ChargeMaximum)
			{
				if ((mask & (1L << charge)) == 0)
				{
					charge++;
					continue;
				}
				int last = charge;
				while (last < ChargeMaximum && (mask & (1L << (last + 1))) != 0)
				{
					last++;
				}
				if (last == ChargeMaximum && last > charge)
				{
					parts.Add(">= " + charge.ToString(culture));
				}
				else if (last >= charge + 2)
				{
					parts.Add(charge.ToString(culture) + "-" + last.ToString(culture));
				}
				else
				{
					for (int c = charge; c <= last; c++)
					{
						parts.Add(c.ToString(culture));
					}
				}
				charge = last + 1;
			}
			if ((mask >> (ChargeMaximum + 1)) != 0)
			{
				throw new ArgumentException("the charge mask 0x" + mask.ToString("X") + " holds charges above " + ChargeMaximum);
			}
			return string.Join(", ", parts);
		}

		/// <summary>The mask of a text; throws FormatException or ArgumentException with the reason.</summary>
		public static int Parse(string text, CultureInfo culture)
		{
			culture = culture ?? CultureInfo.CurrentCulture;
			string trimmed = (text ?? "").Trim();
			if (trimmed.Length == 0 || trimmed == Constants.NoKey)
			{
				return 0;
			}
			int mask = 0;
			foreach (string raw in trimmed.Split(',', ';'))
			{
				string part = raw.Trim();
				if (part.Length == 0)
				{
					continue;
				}
				if (Unassigned.StartsWith(part, StringComparison.CurrentCultureIgnoreCase) && part.Length >= 1 && !char.IsDigit(part[0]))
				{
					mask |= 1;
					continue;
				}
				int from, to;
				if (part.StartsWith(">=") || part.StartsWith("≥"))
				{
					from = Charge(part.Substring(part[0] == '≥' ? 1 : 2), culture);
					to = ChargeMaximum;
				}
				else if (part.IndexOf('-', 1) > 0)
				{
					int dash = part.IndexOf('-', 1);
					from = Charge(part.Substring(0, dash), culture);
					to = Charge(part.Substring(dash + 1), culture);
					if (from > to)
					{
						throw new ArgumentException("the charge range " + part + " runs backwards");
					}
				}
				else
				{
					from = to = Charge(part, culture);
				}
				for (int c = from; c <= to; c++)
				{
					mask |= 1 << c;
				}
			}
			return mask;
		}

		static int Charge(string text, CultureInfo culture)
		{
			int charge;
			if (!int.TryParse(text.Trim(), NumberStyles.Integer, culture, out charge))
			{
				throw new FormatException("'" + text.Trim() + "' is not a charge state");
			}
			if (charge < 1)
			{
				throw new ArgumentException("the charge " + charge + " is below the minimum 1");
			}
			if (charge > ChargeMaximum)
			{
				throw new ArgumentException("the charge " + charge + " is above the maximum " + ChargeMaximum);
			}
			return charge;
		}
	}

	/// <summary>
	/// Editor of charge-state sets in the grid. Without a window, editing is typing the text that the
	/// ChargeSetConverter parses; the value is handed back unchanged.
	/// </summary>
	public class ChargeSetEditor : UITypeEditor
	{
		/// <summary>Instrument the sets belong to.</summary>
		public InstrumentValues InstrumentValues { get; set; }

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
