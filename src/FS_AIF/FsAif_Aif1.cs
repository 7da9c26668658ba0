using Brimerel.MethodEditor.Generic;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox;

namespace Brimerel.MethodEditor.Ceres.FS_AIF
{

    /// <summary>
    /// This class serializes the root node for the old version.
    /// </summary>
    internal class FsAif_Aif1 : FsAif_Aif
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="toolbox">A pointer to the active toolbox.</param>
        /// <param name="instrumentValues">Pointer to the gui specific instrument values.</param>
        internal FsAif_Aif1(IToolbox toolbox, InstrumentValues instrumentValues)
			: base(toolbox, instrumentValues)
		{
		}

        #region Initialisation stuff
        /// <summary>
        /// Returns the XML element name for the <see cref="Serialize"/>d/<see cref="Deserialize">ised</see> item of this node.
        /// </summary>
        protected override string XmlName
        {
            // Only the XML element name differs, so files written with the older name still load
            // into the same behaviour.
            get { return "FsAif.Aif.1"; }
        }
        #endregion

	}
}
