/*
 * Carries plain string values for the passport view model: nine numbered article slots, each made
 * of Prod, ArtNrLot and ArtBez fields with suffixes 1 to 9, plus surgeon, patient, hospital,
 * joint, side and date text. Every member is a bare get/set string with no logic, so whatever
 * fills the object decides formatting, and unused slots stay unset.
 */
using System.Windows;
using System.Windows.Controls;
using SolveVex.Models;
using EPRDCommon;
using EPRDCommon.WPF;

namespace SolveVex.ViewModels.Bralador.EprdCases
{
    public class EprdPassportVM : ViewModelBase
    {
        /// <summary>
        /// Rows are separate numbered properties rather than a collection, so a view binds each
        /// slot by name and at most nine article rows fit.
        /// </summary>
        public string Prod_1 { get; set; }
        public string ArtNrLot_1 { get; set; }
        public string ArtBez_1 { get; set; }

        public string Prod_2 { get; set; }
        public string ArtNrLot_2 { get; set; }
        public string ArtBez_2 { get; set; }

        public string Prod_3 { get; set; }
        public string ArtNrLot_3 { get; set; }
        public string ArtBez_3 { get; set; }

        public string Prod_4 { get; set; }
        public string ArtNrLot_4 { get; set; }
        public string ArtBez_4 { get; set; }

        public string Prod_5 { get; set; }
        public string ArtNrLot_5 { get; set; }
        public string ArtBez_5 { get; set; }

        public string Prod_6 { get; set; }
        public string ArtNrLot_6 { get; set; }
        public string ArtBez_6 { get; set; }

        public string Prod_7 { get; set; }
        public string ArtNrLot_7 { get; set; }
        public string ArtBez_7 { get; set; }

        public string Prod_8 { get; set; }
        public string ArtNrLot_8 { get; set; }
        public string ArtBez_8 { get; set; }

        public string Prod_9 { get; set; }
        public string ArtNrLot_9 { get; set; }
        public string ArtBez_9 { get; set; }

        /// <summary>
        /// Unlike setters that call RaisePropertyChanged, these auto-properties raise no change
        /// event when assigned.
        /// </summary>
        public string SurgeonTitle { get; set; }
        public string SurgeonFullName { get; set; }

        /// <summary>
        /// Dates are held as strings, so the code that sets them decides their format.
        /// </summary>
        public string PrintDate { get; set; }
        public string PatFirstname { get; set; }
        public string PatLastname { get; set; }
        public string PatStreetAndNr { get; set; }
        public string PatZipAndTown { get; set; }
        public string PatBirthdate { get; set; }
        public string Hospital { get; set; }
        public string Joint { get; set; }
        public string Side { get; set; }
        public string SurgeryDate { get; set; }

        #region implemented abstract members of ViewModelBase

        /// <summary>
        /// Both overrides return an empty string for any input, so no check is made here.
        /// </summary>
        public override string OnValidateProperty(string propertyName)
        {
            return "";
        }

        public override string OnValidateObject()
        {
            return "";
        }

        #endregion
    }
}
