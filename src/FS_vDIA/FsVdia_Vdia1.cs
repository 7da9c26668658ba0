/*
 * vDIA item that differs from FsVdia_Vdia only in the XML element name it reports, "FsVdia.Dia.1".
 */
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Ceres.FS_vDIA
{
	internal class FsVdia_Vdia1 : FsVdia_Vdia
	{
		internal FsVdia_Vdia1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

		protected override string XmlName
		{
			get{return "FsVdia.Dia.1";}
		}
	}
}
