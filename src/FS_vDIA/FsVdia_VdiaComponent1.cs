/*
 * vDIA component that differs from FsVdia_VdiaComponent only in the XML element name it reports,
 * "FsVdia.DiaComponent.1".
 */
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
	internal class FsVdia_VdiaComponent1 : FsVdia_VdiaComponent
	{
		internal FsVdia_VdiaComponent1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		protected override string XmlName
		{
			get{return "FsVdia.DiaComponent.1";}
		}
	}
}
