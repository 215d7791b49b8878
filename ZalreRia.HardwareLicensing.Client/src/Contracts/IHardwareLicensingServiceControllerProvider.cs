namespace ZalreRia.HardwareLicensing.Client.Contracts
{
    public interface IHardwareLicensingServiceControllerProvider
    {
        // Returns null when the licensing service is not installed.
        IServiceController GetHardwareLicensingServiceController();
    }
}
