// Stand-in of the method editor's framework, written from the plug-in's calls: property-grid attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Brimerel.MethodEditor.Link.PropertyGrids
{
	/// <summary>
	/// Display order of the categories of a view: names separated by ';'.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class CategorySortAttribute : Attribute
	{
		public CategorySortAttribute(string categories)
		{
			Categories = categories ?? "";
		}

		public string Categories { get; }

		/// <summary>The distinct category names in order.</summary>
		public IList<string> GetOrder()
		{
			return Categories.Split(';').Select(c => c.Trim()).Where(c => c.Length > 0).Distinct().ToList();
		}
	}

	/// <summary>
	/// Key of the tooltip of a property, looked up in a descriptions class (an InstrumentDescriptions).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false)]
	public sealed class DescriptionNameAttribute : Attribute
	{
		public DescriptionNameAttribute(string key)
			: this(key, null)
		{
		}

		public DescriptionNameAttribute(string key, Type descriptions)
		{
			Key = key;
			DescriptionsType = descriptions;
		}

		public string Key { get; }

		/// <summary>Descriptions class with a public "string Lookup(string key)"; null: the framework's InstrumentDescriptions.</summary>
		public Type DescriptionsType { get; }

		/// <summary>The tooltip text, or null when none is found.</summary>
		public string Lookup()
		{
			Type type = DescriptionsType ?? typeof(DescriptionNameAttribute).Assembly.GetType("Brimerel.MethodEditor.InstrumentDescriptions");
			if (type == null || type.IsAbstract)
			{
				return null;
			}
			var lookup = type.GetMethod("Lookup", new[] { typeof(string) });
			if (lookup == null)
			{
				return null;
			}
			object instance = lookup.IsStatic ? null : Activator.CreateInstance(type, true);
			return lookup.Invoke(instance, new object[] { Key }) as string;
		}
	}

	/// <summary>
	/// Default value that an empty entry takes: Value itself, or (Indirect) the name of a member of the view holding it.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public sealed class DefaultValueForAttribute : Attribute
	{
		public DefaultValueForAttribute(Type type, string value)
		{
			Type = type;
			Value = value;
		}

		public Type Type { get; }

		public string Value { get; }

		/// <summary>True: Value names a member of the view.</summary>
		public bool Indirect { get; set; }

		/// <summary>The default value, read from the owner when Indirect.</summary>
		public object GetValue(object owner)
		{
			object raw = Indirect ? MemberValues.Read(owner, Value) : Value;
			if (raw == null || Type == null)
			{
				return raw;
			}
			if (raw is string text && Type != typeof(string))
			{
				return Convert.ChangeType(decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), Type, CultureInfo.InvariantCulture);
			}
			return Type.IsInstanceOfType(raw) ? raw : Convert.ChangeType(raw, Type, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Lends a property of a child's view to the grid of the view class Target (ParentCollect: the parent collects it).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public sealed class LendAttribute : Attribute
	{
		public LendAttribute(Type target)
		{
			Target = target;
		}

		public Type Target { get; }

		public bool ParentCollect { get; set; }
	}

	/// <summary>
	/// A selectable value of a property and the text shown for it (a format with {0} or a plain label).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public sealed class NumericSelectionAttribute : Attribute
	{
		public NumericSelectionAttribute(long value, string format)
		{
			Value = value;
			Format = format;
		}

		public NumericSelectionAttribute(double value, string format)
		{
			Value = (decimal)value;
			Format = format;
		}

		public NumericSelectionAttribute(string value, string format)
		{
			Value = decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
			Format = format;
		}

		public decimal Value { get; }

		public string Format { get; }

		/// <summary>The text shown for Value.</summary>
		public string GetText(CultureInfo culture)
		{
			if (string.IsNullOrEmpty(Format))
			{
				return Value.ToString(culture);
			}
			return string.Format(culture, Format, Value);
		}

		/// <summary>Attributes on one member are distinct by value.</summary>
		public override object TypeId
		{
			get { return this; }
		}

		public override string ToString()
		{
			return GetText(CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// How ShowIf compares its member with its value.
	/// </summary>
	public enum ShowIfComparison
	{
		Equal,
		NotEqual,
		GreaterThan,
		GreaterThanOrEqual,
		LessThan,
		LessThanOrEqual,
	}

	/// <summary>
	/// Shows a property only while a member of its view (property, field or method; any visibility) is true,
	/// or compares as given with Value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public sealed class ShowIfAttribute : Attribute
	{
		public ShowIfAttribute(string member)
		{
			Member = member;
			HasComparison = false;
		}

		public ShowIfAttribute(string member, ShowIfComparison comparison, string value)
		{
			Member = member;
			Comparison = comparison;
			Value = value;
			HasComparison = true;
		}

		public string Member { get; }

		public ShowIfComparison Comparison { get; }

		public string Value { get; }

		public bool HasComparison { get; }

		public override object TypeId
		{
			get { return this; }
		}

		/// <summary>Evaluates the condition on the view that owns the property.</summary>
		public bool Holds(object owner)
		{
			object current = MemberValues.Read(owner, Member);
			if (!HasComparison)
			{
				return current is bool b ? b : Convert.ToBoolean(current, CultureInfo.InvariantCulture);
			}
			int order;
			decimal left, right;
			if (current != null && !(current is Enum) && TryDecimal(current, out left)
				&& decimal.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out right))
			{
				order = left.CompareTo(right);
			}
			else
			{
				order = string.Compare(Convert.ToString(current, CultureInfo.InvariantCulture), Value, StringComparison.OrdinalIgnoreCase);
			}
			switch (Comparison)
			{
				case ShowIfComparison.Equal: return order == 0;
				case ShowIfComparison.NotEqual: return order != 0;
				case ShowIfComparison.GreaterThan: return order > 0;
				case ShowIfComparison.GreaterThanOrEqual: return order >= 0;
				case ShowIfComparison.LessThan: return order < 0;
				case ShowIfComparison.LessThanOrEqual: return order <= 0;
			}
			return false;
		}

		static bool TryDecimal(object value, out decimal result)
		{
			try
			{
				result = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
				return true;
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				result = 0;
				return false;
			}
		}
	}

	/// <summary>
	/// Position of a property within its category.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class IndexAttribute : Attribute
	{
		public IndexAttribute(int index)
		{
			Index = index;
		}

		public int Index { get; }
	}
}
