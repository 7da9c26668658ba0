// Stand-in of the method editor's framework, written from the plug-in's calls: the framework enums.
// src/ calls many values under several spellings; each value is declared once, and the other
// spellings that src/ uses are aliases of the same value (src/ is not rewritten for them).
using System;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// The data elements of a node, one bit each (64-bit flags). The raw masks in src/FS fix the
	/// low bits: 0x4000007FF (Fs_Fullscan), 0x0C (Fs_FullscanComponent's own ranges),
	/// 0x445FA0FBFA (Fs_Confirmation), 0x40000101 (clone copy "except polarity"),
	/// 0x50200101 (not carried to a new follow-up type), 0x40000040 (Fs_Confirmation.Check).
	/// </summary>
	[Flags]
	public enum PrometheusElements : long
	{
		None = 0,

		/// <summary>Node name. Bit 0: in 0x4000007FF (Fs_Fullscan's clone copy masks it out), in 0x40000101/0x50200101, not in 0x445FA0FBFA.</summary>
		Name = 1L << 0,
		/// <summary>vDIA spelling (Vdia Relevant; its copies mask Name).</summary>
		Section1 = Name,

		/// <summary>Resolution. Bit 1: reported by Fs_Fullscan and the Confirmation.</summary>
		Resolution = 1L << 1,
		Mass = Resolution,

		/// <summary>Scan (mass) range. Bit 2: 0x0C, an extra scan range keeps its own; not a Confirmation element.</summary>
		MassRange = 1L << 2,
		ScanRange = MassRange,

		/// <summary>Isolation range (window). Bit 3: 0x0C, an extra scan range keeps its own; in 0x445FA0FBFA.</summary>
		IsolationRange = 1L << 3,
		PrecursorMassRange = IsolationRange,
		IsolationLow = IsolationRange,
		IsolationHigh = IsolationRange,
		/// <summary>FsVdia_VdiaComponent: the part a DIA segment keeps from its own first segment, i.e. its window.</summary>
		UserRole = IsolationRange,

		/// <summary>AGC target. Bit 4: in 0x4000007FF and 0x445FA0FBFA.</summary>
		AgcTarget = 1L << 4,
		AgcTargetOf = AgcTarget,

		/// <summary>Maximum inject time (-1 = auto). Bit 5: in 0x4000007FF and 0x445FA0FBFA.</summary>
		MaxInjectTime = 1L << 5,
		MaxInjectTimeAuto = MaxInjectTime,
		InjectTime = MaxInjectTime,
		InjectTimeAuto = MaxInjectTime,
		MaximumScanTime = MaxInjectTime,

		/// <summary>In-source CID. Bit 6: 0x40000040, Confirmation.Check leaves it out (it follows the parent, like Discovery's Check).</summary>
		SourceEnergy = 1L << 6,

		/// <summary>Spectrum data type. Bit 7: in 0x4000007FF and 0x445FA0FBFA.</summary>
		SpectrumDataType = 1L << 7,
		DataType = SpectrumDataType,
		SpecDataType = SpectrumDataType,

		/// <summary>Runtime. Bit 8: in 0x4000007FF (Fs_Fullscan's clone copy masks it out) and 0x40000101/0x50200101 (a copy keeps its own).</summary>
		Runtime = 1L << 8,
		/// <summary>vDIA: left out of the polarity copy together with Polarity.</summary>
		Section128 = Runtime,
		/// <summary>FsVdia_VdiaComponent: never copied (with UiLevel = Polarity).</summary>
		Upload = Runtime,

		/// <summary>Comment. Bit 9: the spare bit of 0x4000007FF; Fs_Fullscan.Check masks it.</summary>
		Comment = 1L << 9,

		/// <summary>Microscans. Bit 10: in 0x4000007FF (reported by Fs_Fullscan), not a Confirmation element.</summary>
		Microscans = 1L << 10,
		MicroScans = Microscans,
		MicroscanCount = Microscans,

		/// <summary>Isolation offset. Bit 11: Confirmation element.</summary>
		IsolationOffset = 1L << 11,

		/// <summary>dd first mass. Bit 12: Confirmation element.</summary>
		DdFirstMass = 1L << 12,
		/// <summary>Sim reports "DdFirstMassMsMs" with this spelling.</summary>
		DdMasterId = DdFirstMass,

		/// <summary>Default charge state. Bit 13: Confirmation element.</summary>
		DefaultChargeState = 1L << 13,
		ChargeStates = DefaultChargeState,
		ChargeStateRequirement = DefaultChargeState,

		/// <summary>Loop count. Bit 14: Confirmation element.</summary>
		LoopCount = 1L << 14,
		Loop_Count = LoopCount,

		/// <summary>Minimum AGC target. Bit 15: Confirmation element.</summary>
		MinimumAgcTarget = 1L << 15,

		/// <summary>Charge exclusion mask. Bit 16: Discovery only, so outside 0x445FA0FBFA.</summary>
		ChargeExclusionMask = 1L << 16,

		/// <summary>Multiplex count.</summary>
		MsxCount = 1L << 17,
		/// <summary>Target sorting (the TargetSorting property set in New of Prm and Sim).</summary>
		TargetSorting = 1L << 18,
		/// <summary>Lock masses (FsAif_Fullscan; the copy keeps its own).</summary>
		LockMasses = 1L << 19,
		/// <summary>Check box of FsAif_Aif's mass range.</summary>
		ActionEnabled = 1L << 20,

		/// <summary>Pick others if idle. Bit 21: 0x50200101, Confirmation (0) and Discovery (1) differ, so it is not carried over.</summary>
		PickOtherIfIdle = 1L << 21,

		/// <summary>
		/// Named only in Sim_Fullscan's Relevant: the SIM scan settings that its view reports and that
		/// its Relevant names nowhere else (so the polarity copy follows them); a group, no bit of its own.
		/// </summary>
		DdScanPrediction = SourceEnergy | SpectrumDataType | Microscans | IsolationOffset | LoopCount | MsxCount,

		/// <summary>Intensity threshold. Bit 23: Confirmation element.</summary>
		IntensityThreshold = 1L << 23,
		/// <summary>LC hold-off (apex trigger range). Bit 24: Confirmation element.</summary>
		LcHoldoff = 1L << 24,
		/// <summary>Dynamic exclusion (-1 = auto). Bit 25: Confirmation element.</summary>
		DynamicExclusion = 1L << 25,
		/// <summary>Underfill ratio. Bit 26: Confirmation element.</summary>
		UnderfillRatio = 1L << 26,
		DdThreshold = UnderfillRatio,
		/// <summary>Inclusion list use. Bit 27: Confirmation element.</summary>
		Inclusion = 1L << 27,
		CeresInclusion = Inclusion,

		/// <summary>Exclude isotopes. Bit 28: 0x50200101, Confirmation (0) and Discovery (1) differ, so it is not carried over.</summary>
		ExcludeIsotopes = 1L << 28,

		/// <summary>Named only in FsAif_Aif's Relevant; no value found behind it.</summary>
		NoisebandCapture = 1L << 29,

		/// <summary>Polarity. Bit 30: the "polarity" of 0x40000101; 0x40000040 (Check leaves it out, like every Check in src/).</summary>
		Polarity = 1L << 30,
		PolarityBase = Polarity,
		/// <summary>Fs_Discovery.Check: comes from the parent, like bit 30 in Confirmation's Check.</summary>
		PrecursorLimitations = Polarity,
		/// <summary>vDIA Check leaves it out with the HCD energy (as FsAif's Check does with Polarity).</summary>
		Section30 = Polarity,
		/// <summary>FsVdia_VdiaComponent: never copied (with Upload = Runtime).</summary>
		UiLevel = Polarity,

		/// <summary>Named only in FsAif_Aif's Relevant; no value found behind it.</summary>
		IonTransferTube = 1L << 31,
		/// <summary>Named only in FsAif_Aif's Relevant; no value found behind it.</summary>
		VaporizerTemperature = 1L << 32,
		/// <summary>Named only in Sim_MsMs's Relevant; no value found behind it.</summary>
		HigherChargeStates = 1L << 33,

		/// <summary>HCD collision energies. Bit 34: in 0x4000007FF (New sets it) and 0x445FA0FBFA.</summary>
		HcdEnergy = 1L << 34,
		HcdEnergies = HcdEnergy,
		Dissociation = HcdEnergy,
		CollisionEnergies = HcdEnergy,
		Ce = HcdEnergy,
		/// <summary>Stepped energies live in the CollisionEnergies value.</summary>
		StepEnergy = HcdEnergy,
		/// <summary>The energy type belongs to the CollisionEnergies value.</summary>
		CollisionEnergyType = HcdEnergy,

		/// <summary>Named only in Sim_MsMs's Relevant; no value found behind it.</summary>
		Radius = 1L << 35,
		/// <summary>Named only in Prm's Relevant; no value found behind it.</summary>
		DdComparison = 1L << 36,
		/// <summary>Exclusion list use (the Exclusion property set in New of Prm and Sim_MsMs).</summary>
		Exclusion = 1L << 37,

		/// <summary>dd master id (the DdMasterId property). Bit 38: the high Confirmation bit (New sets DdMasterId).</summary>
		MasterScan = 1L << 38,
		DdMasterScan = MasterScan,
		IdShared = MasterScan,

		/// <summary>Named only in Prm's Relevant; no value found behind it.</summary>
		DdRepetition = 1L << 39,
		/// <summary>Named only in Prm's Relevant; no value found behind it.</summary>
		DdExclusionTime = 1L << 40,
		/// <summary>Named only in Prm's Relevant; no value found behind it.</summary>
		DdExclusionMass = 1L << 41,
		/// <summary>Named only in Sim_MsMs's Relevant; no value found behind it.</summary>
		InclusionOutsideExclusion = 1L << 42,
		/// <summary>Named only in FsVdia_Vdia's Relevant; no value found behind it.</summary>
		Section31 = 1L << 43,

		/// <summary>What a polarity copy keeps for itself: Name, Runtime, Polarity (= 0x40000101).</summary>
		KeepClone = Name | Runtime | Polarity,
		/// <summary>The range elements of a dd-MS² scan.</summary>
		Ranges = IsolationRange | Runtime | LcHoldoff,
		/// <summary>The scan and dd settings of a dd-MS² scan (with Ranges, Polarity and SourceEnergy: the Discovery's elements).</summary>
		Teasers = Resolution | AgcTarget | MaxInjectTime | SpectrumDataType | Comment | IsolationOffset
			| DdFirstMass | DefaultChargeState | LoopCount | MinimumAgcTarget | ChargeExclusionMask
			| PickOtherIfIdle | IntensityThreshold | DynamicExclusion | UnderfillRatio | Inclusion
			| ExcludeIsotopes | HcdEnergy | MasterScan,
	}

	/// <summary>
	/// Polarity state of a node: a single polarity, switching (a head with its opposite copy), or
	/// the state of the copy itself.
	/// </summary>
	public enum PolarityState
	{
		Positive = 0,
		TargetPositivePolarity = Positive,
		positive = Positive,

		Negative = 1,
		TargetNegativePolarity = Negative,
		negative = Negative,

		/// <summary>A head with its negative copy.</summary>
		Switching = 2,
		PositiveAndNegative = Switching,
		switched = Switching,
		switching = Switching,
		SwitchingStart = Switching,

		/// <summary>The polarity copy: its state follows the head and cannot be chosen.</summary>
		NotApplicable = 3,
		MixedPolarity = NotApplicable,
		Disabled = NotApplicable,
		soloSwitched = NotApplicable,
		AlternatingStart = NotApplicable,
		default_polarity = NotApplicable,
	}

	/// <summary>The polarity choice the grid offers.</summary>
	public enum PolaritySwitching
	{
		Positive = 0,
		PositiveOnly = Positive,
		positive = Positive,
		Off = Positive,

		Negative = 1,
		NegativeOnly = Negative,
		negative = Negative,
		Constant = Negative,

		/// <summary>Switching: a positive head with a negative copy.</summary>
		Switching = 2,
		DualNegative = Switching,
		PositiveAndNegative = Switching,
		switched = Switching,
		switching = Switching,
		During = Switching,
	}

	/// <summary>The polarity a scan runs in.</summary>
	public enum InstrumentPolarity
	{
		Positive = 0,
		positive = Positive,
		Negative = 1,
		negative = Negative,
	}

	/// <summary>The role of the user; the expert role shows the rows a normal user does not see.</summary>
	public enum UserRole
	{
		User = 0,
		ApplicationSpecialist = 1,
		Admin = ApplicationSpecialist,
		Administrator = ApplicationSpecialist,
		Application = ApplicationSpecialist,
		Developer = ApplicationSpecialist,
		Development = ApplicationSpecialist,
		Engineer = ApplicationSpecialist,
		Maintenance = ApplicationSpecialist,
		Operational = ApplicationSpecialist,
		demo = ApplicationSpecialist,
	}

	/// <summary>Which text PrometheusAction.Get returns.</summary>
	public enum DescriptionType
	{
		/// <summary>Short generic name of the experiment type (e.g. "Full MS").</summary>
		Name = 0,
		Abbreviation = Name,
		Everything = Name,
		ExperimentGenericName = Name,
		DisplayName = Name,
		Invariant = Name,
		MasterTemplate = Name,

		/// <summary>Name with this node's details (e.g. "Full MS with Confirmation in 3 scan ranges").</summary>
		Title = 1,
		Description = Title,
		Summary = Title,
		Experiment = Title,

		/// <summary>Generic sentence about the experiment type.</summary>
		ToolTip = 2,
		UserInterface = ToolTip,
		Explicit = ToolTip,
		ExperimentBackground = ToolTip,
		Properties = ToolTip,
		Layout = ToolTip,

		/// <summary>Sentence with this node's details (e.g. "... followed by 4 Data Independent Acquisitions").</summary>
		Details = 3,
		Descriptive = Details,
		Caption = Details,
		Cycle = Details,
		ExperimentRisk = Details,

		/// <summary>Text of the printed report.</summary>
		Report = 4,

		/// <summary>Text for accessibility tools.</summary>
		Accessibility = 5,

		/// <summary>Where the node sits in the method.</summary>
		Location = 6,
		Path = Location,
	}

	/// <summary>How spectra are stored.</summary>
	public enum SpectrumDataType
	{
		Centroid = 0,
		Profile = 1,
	}

	/// <summary>Editor parts an instrument shows.</summary>
	[Flags]
	public enum EditorElements
	{
		None = 0,
		SegmentAcquisitionMulti = 1 << 0,
		SegmentData = 1 << 1,
		GlobalMsQuadrupole = 1 << 2,
		GlobalFilterGeneric = 1 << 3,
		GlobalFilterEtd = 1 << 4,
		ActionMonitoring = 1 << 5,
	}

	/// <summary>Capabilities of an instrument's editor.</summary>
	[Flags]
	public enum EditorProperties
	{
		None = 0,
		AgcAvailable = 1 << 0,
	}

	/// <summary>The method's global settings.</summary>
	[Flags]
	public enum GlobalSettingsElements
	{
		None = 0,
		DetectMSn = 1 << 0,
		RunStart = 1 << 1,
		RunEnd = 1 << 2,
		ChromatogramPeakWidth = 1 << 3,
		MsMsQuadrupole = 1 << 4,
		GlobalFilterGeneric = 1 << 5,
		GlobalFilterEtd = 1 << 6,
		AdvancedDebugging = 1 << 7,
	}

	/// <summary>Instrument kinds (tune files).</summary>
	public enum InstrumentType
	{
		Unknown = 0,
		Ceres = 1,
	}

	/// <summary>How much a summary tells.</summary>
	public enum SummaryMode
	{
		Short = 0,
		Full = 1,
	}
}

