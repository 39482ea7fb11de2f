using System;
using System.ServiceModel;

namespace Brarenix.Musketeer.Server.ServiceReference1
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "ServiceReference1.ILprData", CallbackContract = typeof(ILprDataCallback))]
    public interface ILprData
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ILprData/RegisterClient")]
        void RegisterClient(string name);

        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ILprData/SendLPRData")]
        void SendLPRData(String[] args);
    }

    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface ILprDataCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://tempuri.org/ILprData/OnCallBack")]
        void OnCallBack(String[] args);
    }
}
