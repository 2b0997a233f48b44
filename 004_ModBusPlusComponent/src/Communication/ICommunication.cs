/*
 * Abstracts a byte link that is opened, then sends and receives fixed-size blocks.
 */
namespace ModBusPlusComponent.Communication
{
    public interface ICommunication
    {
        bool IsOpen { get; }

        void Clear();
        void Open();
        void Close();
        void Send(byte[] data);
        byte[] Receive(int size);
    }
}
