// Stand-in of the method editor's framework, written from the plug-in's calls: how a node is
// written to and read from a method file (XmlName, SerializationPrepare, DeserializeValues,
// FinishDeserialization).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
	public abstract partial class PrometheusAction
	{
		private readonly Dictionary<PrometheusElements, Type> m_types = new Dictionary<PrometheusElements, Type>();

		/// <summary>The name under which the file stores this node's class.</summary>
		protected abstract string XmlName { get; }

		public string XmlNameOf
		{
			get { return XmlName; }
		}

		/// <summary>The id of the node in the method being saved.</summary>
		public int MasterId { get; set; }

		/// <summary>True when a child takes its parent's id instead of one of its own.</summary>
		protected virtual bool InheritParentsMasterId
		{
			get { return true; }
		}

		/// <summary>True while the node is being read from a file.</summary>
		public bool InDeserialization { get; set; }

		/// <summary>The unit of masses in a file.</summary>
		protected IUnit UnitsMz
		{
			get { return Toolbox.CreateUnitList(Units.Mz)[0]; }
		}

		/// <summary>Gives the node its id before it is written.</summary>
		public virtual void SerializationPrepare(ICounter counter)
		{
			PrometheusAction parent = (Parent ?? CompoundMaster) as PrometheusAction;
			MasterId = (InheritParentsMasterId && parent != null) ? parent.MasterId : counter.Next();
		}

		/// <summary>
		/// The name an element is stored under: its first declared name (ToString picks any alias),
		/// the dd master id as DdMasterId (that alias names the first mass), isolation as Isolation.
		/// </summary>
		private static string FileName(PrometheusElements element)
		{
			switch (element)
			{
			case PrometheusElements.IsolationRange:
				return "Isolation";
			case PrometheusElements.MasterScan:
				return "DdMasterId";
			case PrometheusElements.DdFirstMass:
				return "DdFirstMass";
			}
			return typeof(PrometheusElements).GetFields(BindingFlags.Public | BindingFlags.Static).First(field => (PrometheusElements)field.GetValue(null) == element).Name;
		}

		/// <summary>The node's values as the file stores them.</summary>
		public SerializationDictionary SerializeValues()
		{
			EnsureNew();
			SerializationDictionary values = new SerializationDictionary();
			values["MasterId"] = MasterId.ToString(CultureInfo.InvariantCulture);
			foreach (KeyValuePair<PrometheusElements, object> pair in m_values)
			{
				Range range = pair.Value as Range;
				if (range != null)
				{
					values[FileName(pair.Key) + "_low"] = range.Start.ToString(CultureInfo.InvariantCulture);
					values[FileName(pair.Key) + "_high"] = range.End.ToString(CultureInfo.InvariantCulture);
				}
				else if (pair.Value is CollisionEnergies)
				{
					values[FileName(pair.Key)] = string.Join(";", ((CollisionEnergies)pair.Value).Energies.Select(energy => energy.ToString(CultureInfo.InvariantCulture)));
				}
				else
				{
					values[FileName(pair.Key)] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture) ?? "";
				}
			}
			return values;
		}

		/// <summary>Reads the node's values from a file; links wait for FinishDeserialization.</summary>
		public void Deserialize(ISerializationDictionary values)
		{
			InDeserialization = true;
			EnsureNew();
			DeserializeValues(values);
		}

		/// <summary>Reads every value the file holds for an element this node stores.</summary>
		protected virtual void DeserializeValues(ISerializationDictionary values)
		{
			string text;
			if (values.TryGet("MasterId", out text))
			{
				MasterId = int.Parse(text, CultureInfo.InvariantCulture);
			}
			foreach (PrometheusElements element in m_values.Keys.ToList())
			{
				Range range = m_values[element] as Range;
				if (range != null)
				{
					string high;
					if (TryGet(values, element, "_low", out text) && TryGet(values, element, "_high", out high))
					{
						range.Set(ParseDecimal(text), ParseDecimal(high));
					}
				}
				else if (TryGet(values, element, "", out text))
				{
					SetElementValue(element, Parse(element, text));
				}
			}
		}

		/// <summary>The stored text of an element, under its file name or any other name of its value (DdMasterId is the master id's).</summary>
		private static bool TryGet(ISerializationDictionary values, PrometheusElements element, string suffix, out string text)
		{
			text = null;
			foreach (string name in new[] { FileName(element) }.Concat(Enum.GetNames(typeof(PrometheusElements)).Where(alias => alias != "DdMasterId" && (PrometheusElements)Enum.Parse(typeof(PrometheusElements), alias) == element)))
			{
				if (values.TryGet(name + suffix, out text))
				{
					return true;
				}
			}
			return false;
		}

		private object Parse(PrometheusElements element, string text)
		{
			Type type;
			m_types.TryGetValue(element, out type);
			type = type ?? typeof(string);
			Type underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
			{
				return text.Length == 0 ? null : Parse(underlying, text);
			}
			return Parse(type, text);
		}

		private object Parse(Type type, string text)
		{
			if (type == typeof(CollisionEnergies))
			{
				return new CollisionEnergies(InstrumentValues, text.Split(';').Select(ParseDecimal).ToArray());
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			if (type == typeof(string))
			{
				return text;
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		private static decimal ParseDecimal(string text)
		{
			return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		/// <summary>Makes the links that waited for the whole method to be read.</summary>
		public virtual bool FinishDeserialization()
		{
			InDeserialization = false;
			return true;
		}
	}
}
