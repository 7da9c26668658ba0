namespace Brimerel.MethodEditor.Ceres.Sim
{
    using global::Brimerel.MethodEditor.Generic;
    using global::Brimerel.MethodEditor.Link.Toolbox;

    /// <summary>
    /// dd-MS2 for sequential mode
    /// </summary>
    internal class Sim_MsMs1 : Sim_MsMs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Sim_MsMs1"/> class.
        /// </summary>
        /// <param name="toolbox">Toolbox for visual reference handling</param>
        /// <param name="instrumentValues">InstrumentValues for range checks and default values</param>
        internal Sim_MsMs1(IToolbox toolbox, InstrumentValues instrumentValues)
            : base(toolbox, instrumentValues)
        {
            // Removing the flag excludes ExcludeIsotopes from copying, checking and serializing
            // for this variant.
            Relevant &= ~PrometheusElements.ExcludeIsotopes;
        }

        /// <summary>
        /// Gets the name of the Xml.
        /// </summary>
        protected override string XmlName
        {
            get
            {
                return "Sim.MsMs.1";
            }
        }
    }
}
