// Stand-in of the method editor's framework (SummaryHelper), written from the plug-in's calls.
namespace Brimerel.MethodEditor.Generic
{
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Reflection;
	using Brimerel.MethodEditor.Link.PropertyGrids;
	using Brimerel.MethodEditor.Link.Toolbox;

	/// <summary>
	/// Names and formats the values of view properties the way the property grid shows them, in one culture.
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

		/// <summary>
		/// Formats a value as the grid row of the view's property shows it (GridRow.Format); a value
		/// without such a property gets its plain text in this culture.
		/// </summary>
		public string FormatValue(object view, string propertyName, object value)
		{
			view = ViewOf(view);
			PropertyInfo property = view == null ? null : FindProperty(view.GetType(), propertyName);
			if (property != null)
			{
				return new GridRow(view, property, Culture, 0, false).Format(value);
			}
			IFormattable formattable = value as IFormattable;
			return value == null ? string.Empty : formattable != null ? formattable.ToString(null, Culture) : value.ToString();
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
			original = FormatNumber(range.Start) + "-" + FormatNumber(range.End);
			return uiRange == null ? original : uiRange.CreateFrom(range).ToString(Culture);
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
	}
}
