using SolveVex.Models.Bralador;
using System;

namespace SolveVex.ViewModels.Bralador.BraladorDisclosures
{
    /// <summary>
    /// One row of the self-disclosures overview grid.
    /// </summary>
    public class SearchDisclosuresOverviewResultEntry
    {
        public int Id { get; set; }
        private int _stateKey;
        /// <summary>
        /// Setting the key looks up the display text at once, as the case rows do.
        /// </summary>
        public int StateKey
        {
            get
            {
                return _stateKey;
            }
            set
            {
                _stateKey = value;
                State = BraladorMainModel.GetInstance().GetStateKeys()[_stateKey];
            }
        }
        public string Indicator { get; set; }
        public string State { get; set; }
        public DateTime CreationTS { get; set; }
        public string Typist { get; set; }
        public string NamePat { get; set; }
        public string InsuranceNr { get; set; }
        public DateTime BirthdayPat { get; set; }
        /// <summary>
        /// Sex code "1" becomes "M" and "2" becomes "W". Anything else, including null, shows "?".
        /// </summary>
        public string Sex
        {
            get
            {
                switch (SexKey)
                {
                    case "1": return "M";
                    case "2": return "W";
                    default: return "?";
                }
            }
        }
        public string SexKey { get; set; }
        public string RequestNr { get; set; }
    }
}
