/*
 * Describes the Ceres instrument to the method editor: fixed mass, collision energy and resolution
 * limits, the visible editor elements and the global settings that apply. It persists and
 * summarises those global settings through segment 0 only. It also keeps a backup copy taken at
 * construction, so GetStorageState can report method setting changes against it and re-base it on
 * request. SetSegmentSettings first resets everything to freshly constructed defaults, then
 * applies the loaded values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Data;
using Brimerel.MethodEditor.Link.Model;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Generic;
using Brimerel.Prometheus.Data;


namespace Brimerel.MethodEditor.Ceres
{
	public class CeresValues 
		: InstrumentValues
		, ICopyTo<CeresValues>
	{
		/// <summary>
		/// Collision energy is always in normalized mode, bounded 10 to 200 whatever mode is passed
		/// to the getters below.
		/// </summary>
		internal const CollisionEnergyMode CollisionEnergyModeConst = CollisionEnergyMode.Normalized;
		internal const CollisionEnergyMode CollisionEnergyModeDefaultConst = CollisionEnergyMode.Default;
		internal const decimal NormalizedCollisionEnergyMinimumConst = 10M;
		internal const decimal NormalizedCollisionEnergyMaximumConst = 200M;
		internal const int NormalizedCollisionEnergyExperimentFractions = 1;

		static CeresValues m_singleton = null;

		static InstrumentType[] g_acceptedTuneFileInstrumentTypes =
		{
			InstrumentType.Ceres
		};


		internal const string InstrumentName = "Ceres";

		public override NumericSelectionAttribute[] Resolutions
		{
			get { return Resolutions_D30_Ceres; }
		}
		public static NumericSelectionAttribute[] Resolutions_D30_Ceres = new[]
		{
			new NumericSelectionAttribute(17500, "{0:N0}"),
			new NumericSelectionAttribute(35000, "{0:N0}"),
            new NumericSelectionAttribute(70000, "{0:N0}")
			};
		
		CeresValues m_backup;


		/// <summary>
		/// The backup is built with createCopy false, which stops it from making a backup of its
		/// own; the peak width is set before CopyTo, so the backup carries it too.
		/// </summary>
		private CeresValues(bool createCopy, string systemTemplatePath, InstrumentProperties properties) :
			base(properties)
		{
			GlobalSettings.ChromPeakWidth = 6M;
			SystemTemplatePath = systemTemplatePath;
			if (createCopy)
			{
				m_backup = new CeresValues(false, systemTemplatePath, properties);
				CopyTo(m_backup);
			}
		}

		public CeresValues(string systemTemplatePath, InstrumentProperties properties)
			: this(true, systemTemplatePath, properties)
		{
		}

		protected override void Dispose(bool disposeEvenManagedStuff)
		{
			if (disposeEvenManagedStuff && m_backup != null)
			{
				// An exception from disposing the backup is discarded so the field is still
				// cleared and base disposal still runs.
				try
				{
					m_backup.Dispose();
				}
				catch
				{
				}
				m_backup = null;
			}
			base.Dispose(disposeEvenManagedStuff);
		}

		public void CopyTo(CeresValues o)
		{
			base.CopyTo(o);
		}

		/// <summary>
		/// Created lazily on first access, with an empty template path, null properties and no
		/// backup.
		/// </summary>
		public static CeresValues Singleton
		{
			get
			{
				if (m_singleton == null)
				{ 
					m_singleton = new CeresValues(false, "", null);
				}
				return m_singleton;
			}
		}


		#region Properties

		public override decimal MassRangeMinimumCutOff
		{
			get { return 2500M; }
		}

		public override decimal MassRangeMaximum
		{
			get { return 3000M; }
		}

		public decimal ReducedMassRangeMaximum
		{
			get { return 2000M; }
		}
		public override decimal MassRangeDefaultMinimum
		{
			get { return 120M; }
		}
		public override decimal MassRangeDefaultMaximum
		{
			get { return 1000M; }
		}

		public override decimal GetCollisionEnergyMinimum(Brimerel.MethodEditor.Link.CollisionEnergyMode mode)
		{
			return NormalizedCollisionEnergyMinimumConst;
		}
		public override decimal GetCollisionEnergyMaximum(Brimerel.MethodEditor.Link.CollisionEnergyMode mode)
		{
			return NormalizedCollisionEnergyMaximumConst;
		}

		/// <summary>
		/// The m/z offset range is symmetric around zero, -2000 to 2000, taken from
		/// ReducedMassRangeMaximum.
		/// </summary>
		public override decimal DeltaMzMinimum
		{
			get { return -ReducedMassRangeMaximum; }
		}

		public override decimal DeltaMzMaximum
		{
			get { return ReducedMassRangeMaximum; }
		}
		#endregion

		public override InstrumentType[] AcceptedTuneFileInstrumentTypes
		{
			get { return g_acceptedTuneFileInstrumentTypes; }
		}
		
		public override string InstrumentNameMethod
		{
			get { return InstrumentName; }
		}
		
		public override string InstrumentNameUi
		{
			get { return SpecificInstrument.GetName(InstrumentProperties.InstrumentType); }
		}

		public override EditorElements Visible
		{
			get 
			{
                // Combined with RelevantGlobalSettings, this makes the quadrupole and both filter
                // global settings relevant.
                return EditorElements.SegmentAcquisitionMulti
                    | EditorElements.SegmentData
                    | EditorElements.GlobalMsQuadrupole
                    | EditorElements.GlobalFilterGeneric
                    | EditorElements.GlobalFilterEtd
                    | EditorElements.ActionMonitoring
                    ;
            }
		}

		/// <summary>
		/// Only compressed is forced to 0; uncompressed keeps whatever the caller passed in.
		/// </summary>
		public override void GetTableMaximumRowCount(Type tableType, ref int uncompressed, ref int compressed)
		{
			compressed = 0;
		}

		public override EditorProperties Properties
		{
			get { return EditorProperties.AgcAvailable; }
		}

        public override decimal MethodTimeDefault
        {
            get { return 5M; }
        }

        public override CollisionEnergyMode CollisionEnergyMode
        {
            get { return CollisionEnergyModeConst; }
        }
        public override CollisionEnergyMode CollisionEnergyModeDefault
        {
            get { return CollisionEnergyModeDefaultConst; }
        }

		public override IParentNode GetSegmentSettingsUi(int segmentNumber, object parent)
		{
			return new Settings(this, parent);
		}
		public override ISerializationDictionary GetSegmentSettings(int segmentNumber)
		{
			// Settings are serialized only for segment 0 and only when a toolbox is set; otherwise
			// null is returned.
			if (Toolbox == null || segmentNumber != 0)
			{
				return null;
			}
			var serializationObjects = new List<ISerializationObject>();
			// Feature load sets go into the list before the global settings, and the toolbox
			// serializer turns the whole list into one dictionary.
			GetFeatureLoadSets(serializationObjects);
			GlobalSettings.Serialize(serializationObjects, Toolbox);
			return Toolbox.SerializeToolbox.ToDictionary(serializationObjects);
		}

		public override ISerializationDictionary SetSegmentSettingsPrepare(System.Collections.Generic.IList<System.Xml.XmlNode> xmlNodes)
		{
			return GlobalSettings.DeserializePrepare(xmlNodes, Toolbox);
		}

		public override void SetSegmentSettings(int segmentNumber, ISerializationDictionary values)
		{
			if (segmentNumber != 0)
			{
				return;
			}
			// A default instance is copied over this one to reset every value before loading; the
			// toolbox reference is saved and put back so the reset does not lose it.
			var tb = m_toolbox;
			var defaults = new CeresValues(SystemTemplatePath, InstrumentProperties);
			defaults.CopyTo(this);
			defaults.Dispose();
			m_toolbox = tb;
			// Load sets are applied and licenses checked before the global settings are
			// deserialized, and the user role is reset to User last.
			SetFeatureLoadSets(values);
			CheckLicenses();
			GlobalSettings.Deserialize(values, Toolbox);
			UserRole = UserRole.User;
		}

		public override void GetStorageState(int segmentNumber, Cfr21Entry.Type desired, IList<Cfr21Entry> items, Cfr21Entry.Type reset)
		{
			if (segmentNumber != 0)
			{
				return;
			}
			// desired selects which kinds of modification are appended to items: feature error
			// conditions for system settings, differences from the backup for method settings.
			if ((desired & Cfr21Entry.Type.SystemSettingsModified) != 0)
			{
				ApplyFeatureErrorConditions(items);
			}
			if ((desired & Cfr21Entry.Type.MethodSettingsModified) != 0)
			{
				GlobalSettings.GetModifications(m_backup.GlobalSettings, items, new SummaryHelper(CultureInfo.InvariantCulture, Toolbox), View);
			}
			// The reset flag copies the current values into the backup, so later comparisons start
			// from this state.
			if ((reset & Cfr21Entry.Type.MethodSettingsModified) != 0)
			{
				CopyTo(m_backup);
			}
		}

		public override void Summarize(int segmentNumber, StringBuilder builder, CultureInfo culture, SummaryMode summaryMode, int indentionLevel)
		{
			if (segmentNumber != 0)
			{
				return;
			}
			GlobalSettings.Summarize(builder, culture, summaryMode, indentionLevel, Toolbox, View);
        }
        #region Global Settings Handling

		/// <summary>
		/// Visible includes the quadrupole and both filter elements, so all three conditional flags
		/// are set here; removing one from Visible drops its global setting.
		/// </summary>
		protected override GlobalSettingsElements RelevantGlobalSettings
		{
			get{ return GlobalSettingsElements.DetectMSn
				    | GlobalSettingsElements.RunStart
				    | GlobalSettingsElements.RunEnd
			        | GlobalSettingsElements.ChromatogramPeakWidth
			        | (Visible.HasFlag(EditorElements.GlobalMsQuadrupole) ? GlobalSettingsElements.MsMsQuadrupole : GlobalSettingsElements.None)
			        | (Visible.HasFlag(EditorElements.GlobalFilterGeneric) ? GlobalSettingsElements.GlobalFilterGeneric : GlobalSettingsElements.None)
			        | (Visible.HasFlag(EditorElements.GlobalFilterEtd) ? GlobalSettingsElements.GlobalFilterEtd : GlobalSettingsElements.None)
				    | GlobalSettingsElements.AdvancedDebugging
					;}
		}

		protected override GlobalSettingsView CreateGlobalSettingsView()
		{
			return new Settings(this, null);
		}

		#endregion



		/// <summary>
		/// Global settings view that also exposes the parent node it was created for; the default
		/// view from CreateGlobalSettingsView passes null.
		/// </summary>
		private class Settings : GlobalSettingsView, IParentNode
		{
			object m_parentNode;

			internal Settings(CeresValues parent, object parentNode)
				: base(parent)
			{
				m_parentNode = parentNode;
			}

			public object Node { get { return m_parentNode; } }

		}
	}
}
