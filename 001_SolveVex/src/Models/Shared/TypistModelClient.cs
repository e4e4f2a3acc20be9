/*
 * Manages a user record through the edit service. Create and Update send the whole object, Read
 * looks the user up by User, and Delete looks it up by Id. No method catches exceptions, so only a
 * nonzero service status becomes -1, and thrown errors reach the caller.
 */
using SolveVex.Helper;
using EPRDCommon.WPF.Interfaces;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;

namespace SolveVex.Models.Shared
{
    public class TypistModelClient : TypistModel, ICrud
    {
        public string LastErrorMessage { get; set; }
        public string LastErrorMessageDetails { get; set; }

        public int Create()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("INSERT_USER", 1)
            {
                Param = JsonConvert.SerializeObject(this)
            });
            if(result.Status != 0)
            {
                // Create and Update report a fixed message and put the service's Message and
                // Details, joined by CRLF, into the details. Read and Delete pass the two texts
                // through as they are.
                LastErrorMessage = "Beim Anlegen eines Benutzers ist ein Fehler aufgetreten.";
                LastErrorMessageDetails = result.Message + "\r\n" + result.Details;
                return -1;
            }
            return 0;
        }

        public int Read()
        {
            // The lookup key is User, not Id, so User must be filled in before Read. Id is then
            // set from the reply if it is present there.
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("GET_USER_FOR_USERNAME", 1)
            {
                Param = JsonConvert.SerializeObject(this.User)
            });

            if(result.Status != 0)
            {
                this.LastErrorMessage = result.Message;
                LastErrorMessageDetails = result.Details;
                return -1;
            }
            else
            {
                // A return of 0 means the service returned no data and this object is unchanged,
                // while 1 means the reply was merged in.
                if (string.IsNullOrEmpty(result.Param))
                    return 0;
                else
                {
                    JsonConvert.PopulateObject(result.Param, this);
                    return 1;
                }
            }
        }

        public int Update()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("UPDATE_USER", 1)
            {
                Param = JsonConvert.SerializeObject(this)
            });

            if (result.Status != 0)
            {
                LastErrorMessage = "Beim Update eines Benutzers ist ein Fehler aufgetreten.";
                LastErrorMessageDetails = result.Message + "\r\n" + result.Details;
                return -1;
            }
            return 0;
        }

        public int Delete()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("DELETE_USER", 1)
            {
                Param = JsonConvert.SerializeObject(this.Id)
            });

            if (result.Status != 0)
            {
                this.LastErrorMessage = result.Message;
                LastErrorMessageDetails = result.Details;
                return -1;
            }

            return 0;
        }
    }
}