namespace Brimerel.MethodEditor.Link
{
	/// <summary>How collision energies are given: absolute (eV) or normalized.</summary>
	public enum CollisionEnergyMode
	{
		/// <summary>Absolute energy (eV).</summary>
		Ce = 0,
		/// <summary>The default mode of CeresValues; paired with Ce in CalculateDefaultEnergyType(Nce, Ce).</summary>
		Default = Ce,
		/// <summary>Normalized collision energy.</summary>
		Normalized = 1,
		Nce = Normalized,
	}
}

namespace Brimerel.MethodEditor.Link.Data
{
	public partial class Cfr21Entry
	{
		/// <summary>Kinds of audit (21 CFR part 11) entries.</summary>
		[Flags]
		public enum Type
		{
			Unset = 0,
			/// <summary>Problems in the method's content (e.g. an empty inclusion list).</summary>
			Content = 1 << 0,
			Output = Content,
			Orbitrap = Content,
			Quant = Content,
			SecurityOrder = Content,
			/// <summary>A feature needs a licence.</summary>
			Feature_License = 1 << 1,
			/// <summary>System (instrument) settings.</summary>
			SystemSettingsModified = 1 << 2,
			/// <summary>Modified method settings (value now against backup).</summary>
			MethodSettingsModified = 1 << 3,
		}
	}
}
