/*
 * Subclass of FsAif_Fullscan whose only change is the XML element name it is stored under,
 * "FsAif.Fullscan.1".
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Ceres.FS_AIF
{
	internal class FsAif_Fullscan1 : FsAif_Fullscan
	{
		internal FsAif_Fullscan1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues) { }

		protected override string XmlName { get { return "FsAif.Fullscan.1"; } }
	}
}
