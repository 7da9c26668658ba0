// Stand-in of the method editor's framework (SummaryHelper), written from the plug-in's calls.
namespace Brimerel.MethodEditor.Generic
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using Brimerel.MethodEditor.Link.PropertyGrids;
	using Brimerel.MethodEditor.Link.Toolbox;

	/// <summary>
	/// Names and formats the values of view properties the way the property grid shows them, in one culture.
	/// Reads the attributes of the view property by reflection only (DisplayName, NumericSelection,
	/// NumericCheck, TypeConverter).
	/// </summary>
	public class SummaryHelper
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public SummaryHelper(CultureInfo culture, IToolbox toolbox)
		{
			Culture = culture ?? CultureInfo.InvariantCulture;
			Toolbox = toolbox;
		}

		/// <summary>Culture of all texts.</summary>
		public CultureInfo Culture { get; private set; }

		/// <summary>The toolbox given at construction (may be null).</summary>
		public IToolbox Toolbox { get; private set; }

		/// <summary>Display name of a view property: its [DisplayName], else the property name.</summary>
		public string GetName(Type viewType, string propertyName)
		{
			PropertyInfo property = FindProperty(viewType, propertyName);
			if (property != null)
			{
				var attribute = property.GetCustomAttributes(typeof(DisplayNameAttribute), true).OfType<DisplayNameAttribute>().FirstOrDefault();
				if (attribute != null && !string.IsNullOrEmpty(attribute.DisplayName))
				{
					return attribute.DisplayName;
				}
			}
			return propertyName;
		}

		/// <summary>Display name of a property of a view (or of a node's view).</summary>
		public string GetName(object view, string propertyName)
		{
			view = ViewOf(view);
			return view == null ? propertyName : GetName(view.GetType(), propertyName);
		}

		/// <summary>Formats a value for the property of a view type (no limits known).</summary>
		public string FormatValue(Type viewType, string propertyName, object value)
		{
			return FormatValue(null, viewType, propertyName, value, null, null);
		}

		/// <summary>Formats a value for the property of a view (instance limits and presenters are used).</summary>
		public string FormatValue(object view, string propertyName, object value)
		{
			view = ViewOf(view);
			return FormatValue(view, view == null ? null : view.GetType(), propertyName, value, null, null);
		}

		/// <summary>
		/// Formats a value as the grid shows the property: NumericSelection texts, NumericCheck decimals,
		/// format, units and substitutes, ranges "low-high", enums by name, the property's TypeConverter.
		/// <paramref name="minimum"/> overrides the NumericCheck lower limit (for its minimum substitute); <paramref name="maximum"/> is not used for the text.
		/// </summary>
		public string FormatValue(object view, Type viewType, string propertyName, object value, decimal? minimum, decimal? maximum)
		{
			if (value == null)
			{
				return string.Empty;
			}
			PropertyInfo property = FindProperty(viewType, propertyName);
			IList<CustomAttributeData> attributes = property == null ? new CustomAttributeData[0] : property.GetCustomAttributesData();

			decimal number;
			bool isNumber = TryGetNumber(value, out number);

			// NumericSelection: fixed values with their own text.
			if (isNumber)
			{
				foreach (CustomAttributeData selection in attributes.Where(a => IsAttribute(a, "NumericSelection")))
				{
					if (selection.ConstructorArguments.Count < 2)
					{
						continue;
					}
					decimal key;
					string text = selection.ConstructorArguments[1].Value as string;
					if (text != null && TryGetNumber(selection.ConstructorArguments[0].Value, out key) && key == number)
					{
						return string.Format(Culture, text, value is Enum ? (object)number : value);
					}
				}
			}

			// NumericCheck: decimals, format, units, substitutes.
			CustomAttributeData check = attributes.FirstOrDefault(a => IsAttribute(a, "NumericCheck"));
			if (isNumber && !(value is Enum) && !(value is bool) && check != null)
			{
				return FormatChecked(view, check, number, minimum);
			}

			if (value is Enum || value is string)
			{
				return value.ToString();
			}

			// Ranges: through the view's presenter when there is one, else "low-high".
			IRange range = value as IRange;
			if (range != null && view != null && property != null && typeof(IUiRange).IsAssignableFrom(property.PropertyType))
			{
				string text = FormatByPresenter(range, GetValue(view, property) as IUiRange);
				if (text != null)
				{
					return text;
				}
			}
			string rangeText;
			if (TryFormatRange(value, out rangeText))
			{
				return rangeText;
			}

			// Explicit converter on the property.
			if (property != null)
			{
				var converterAttribute = property.GetCustomAttributes(typeof(TypeConverterAttribute), true).OfType<TypeConverterAttribute>().FirstOrDefault();
				if (converterAttribute != null)
				{
					try
					{
						Type converterType = Type.GetType(converterAttribute.ConverterTypeName);
						var converter = converterType == null ? null : Activator.CreateInstance(converterType) as TypeConverter;
						if (converter != null && converter.CanConvertTo(typeof(string)))
						{
							string text = converter.ConvertToString(null, Culture, value);
							if (text != null)
							{
								return text;
							}
						}
					}
					catch (Exception)
					{
						// Fall back to the plain text below.
					}
				}
			}

			if (isNumber && !(value is bool))
			{
				return FormatNumber(number);
			}
			IFormattable formattable = value as IFormattable;
			return formattable != null ? formattable.ToString(null, Culture) : value.ToString();
		}

		/// <summary>
		/// The audit-trail text of a range as the property <paramref name="name"/> of <paramref name="viewType"/>
		/// shows it through the presenter <paramref name="uiRange"/>; <paramref name="original"/> gets the plain
		/// "start-end" text of the stored range.
		/// </summary>
		public string GetCfr21Text(IRange range, IUiRange uiRange, Type viewType, string name, out string original)
		{
			original = null;
			if (range == null)
			{
				return string.Empty;
			}
			string plain;
			TryFormatRange(range, out plain);
			original = plain;
			string text = FormatByPresenter(range, uiRange);
			if (text == null)
			{
				text = FormatValue(null, viewType, name, range, null, null);
			}
			return text;
		}

		/// <summary>"low-high" text of a range-like value (Start/End, or Low/High members); false when not a range.</summary>
		public bool TryFormatRange(object value, out string text)
		{
			text = null;
			if (value == null)
			{
				return false;
			}
			object start = GetMember(value, "Start") ?? GetMember(value, "Low");
			object end = GetMember(value, "End") ?? GetMember(value, "High");
			decimal low, high;
			if (!TryGetNumber(start, out low) || !TryGetNumber(end, out high))
			{
				return false;
			}
			text = FormatNumber(low) + "-" + FormatNumber(high);
			return true;
		}

		/// <summary>A number without trailing zeros in this culture.</summary>
		public string FormatNumber(decimal number)
		{
			return number.ToString("0.##########", Culture);
		}

		/// <summary>Converts numbers, enums and bools to decimal.</summary>
		public static bool TryGetNumber(object value, out decimal number)
		{
			number = 0;
			if (value == null || value is string || value is char || value is DateTime)
			{
				string text = value as string;
				return text != null && decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
			}
			try
			{
				if (value is Enum)
				{
					number = Convert.ToDecimal(Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return true;
				}
				IConvertible convertible = value as IConvertible;
				if (convertible == null)
				{
					return false;
				}
				if (value is double && (double.IsNaN((double)value) || double.IsInfinity((double)value)))
				{
					return false;
				}
				if (value is float && (float.IsNaN((float)value) || float.IsInfinity((float)value)))
				{
					return false;
				}
				number = convertible.ToDecimal(CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>The property of this name on the type or its bases, of any visibility; null when missing.</summary>
		public static PropertyInfo FindProperty(Type type, string propertyName)
		{
			for (Type current = type; current != null && propertyName != null; current = current.BaseType)
			{
				PropertyInfo property = current.GetProperties(AnyInstance).FirstOrDefault(p => p.Name == propertyName && p.GetIndexParameters().Length == 0);
				if (property != null)
				{
					return property;
				}
			}
			return null;
		}

		/// <summary>A node's view (PropertyContent) for a node, the object itself otherwise.</summary>
		internal static object ViewOf(object viewOrNode)
		{
			PrometheusAction node = viewOrNode as PrometheusAction;
			return node != null ? node.PropertyContent : viewOrNode;
		}

		private string FormatChecked(object view, CustomAttributeData check, decimal number, decimal? minimum)
		{
			var arguments = check.ConstructorArguments;
			decimal? min = minimum ?? (arguments.Count > 0 ? Resolve(view, arguments[0].Value) : null);
			int decimals = 0;
			decimal decimalsValue;
			if (arguments.Count > 2 && TryGetNumber(arguments[2].Value, out decimalsValue))
			{
				decimals = Math.Max(0, Math.Min(10, (int)decimalsValue));
			}
			string units = Named(check, "Units");
			string substitutes = Named(check, "Substitutes");
			string minimumSubstitutes = Named(check, "MinimumSubstitutes");
			string format = Named(check, "Format");

			// "text=value;..." : a value with its own text.
			if (!string.IsNullOrEmpty(substitutes))
			{
				foreach (string pair in substitutes.Split(';'))
				{
					int equal = pair.LastIndexOf('=');
					decimal key;
					if (equal > 0 && decimal.TryParse(pair.Substring(equal + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out key) && key == number)
					{
						return pair.Substring(0, equal);
					}
				}
			}
			// "auto;" : the text shown at (or below) the minimum.
			if (!string.IsNullOrEmpty(minimumSubstitutes) && min.HasValue && number <= min.Value)
			{
				string text = minimumSubstitutes.Split(';').FirstOrDefault(s => s.Length != 0);
				if (text != null)
				{
					return text;
				}
			}

			string result;
			if (format != null && format.StartsWith("e", StringComparison.OrdinalIgnoreCase))
			{
				string pattern = "0" + (decimals > 0 ? "." + new string('0', decimals) : string.Empty) + "e+0";
				result = number.ToString(pattern, Culture);
			}
			else
			{
				result = number.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), Culture);
			}
			string unit = string.IsNullOrEmpty(units) ? null : units.Split(';')[0].Split('=')[0].Trim();
			return string.IsNullOrEmpty(unit) ? result : result + " " + unit;
		}

		private static decimal? Resolve(object view, object limit)
		{
			decimal number;
			if (TryGetNumber(limit, out number))
			{
				return number;
			}
			string name = limit as string;
			if (view == null || string.IsNullOrEmpty(name))
			{
				return null;
			}
			object value = GetMember(view, name);
			return TryGetNumber(value, out number) ? number : (decimal?)null;
		}

		private static string Named(CustomAttributeData attribute, string name)
		{
			foreach (CustomAttributeNamedArgument argument in attribute.NamedArguments)
			{
				if (argument.MemberName == name)
				{
					return argument.TypedValue.Value as string;
				}
			}
			return null;
		}

		private static bool IsAttribute(CustomAttributeData attribute, string name)
		{
			string typeName = attribute.AttributeType.Name;
			return typeName == name || typeName == name + "Attribute";
		}

		private string FormatByPresenter(IRange range, IUiRange presenter)
		{
			if (presenter == null)
			{
				return null;
			}
			try
			{
				IUiRange shown = presenter.CreateFrom(range);
				if (shown == null)
				{
					return null;
				}
				string text = shown.ToString(Culture);
				if (string.IsNullOrEmpty(text))
				{
					return null; // no text of its own: the caller formats "low-high"
				}
				return text;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static object GetValue(object target, PropertyInfo property)
		{
			try
			{
				return property.GetGetMethod(true) == null ? null : property.GetValue(target, null);
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static object GetMember(object target, string name)
		{
			for (Type type = target.GetType(); type != null; type = type.BaseType)
			{
				PropertyInfo property = type.GetProperties(AnyInstance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
				if (property != null)
				{
					return GetValue(target, property);
				}
				FieldInfo field = type.GetField(name, AnyInstance);
				if (field != null)
				{
					return field.GetValue(target);
				}
			}
			// Interface members implemented explicitly (e.g. IRange.Start).
			foreach (Type face in target.GetType().GetInterfaces())
			{
				PropertyInfo property = face.GetProperty(name);
				if (property != null && property.GetIndexParameters().Length == 0)
				{
					return GetValue(target, property);
				}
			}
			return null;
		}
	}
}
