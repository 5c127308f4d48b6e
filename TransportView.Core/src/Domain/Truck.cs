/*
 * Truck entity with a licence plate, make, model and load capacity. The three string setters check
 * the incoming value with Validator.ValidateProperty against the attributes on that property,
 * store it, and then raise PropertyChanged with the property's name. Load is stored and announced
 * with no check.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProjectBase.Domain.DomainModel;
using ProjectBase.Util.DataAnnotation;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace TransportView.Core.Domain
{
    /// <summary>
    /// Автомобиль.
    /// </summary>
    public class Truck : Entity, INotifyPropertyChanged
    {
    	#region Fields
        /// <summary>
        /// Backing fields are written only by the property setters below.
        /// </summary>
        private string _licensePlate;
        private string _make;
        private string _model;
        /// <summary>
        /// The summary on Load gives this value in tonnes.
        /// </summary>
        private float _load;

    	#endregion

        #region Properties

		/// <summary>
		/// Номер.
		/// </summary>
    	[Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Гос. номер' обязательно для заполнения.")]
        [Key]
        [StringLength(20)]
        [DomainSignature]
    	public virtual string LicensePlate
    	{
    		get { return _licensePlate; }
    		set
    		{
    			// The field is set only after validation, so a value that ValidateProperty
    			// rejects is not stored.
                Validator.ValidateProperty(this, "LicensePlate", value);
    			_licensePlate = value;
    			// Raised after the assignment, so a handler that reads LicensePlate gets the new
    			// value.
    			onPropertyChanged("LicensePlate");
    		}
    	}

        /// <summary>
        /// Марка.
        /// </summary>
        [DomainSignature]
        [StringLength(100)]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Марка' обязательно для заполнения.")]
        public virtual string Make
        {
            get { return _make; }
            set
            {
                // Same order as LicensePlate: validate, assign, then notify.
                Validator.ValidateProperty(this, "Make", value);
                _make = value;
                onPropertyChanged("Make");
            }
        }

        /// <summary>
        /// Модель.
        /// </summary>
        [DomainSignature]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Модель' обязательно для заполнения.")]
        [StringLength(100)]
        public virtual string Model
        {
            get { return _model; }
            set
            {
                Validator.ValidateProperty(this, "Model", value);
                _model = value;
                onPropertyChanged("Model");
            }
        }

        /// <summary>
        /// Грузоподъемность (тонны)
        /// </summary>
        [DomainSignature]
        public virtual float Load {
            get { return _load; }
            set
            {
                // Any float, including negative or zero, is stored and announced, because no
                // validation runs here.
                _load = value;
                onPropertyChanged("Load");
            }
        }

        #endregion

		public virtual event PropertyChangedEventHandler PropertyChanged;

		private void onPropertyChanged(string propertyName)
		{
			// With no subscribers the event is null, and the change simply goes unannounced.
			if (PropertyChanged != null)
			{
				// The name passed matches the property just set, so listeners can tell which value
				// changed.
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
