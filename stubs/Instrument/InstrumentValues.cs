// Stand-in of the method editor's framework, written from the plug-in's calls: the instrument
// values, i.e. the limits of an instrument, the method's global settings and the licensed features.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.Prometheus.Privileges;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Limits and settings of one instrument; an instrument plug-in derives from it.
	/// </summary>
	public abstract class InstrumentValues : ICopyTo<InstrumentValues>, IDisposable
	{
		/// <summary>Name of the serialized feature load sets.</summary>
		public const string FeatureLoadSetsName = "FeatureLoadSets";

		/// <summary>Scope of the entries about global settings and licences.</summary>
		public const string GlobalScope = "Global settings";

		/// <summary>The toolbox the values work with (null until the host sets it).</summary>
		protected IToolbox m_toolbox;

		readonly InstrumentProperties m_properties;
		readonly GlobalSettings m_globalSettings;
		readonly HashSet<string> m_featureLoadSets = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		readonly HashSet<string> m_missingFeatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		GlobalSettingsView m_view;
		UserRole m_userRole = UserRole.User;

		protected InstrumentValues(InstrumentProperties properties)
		{
			m_properties = properties;
			m_globalSettings = new GlobalSettings(this);
		}

		/// <summary>Raised after the user role changed.</summary>
		public event EventHandler UserRoleChanged;

		#region Host state

		/// <summary>The toolbox of the editor.</summary>
		public IToolbox Toolbox
		{
			get { return m_toolbox; }
			set { m_toolbox = value; }
		}

		/// <summary>What the host knows of the instrument (may be null).</summary>
		public InstrumentProperties InstrumentProperties
		{
			get { return m_properties; }
		}

		/// <summary>Folder of the system templates.</summary>
		public string SystemTemplatePath { get; set; }

		/// <summary>The role of the current user; expert rows show for some roles.</summary>
		public UserRole UserRole
		{
			get { return m_userRole; }
			set
			{
				if (!m_userRole.Equals(value))
				{
					m_userRole = value;
					UserRoleChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>The method's global settings.</summary>
		public GlobalSettings GlobalSettings
		{
			get { return m_globalSettings; }
		}

		/// <summary>The view of the global settings (made once, by CreateGlobalSettingsView).</summary>
		public GlobalSettingsView View
		{
			get
			{
				if (m_view == null)
				{
					m_view = CreateGlobalSettingsView();
				}
				return m_view;
			}
		}

		/// <summary>True after Dispose.</summary>
		public bool IsDisposed { get; private set; }

		#endregion

		#region Instrument description

		public virtual string InstrumentNameMethod
		{
			get { return InstrumentNameUi; }
		}

		public virtual string InstrumentNameUi
		{
			get { return m_properties == null ? "" : SpecificInstrument.GetName(m_properties.InstrumentType); }
		}

		public virtual InstrumentType[] AcceptedTuneFileInstrumentTypes
		{
			get { return new InstrumentType[0]; }
		}

		/// <summary>The editor elements this instrument shows.</summary>
		public virtual EditorElements Visible
		{
			get { return default(EditorElements); }
		}

		/// <summary>Capabilities of the instrument.</summary>
		public virtual EditorProperties Properties
		{
			get { return default(EditorProperties); }
		}

		/// <summary>The resolutions offered.</summary>
		public virtual NumericSelectionAttribute[] Resolutions
		{
			get { return new NumericSelectionAttribute[0]; }
		}

		/// <summary>Lets the instrument limit the rows of a table; the default keeps the counts.</summary>
		public virtual void GetTableMaximumRowCount(Type tableType, ref int uncompressed, ref int compressed)
		{
		}

		#endregion

		#region Limits

		/// <summary>Lowest m/z of a scan range.</summary>
		public virtual decimal MassRangeMinimum { get { return 50M; } }

		/// <summary>Highest m/z of a scan range.</summary>
		public virtual decimal MassRangeMaximum { get { return 2000M; } }

		/// <summary>Highest start of a scan range.</summary>
		public virtual decimal MassRangeMinimumCutOff { get { return 1500M; } }

		/// <summary>Narrowest scan range [m/z].</summary>
		public virtual decimal MassRangeMinimumSpan { get { return 10M; } }

		/// <summary>Largest ratio of a scan range's end to its start.</summary>
		public virtual int MassRangeRatioMaximum { get { return 15; } }

		/// <summary>Decimal places of scan-range masses.</summary>
		public virtual int MassRangeFractionsRange { get { return 0; } }

		/// <summary>One step of scan-range masses (matches MassRangeFractionsRange).</summary>
		public virtual decimal MassRangeEpsilonRange { get { return 1M; } }

		public virtual decimal MassRangeDefaultMinimum { get { return 150M; } }

		public virtual decimal MassRangeDefaultMaximum { get { return 2000M; } }

		public virtual decimal DeltaMzMinimum { get { return -MassRangeMaximum; } }

		public virtual decimal DeltaMzMaximum { get { return MassRangeMaximum; } }

		/// <summary>Highest start of an isolation range; by default that of a scan range.</summary>
		public virtual decimal IsolationRangeMinimumCutOff { get { return MassRangeMinimumCutOff; } }

		/// <summary>Narrowest isolation window [m/z].</summary>
		public virtual decimal IsolationRangeMinimumSpan { get { return 0.4M; } }

		/// <summary>Width up to which a range is isolated as a SIM window [m/z].</summary>
		public virtual decimal IsolationRangeSwitchingSpan { get { return 50M; } }

		/// <summary>Widest isolation window of targeted MS² [m/z].</summary>
		public virtual decimal IsolationWindowExtendedMaximum { get { return 100M; } }

		/// <summary>Largest isolation offset, either sign [m/z].</summary>
		public virtual decimal IsolationOffsetMaximum { get { return 5M; } }

		/// <summary>The start stored with an isolation range that holds only a width.</summary>
		public virtual decimal IsolationWidthDummy { get { return 0M; } }

		/// <summary>Default isolation window of quantitative scans [m/z].</summary>
		public virtual decimal QuantIsolationWidthDefault { get { return 2.0M; } }

		/// <summary>Lowest maximum inject time [ms].</summary>
		public virtual decimal MaxInjectTimeMinimum { get { return 1M; } }

		/// <summary>Highest maximum inject time [ms].</summary>
		public virtual decimal MaxInjectTimeMaximum { get { return 3000M; } }

		/// <summary>One step below the minimum inject time, where "auto" lies [ms].</summary>
		public virtual decimal MaxInjectTimeEpsilon { get { return 0.001M; } }

		/// <summary>Shortest dynamic exclusion [s].</summary>
		public virtual decimal DynamicExclusionMinimum { get { return 10M; } }

		/// <summary>Longest dynamic exclusion [s].</summary>
		public virtual decimal DynamicExclusionMaximum { get { return 3600M; } }

		/// <summary>Step of the dynamic exclusion [s].</summary>
		public virtual decimal DynamicExclusionEpsilon { get { return 0.1M; } }

		/// <summary>Shortest apex trigger (holdoff) [s]; shown as "―" (off).</summary>
		public virtual decimal LcHoldoffRangeMinimum { get { return 0M; } }

		/// <summary>Longest apex trigger (holdoff) [s].</summary>
		public virtual decimal LcHoldoffRangeMaximum { get { return 30M; } }

		public virtual int LcHoldoffRangeFractionsRange { get { return 1; } }

		public virtual decimal LcHoldoffRangeEpsilon { get { return 0.1M; } }

		/// <summary>Lowest fixed first mass of an MS² scan [m/z].</summary>
		public virtual decimal DdFirstMassMinimum { get { return MassRangeMinimum; } }

		/// <summary>Highest fixed first mass of an MS² scan [m/z].</summary>
		public virtual decimal CeresDdFirstMassMaximum { get { return 1500M; } }

		public virtual int DefaultChargeStateMaximum { get { return 25; } }

		/// <summary>Lowest charge state of a charge set.</summary>
		public virtual int ChargeStateMinimum { get { return 1; } }

		/// <summary>Highest charge state of a charge set (bit n of a mask is charge n).</summary>
		public virtual int ChargeStateMaximum { get { return 25; } }

		/// <summary>Default charge exclusion: none.</summary>
		public virtual int ChargeExclusionMaskDefault { get { return 0; } }

		public virtual int MinimumAgcTargetMinimum { get { return 100; } }

		/// <summary>Default minimum AGC target: 0, shown as "―" (off), as a new node holds it.</summary>
		public virtual int MinimumAgcTargetDefault { get { return 0; } }

		public virtual int MsxCountMaximum { get { return 10; } }

		/// <summary>The default spectrum data type: profile.</summary>
		public virtual SpectrumDataType SpectrumDataTypeDefault { get { return SpectrumDataType.Profile; } }

		/// <summary>Default method duration [min].</summary>
		public virtual decimal MethodTimeDefault { get { return 10M; } }

		/// <summary>Longest method [min].</summary>
		public virtual decimal MethodTimeMaximum { get { return 60M; } }

		public virtual CollisionEnergyMode CollisionEnergyMode { get { return CollisionEnergyMode.Normalized; } }

		public virtual CollisionEnergyMode CollisionEnergyModeDefault { get { return CollisionEnergyMode.Normalized; } }

		public virtual decimal GetCollisionEnergyMinimum(CollisionEnergyMode mode)
		{
			return 10M;
		}

		public virtual decimal GetCollisionEnergyMaximum(CollisionEnergyMode mode)
		{
			return 200M;
		}

		#endregion

		#region Licences and features

		/// <summary>Whether a licensed feature may be used. Asks the licence stand-in, which always refuses.</summary>
		public bool Has(string feature)
		{
			return Licence.IsLicensed(feature);
		}

		/// <summary>Whether variable DIA is licensed (feature "vDia").</summary>
		public bool HasVariableDia
		{
			get { return Has("vDia"); }
		}

		/// <summary>The licensed features that the method uses; saved with the global settings.</summary>
		public ICollection<string> FeatureLoadSets
		{
			get { return m_featureLoadSets; }
		}

		/// <summary>The features of FeatureLoadSets that the last CheckLicenses found unlicensed.</summary>
		public ICollection<string> MissingFeatures
		{
			get { return m_missingFeatures; }
		}

		/// <summary>Records features the method needs (e.g. collected from its nodes).</summary>
		public void AddFeatureRequirements(IEnumerable<string> features)
		{
			foreach (var feature in features)
			{
				if (!string.IsNullOrEmpty(feature))
				{
					m_featureLoadSets.Add(feature);
				}
			}
		}

		/// <summary>Adds the feature load sets to the serialized objects (nothing when there are none).</summary>
		public void GetFeatureLoadSets(IList<ISerializationObject> serializationObjects)
		{
			if (m_featureLoadSets.Count == 0)
			{
				return;
			}
			var names = m_featureLoadSets.OrderBy(f => f, StringComparer.OrdinalIgnoreCase);
			serializationObjects.Add(new SerializationObject(FeatureLoadSetsName, string.Join(";", names)));
		}

		/// <summary>Restores the feature load sets from serialized values (empty when absent).</summary>
		public void SetFeatureLoadSets(ISerializationDictionary values)
		{
			m_featureLoadSets.Clear();
			string text;
			if (values != null && values.TryGet(FeatureLoadSetsName, out text) && text != null)
			{
				AddFeatureRequirements(text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()));
			}
		}

		/// <summary>Checks the feature load sets against the licence; false when one is missing.</summary>
		public bool CheckLicenses()
		{
			m_missingFeatures.Clear();
			foreach (var feature in m_featureLoadSets)
			{
				if (!Has(feature))
				{
					m_missingFeatures.Add(feature);
				}
			}
			return m_missingFeatures.Count == 0;
		}

		/// <summary>Checks the licences again and adds a licence entry for each missing feature.</summary>
		public void ApplyFeatureErrorConditions(IList<Cfr21Entry> items)
		{
			CheckLicenses();
			foreach (var feature in m_missingFeatures.OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
			{
				var set = Role.OfFeature(feature);
				string name = set == Role.Set.None ? feature : Role.GetUiNameOf(set, CultureInfo.CurrentCulture);
				items.Add(new Cfr21Entry(Cfr21Entry.Type.Feature_License, "Method requires license of " + name, GlobalScope));
			}
		}

		#endregion

		#region Global settings

		/// <summary>The global settings that this instrument uses.</summary>
		protected virtual GlobalSettingsElements RelevantGlobalSettings
		{
			get
			{
				return GlobalSettingsElements.ChromatogramPeakWidth
					| GlobalSettingsElements.RunStart
					| GlobalSettingsElements.RunEnd;
			}
		}

		/// <summary>The relevant global settings, for the settings and their view.</summary>
		public GlobalSettingsElements RelevantGlobalSettingElements
		{
			get { return RelevantGlobalSettings; }
		}

		/// <summary>Makes the view of the global settings.</summary>
		protected virtual GlobalSettingsView CreateGlobalSettingsView()
		{
			return new GlobalSettingsView(this);
		}

		/// <summary>The editor of a segment's settings; none by default.</summary>
		public virtual IParentNode GetSegmentSettingsUi(int segmentNumber, object parent)
		{
			return null;
		}

		/// <summary>The serialized settings of a segment; none by default.</summary>
		public virtual ISerializationDictionary GetSegmentSettings(int segmentNumber)
		{
			return null;
		}

		/// <summary>Turns the saved XML of the settings into serialized values.</summary>
		public virtual ISerializationDictionary SetSegmentSettingsPrepare(IList<XmlNode> xmlNodes)
		{
			return GlobalSettings.DeserializePrepare(xmlNodes, Toolbox);
		}

		/// <summary>Takes over a segment's serialized settings; nothing by default.</summary>
		public virtual void SetSegmentSettings(int segmentNumber, ISerializationDictionary values)
		{
		}

		/// <summary>Adds the storage-state entries of a segment's settings; none by default.</summary>
		public virtual void GetStorageState(int segmentNumber, Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
		}

		/// <summary>Adds a segment's settings to a method summary; nothing by default.</summary>
		public virtual void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
		{
		}

		#endregion

		/// <summary>Copies the host state, the user role, the global settings and the features.</summary>
		public virtual void CopyTo(InstrumentValues o)
		{
			if (o == null || ReferenceEquals(o, this))
			{
				return;
			}
			o.m_toolbox = m_toolbox;
			o.SystemTemplatePath = SystemTemplatePath;
			o.UserRole = UserRole;
			m_globalSettings.CopyTo(o.m_globalSettings);
			o.m_featureLoadSets.Clear();
			o.m_featureLoadSets.UnionWith(m_featureLoadSets);
			o.m_missingFeatures.Clear();
			o.m_missingFeatures.UnionWith(m_missingFeatures);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff)
			{
				m_view = null;
				UserRoleChanged = null;
			}
			IsDisposed = true;
		}
	}
}
