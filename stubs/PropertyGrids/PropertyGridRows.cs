// Stand-in of the method editor's framework, written from the plug-in's calls: the property grid's rows.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
	/// <summary>
	/// The rows the property grid shows for a view: its browsable properties and those that its node's
	/// child views lend to it, while their ShowIf conditions hold, in category order.
	/// </summary>
	public static class PropertyGridRows
	{
		/// <summary>The rows of a view in the current culture.</summary>
		public static IList<GridRow> GetRows(object view, UserRole role)
		{
			return GetRows(view, role, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The rows of a view. The role is set on the instrument values of the view's node, which the
		/// ShowIf members read.
		/// </summary>
		public static IList<GridRow> GetRows(object view, UserRole role, CultureInfo culture)
		{
			if (view == null)
			{
				throw new ArgumentNullException(nameof(view));
			}
			culture = culture ?? CultureInfo.CurrentCulture;
			PrometheusAction node = (view as PrometheusActionView)?.Node;
			if (node != null && node.InstrumentValues != null && node.InstrumentValues.UserRole != role)
			{
				node.InstrumentValues.UserRole = role;
			}

			var candidates = new List<GridRow>();
			int source = 0;
			foreach (PropertyInfo property in BrowsableProperties(view.GetType()))
			{
				candidates.Add(new GridRow(view, property, culture, source, false));
			}
			if (node != null)
			{
				var lentNames = new HashSet<string>();
				foreach (object childView in ChildViews(node))
				{
					source++;
					foreach (PropertyInfo property in BrowsableProperties(childView.GetType()))
					{
						bool lent = Attribute.GetCustomAttributes(property, typeof(LendAttribute), true).Cast<LendAttribute>()
							.Any(l => l.ParentCollect && l.Target != null && l.Target.IsInstanceOfType(view));
						if (lent && lentNames.Add(property.Name))
						{
							candidates.Add(new GridRow(childView, property, culture, source, true));
						}
					}
				}
			}

			var order = new List<string>();
			var sort = (CategorySortAttribute)Attribute.GetCustomAttribute(view.GetType(), typeof(CategorySortAttribute), true);
			if (sort != null)
			{
				order.AddRange(sort.GetOrder());
			}
			foreach (GridRow row in candidates)
			{
				if (!order.Contains(row.Category))
				{
					order.Add(row.Category);
				}
			}

			// A lent row whose property name or label is already shown (the view's own row first) is left out,
			// as the grid keys its rows by name.
			var shownNames = new HashSet<string>();
			var shownLabels = new HashSet<string>();
			var shown = new List<GridRow>();
			foreach (GridRow row in candidates.Where(r => r.IsShown()))
			{
				if (shownNames.Add(row.Name) & shownLabels.Add(row.Category + "\n" + row.DisplayName) || !row.IsLent)
				{
					shown.Add(row);
				}
			}
			return shown
				.Select((row, position) => new { row, position })
				.OrderBy(x => order.IndexOf(x.row.Category))
				.ThenBy(x => x.row.Index ?? int.MaxValue)
				.ThenBy(x => x.position)
				.Select(x => x.row)
				.ToList();
		}

		/// <summary>The row whose display name or property name is name (ignoring case), or null.</summary>
		public static GridRow Find(IEnumerable<GridRow> rows, string name)
		{
			string wanted = (name ?? "").Trim();
			return rows.FirstOrDefault(r => string.Equals(r.DisplayName, wanted, StringComparison.CurrentCultureIgnoreCase))
				?? rows.FirstOrDefault(r => string.Equals(r.Name, wanted, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>Public readable instance properties without Browsable(false), base class first, in declaration order.</summary>
		internal static IEnumerable<PropertyInfo> BrowsableProperties(Type type)
		{
			var depth = new Dictionary<Type, int>();
			int level = 0;
			for (Type t = type; t != null; t = t.BaseType)
			{
				depth[t] = level++;
			}
			return type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => p.CanRead && p.GetGetMethod() != null && p.GetIndexParameters().Length == 0)
				.Where(p =>
				{
					var browsable = (BrowsableAttribute)Attribute.GetCustomAttribute(p, typeof(BrowsableAttribute), true);
					return browsable == null || browsable.Browsable;
				})
				.OrderByDescending(p => depth.TryGetValue(p.DeclaringType, out int d) ? d : 0)
				.ThenBy(p => p.MetadataToken);
		}

		/// <summary>The views of the node's children and compound children.</summary>
		static IEnumerable<object> ChildViews(PrometheusAction node)
		{
			var children = new List<IAction>();
			if (node.Children != null)
			{
				children.AddRange(node.Children);
			}
			if (node.CompoundChildren != null)
			{
				children.AddRange(node.CompoundChildren);
			}
			foreach (IAction child in children)
			{
				object childView = (child as PrometheusAction)?.CoreView;
				if (childView != null)
				{
					yield return childView;
				}
			}
		}
	}

	/// <summary>
	/// A refused grid entry; the message says which row and why.
	/// </summary>
	public class PropertyGridException : Exception
	{
		public PropertyGridException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}

	/// <summary>
	/// One row of the property grid: a property of a view (its owner), shown and entered as text.
	/// </summary>
	public class GridRow
	{
		readonly CultureInfo m_culture;

		internal GridRow(object owner, PropertyInfo property, CultureInfo culture, int source, bool lent)
		{
			Owner = owner;
			Property = property;
			m_culture = culture;
			Source = source;
			IsLent = lent;
			var category = (CategoryAttribute)Attribute.GetCustomAttribute(property, typeof(CategoryAttribute), true);
			Category = category == null ? CategoryAttribute.Default.Category : category.Category;
			var display = (DisplayNameAttribute)Attribute.GetCustomAttribute(property, typeof(DisplayNameAttribute), true);
			DisplayName = display == null || string.IsNullOrEmpty(display.DisplayName) ? property.Name : display.DisplayName;
			var index = (IndexAttribute)Attribute.GetCustomAttribute(property, typeof(IndexAttribute), true);
			Index = index == null ? (int?)null : index.Index;
			NumericCheck = (NumericCheckAttribute)Attribute.GetCustomAttribute(property, typeof(NumericCheckAttribute), true);
			Selections = Attribute.GetCustomAttributes(property, typeof(NumericSelectionAttribute), true).Cast<NumericSelectionAttribute>().ToList();
			ShowIfs = Attribute.GetCustomAttributes(property, typeof(ShowIfAttribute), true).Cast<ShowIfAttribute>().ToList();
			DefaultValueFor = (DefaultValueForAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueForAttribute), true);
			DescriptionName = (DescriptionNameAttribute)Attribute.GetCustomAttribute(property, typeof(DescriptionNameAttribute), true);
		}

		/// <summary>The view instance the property is read from and written to.</summary>
		public object Owner { get; }

		public PropertyInfo Property { get; }

		/// <summary>Property name.</summary>
		public string Name => Property.Name;

		public string Category { get; }

		public string DisplayName { get; }

		/// <summary>True when a child's view lends the row to the grid's view.</summary>
		public bool IsLent { get; }

		/// <summary>0: the grid's view itself; 1..: the child views in order.</summary>
		public int Source { get; }

		public int? Index { get; }

		public NumericCheckAttribute NumericCheck { get; }

		public IList<NumericSelectionAttribute> Selections { get; }

		public IList<ShowIfAttribute> ShowIfs { get; }

		public DefaultValueForAttribute DefaultValueFor { get; }

		public DescriptionNameAttribute DescriptionName { get; }

		public bool IsReadOnly => Property.GetSetMethod() == null;

		/// <summary>The tooltip, or null.</summary>
		public string Description => DescriptionName == null ? null : DescriptionName.Lookup();

		/// <summary>The property's current value.</summary>
		public object Value
		{
			get
			{
				try
				{
					return Property.GetValue(Owner, null);
				}
				catch (TargetInvocationException e) when (e.InnerException != null)
				{
					throw new PropertyGridException(DisplayName + ": " + e.InnerException.Message, e.InnerException);
				}
			}
		}

		/// <summary>The texts offered for selection (NumericSelection texts, enum names), or null.</summary>
		public IList<string> Choices
		{
			get
			{
				if (Selections.Count > 0)
				{
					return Selections.Select(s => s.GetText(m_culture)).ToList();
				}
				Type type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
				if (type.IsEnum)
				{
					return Enum.GetValues(type).Cast<object>().Distinct().Select(v => v.ToString()).ToList();
				}
				return null;
			}
		}

		/// <summary>True while every ShowIf condition holds on the owner.</summary>
		internal bool IsShown()
		{
			try
			{
				return ShowIfs.All(s => s.Holds(Owner));
			}
			catch (TargetInvocationException)
			{
				return false;
			}
		}

		/// <summary>The text shown for the current value.</summary>
		public string Text
		{
			get { return Format(Value); }
		}

		/// <summary>
		/// The text shown for a value of this row; a stored range is shown through the property's presenter.
		/// The grid, the reports and the modification entries all take their texts from here.
		/// </summary>
		public string Format(object value)
		{
			if (value is IRange stored && typeof(IUiRange).IsAssignableFrom(Property.PropertyType) && Value is IUiRange presenter)
			{
				value = presenter.CreateFrom(stored);
			}
			if (value is IUiRange range)
			{
				return range.ToString(m_culture);
			}
			TypeConverter converter = Converter();
			if (converter != null)
			{
				return converter.ConvertToString(Context(), m_culture, value);
			}
			if (value == null)
			{
				return "";
			}
			if (Selections.Count > 0 && IsNumber(value))
			{
				decimal number = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				var selection = Selections.FirstOrDefault(s => s.Value == number);
				if (selection != null)
				{
					return selection.GetText(m_culture);
				}
			}
			if (NumericCheck != null && IsNumber(value))
			{
				return NumericCheck.FormatValue(Owner, Convert.ToDecimal(value, CultureInfo.InvariantCulture), m_culture);
			}
			if (value is Enum)
			{
				return value.ToString();
			}
			if (value is IFormattable formattable)
			{
				return formattable.ToString(null, m_culture);
			}
			return value.ToString();
		}

		/// <summary>
		/// Parses text as this row does and sets the property; a refused text throws a
		/// PropertyGridException whose message names the row and the reason.
		/// </summary>
		public void SetText(string text)
		{
			if (IsReadOnly)
			{
				throw new PropertyGridException(DisplayName + ": the value is read-only", null);
			}
			object value;
			try
			{
				value = Parse(text);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				throw new PropertyGridException(DisplayName + ": " + e.InnerException.Message, e.InnerException);
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is InvalidCastException
				|| e is NotSupportedException || e is InvalidOperationException)
			{
				throw new PropertyGridException(DisplayName + ": " + e.Message, e);
			}
			try
			{
				Property.SetValue(Owner, value, null);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				throw new PropertyGridException(DisplayName + ": " + e.InnerException.Message, e.InnerException);
			}
		}

		/// <summary>The value a text stands for (not set); throws with the reason when refused.</summary>
		public object Parse(string text)
		{
			text = text ?? "";
			if (text.Trim().Length == 0 && DefaultValueFor != null)
			{
				object fallback = DefaultValueFor.GetValue(Owner);
				text = fallback is IFormattable f ? f.ToString(null, m_culture) : Convert.ToString(fallback, m_culture);
			}
			Type type = Property.PropertyType;
			Type plain = Nullable.GetUnderlyingType(type) ?? type;
			if (typeof(IUiRange).IsAssignableFrom(type))
			{
				var current = Value as IUiRange;
				if (current == null)
				{
					throw new InvalidOperationException("the range has no presenter");
				}
				return current.Parse(text, m_culture);
			}
			TypeConverter converter = Converter();
			if (converter != null)
			{
				return converter.ConvertFrom(Context(), m_culture, text);
			}
			string trimmed = text.Trim();
			if (Selections.Count > 0)
			{
				var selection = Selections.FirstOrDefault(s => string.Equals(s.GetText(m_culture).Trim(), trimmed, StringComparison.CurrentCultureIgnoreCase));
				decimal number;
				if (selection == null && NumberText.TryParse(trimmed, m_culture, out number))
				{
					selection = Selections.FirstOrDefault(s => s.Value == number);
				}
				if (selection == null)
				{
					throw new ArgumentException("'" + trimmed + "' is not one of " + string.Join(", ", Selections.Select(s => s.GetText(m_culture))));
				}
				return ToPropertyType(selection.Value, plain);
			}
			if (NumericCheck != null && IsNumberType(plain))
			{
				return ToPropertyType(NumericCheck.ParseValue(Owner, text, m_culture), plain);
			}
			if (plain.IsEnum)
			{
				string name = Enum.GetNames(plain).FirstOrDefault(n => string.Equals(n, trimmed, StringComparison.OrdinalIgnoreCase));
				if (name == null)
				{
					throw new ArgumentException("'" + trimmed + "' is not one of " + string.Join(", ", Choices));
				}
				return Enum.Parse(plain, name);
			}
			if (plain == typeof(string))
			{
				return text;
			}
			if (plain == typeof(bool))
			{
				switch (trimmed.ToLowerInvariant())
				{
					case "true": case "yes": case "on": case "1": return true;
					case "false": case "no": case "off": case "0": return false;
				}
				throw new FormatException("'" + trimmed + "' is neither true nor false");
			}
			if (IsNumberType(plain))
			{
				if (trimmed.Length == 0 && type != plain)
				{
					return null;
				}
				decimal number;
				if (!NumberText.TryParse(trimmed, m_culture, out number))
				{
					throw new FormatException(trimmed.Length == 0 ? "a value is required" : "'" + trimmed + "' is not a number");
				}
				return ToPropertyType(number, plain);
			}
			return TypeDescriptor.GetConverter(plain).ConvertFrom(Context(), m_culture, text);
		}

		static object ToPropertyType(decimal value, Type plain)
		{
			if (plain == typeof(decimal))
			{
				return value;
			}
			bool whole = plain == typeof(int) || plain == typeof(long) || plain == typeof(short) || plain == typeof(byte)
				|| plain == typeof(uint) || plain == typeof(ulong) || plain == typeof(ushort) || plain == typeof(sbyte);
			if (whole && value != decimal.Truncate(value))
			{
				throw new ArgumentException(value.ToString(CultureInfo.InvariantCulture) + " is not a whole number");
			}
			return Convert.ChangeType(value, plain, CultureInfo.InvariantCulture);
		}

		static bool IsNumber(object value)
		{
			return value != null && IsNumberType(value.GetType());
		}

		static bool IsNumberType(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
				case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
				case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
					return !type.IsEnum;
			}
			return false;
		}

		/// <summary>The converter of the row: Editor(..., typeof(TypeConverter)), TypeConverter on the property or on a non-primitive type.</summary>
		TypeConverter Converter()
		{
			foreach (EditorAttribute editor in Attribute.GetCustomAttributes(Property, typeof(EditorAttribute), true))
			{
				Type baseType = ResolveType(editor.EditorBaseTypeName);
				if (baseType != null && typeof(TypeConverter).IsAssignableFrom(baseType))
				{
					Type converterType = ResolveType(editor.EditorTypeName);
					if (converterType != null)
					{
						return (TypeConverter)Activator.CreateInstance(converterType, true);
					}
				}
			}
			var attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(Property, typeof(TypeConverterAttribute), true);
			if (attribute == null)
			{
				Type type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
				if (!type.IsPrimitive && !type.IsEnum && type != typeof(decimal) && type != typeof(string))
				{
					attribute = (TypeConverterAttribute)Attribute.GetCustomAttribute(type, typeof(TypeConverterAttribute), true);
				}
			}
			if (attribute != null && !string.IsNullOrEmpty(attribute.ConverterTypeName))
			{
				Type converterType = ResolveType(attribute.ConverterTypeName);
				if (converterType != null)
				{
					return (TypeConverter)Activator.CreateInstance(converterType, true);
				}
			}
			return null;
		}

		static Type ResolveType(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			Type type = Type.GetType(name, false);
			if (type != null)
			{
				return type;
			}
			string fullName = name.Split(',')[0].Trim();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = assembly.GetType(fullName, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		ITypeDescriptorContext Context()
		{
			return new RowContext(this);
		}

		public override string ToString()
		{
			return DisplayName + " = " + Text;
		}

		/// <summary>The context converters get: the owner and the row's property.</summary>
		sealed class RowContext : ITypeDescriptorContext
		{
			readonly GridRow m_row;

			public RowContext(GridRow row)
			{
				m_row = row;
			}

			public IContainer Container => null;

			public object Instance => m_row.Owner;

			public PropertyDescriptor PropertyDescriptor => TypeDescriptor.GetProperties(m_row.Owner)[m_row.Name];

			public object GetService(Type serviceType)
			{
				return null;
			}

			public void OnComponentChanged()
			{
			}

			public bool OnComponentChanging()
			{
				return true;
			}
		}
	}
}
