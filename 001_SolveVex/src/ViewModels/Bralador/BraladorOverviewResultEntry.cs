using SolveVex.Models.Bralador;
using System;

namespace SolveVex.ViewModels.Bralador
{
    /// <summary>
    /// Columns shared by the rows of the revocations and self-disclosures overview grids.
    /// </summary>
    public abstract class BraladorOverviewResultEntry
    {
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
    }
}
