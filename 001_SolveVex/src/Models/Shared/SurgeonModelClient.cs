/*
 * Carries a surgeon record to and from the edit service, one named command per operation. Create
 * and Update serialize the whole object, Read and Delete send only Id, and Read copies the reply
 * back into this instance. All four catch exceptions and return -1 with a resource message and the
 * exception text. They also return -1 with the service's own Message and Details when its status
 * is nonzero, and 0 means success.
 */
using SolveVex.Helper;
using EPRDCommon.WPF.Interfaces;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using System;

namespace SolveVex.Models.Shared
{
    public class SurgeonModelClient : SurgeonModel, ICrud 
    {
        /// <summary>
        /// Filled only on failure, and success does not clear it, so read it only after a -1.
        /// </summary>
        public string LastErrorMessage { get; set; }
        public string LastErrorMessageDetails { get; set; }

        public int Create()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("INSERT_SURGEON", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                });
                if(result.Status != 0)
                {
                    LastErrorMessage = result.Message;
                    LastErrorMessageDetails = result.Details;
                    return -1;
                }
                return 0;
            }
            catch(Exception ex)
            {
                LastErrorMessage = SolveVex.Properties.Resources.ErrMsg_SaveNewSergeon;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Read()
        {
            try
            {
                // Id must be set before calling Read, as it is the only value sent. The reply's
                // properties are then written over this object's.
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("GET_SURGEON_FOR_ID", 1)
                {
                    Param = JsonConvert.SerializeObject(this.Id)
                });
                if (result.Status != 0)
                {
                    LastErrorMessage = result.Message;
                    LastErrorMessageDetails = result.Details;
                    return -1;
                }
                // Properties the reply omits keep their current values, and any parse error is
                // caught below as -1.
                JsonConvert.PopulateObject(result.Param, this);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = SolveVex.Properties.Resources.ErrMsg_GetSurgeon;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Update()
        {
            try
            {
                // The whole object is serialized, so every property, not only changed ones, goes
                // to the service.
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("UPDATE_SURGEON", 1)
                {
                    Param = JsonConvert.SerializeObject(this)
                });
                if (result.Status != 0)
                {
                    LastErrorMessage = result.Message;
                    LastErrorMessageDetails = result.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = SolveVex.Properties.Resources.ErrMsg_UpdateSurgeon;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Delete()
        {
            try
            {
                // Only Id is sent, so the other properties are not part of the request.
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("DELETE_SURGEON", 1)
                {
                    Param = JsonConvert.SerializeObject(this.Id)
                });
                if (result.Status != 0)
                {
                    LastErrorMessage = result.Message;
                    LastErrorMessageDetails = result.Details;
                    return -1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = SolveVex.Properties.Resources.ErrMsg_DeleteSurgeon;
                LastErrorMessageDetails = xprocs.AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }
    }
}
