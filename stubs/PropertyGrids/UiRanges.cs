// Stand-in of the method editor's framework, written from the plug-in's calls: UI ranges and their presenters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
	/// <summary>
	/// Reads a limit when it is needed, so the current instrument values apply.
	/// </summary>
	public delegate decimal ValueProxy();

	/// <summary>
	/// A range as the property grid shows it: a presenter (limits, digits, units, texts) with a low and a
	/// high value. The presenter is also the factory of the ranges it shows (CreateFrom).
	/// </summary>
	public interface IUiRange
	{
		decimal Low { get; }

		decimal High { get; }

		decimal Minimum { get; }

		decimal Maximum { get; }

		/// <summary>A range of this presenter holding the values of a model range.</summary>
		IUiRange CreateFrom(IRange range);

		/// <summary>A range of this presenter holding low and high as given (not checked).</summary>
		IUiRange CreateFrom(decimal low, decimal high);

		/// <summary>Names that stand for whole ranges ("―", "0", ...).</summary>
		IList<RangeReplacement> GetRangeNames();

		/// <summary>The text shown, e.g. "120.00-1000.00".</summary>
		string ToString(CultureInfo culture);

		/// <summary>
		/// A new range of this presenter from a text ("low-high", "center±half width" where allowed, a range name),
		/// checked against the limits; throws FormatException or ArgumentException with the reason.
		/// </summary>
		IUiRange Parse(string text, CultureInfo culture);

		/// <summary>
		/// Moves start and end into the current limits, keeping the edited box's value where possible
		/// (RangeEditBox.EditBoxCount: none in particular). True when a value moved.
		/// </summary>
		bool Check(ref decimal start, ref decimal end, RangeEditBox edited);
	}

	/// <summary>
	/// The edit boxes of a range editor; EditBoxCount stands for none in particular.
	/// </summary>
	public enum RangeEditBox
	{
		Start,
		End,
		EditBoxCount,
	}

	/// <summary>
	/// A text that stands for one value, on input and on output.
	/// </summary>
	public interface IValueReplacement
	{
		string Name { get; }

		decimal Value { get; }

		bool Matches(string text);
	}

	/// <summary>
	/// A text that stands for one value (compared ignoring case in the current culture).
	/// </summary>
	public class ValueReplacement : IValueReplacement
	{
		public ValueReplacement(string name, decimal value)
		{
			Name = name ?? "";
			Value = value;
		}

		public string Name { get; }

		public decimal Value { get; }

		public bool Matches(string text)
		{
			return string.Equals(Name, (text ?? "").Trim(), StringComparison.CurrentCultureIgnoreCase);
		}

		public override string ToString()
		{
			return Name + "=" + Value.ToString(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// A text that stands for a whole range. Show: also shown for that range (else accepted on input only).
	/// </summary>
	public class RangeReplacement
	{
		public RangeReplacement(string name, StringComparison comparison, decimal low, decimal high, bool show)
		{
			Name = name ?? "";
			Comparison = comparison;
			Low = low;
			High = high;
			Show = show;
		}

		public string Name { get; }

		public StringComparison Comparison { get; }

		public decimal Low { get; }

		public decimal High { get; }

		public bool Show { get; }

		public bool Matches(string text)
		{
			return string.Equals(Name, (text ?? "").Trim(), Comparison);
		}
	}

	/// <summary>
	/// Common part of the presenters: holds low and high, formats and parses, checks the limits.
	/// </summary>
	public abstract class RangePresenter : IUiRange
	{
		static readonly Regex CenterPattern = new Regex(@"^(?<a>.+?)\s*(±|\+/-|\+-)\s*(?<b>.+)$");

		List<RangeReplacement> m_rangeNames = new List<RangeReplacement>();

		protected RangePresenter(ValueProxy minimum, ValueProxy maximum, ValueProxy minimumWidth, int fractionalDigits, bool centerWidth,
			IList<IUnit> units, IList<IValueReplacement> lowReplacements, IList<IValueReplacement> highReplacements)
		{
			MinimumProxy = minimum ?? (() => decimal.MinValue);
			MaximumProxy = maximum ?? (() => decimal.MaxValue);
			MinimumWidthProxy = minimumWidth ?? (() => 0m);
			FractionalDigits = fractionalDigits;
			CenterWidth = centerWidth;
			Units = units ?? new List<IUnit>();
			LowReplacements = lowReplacements ?? new List<IValueReplacement>();
			HighReplacements = highReplacements ?? new List<IValueReplacement>();
		}

		protected ValueProxy MinimumProxy { get; }

		protected ValueProxy MaximumProxy { get; }

		protected ValueProxy MinimumWidthProxy { get; }

		public int FractionalDigits { get; }

		/// <summary>True: "center±half width" is accepted as well.</summary>
		public bool CenterWidth { get; }

		public IList<IUnit> Units { get; }

		public IList<IValueReplacement> LowReplacements { get; }

		public IList<IValueReplacement> HighReplacements { get; }

		public decimal Low { get; private set; }

		public decimal High { get; private set; }

		public decimal Minimum => MinimumProxy();

		public decimal Maximum => MaximumProxy();

		public decimal MinimumWidth => MinimumWidthProxy();

		public IList<RangeReplacement> GetRangeNames()
		{
			return m_rangeNames;
		}

		public IUiRange CreateFrom(IRange range)
		{
			if (range == null)
			{
				throw new ArgumentNullException(nameof(range));
			}
			return CreateFrom(range.Start, range.End);
		}

		public IUiRange CreateFrom(decimal low, decimal high)
		{
			var copy = (RangePresenter)MemberwiseClone();
			copy.Low = low;
			copy.High = high;
			return copy;
		}

		public override string ToString()
		{
			return ToString(CultureInfo.CurrentCulture);
		}

		public string ToString(CultureInfo culture)
		{
			culture = culture ?? CultureInfo.CurrentCulture;
			foreach (var name in m_rangeNames)
			{
				if (name.Show && name.Low == Low && name.High == High)
				{
					return name.Name;
				}
			}
			string low = Replacement(LowReplacements, Low);
			string high = Replacement(HighReplacements, High);
			if (low != null && low == high)
			{
				return low;
			}
			IUnit unit = Units.FirstOrDefault();
			decimal factor = unit == null ? 1m : unit.Factor;
			string unitText = unit == null || unit.Name.Length == 0 ? "" : " " + unit.Name;
			string lowText = low ?? NumberText.Format(Low / factor, FractionalDigits, null, culture);
			string highText = high ?? NumberText.Format(High / factor, FractionalDigits, null, culture);
			return lowText + "-" + highText + (high == null ? unitText : "");
		}

		public IUiRange Parse(string text, CultureInfo culture)
		{
			culture = culture ?? CultureInfo.CurrentCulture;
			string trimmed = (text ?? "").Trim();
			foreach (var name in m_rangeNames)
			{
				if (name.Matches(trimmed))
				{
					return CreateFrom(name.Low, name.High);
				}
			}
			foreach (var replacement in LowReplacements)
			{
				if (replacement.Matches(trimmed) && HighReplacements.Any(r => r.Matches(trimmed)))
				{
					decimal both = HighReplacements.First(r => r.Matches(trimmed)).Value;
					return CreateFrom(replacement.Value, both);
				}
			}
			if (trimmed.Length == 0)
			{
				throw new FormatException("a range is required");
			}
			decimal low, high;
			Match center = CenterWidth ? CenterPattern.Match(trimmed) : Match.Empty;
			if (center.Success)
			{
				decimal halfWidth;
				decimal middle = ParseEnd(center.Groups["a"].Value, null, culture, out bool middleUnit, null);
				halfWidth = ParseEnd(center.Groups["b"].Value, null, culture, out bool widthUnit, null);
				if (!middleUnit && widthUnit)
				{
					middle = ParseEnd(center.Groups["a"].Value, null, culture, out middleUnit, UnitOf(center.Groups["b"].Value, culture));
				}
				if (halfWidth < 0)
				{
					throw new ArgumentException("the width " + NumberText.Plain(halfWidth, culture) + " is negative");
				}
				low = middle - halfWidth;
				high = middle + halfWidth;
			}
			else
			{
				string first, second;
				if (!Split(trimmed, out first, out second))
				{
					throw new FormatException("'" + trimmed + "' is not a range; enter it as low-high" + (CenterWidth ? " or center±half width" : ""));
				}
				high = ParseEnd(second, HighReplacements, culture, out bool highUnit, null);
				low = ParseEnd(first, LowReplacements, culture, out bool lowUnit, highUnit ? UnitOf(second, culture) : null);
			}
			low = Round(low);
			high = Round(high);
			Validate(low, high, culture);
			return CreateFrom(low, high);
		}

		/// <summary>The start may not be above this value.</summary>
		protected virtual decimal StartCeiling => decimal.MaxValue;

		/// <summary>End / start may not exceed this factor (0: no limit).</summary>
		protected virtual decimal RatioLimit => 0m;

		public bool Check(ref decimal start, ref decimal end, RangeEditBox edited)
		{
			decimal low = Round(start);
			decimal high = Round(end);
			decimal minimum = Minimum;
			decimal maximum = Maximum;
			decimal width = Math.Max(0m, MinimumWidth);
			decimal ceiling = Math.Min(StartCeiling, maximum);
			decimal ratio = RatioLimit;
			decimal step = NumberText.Power10(-FractionalDigits);
			low = Math.Min(Math.Max(low, minimum), ceiling);
			high = Math.Max(Math.Min(high, maximum), minimum);
			if (high - low < width)
			{
				if (edited == RangeEditBox.End)
				{
					low = Math.Max(minimum, high - width);
					high = Math.Max(high, low + width);
				}
				else
				{
					high = Math.Min(maximum, low + width);
					low = Math.Max(minimum, Math.Min(low, high - width));
				}
			}
			if (ratio > 0 && low > 0 && high > low * ratio)
			{
				if (edited == RangeEditBox.End)
				{
					low = Math.Min(ceiling, Math.Ceiling(high / ratio / step) * step);
					high = Math.Min(high, Math.Floor(low * ratio / step) * step);
				}
				else
				{
					high = Math.Floor(low * ratio / step) * step;
				}
			}
			bool moved = low != start || high != end;
			start = low;
			end = high;
			return moved;
		}

		/// <summary>Rounds a value to the digits of the presenter.</summary>
		protected virtual decimal Round(decimal value)
		{
			return NumberText.Round(value, FractionalDigits, null);
		}

		/// <summary>Refuses a range outside the limits with the reason.</summary>
		protected virtual void Validate(decimal low, decimal high, CultureInfo culture)
		{
			if (low > high)
			{
				throw new ArgumentException("the start " + NumberText.Plain(low, culture) + " is above the end " + NumberText.Plain(high, culture));
			}
			if (IsReplacement(LowReplacements, low) && IsReplacement(HighReplacements, high))
			{
				return;
			}
			decimal minimum = Minimum;
			decimal maximum = Maximum;
			if (low < minimum && !IsReplacement(LowReplacements, low))
			{
				throw new ArgumentException("the start " + NumberText.Plain(low, culture) + " is below the minimum " + NumberText.Plain(minimum, culture));
			}
			if (high > maximum && !IsReplacement(HighReplacements, high))
			{
				throw new ArgumentException("the end " + NumberText.Plain(high, culture) + " is above the maximum " + NumberText.Plain(maximum, culture));
			}
			decimal minimumWidth = MinimumWidth;
			if (high - low < minimumWidth)
			{
				throw new ArgumentException("the width " + NumberText.Plain(high - low, culture) + " is below the minimum width " + NumberText.Plain(minimumWidth, culture));
			}
		}

		/// <summary>Splits "low-high" at the first dash (or "..") that is not a sign or an exponent's sign.</summary>
		static bool Split(string text, out string first, out string second)
		{
			for (int i = 1; i < text.Length; i++)
			{
				int length = text[i] == '-' || text[i] == '–' || text[i] == '—' || text[i] == '…' ? 1
					: (text[i] == '.' && i + 1 < text.Length && text[i + 1] == '.') ? 2 : 0;
				if (length == 0)
				{
					continue;
				}
				string before = text.Substring(0, i).TrimEnd();
				if (before.Length == 0)
				{
					continue;
				}
				char last = before[before.Length - 1];
				if ((last == 'e' || last == 'E') && before.Length > 1 && char.IsDigit(before[before.Length - 2]) && before.Length == i)
				{
					continue;
				}
				first = before;
				second = text.Substring(i + length).Trim();
				return second.Length > 0;
			}
			first = second = null;
			return false;
		}

		static bool IsReplacement(IList<IValueReplacement> replacements, decimal value)
		{
			return replacements.Any(r => r.Value == value);
		}

		static string Replacement(IList<IValueReplacement> replacements, decimal value)
		{
			var found = replacements.FirstOrDefault(r => r.Value == value);
			return found == null ? null : found.Name;
		}

		decimal? UnitOf(string text, CultureInfo culture)
		{
			NumberText.TryParseWithUnit(text, Units, culture, out decimal number, out decimal factor, out bool hadUnit);
			return hadUnit ? factor : (decimal?)null;
		}

		decimal ParseEnd(string text, IList<IValueReplacement> replacements, CultureInfo culture, out bool hadUnit, decimal? bareFactor)
		{
			hadUnit = false;
			if (replacements != null)
			{
				foreach (var replacement in replacements)
				{
					if (replacement.Name.Length > 0 && replacement.Matches(text))
					{
						return replacement.Value;
					}
				}
			}
			if (NumberText.TryParseWithUnit(text, Units, culture, out decimal number, out decimal factor, out hadUnit))
			{
				return number * (hadUnit || !bareFactor.HasValue ? factor : bareFactor.Value);
			}
			return NumberText.ParseWithUnit(text, Units, culture);
		}
	}

	/// <summary>
	/// Mass ranges: minimum and maximum, a cut-off the start may not pass, a minimum width and a maximum
	/// ratio of end to start.
	/// </summary>
	public class MassRangePresenterWithLowerCutOff : RangePresenter
	{
		readonly ValueProxy m_cutOff;

		public MassRangePresenterWithLowerCutOff(ValueProxy minimum, ValueProxy maximum, ValueProxy lowerCutOff, ValueProxy minimumWidth,
			int fractionalDigits, decimal ratioMaximum, bool centerWidth)
			: base(minimum, maximum, minimumWidth, fractionalDigits, centerWidth, null, null, null)
		{
			m_cutOff = lowerCutOff ?? (() => decimal.MaxValue);
			RatioMaximum = ratioMaximum;
		}

		public MassRangePresenterWithLowerCutOff(decimal minimum, decimal maximum, decimal lowerCutOff, decimal minimumWidth,
			int fractionalDigits, decimal ratioMaximum, bool centerWidth)
			: this(() => minimum, () => maximum, () => lowerCutOff, () => minimumWidth, fractionalDigits, ratioMaximum, centerWidth)
		{
		}

		/// <summary>The start may not be above this value.</summary>
		public decimal LowerCutOff => m_cutOff();

		/// <summary>End / start may not exceed this factor (0: no limit).</summary>
		public decimal RatioMaximum { get; }

		protected override decimal StartCeiling => LowerCutOff;

		protected override decimal RatioLimit => RatioMaximum;

		protected override void Validate(decimal low, decimal high, CultureInfo culture)
		{
			base.Validate(low, high, culture);
			decimal cutOff = LowerCutOff;
			if (low > cutOff)
			{
				throw new ArgumentException("the start " + NumberText.Plain(low, culture) + " is above the cut-off " + NumberText.Plain(cutOff, culture));
			}
			if (RatioMaximum > 0 && (low <= 0 || high / low > RatioMaximum))
			{
				throw new ArgumentException("the ratio of end to start of " + NumberText.Plain(low, culture) + "-" + NumberText.Plain(high, culture)
					+ " exceeds the factor " + NumberText.Plain(RatioMaximum, culture));
			}
		}
	}

	/// <summary>
	/// Ranges of values with units and texts for special values (e.g. "―" for the minimum).
	/// </summary>
	public class AutoValuePresenter : RangePresenter
	{
		public AutoValuePresenter(decimal minimum, decimal maximum, int fractionalDigits, decimal minimumWidth, decimal epsilon, bool centerWidth,
			IList<IUnit> units, IList<IValueReplacement> lowReplacements, IList<IValueReplacement> highReplacements,
			ValueProxy minimumProxy, ValueProxy maximumProxy)
			: base(minimumProxy ?? (() => minimum), maximumProxy ?? (() => maximum), () => minimumWidth, fractionalDigits, centerWidth,
				units, lowReplacements, highReplacements)
		{
			Epsilon = epsilon;
		}

		/// <summary>Granularity of the values (0: only the digits count).</summary>
		public decimal Epsilon { get; }

		protected override decimal Round(decimal value)
		{
			if (Epsilon > 0)
			{
				value = Math.Round(value / Epsilon, 0, MidpointRounding.AwayFromZero) * Epsilon;
			}
			return base.Round(value);
		}
	}
}
