// Stand-in of the method editor's framework, written from the plug-in's calls: the values a node
// or the global settings store in a method file, read back by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
	/// <summary>Hands out the ids of the nodes of a method being saved.</summary>
	public interface ICounter
	{
		int Next();
	}

	/// <summary>One named value to store.</summary>
	public interface ISerializationObject
	{
		string Name { get; }
		object Value { get; }
	}

	/// <summary>What a file said of a value besides the value itself.</summary>
	public interface ISerializationAttributes
	{
		bool Found { get; }
	}

	/// <summary>The stored values of one node or of the settings, by name.</summary>
	public interface ISerializationDictionary : IEnumerable<KeyValuePair<string, string>>
	{
		bool TryGet(string name, out string text);
		decimal RetrieveDecimal(string name, out ISerializationAttributes attributes, IUnit unit);
	}

	public class Counter : ICounter
	{
		private int m_last;

		public int Next()
		{
			return ++m_last;
		}
	}

	public class SerializationObject : ISerializationObject
	{
		public SerializationObject(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; private set; }
	}

	public class SerializationDictionary : Dictionary<string, string>, ISerializationDictionary
	{
		private sealed class Attributes : ISerializationAttributes
		{
			public bool Found { get; set; }
		}

		public bool TryGet(string name, out string text)
		{
			return TryGetValue(name, out text);
		}

		/// <summary>
		/// The decimal stored under name, in the unit the caller works in; a value the file does
		/// not hold is refused.
		/// </summary>
		public decimal RetrieveDecimal(string name, out ISerializationAttributes attributes, IUnit unit)
		{
			string text;
			attributes = new Attributes { Found = TryGetValue(name, out text) };
			if (!attributes.Found)
			{
				throw new FormatException("The method file holds no value " + name + ".");
			}
			return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>Writes each value as a Value element under parent.</summary>
		public void WriteTo(XmlElement parent)
		{
			foreach (KeyValuePair<string, string> pair in this)
			{
				XmlElement value = parent.OwnerDocument.CreateElement("Value");
				value.SetAttribute("Name", pair.Key);
				value.InnerText = pair.Value;
				parent.AppendChild(value);
			}
		}

		/// <summary>The values of the Value elements among nodes.</summary>
		public static SerializationDictionary ReadFrom(IEnumerable<XmlNode> nodes)
		{
			SerializationDictionary values = new SerializationDictionary();
			foreach (XmlNode node in nodes)
			{
				XmlElement element = node as XmlElement;
				if (element != null && element.Name == "Value")
				{
					values[element.GetAttribute("Name")] = element.InnerText;
				}
			}
			return values;
		}
	}

	/// <summary>
	/// The toolbox's serialization service.
	/// </summary>
	public class SerializeToolbox
	{
		public SerializeToolbox(IToolbox toolbox)
		{
			Toolbox = toolbox;
		}

		public IToolbox Toolbox { get; private set; }

		/// <summary>The values as text, invariant culture.</summary>
		public ISerializationDictionary ToDictionary(IList<ISerializationObject> objects)
		{
			SerializationDictionary values = new SerializationDictionary();
			foreach (ISerializationObject item in objects)
			{
				values[item.Name] = Convert.ToString(item.Value, CultureInfo.InvariantCulture);
			}
			return values;
		}

		/// <summary>The values of the Value elements among nodes.</summary>
		public ISerializationDictionary FromXml(IList<XmlNode> nodes)
		{
			return SerializationDictionary.ReadFrom(nodes);
		}
	}
}
