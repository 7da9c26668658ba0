// Stand-in of the method editor's framework, written from the plug-in's calls: the host's method
// file. Each node is stored under its XmlName; loading creates it from the hidden tool of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Management;

namespace Brimerel.MethodEditor.Link.Toolbox.Serialization
{
	public static class MethodFile
	{
		/// <summary>Writes the method, its inclusion list and the global settings.</summary>
		public static void Save(Method method, Toolbox toolbox, string path)
		{
			XmlDocument document = new XmlDocument();
			XmlElement root = document.CreateElement("Method");
			document.AppendChild(root);

			XmlElement settings = document.CreateElement("Settings");
			root.AppendChild(settings);
			CollectFeatureRequirements(method, toolbox.InstrumentValues);
			SerializationDictionary values = toolbox.InstrumentValues.GetSegmentSettings(0) as SerializationDictionary;
			if (values != null)
			{
				values.WriteTo(settings);
			}

			XmlElement inclusion = document.CreateElement("Inclusion");
			root.AppendChild(inclusion);
			foreach (decimal mass in method.Inclusion.Masses)
			{
				XmlElement element = document.CreateElement("Mass");
				element.InnerText = mass.ToString(System.Globalization.CultureInfo.InvariantCulture);
				inclusion.AppendChild(element);
			}

			XmlElement segment = document.CreateElement("Segment");
			root.AppendChild(segment);
			Counter counter = new Counter();
			foreach (PrometheusAction node in method.Segment.Children.OfType<PrometheusAction>())
			{
				Prepare(node, counter);
			}
			foreach (PrometheusAction node in method.Segment.Children.OfType<PrometheusAction>())
			{
				segment.AppendChild(Write(document, node));
			}
			document.Save(path);

			ResetModified(method, toolbox);
		}

		/// <summary>The licensed features that the method's nodes need now become the instrument values' feature load sets.</summary>
		private static void CollectFeatureRequirements(Method method, InstrumentValues values)
		{
			HashSet<string> required = new HashSet<string>();
			HashSet<string> errorCausing = new HashSet<string>();
			foreach (PrometheusAction node in All(method.Segment.Children))
			{
				node.CollectedFeatureRequirements(required, errorCausing);
			}
			values.FeatureLoadSets.Clear();
			values.AddFeatureRequirements(required);
		}

		/// <summary>After a save or a load, nothing counts as modified.</summary>
		private static void ResetModified(Method method, Toolbox toolbox)
		{
			toolbox.InstrumentValues.GetStorageState(0, Cfr21Entry.Type.Unset, new List<Cfr21Entry>(), Cfr21Entry.Type.MethodSettingsModified);
			foreach (PrometheusAction node in All(method.Segment.Children))
			{
				node.ResetModified();
			}
		}

		private static IEnumerable<PrometheusAction> All(IEnumerable<IAction> nodes)
		{
			foreach (PrometheusAction node in nodes.OfType<PrometheusAction>())
			{
				yield return node;
				foreach (PrometheusAction child in All(node.CompoundChildren.Concat(node.Children)))
				{
					yield return child;
				}
			}
		}

		private static void Prepare(PrometheusAction node, ICounter counter)
		{
			node.SerializationPrepare(counter);
			foreach (PrometheusAction child in node.CompoundChildren.Concat(node.Children).OfType<PrometheusAction>())
			{
				Prepare(child, counter);
			}
		}

		private static XmlElement Write(XmlDocument document, PrometheusAction node)
		{
			XmlElement element = document.CreateElement("Node");
			element.SetAttribute("Type", node.XmlNameOf);
			node.SerializeValues().WriteTo(element);
			foreach (PrometheusAction child in node.CompoundChildren.OfType<PrometheusAction>())
			{
				XmlElement childElement = Write(document, child);
				childElement.SetAttribute("Compound", "true");
				element.AppendChild(childElement);
			}
			foreach (PrometheusAction child in node.Children.OfType<PrometheusAction>())
			{
				element.AppendChild(Write(document, child));
			}
			return element;
		}

		/// <summary>
		/// Reads a method. A node whose XmlName no hidden tool knows refuses the whole file.
		/// </summary>
		public static Method Load(string path, Toolbox toolbox, IEnumerable<INodeInfo> tools)
		{
			XmlDocument document = new XmlDocument();
			document.Load(path);
			Dictionary<string, PrometheusAction> prototypes = new Dictionary<string, PrometheusAction>();
			foreach (INodeInfo tool in tools)
			{
				if (!prototypes.ContainsKey(tool.XmlName))
				{
					prototypes[tool.XmlName] = tool.Node;
				}
			}
			foreach (XmlElement element in document.SelectNodes("//Node").OfType<XmlElement>())
			{
				if (!prototypes.ContainsKey(element.GetAttribute("Type")))
				{
					throw new FormatException("No tool knows the node type " + element.GetAttribute("Type") + " of the method file.");
				}
			}

			Method method = new Method();
			List<PrometheusAction> loaded = new List<PrometheusAction>();
			bool wasUnchecked = toolbox.Unchecked;
			toolbox.Unchecked = true;
			try
			{
				foreach (XmlElement element in document.SelectNodes("/Method/Segment/Node").OfType<XmlElement>())
				{
					toolbox.EstablishLink(method.Segment, Read(element, toolbox, prototypes, loaded), false);
				}
			}
			catch
			{
				foreach (PrometheusAction node in method.Segment.Children.OfType<PrometheusAction>().ToList())
				{
					toolbox.Destroy(node);
				}
				throw;
			}
			finally
			{
				toolbox.Unchecked = wasUnchecked;
			}

			XmlNode settings = document.SelectSingleNode("/Method/Settings");
			if (settings != null)
			{
				ISerializationDictionary values = toolbox.InstrumentValues.SetSegmentSettingsPrepare(settings.ChildNodes.Cast<XmlNode>().ToList());
				toolbox.InstrumentValues.SetSegmentSettings(0, values);
			}
			method.Inclusion.Set(document.SelectNodes("/Method/Inclusion/Mass").Cast<XmlNode>().Select(node => decimal.Parse(node.InnerText, System.Globalization.CultureInfo.InvariantCulture)));

			foreach (PrometheusAction node in loaded)
			{
				node.FinishDeserialization();
			}
			ResetModified(method, toolbox);
			return method;
		}

		private static PrometheusAction Read(XmlElement element, Toolbox toolbox, Dictionary<string, PrometheusAction> prototypes, List<PrometheusAction> loaded)
		{
			PrometheusAction node = prototypes[element.GetAttribute("Type")].CreateInstance();
			loaded.Add(node);
			node.Deserialize(SerializationDictionary.ReadFrom(element.ChildNodes.Cast<XmlNode>()));
			foreach (XmlElement childElement in element.ChildNodes.OfType<XmlElement>().Where(child => child.Name == "Node"))
			{
				toolbox.EstablishLink(node, Read(childElement, toolbox, prototypes, loaded), childElement.GetAttribute("Compound") == "true");
			}
			return node;
		}
	}
}
