using Tellano.IxrivioOPC.IxrivioConnection.Interfaces;

namespace Tellano.IxrivioOPC.IxrivioConnection
{
    public static class IxrivioFactory
    {
        /// <summary>
        /// Connects to nothing: each call on the result opens its own connection, so this is safe
        /// in static initialisers.
        /// </summary>
        public static IIxrivio Create()
        {
            return new IxrivioDatabase();
        }
    }
}
