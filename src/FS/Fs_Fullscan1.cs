/*
 * Defines an Fs_Fullscan variant that differs only in its XML name, FullMS.Fullscan.1; the toolbox
 * and instrument values pass unchanged to the base constructor.
 */
using Brimerel.MethodEditor.Link.Toolbox.Serialization;
using Brimerel.MethodEditor.Link.Toolbox;
using Brimerel.MethodEditor.Link.PropertyGrids;
using Brimerel.MethodEditor.Generic;

namespace Brimerel.MethodEditor.Ceres.FS
{
    class Fs_Fullscan1 : Fs_Fullscan
    {
        internal Fs_Fullscan1(Link.Toolbox.IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
        }

        protected override string XmlName
        {
            get
            {
                return "FullMS.Fullscan.1";
            }
        }
    }
}
