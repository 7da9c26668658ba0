/*
 * Specializes three generic experiment editors for the Ceres instrument by setting instrument data
 * and limits in their constructors. The charge-set editor and converter take their instrument
 * values from CeresValues.Singleton. The collision-energy converter takes its digits and range
 * from CeresValues constants and accepts one to three entries.
 */
using System.Collections.Generic;
using Brimerel.MethodEditor.Generic.Editors;
using Brimerel.MethodEditor.Link;
using Brimerel.MethodEditor.Link.Toolbox.Serialization;

// ReSharper disable once CheckNamespace
namespace Brimerel.MethodEditor.Ceres.Editors
{
    public class ChargeSetEditor : Brimerel.MethodEditor.Generic.Editors.ChargeSetEditor
    {
        public ChargeSetEditor()
        {
            InstrumentValues = CeresValues.Singleton;
        }
    }

    internal class ChargeSetConverter : Brimerel.MethodEditor.Generic.Editors.ChargeSetConverter
    {
        public ChargeSetConverter()
        {
            InstrumentValues = CeresValues.Singleton;
        }
    }

    public class CollisionEnergyConverter : Brimerel.MethodEditor.Generic.Editors.CollisionEnergyConverter
    {
        /// <summary>
        /// The unit list is built once per converter from a two-entry spec, an empty unit and eV,
        /// and the Units override returns it.
        /// </summary>
        private IList<IUnit> m_units = Generic.Unit.ParseUnits(";eV");

        public CollisionEnergyConverter()
        {
            FractionalDigits = CeresValues.NormalizedCollisionEnergyExperimentFractions;
            Minimum = CeresValues.NormalizedCollisionEnergyMinimumConst;
            Maximum = CeresValues.NormalizedCollisionEnergyMaximumConst;
            CountMinimum = 1;
            CountMaximum = 3;
            // The default energy type is worked out by the generic converter from the Nce and Ce
            // modes passed in this order.
            DefaultEnergyType = Generic.Editors.CollisionEnergyConverter.CalculateDefaultEnergyType(CollisionEnergyMode.Nce, CollisionEnergyMode.Ce);
        }

        protected override IList<IUnit> Units
        {
            get { return m_units; }
        }
    }
}
