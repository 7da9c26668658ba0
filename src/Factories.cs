using System.Collections.Generic;
using Brimerel.MethodEditor.Link.Management;

namespace Brimerel.MethodEditor.Ceres
{
  /// <summary>
  /// Abstract factories creator.
  /// </summary>
  public class Factories : IFactoryProvider
  {
    #region private

    /// <summary>
    /// Prevents the creation of an instance.
    /// </summary>
    private Factories()
    {
      // NOP
    }

    #endregion
    #region public

    /// <summary>
    /// Returns the factory providers dealt with by this assembly.
    /// </summary>
    /// <returns>List of factory providers.</returns>
    public static List<IFactoryProvider> Get()
    {
      // Wraps the single provider of this assembly; the private constructor means this is the only
      // way to obtain one.
      return new List<IFactoryProvider>(new IFactoryProvider[] { new Factories() });
    }

    #endregion

    #region IFactoryProvider

    /// <summary>
    /// Gets a collection of IFactory elements matching this processing step.
    /// </summary>
    public IList<IFactory> MethodEditorFactories
    {
      // A new list and a new factory are built on every read, so callers never share or mutate a
      // cached instance.
      get { return new List<IFactory>(new IFactory[] { new CeresFactory() }); }
    }

    #endregion
  }
}
