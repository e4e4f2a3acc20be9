/*
 * Loads key entries from the edit service, filtered by KeyNameFilter, into this model. Only Read
 * talks to the service, and it has no try/catch, so exceptions from the call or from parsing reach
 * the caller instead of becoming -1.
 */
using SolveVex.Helper;
using EPRDCommon.WPF.Interfaces;
using EprdEditServiceContracts;
using EprdEditServiceContracts.CommandModels;
using Newtonsoft.Json;

namespace SolveVex.Models.Shared
{
    public class KeyListModelClient : KeyListModel, ICrud
    {
        public string LastErrorMessage { get; set; }
        public string LastErrorMessageDetails { get; set; }

        public int Create()
        {
            throw new System.NotImplementedException();
        }

        public int Read()
        {
            var result = EprdEditServiceHelper.ExecuteCommand(new JsonCommand("GET_KEYS", 1)
            {
                Param=JsonConvert.SerializeObject(this.KeyNameFilter)
            });
            if(result.Status != 0)
            {
                this.LastErrorMessage = result.Message;
                LastErrorMessageDetails = result.Details;
                return -1;
            }
            else
            {
                // There are three outcomes: -1 for a nonzero status, 0 when the reply carries no
                // data and this is left unchanged, and 1 when the reply JSON was merged into this
                // object.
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
            throw new System.NotImplementedException();
        }

        public int Delete()
        {
            throw new System.NotImplementedException();
        }
    }
}
