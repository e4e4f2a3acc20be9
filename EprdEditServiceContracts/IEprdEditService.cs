using System.ServiceModel;
using System.ServiceModel.Web;
using EprdEditServiceContracts.CommandModels;

namespace EprdEditServiceContracts {
  // Standard-XML-Nachrichtenformat: WebMessageFormat.Json bringt den Mono-Serializer zum Absturz.
  [ServiceContract]
  public interface IEprdEditService {
    [OperationContract]
    [WebGet]
    string SayHello();

    [OperationContract]
    [WebGet]
    InfoModel Info();

    // Ohne UriTemplate legt Mono das Argument in die URL, lange Kommandos scheitern dann.
    [OperationContract]
    [WebInvoke(Method = "POST", UriTemplate = "ExecuteCommand")]
    string ExecuteCommand(string jsonCommand);
  }
}
