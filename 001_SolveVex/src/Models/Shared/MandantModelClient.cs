/*
 * Reads, creates and updates the client-level settings record through the edit service. Writes
 * serialize the whole object, and Read merges the reply into this instance. Each implemented
 * operation returns 0 on success and -1 on a nonzero service status or a caught exception, leaving
 * the reason in the two message properties.
 */
using SolveVex.Helper;
using SolveVex.Properties;
using EPRDCommon.WPF.Interfaces;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;
using System;
using xprocs;

namespace SolveVex.Models.Shared
{
    public class MandantModelClient : MandantModel, ICrud
    {
        /// <summary>
        /// Declared here rather than on the base model. No statement in this class assigns it
        /// directly, so Read fills it only if the reply JSON has a matching property.
        /// </summary>
        public string EprdEditVersion { get; set; }
        public string LastErrorMessage { get; set; }
        public string LastErrorMessageDetails { get; set; }

        public int Create()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("INSERT_MANDANT", 1)
                {
                    Param  = JsonConvert.SerializeObject(this)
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
                LastErrorMessage = SolveVex.Properties.Resources.ErrMsg_SaveNewMandant;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Read()
        {
            try
            {
                // Unlike the other Read methods, no property of this object is sent. The parameter
                // is a constant, so the request does not depend on what the object held before.
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("GET_MANDANT", 1)
                {
                    Param = JsonConvert.SerializeObject("")
                });
                if (result.Status != 0)
                {
                    LastErrorMessage = result.Message;
                    LastErrorMessageDetails = result.Details;
                    return -1;
                }
                // Merges the reply into this instance, and properties missing from the reply keep
                // their prior values. A parse failure drops into the catch and returns -1.
                JsonConvert.PopulateObject(result.Param, this);
                return 0;
            }
            catch (Exception ex)
            {
                LastErrorMessage = SolveVex.Properties.Resources.ErrMsg_GetMandant;
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Update()
        {
            try
            {
                var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("UPDATE_MANDANT", 1)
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
                // Unlike Create and Read, the exception message here is a fixed literal instead of
                // a resource string.
                LastErrorMessage = "Fehler beim Aktualisieren des Mandanten.";
                LastErrorMessageDetails = AppFunctions.GetExceptionText(ex);
                return -1;
            }
        }

        public int Delete()
        {
            throw new NotImplementedException();
        }

      
    }
}
