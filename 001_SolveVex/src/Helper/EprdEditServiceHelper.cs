using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Description;
using EprdEditServiceContracts;
using Newtonsoft.Json;

namespace SolveVex.Helper
{
    public class EprdEditServiceHelper
    {
        /// <summary>
        /// A new channel factory and channel are built on every call, and the endpoint is read from
        /// the app settings each time. The caller closes the factory, and the channel with it.
        /// </summary>
        private static IEprdEditService GetChannel(out ChannelFactory<IEprdEditService> myChannelFactory)
        {
            var reader = new AppSettingsReader();
            // The endpoint comes from the EprdEditServiceEndpoint app setting. If that key is
            // missing, AppSettingsReader throws.
            var endpoint = (string)reader.GetValue("EprdEditServiceEndpoint", typeof(string));

            var binding = new WebHttpBinding();
            myChannelFactory = new ChannelFactory<IEprdEditService>(binding, endpoint);
            myChannelFactory.Endpoint.Behaviors.Add(new WebHttpBehavior());
            return myChannelFactory.CreateChannel();
        }

        public static JsonResult ExecuteCommand(JsonCommand cmd)
        {
            var channel = GetChannel(out var channelFactory);
            try
            {
                // Encryption must run before the command is serialized, so the encrypted form is what
                // gets sent. The value it returns is needed to decrypt this call's result.
                var commandKey = CommandHelper.EncryptCommand(cmd);
                var result = JsonConvert.DeserializeObject<JsonResult>(channel.ExecuteCommand(JsonConvert.SerializeObject(cmd)));
                // The result is decrypted in place, using the value returned for this command.
                CommandHelper.DecryptResult(result, commandKey);
                // Closing the factory closes the channel it made.
                channelFactory.Close();
                return result;
            }
            catch
            {
                // After a failure the factory and its channel can only be aborted.
                channelFactory.Abort();
                throw;
            }
        }
    }
}
