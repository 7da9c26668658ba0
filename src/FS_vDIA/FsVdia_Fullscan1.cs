/*
 * Full scan that differs from its base only in its XML element name, "FsVdia.Fullscan.1" instead
 * of "FsVdia.Fullscan.2".
 */
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
	internal class FsVdia_Fullscan1 : FsVdia_Fullscan
	{
		internal FsVdia_Fullscan1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		protected override string XmlName
		{
			get{return "FsVdia.Fullscan.1";}
		}
	}
}
