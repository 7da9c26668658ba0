/*
 * Holds the Ceres tooltip texts keyed by the property labels shown in the editor, and serves them
 * through CeresDescriptions.Lookup, which falls back to the base InstrumentDescriptions for any
 * label not listed. The table is one static instance, filled by its constructor when the class is
 * first used.
 */
using System.Collections.Generic;


namespace Brimerel.MethodEditor.Ceres
{
	class CeresPropertyDescriptions : Dictionary<string, string> 
	{
		const string DDMS2 = "Specify which mode of data dependent scans is performed.";
		
		const string LoopCount = "Number of repetitions of the corresponding scan event"
								+ " before continuing with the next scan event or experiment cycle."
								+ " Maximum Loop count is '3'."
								;
		
		const string MaximumIT = "Limits the time of accumulating ions per scan event [ms]."
								+ " The value 'auto' is optimized to maximum scan speed depending"
								+ " on the resolution settings."
								;
		
		const string SteppedNCE = "Absolute collision energies [eV]. For stepped CE, up to 3 values are selectable. A switch to normalized collision energies (NCE) is possible; here, collision energies are normalized to m/z 500, z=1.";
		
		const string ScanRange = "Scan range in m/z to be used (50 to 2000). Ratio of max/min cannot exceed factor 15. Scan range widths ≤ 50 m/z are defined as SIM scan.";
		const string ScanRangeWide = "Scan range in m/z to be used (50 to 3000). Ratio of max/min cannot exceed factor 15. Scan range widths ≤ 50 m/z are defined as SIM scan.";
		
		const string vDIAisorange = "Enter values for Minimum and Maximum or Center and Width for the current variable DIA isolation range.";
		const string vDIAsegments = "Up to 8 variable Data Independent Acquisition scan ranges are selectable for one ms experiment.";
		
		const string NumberScanRanges = "Up to 8 scan ranges are selectable for one ms experiment. Scan ranges are injected and detected individually. A potential data dependent decision is done upon the sum of scan events defined here.";
				
		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each label may appear only once; keys are
		/// matched exactly, including case and the superscript in dd-MS².
		/// </summary>
		public CeresPropertyDescriptions()
		{
			Add("dd-MS²", DDMS2);
			Add("Loop count", LoopCount);
			Add("Maximum IT", MaximumIT);
			Add("(N)CE / stepped (N)CE", SteppedNCE);
			Add("Scan range", ScanRange);
			Add("Scan range Wide", ScanRangeWide);
			// Scan ranges 1 to 8 all use the wide text, while the plain Scan range label uses the
			// narrower one.
			Add("Scan range 1", ScanRangeWide);
			Add("Scan range 2", ScanRangeWide);
			Add("Scan range 3", ScanRangeWide);
			Add("Scan range 4", ScanRangeWide);
			Add("Scan range 5", ScanRangeWide);
			Add("Scan range 6", ScanRangeWide);
			Add("Scan range 7", ScanRangeWide);
			Add("Scan range 8", ScanRangeWide);
			Add("vDIA isolation range", vDIAisorange);
			// The unnumbered and numbered vDIA isolation range labels share one text.
			Add("vDIA isolation range 1", vDIAisorange);
			Add("vDIA isolation range 2", vDIAisorange);
			Add("vDIA isolation range 3", vDIAisorange);
			Add("vDIA isolation range 4", vDIAisorange);
			Add("vDIA isolation range 5", vDIAisorange);
			Add("vDIA isolation range 6", vDIAisorange);
			Add("vDIA isolation range 7", vDIAisorange);
			Add("vDIA isolation range 8", vDIAisorange);
			Add("# vDIA segments", vDIAsegments);
			Add("Number of scan ranges", NumberScanRanges);
		}
	}

	public class CeresDescriptions : InstrumentDescriptions
	{
		/// <summary>
		/// Shared by every CeresDescriptions instance and only read after construction.
		/// </summary>
		static CeresPropertyDescriptions m_descriptions = new CeresPropertyDescriptions();

		public override string Lookup(string key)
		{	
			string toolTip;
			// TryGetValue avoids an exception for unknown labels; on a miss the base lookup's
			// result is returned unchanged.
			if (!m_descriptions.TryGetValue(key, out toolTip))
				return base.Lookup(key);
			return toolTip;
		}
	}
}
