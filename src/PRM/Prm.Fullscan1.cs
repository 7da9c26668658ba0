/*
 * Prm_Fullscan with one change: it reports "Prm.Fullscan.1" instead of "Prm.Fullscan.2" as its XML
 * name, so serialized data uses that element name.
 */
namespace Brimerel.MethodEditor.Ceres.PRM
{
	using Brimerel.MethodEditor.Link;
	using Brimerel.MethodEditor.Link.Toolbox;
	using Brimerel.MethodEditor.Link.Toolbox.Serialization;
	using Brimerel.MethodEditor.Generic;


	internal class Prm_Fullscan1 : Prm_Fullscan
	{
		internal Prm_Fullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		protected override string XmlName
		{
			get
			{
				return "Prm.Fullscan.1";
			}
		}

	}
}
