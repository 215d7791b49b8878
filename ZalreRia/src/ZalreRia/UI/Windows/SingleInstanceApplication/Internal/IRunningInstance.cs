/*
 * One-way WCF contract a later launch calls on the running instance, with no reply.
 */
using System.ServiceModel;

namespace ZalreRia.UI.Windows.SingleInstanceApplication.Internal
{
    [ServiceContract]
    internal interface IRunningInstance
    {
        [OperationContract(IsOneWay = true)]
        void BringToFront();

        [OperationContract(IsOneWay = true)]
        void CloseApp();
    }
}
