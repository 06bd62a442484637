/*
 * Contract for a network session: closing it, checking connection, and identifying it.
 */
namespace Pomelo
{
    public interface IFastSession
    {
        void doClose();

        bool IsConnected();

        string ConnectorId { get; }

        string GetDescribe();
    }
}
