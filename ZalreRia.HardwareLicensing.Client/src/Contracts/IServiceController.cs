/*
 * Reports whether the service runs, and asks it to start.
 */
namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    public interface IServiceController
    {
        bool IsRunning { get; }

        void Start();
    }
}
