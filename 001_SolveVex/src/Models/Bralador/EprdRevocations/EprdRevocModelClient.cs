/*
 * Sends a revocation record to the edit service and back, one named service command per operation,
 * and keeps the service's error text on the object for the caller. Create and Update send the
 * whole object as JSON, while Read, Delete and SendToReg send only Id. Read merges the returned
 * JSON into this same instance. Every method returns 0 on success and -1 on failure, whether the
 * service reported a nonzero status or an exception was thrown, so callers branch on the return
 * value and only then read the two message properties.
 */
using SolveVex.Helper;
using SolveVex.Properties;
using EPRDCommon.WPF.Interfaces;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.DataAnnotations;
using xprocs;

namespace SolveVex.Models.Bralador.EprdRevocations
{
    public class EprdRevocModelClient : EprdRevocationModel, ICrud
    {

        /// <summary>
        /// Set only on failure paths, and a later success leaves the last failure's text in place,
        /// so check the return value before reading it.
        /// </summary>
        public string LastErrorMessage { get; set; }
        /// <summary>
        /// Holds the service's Details on a nonzero status, or the exception text built by
        /// AppFunctions when a call throws.
        /// </summary>
        public string LastErrorMessageDetails { get; set; }

        public int Create()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("INSERT_REVOCATION", 1)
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
                LastErrorMessage = Resources.ErrMsg_SaveNewRevocation;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Read()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("GET_REVOCATION_FOR_ID", 1)
                {
                    Param = JsonConvert.SerializeObject(this.Id)
                });
                if (result.Status != 0)
                {
                    LastErrorMessage = result.Message;
                    LastErrorMessageDetails = result.Details;
                    return -1;
                }
                // PopulateObject writes the reply's properties onto this instance rather than
                // creating a new one, so fields absent from the reply keep their current values. A
                // parse failure here is caught below and reported as -1.
                JsonConvert.PopulateObject(result.Param, this);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_GetRevocation;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Update()
        {
            try
            {
                // The timestamp is set before serializing so the sent JSON carries it. It stays
                // changed on this object even when the command then fails.
                this.ChangeTS = DateTime.Now;
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("UPDATE_REVOCATION", 1)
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
                LastErrorMessage = Resources.ErrMsg_UpdateRevocation;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Delete()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("DELETE_REVOCATION", 1)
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
                LastErrorMessage = Resources.ErrMsg_DeleteRevocation;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        /// <summary>
        /// Only Id goes into the request, so edits made on this object but not yet sent through
        /// Update are not part of what is handed on.
        /// </summary>
        public int SendToReg()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("SEND_REVOCATION", 1)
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
            catch(Exception ex)
            {
                LastErrorMessage = Resources.ErrMsg_SendCase;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }
    }
}
