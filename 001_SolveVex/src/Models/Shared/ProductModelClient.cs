/*
 * Creates, reads, updates and deletes an internal product through the edit service, sending the
 * whole object for writes and only Id for Read and Delete. None of the methods catches exceptions,
 * so failures in the service call or in JSON handling propagate to the caller. Only a nonzero
 * status is turned into -1.
 */
using SolveVex.Helper;
using EPRDCommon.WPF.Interfaces;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;

namespace SolveVex.Models.Shared
{
    public class ProductModelClient : ProductModel, ICrud
    {
        public string LastErrorMessage { get; set; }
        public string LastErrorMessageDetails { get; set; }

        public int Create()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("INSERT_INTERNAL_PRODUCT", 1)
            {
                Param = JsonConvert.SerializeObject(this)
            });

            if(result.Status != 0)
            {
                this.LastErrorMessage = "Beim Anlegen eines internen Artikels ist ein Fehler aufgetreten.";
                // Create, Update and Delete store a fixed message and fold the service's Message
                // and Details into the details line. For example, Message "A" and Details "B" give
                // "A", then a CRLF, then "B".
                LastErrorMessageDetails = result.Message + "\r\n" + result.Details;
                return -1;
            }

            return 0;
        }

        public int Read()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("GET_INTERNAL_PRODUCT", 1)
            {
                Param=JsonConvert.SerializeObject(this.Id)
            });

            if (result.Status != 0)
            {
                // Read, unlike the writes, passes the two service texts through separately.
                this.LastErrorMessage = result.Message;
                LastErrorMessageDetails = result.Details;
                return -1;
            }
            else
            {
                // Read returns 1 only when the reply had data and was merged into this object. An
                // empty or null reply returns 0 and leaves the object as it was, so callers can
                // tell a missing product from a loaded one.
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
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("UPDATE_INTERNAL_PRODUCT", 1)
            {
                Param = JsonConvert.SerializeObject(this)
            });

            if (result.Status != 0)
            {
                // A failed update reports its own text, not the create text.
                this.LastErrorMessage = "Beim Update eines internen Artikels ist ein Fehler aufgetreten.";
                LastErrorMessageDetails = result.Message + "\r\n" + result.Details;
                return -1;
            }

            return 0;
        }

        public int Delete()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("DELETE_INTERNAL_PRODUCT", 1)
            {
                Param =JsonConvert.SerializeObject(this.Id)
            });

            if (result.Status != 0)
            {
                this.LastErrorMessage = "Beim Löschen eines internen Artikels ist ein Fehler aufgetreten.";
                LastErrorMessageDetails = result.Message + "\r\n" + result.Details;
                return -1;
            }
            return 0;
        }
    }
}
