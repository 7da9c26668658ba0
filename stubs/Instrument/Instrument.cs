// Stand-in of the method editor's framework, written from the plug-in's calls: the small
// instrument types (properties, names, descriptions) and the copy/parent-node interfaces.
using System.Collections.Generic;

namespace Brimerel.MethodEditor.Generic
{
	/// <summary>
	/// Copies the state of this object onto another one of the same kind.
	/// </summary>
	public interface ICopyTo<T>
	{
		void CopyTo(T o);
	}

	/// <summary>
	/// An editor element that knows the node it belongs to.
	/// </summary>
	public interface IParentNode
	{
		object Node { get; }
	}

	/// <summary>
	/// What the host knows of the connected instrument.
	/// </summary>
	public class InstrumentProperties
	{
		public InstrumentProperties()
		{
		}

		public InstrumentProperties(InstrumentType instrumentType)
		{
			InstrumentType = instrumentType;
		}

		/// <summary>The kind of instrument.</summary>
		public InstrumentType InstrumentType { get; set; }
	}

	/// <summary>
	/// Names of the instrument types as shown to the user.
	/// </summary>
	public static class SpecificInstrument
	{
		/// <summary>The user-visible name of an instrument type.</summary>
		public static string GetName(InstrumentType instrumentType)
		{
			return instrumentType.ToString();
		}
	}
}

namespace Brimerel.MethodEditor
{
	/// <summary>
	/// Tooltips of property-grid rows, looked up by the row's description name. This is the
	/// fallback of the instruments' own descriptions: generic texts for common rows.
	/// </summary>
	public class InstrumentDescriptions
	{
		static readonly Dictionary<string, string> g_generic = new Dictionary<string, string>
		{
			{ "Polarity", "Polarity of the ions to be analysed: positive, negative or both (switching)." },
			{ "Resolution", "Resolving power of the Orbitrap scan at m/z 200." },
			{ "AGC target", "Number of charges to be accumulated (automatic gain control)." },
			{ "Maximum IT", "Maximum time for accumulating ions per scan event [ms]." },
			{ "Microscans", "Number of microscans summed up into one spectrum." },
			{ "In-source CID", "Energy of the collision-induced dissociation in the ion source [eV]." },
			{ "Spectrum data type", "Whether spectra are stored as profile or centroid data." },
			{ "Isolation window", "Width of the quadrupole isolation window [m/z]." },
			{ "Isolation offset", "Shift of the isolation window's centre against the precursor mass [m/z]." },
			{ "Fixed first mass", "Fixed lower end of the MS² scan range [m/z]; empty for a dynamic first mass." },
			{ "Default charge state", "Charge state assumed for precursors whose charge cannot be determined." },
			{ "Minimum AGC target", "Lowest AGC target that a precursor must be expected to reach to be selected." },
			{ "Intensity threshold", "Intensity that a precursor must reach to trigger an MS² scan." },
			{ "Apex trigger", "Time range after the first detection in which the MS² scan waits for the peak apex [s]." },
			{ "Dynamic exclusion", "Time during which a precursor is not selected again [s]." },
			{ "Charge exclusion", "Charge states of precursors that are not selected." },
			{ "Exclude isotopes", "Isotope peaks of a selected precursor are not selected." },
			{ "MSX count", "Number of precursors multiplexed into one scan." },
			{ "Loop count", "Number of repetitions of the scan event." },
			{ "Chrom. peak width (FWHM)", "Expected chromatographic peak width at half maximum [s]." },
			{ "Run start", "Start of the acquisition in the run [min]." },
			{ "Run end", "End of the acquisition in the run [min]." },
		};

		/// <summary>The tooltip of a row; a plain text when nothing is known for the key.</summary>
		public virtual string Lookup(string key)
		{
			string text;
			if (key != null && g_generic.TryGetValue(key, out text))
			{
				return text;
			}
			return "No description available for '" + key + "'.";
		}
	}
}
