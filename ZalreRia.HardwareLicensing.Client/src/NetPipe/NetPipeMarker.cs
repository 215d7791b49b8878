/*
 * Declares an empty public class that has no members and no behaviour.
 */
namespace ZalreRia.HardwareLicensing.Client.NetPipe
{
    public class NetPipeMarker
    {
    }
}
