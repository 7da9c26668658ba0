/*
 * Subclasses Fs_FullscanComponent only to supply the XML name FullMS.FullscanComponent.1, and
 * passes the toolbox and instrument values to the base constructor.
 */
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Ceres.FS
{
    class Fs_FullscanComponent1 : Fs_FullscanComponent
    {
        internal Fs_FullscanComponent1(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        protected override string XmlName
        {
            get
            {
                return "FullMS.FullscanComponent.1";
            }
        }
    }
}
