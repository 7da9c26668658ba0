// Stand-in of the method editor's framework, written from the plug-in's calls: the method's global
// settings (peak width, run start/end, quadrupole and filter switches) and their property-grid view.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// The method's global settings. Each value belongs to one GlobalSettingsElements flag; only
	/// the flags the instrument names relevant are saved, summarized and compared.
	/// </summary>
	public class GlobalSettings : ICopyTo<GlobalSettings>
	{
		/// <summary>One global setting: its element, key (the view's property), display name and whether it is a switch.</summary>
		internal sealed class Row
		{
			internal Row(GlobalSettingsElements element, string key, string displayName, bool isSwitch)
			{
				Element = element;
				Key = key;
				DisplayName = displayName;
				IsSwitch = isSwitch;
			}

			internal GlobalSettingsElements Element { get; }
			internal string Key { get; }
			internal string DisplayName { get; }
			internal bool IsSwitch { get; }
		}

		internal const string PeakWidthName = "Chrom. peak width (FWHM)";
		internal const string RunStartName = "Run start";
		internal const string RunEndName = "Run end";
		internal const string DetectMSnName = "Detect MSn";
		internal const string MsMsQuadrupoleName = "Quadrupole isolation (MS²)";
		internal const string FilterGenericName = "Generic filter";
		internal const string FilterEtdName = "ETD filter";
		internal const string AdvancedDebuggingName = "Advanced debugging";

		/// <summary>Lowest and highest chromatographic peak width [s].</summary>
		public const decimal ChromPeakWidthMinimum = 1M;
		public const decimal ChromPeakWidthMaximum = 300M;

		internal static readonly Row[] Rows =
		{
			new Row(GlobalSettingsElements.ChromatogramPeakWidth, "ChromPeakWidth", PeakWidthName, false),
			new Row(GlobalSettingsElements.RunStart, "RunStart", RunStartName, false),
			new Row(GlobalSettingsElements.RunEnd, "RunEnd", RunEndName, false),
			new Row(GlobalSettingsElements.DetectMSn, "DetectMSn", DetectMSnName, true),
			new Row(GlobalSettingsElements.MsMsQuadrupole, "MsMsQuadrupole", MsMsQuadrupoleName, true),
			new Row(GlobalSettingsElements.GlobalFilterGeneric, "GlobalFilterGeneric", FilterGenericName, true),
			new Row(GlobalSettingsElements.GlobalFilterEtd, "GlobalFilterEtd", FilterEtdName, true),
			new Row(GlobalSettingsElements.AdvancedDebugging, "AdvancedDebugging", AdvancedDebuggingName, true),
		};

		readonly InstrumentValues m_owner;
		readonly Dictionary<string, decimal> m_values = new Dictionary<string, decimal>();

		/// <summary>Settings with their defaults; the owner gives the relevant elements and the method time.</summary>
		public GlobalSettings(InstrumentValues owner)
		{
			m_owner = owner;
			ChromPeakWidth = 15M;
			RunStart = 0M;
			RunEnd = owner != null ? owner.MethodTimeDefault : 10M;
			DetectMSn = false;
			MsMsQuadrupole = true;
			GlobalFilterGeneric = false;
			GlobalFilterEtd = false;
			AdvancedDebugging = false;
		}

		/// <summary>Raised after a value really changed.</summary>
		public event EventHandler Changed;

		/// <summary>The instrument values these settings belong to.</summary>
		public InstrumentValues Owner
		{
			get { return m_owner; }
		}

		/// <summary>The elements that count (the owner's relevant global settings).</summary>
		public GlobalSettingsElements Relevant
		{
			get { return m_owner != null ? m_owner.RelevantGlobalSettingElements : GlobalSettingsElements.ChromatogramPeakWidth | GlobalSettingsElements.RunStart | GlobalSettingsElements.RunEnd; }
		}

		/// <summary>Whether an element is relevant.</summary>
		public bool IsRelevant(GlobalSettingsElements element)
		{
			return (Relevant & element) != 0;
		}

		#region Values

		/// <summary>Chromatographic peak width at half maximum [s].</summary>
		public decimal ChromPeakWidth
		{
			get { return Get("ChromPeakWidth"); }
			set
			{
				Check(PeakWidthName, value, ChromPeakWidthMinimum, ChromPeakWidthMaximum);
				Set("ChromPeakWidth", value);
			}
		}

		/// <summary>Start of acquisition in the run [min]; not after the run end.</summary>
		public decimal RunStart
		{
			get { return Get("RunStart"); }
			set
			{
				Check(RunStartName, value, 0M, m_values.ContainsKey("RunEnd") ? RunEnd : MethodTimeMaximum);
				Set("RunStart", value);
			}
		}

		/// <summary>End of acquisition in the run [min]; not before the run start.</summary>
		public decimal RunEnd
		{
			get { return Get("RunEnd"); }
			set
			{
				Check(RunEndName, value, m_values.ContainsKey("RunStart") ? RunStart : 0M, MethodTimeMaximum);
				Set("RunEnd", value);
			}
		}

		public bool DetectMSn
		{
			get { return Get("DetectMSn") != 0; }
			set { Set("DetectMSn", value ? 1 : 0); }
		}

		public bool MsMsQuadrupole
		{
			get { return Get("MsMsQuadrupole") != 0; }
			set { Set("MsMsQuadrupole", value ? 1 : 0); }
		}

		public bool GlobalFilterGeneric
		{
			get { return Get("GlobalFilterGeneric") != 0; }
			set { Set("GlobalFilterGeneric", value ? 1 : 0); }
		}

		public bool GlobalFilterEtd
		{
			get { return Get("GlobalFilterEtd") != 0; }
			set { Set("GlobalFilterEtd", value ? 1 : 0); }
		}

		public bool AdvancedDebugging
		{
			get { return Get("AdvancedDebugging") != 0; }
			set { Set("AdvancedDebugging", value ? 1 : 0); }
		}

		/// <summary>Longest run [min]: the owner's method time maximum.</summary>
		public decimal MethodTimeMaximum
		{
			get { return m_owner != null ? m_owner.MethodTimeMaximum : 1440M; }
		}

		decimal Get(string key)
		{
			decimal value;
			m_values.TryGetValue(key, out value);
			return value;
		}

		void Set(string key, decimal value)
		{
			decimal old;
			if (m_values.TryGetValue(key, out old) && old == value)
			{
				return;
			}
			m_values[key] = value;
			Changed?.Invoke(this, EventArgs.Empty);
		}

		static void Check(string name, decimal value, decimal minimum, decimal maximum)
		{
			if (value < minimum || value > maximum)
			{
				throw new ArgumentOutOfRangeException(null, string.Format(CultureInfo.InvariantCulture,
					"{0} must lie between {1} and {2}.", name, minimum, maximum));
			}
		}

		#endregion

		/// <summary>Copies every value onto another settings object.</summary>
		public void CopyTo(GlobalSettings o)
		{
			if (o == null || ReferenceEquals(o, this))
			{
				return;
			}
			bool changed = false;
			foreach (var pair in m_values)
			{
				decimal old;
				if (!o.m_values.TryGetValue(pair.Key, out old) || old != pair.Value)
				{
					o.m_values[pair.Key] = pair.Value;
					changed = true;
				}
			}
			if (changed)
			{
				o.Changed?.Invoke(o, EventArgs.Empty);
			}
		}

		IEnumerable<Row> RelevantRows
		{
			get { return Rows.Where(r => IsRelevant(r.Element)); }
		}

		#region Serialization

		/// <summary>Adds the relevant values, as invariant texts, to the serialized objects.</summary>
		public void Serialize(IList<ISerializationObject> serializationObjects, IToolbox toolbox)
		{
			foreach (var row in RelevantRows)
			{
				serializationObjects.Add(new SerializationObject(row.Key, Get(row.Key).ToString(CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>
		/// Reads saved settings: each element's name (its "Name" attribute, else its tag) and
		/// value (its "Value" attribute, else its text); elements holding elements are descended
		/// into. Null without a toolbox, which makes the dictionary.
		/// </summary>
		public ISerializationDictionary DeserializePrepare(IList<XmlNode> xmlNodes, IToolbox toolbox)
		{
			if (toolbox == null || xmlNodes == null)
			{
				return null;
			}
			var objects = new List<ISerializationObject>();
			foreach (XmlNode node in xmlNodes)
			{
				Collect(node, objects);
			}
			return toolbox.SerializeToolbox.ToDictionary(objects);
		}

		static void Collect(XmlNode node, IList<ISerializationObject> objects)
		{
			var element = node as XmlElement;
			if (element == null)
			{
				return;
			}
			if (element.ChildNodes.OfType<XmlElement>().Any())
			{
				foreach (XmlNode child in element.ChildNodes)
				{
					Collect(child, objects);
				}
				return;
			}
			string name = element.HasAttribute("Name") ? element.GetAttribute("Name") : element.LocalName;
			string value = element.HasAttribute("Value") ? element.GetAttribute("Value") : element.InnerText;
			objects.Add(new SerializationObject(name, value));
		}

		/// <summary>Takes over the values present in the serialized values; others keep theirs. Values past a limit are clamped.</summary>
		public void Deserialize(ISerializationDictionary values, IToolbox toolbox)
		{
			if (values == null)
			{
				return;
			}
			var read = new Dictionary<string, decimal>();
			foreach (var row in Rows)
			{
				string text;
				decimal value;
				if (values.TryGet(row.Key, out text) && text != null)
				{
					string trimmed = text.Trim();
					bool flag;
					if (decimal.TryParse(trimmed, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
					{
						read[row.Key] = value;
					}
					else if (bool.TryParse(trimmed, out flag))
					{
						read[row.Key] = flag ? 1 : 0;
					}
				}
			}
			decimal v;
			if (read.TryGetValue("ChromPeakWidth", out v))
			{
				Set("ChromPeakWidth", Math.Min(Math.Max(v, ChromPeakWidthMinimum), ChromPeakWidthMaximum));
			}
			// Run start and end are set together, so that the order does not matter.
			decimal start = read.TryGetValue("RunStart", out v) ? v : RunStart;
			decimal end = read.TryGetValue("RunEnd", out v) ? v : RunEnd;
			end = Math.Min(Math.Max(end, 0M), MethodTimeMaximum);
			start = Math.Min(Math.Max(start, 0M), end);
			Set("RunStart", start);
			Set("RunEnd", end);
			foreach (var row in Rows.Where(r => r.IsSwitch))
			{
				if (read.TryGetValue(row.Key, out v))
				{
					Set(row.Key, v != 0 ? 1 : 0);
				}
			}
		}

		#endregion

		#region Reports

		/// <summary>Adds an entry for each relevant value that differs from the backup.</summary>
		public void GetModifications(GlobalSettings backup, IList<Cfr21Entry> items, SummaryHelper summaryHelper, GlobalSettingsView view)
		{
			if (backup == null)
			{
				return;
			}
			var en = CultureInfo.InvariantCulture;
			foreach (var row in RelevantRows)
			{
				if (Get(row.Key) != backup.Get(row.Key))
				{
					string text = string.Format(en, "{0} = {1} (was {2})", row.DisplayName, summaryHelper.FormatValue(view, row.Key, Get(row.Key)), summaryHelper.FormatValue(view, row.Key, backup.Get(row.Key)));
					items.Add(new Cfr21Entry(Cfr21Entry.Type.MethodSettingsModified, text, InstrumentValues.GlobalScope));
				}
			}
		}

		/// <summary>Appends "Global settings" and one indented line per relevant value.</summary>
		public void Summarize(StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel, IToolbox toolbox, GlobalSettingsView view)
		{
			var summaryHelper = new SummaryHelper(culture ?? CultureInfo.InvariantCulture, toolbox);
			string indent = new string('\t', Math.Max(0, indentionLevel));
			builder.Append(indent).AppendLine(InstrumentValues.GlobalScope);
			foreach (var row in RelevantRows)
			{
				builder.Append(indent).Append('\t').Append(row.DisplayName).Append(": ").AppendLine(summaryHelper.FormatValue(view, row.Key, Get(row.Key)));
			}
		}

		#endregion
	}

	/// <summary>
	/// The property-grid view of the global settings: one browsable property per row, shown while
	/// its element is relevant.
	/// </summary>
	public class GlobalSettingsView
	{
		const string General = "General";
		const string Time = "Time";
		const string Options = "Options";
		const string Diagnostics = "Diagnostics";

		readonly InstrumentValues m_values;

		public GlobalSettingsView(InstrumentValues parent)
		{
			m_values = parent;
		}

		/// <summary>The instrument values shown.</summary>
		[Browsable(false)]
		public InstrumentValues InstrumentValues
		{
			get { return m_values; }
		}

		GlobalSettings Settings
		{
			get { return m_values.GlobalSettings; }
		}

		bool Shows(GlobalSettingsElements element)
		{
			return Settings.IsRelevant(element);
		}

		[Browsable(false)] internal bool ShowChromPeakWidth { get { return Shows(GlobalSettingsElements.ChromatogramPeakWidth); } }
		[Browsable(false)] internal bool ShowRunStart { get { return Shows(GlobalSettingsElements.RunStart); } }
		[Browsable(false)] internal bool ShowRunEnd { get { return Shows(GlobalSettingsElements.RunEnd); } }
		[Browsable(false)] internal bool ShowDetectMSn { get { return Shows(GlobalSettingsElements.DetectMSn); } }
		[Browsable(false)] internal bool ShowMsMsQuadrupole { get { return Shows(GlobalSettingsElements.MsMsQuadrupole); } }
		[Browsable(false)] internal bool ShowGlobalFilterGeneric { get { return Shows(GlobalSettingsElements.GlobalFilterGeneric); } }
		[Browsable(false)] internal bool ShowGlobalFilterEtd { get { return Shows(GlobalSettingsElements.GlobalFilterEtd); } }
		[Browsable(false)] internal bool ShowAdvancedDebugging { get { return Shows(GlobalSettingsElements.AdvancedDebugging) && m_values.UserRole != UserRole.User; } }

		[Browsable(false)] public decimal ChromPeakWidthMinimum { get { return GlobalSettings.ChromPeakWidthMinimum; } }
		[Browsable(false)] public decimal ChromPeakWidthMaximum { get { return GlobalSettings.ChromPeakWidthMaximum; } }
		[Browsable(false)] public decimal RunStartMinimum { get { return 0M; } }
		[Browsable(false)] public decimal RunStartMaximum { get { return Settings.RunEnd; } }
		[Browsable(false)] public decimal RunEndMinimum { get { return Settings.RunStart; } }
		[Browsable(false)] public decimal RunEndMaximum { get { return Settings.MethodTimeMaximum; } }

		[Category(General), DisplayName(GlobalSettings.PeakWidthName)]
		[DescriptionName(GlobalSettings.PeakWidthName, typeof(InstrumentDescriptions))]
		[NumericCheck("ChromPeakWidthMinimum", "ChromPeakWidthMaximum", 1, Units = "s")]
		[ShowIf("ShowChromPeakWidth")]
		public decimal ChromPeakWidth
		{
			get { return Settings.ChromPeakWidth; }
			set { Settings.ChromPeakWidth = value; }
		}

		[Category(Time), DisplayName(GlobalSettings.RunStartName)]
		[DescriptionName(GlobalSettings.RunStartName, typeof(InstrumentDescriptions))]
		[NumericCheck("RunStartMinimum", "RunStartMaximum", 2, Units = "min")]
		[ShowIf("ShowRunStart")]
		public decimal RunStart
		{
			get { return Settings.RunStart; }
			set { Settings.RunStart = value; }
		}

		[Category(Time), DisplayName(GlobalSettings.RunEndName)]
		[DescriptionName(GlobalSettings.RunEndName, typeof(InstrumentDescriptions))]
		[NumericCheck("RunEndMinimum", "RunEndMaximum", 2, Units = "min")]
		[ShowIf("ShowRunEnd")]
		public decimal RunEnd
		{
			get { return Settings.RunEnd; }
			set { Settings.RunEnd = value; }
		}

		[Category(Options), DisplayName(GlobalSettings.DetectMSnName)]
		[NumericSelection("0", "off")]
		[NumericSelection("1", "on")]
		[ShowIf("ShowDetectMSn")]
		public int DetectMSn
		{
			get { return Settings.DetectMSn ? 1 : 0; }
			set { Settings.DetectMSn = value != 0; }
		}

		[Category(Options), DisplayName(GlobalSettings.MsMsQuadrupoleName)]
		[NumericSelection("0", "off")]
		[NumericSelection("1", "on")]
		[ShowIf("ShowMsMsQuadrupole")]
		public int MsMsQuadrupole
		{
			get { return Settings.MsMsQuadrupole ? 1 : 0; }
			set { Settings.MsMsQuadrupole = value != 0; }
		}

		[Category(Options), DisplayName(GlobalSettings.FilterGenericName)]
		[NumericSelection("0", "off")]
		[NumericSelection("1", "on")]
		[ShowIf("ShowGlobalFilterGeneric")]
		public int GlobalFilterGeneric
		{
			get { return Settings.GlobalFilterGeneric ? 1 : 0; }
			set { Settings.GlobalFilterGeneric = value != 0; }
		}

		[Category(Options), DisplayName(GlobalSettings.FilterEtdName)]
		[NumericSelection("0", "off")]
		[NumericSelection("1", "on")]
		[ShowIf("ShowGlobalFilterEtd")]
		public int GlobalFilterEtd
		{
			get { return Settings.GlobalFilterEtd ? 1 : 0; }
			set { Settings.GlobalFilterEtd = value != 0; }
		}

		[Category(Diagnostics), DisplayName(GlobalSettings.AdvancedDebuggingName)]
		[NumericSelection("0", "off")]
		[NumericSelection("1", "on")]
		[ShowIf("ShowAdvancedDebugging")]
		public int AdvancedDebugging
		{
			get { return Settings.AdvancedDebugging ? 1 : 0; }
			set { Settings.AdvancedDebugging = value != 0; }
		}
	}
}
