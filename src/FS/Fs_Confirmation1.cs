/*
 * Subclass of Fs_Confirmation whose only change is the XML element name it is stored under,
 * "FullMS.Confirmation.1".
 */
using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Ceres.FS
{
	internal class Fs_Confirmation1 : Fs_Confirmation
	{
		internal Fs_Confirmation1(IToolbox toolbox, InstrumentValues instrumentValues) : base(toolbox, instrumentValues) { }

		protected override string XmlName { get { return "FullMS.Confirmation.1"; } }
	}
}
