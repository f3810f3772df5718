/*
 * Creates RP1210Net objects through the IRP1210Net factory interface, passing each new one the
 * RP1210Preference given when the factory was constructed.
 */
using MIVOTO.RP1210.API;

namespace MIVOTO.RP1210
{
    /// <summary>
    /// A factory to generate a new RP1210Net class
    /// </summary>
    public class RP1210NetFactoryWinPC : IRP1210NetFactory
    {

        #region Fields

        private readonly RP1210Preference _preference;

        #endregion

        #region Constructors
     
        public RP1210NetFactoryWinPC(RP1210Preference preference)
        {
            _preference = preference;
        }
    
        #endregion

        #region IRP1210NetFactory

        public IRP1210Net CreateRP1210Net()
        {
            // Every call returns a new RP1210Net, and each one is built from the same stored
            // preference.
            return new RP1210Net(_preference);
        }

        #endregion
    }
}
