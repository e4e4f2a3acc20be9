/*
 * View model for one article line of a surgery. Each stored setter does nothing when the value is
 * unchanged and otherwise raises PropertyChanged. The code setters also raise the event for their
 * matching display text. ArticleType, Producer and Unit are not stored; each getter looks up a
 * description through MainModel.Instance.GetKeyDescription using a category key and the stored
 * code. IsReadOnly drives IsNotReadOnly and ContextMenuVisiblility.
 */
using System.ComponentModel;
using System.Windows;
using SolveVex.Models;
using EPRDCommon;
using EPRDCommon.WPF;

namespace SolveVex.ViewModels.Bralador.EprdCases
{
	public class EprdSurgeryArticleVM : ViewModelBase
	{
		/// <summary>
		/// IsReadOnly is an auto-property with no change event, and the two getters below are only
		/// computed from it, so changing it later notifies bindings to none of the three.
		/// </summary>
		public bool IsReadOnly { get; set; }
		public bool IsNotReadOnly { get { return !IsReadOnly; } }
		public Visibility ContextMenuVisiblility 
		{
			get { return IsReadOnly ? Visibility.Collapsed : Visibility.Visible; }
		}

		private string _id;
		public string Id
		{
			get { return _id; }
			set
			{
				// The equality guard stops a repeated assignment of the same value from raising
				// PropertyChanged; every backed setter below follows this pattern.
				if (_id == value)
					return;
				_id = value;
				RaisePropertyChanged("Id");
			}
		}

		private int _positionNr;
		public int PositionNr
		{
			get { return _positionNr; }
			set
			{
				if (_positionNr == value)
					return;
				_positionNr = value;
				RaisePropertyChanged("PositionNr");
			}
		}

		private string _articleNr;
		public string ArticleNr
		{
		    get { return _articleNr; }
		    set
		    {
		        if (_articleNr == value)
		            return;
		        _articleNr = value;
		        RaisePropertyChanged("ArticleNr");
		    }
		}

		public string ArticleType
		{
			// Computed on each read from the ArtikelTyp category and the code, with a null code
			// mapped to an empty string before the lookup.
			get { return MainModel.Instance.GetKeyDescription("ArtikelTyp", _articleTypeCode ?? ""); }
		}

		private string _articleTypeCode;
		public string ArticleTypeCode
		{
			get { return _articleTypeCode; }
			set
			{
				if (_articleTypeCode == value)
					return;
				_articleTypeCode = value;
				RaisePropertyChanged("ArticleTypeCode");
				// Needed because ArticleType has no setter of its own; without this, a view bound
				// to ArticleType would keep showing the old code's description.
				RaisePropertyChanged("ArticleType");
			}
		}

		public string Producer
		{
			get { return MainModel.Instance.GetKeyDescription("Hersteller", _producerCode ?? ""); }
		}

		private string _producerCode;
		public string ProducerCode
		{
			get { return _producerCode; }
			set
			{
				if (_producerCode == value)
					return;
				_producerCode = value;
				RaisePropertyChanged("ProducerCode");
				RaisePropertyChanged("Producer");
			}
		}

		private string _lot;
		public string Lot
		{
			get { return _lot; }
			set
			{
				if (_lot == value)
					return;
				_lot = value;
				RaisePropertyChanged("Lot");
			}
		}

		private string _description;
		public string Description
		{
			get { return _description; }
			set
			{
				if (_description == value)
					return;
				_description = value;
				RaisePropertyChanged("Description");
			}
		}

		/// <summary>
		/// A new line starts with an Amount of 1, and being decimal it also accepts fractional
		/// quantities.
		/// </summary>
		private decimal _amount = 1;
		public decimal Amount
		{
			get { return _amount; }
			set
			{
				if (_amount == value)
					return;
				_amount = value;
				RaisePropertyChanged("Amount");
			}
		}

		public string Unit
		{
			get { return MainModel.Instance.GetKeyDescription("Einheit", _unitCode ?? ""); }
		}

		private string _unitCode;
		public string UnitCode
		{
			get { return _unitCode; }
			set
			{
				if (_unitCode == value)
					return;
				_unitCode = value;
				RaisePropertyChanged("UnitCode");
			    RaisePropertyChanged("Unit");
			}
		}

		private string _serialNr;
		public string SerialNr
		{
			get { return _serialNr; }
			set
			{
				if (_serialNr == value)
					return;
				_serialNr = value;
				RaisePropertyChanged("SerialNr");
			}
		}

		/// <summary>
		/// InsertMode starts as true and, like IsReadOnly, raises no change event when set.
		/// </summary>
		public bool InsertMode { get; set; }= true;

		#region implemented abstract members of ViewModelBase

		/// <summary>
		/// Both overrides return an empty string whatever they are given, so no validation happens
		/// in this class.
		/// </summary>
		public override string OnValidateObject()
		{
			return "";
		}

		public override string OnValidateProperty(string propertyName)
		{
			return "";
		}

		#endregion
	}
}
