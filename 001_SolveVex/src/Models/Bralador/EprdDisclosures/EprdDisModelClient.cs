/*
 * Gives disclosure data the same service client pattern as the case client. Each method sends one
 * named command through EprdEditServiceHelper.ExecuteCommand, carrying either the whole object or
 * its Id as JSON. Each returns 0 or -1, and on failure stores the service's message or the
 * exception text in the two error properties. Create is the only method that takes a value back
 * into Id.
 */
using System;
using EPRDCommon.WPF.Interfaces;
using SolveVex.Helper;
using EprdEditServiceContracts;
using SolveVex.Properties;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;

namespace SolveVex.Models.Bralador.EprdDisclosures
{
	/// <summary>
	/// The error properties are never cleared, so after a success they still hold the text of the
	/// last failure.
	/// </summary>
	public class EprdDisModelClient : EprdDisclosureModel, ICrud
    {
        public string LastErrorMessage { get; set; }
        public string LastErrorMessageDetails { get; set; }

        /// <summary>
        /// Sends the whole disclosure as the insert command and expects the new record's Id back in
        /// the reply.
        /// </summary>
        public int Create()
        {
            try
            {
                var cmd = new JsonCommand("INSERT_DISCLOSURE", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                // The reply's Param holds the new Id as JSON. Writing it to Id lets Read, Update,
                // Delete and SendToReg target the stored record afterwards. On any failure, Id
                // keeps its previous value.
                Id = JsonConvert.DeserializeObject<int>(res.Param);
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions from the channel, from serialization or from parsing the returned Id
                // all end here and become -1.
                LastErrorMessage = Resources.ErrMsg_SaveNewDisclosure;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Read()
        {
            try
            {
                var cmd = new JsonCommand("GET_DISCLOSURE_FOR_ID", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                // Properties in the reply overwrite this instance, while those the JSON leaves out
                // keep their values.
                JsonConvert.PopulateObject(res.Param, this);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_GetDisclosure;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Update()
        {
            try
            {
                // The change time is set locally before serializing, so the update carries it. It
                // stays set even if the service rejects the call.
                ChangeTS = DateTime.Now;
                var cmd = new JsonCommand("UPDATE_DISCLOSURE", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_UpdateDisclosure;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Delete and SendToReg send only the Id and change nothing on this object.
        /// </summary>
        public int Delete()
        {
            try
            {
                var cmd = new JsonCommand("DELETE_DISCLOSURE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_DeleteDisclosure;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int SendToReg()
        {
            try
            {
                var cmd = new JsonCommand("SEND_DISCLOSURE", 1)
                {
                    Param = JsonConvert.SerializeObject(Id)
                };
                var res = EprdEditServiceHelper.ExecuteCommand(cmd);
                if (res.Status != 0)
                {
                    LastErrorMessage = res.Message;
                    LastErrorMessageDetails = res.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_SendCase;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }
    }
}
