/*
 * Run entity describing one transport job: its dates, load, departure and destination points,
 * client, driver, truck, cost per ton and status. Every setter stores its value and then raises
 * PropertyChanged with the property's name, and only LoadDescription is validated before it is
 * stored. ToString builds a one-line summary that reads through the Driver and Truck references.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using ProjectBase.Domain.DomainModel;
using ProjectBase.Util.DataAnnotation;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace TransportView.Core.Domain
{
    #region Run

    public class Run : Entity, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the properties below, each written only by its own setter.
        /// </summary>
        private DateTime _date;
        private DateTime _registrationDate;
        private string _loadDescription;
        private float _loadTotalWeight;
        private RunPoint _departure;
        private RunPoint _destination;
        private Client _client;
        private Driver _driver;
        private Truck _truck;
        private float _costPerTon;
        private RunStatus _status;

        #region PropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is subscribed, and
        /// otherwise does nothing.
        /// </summary>
        private void onPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Properties

        [Required(ErrorMessage = "Поле 'Дата' обязательно для заполнения.")]
        [DomainSignature]
        public virtual DateTime Date
        {
            get { return _date; }
            // The date is stored as given, with no validation call and no check against
            // RegistrationDate.
            set
            {
                _date = value;
                onPropertyChanged("Date");
            }
        }

        [Required(ErrorMessage = "Поле 'Дата регистрации' обязательно для заполнения.")]
        [DomainSignature]
        public virtual DateTime RegistrationDate
        {
            get { return _registrationDate; }
            set
            {
                _registrationDate = value;
                onPropertyChanged("RegistrationDate");
            }
        }

        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Наименование груза' обязательно для заполнения.")]
        [StringLength(200)]
        [DomainSignature]
        public virtual string LoadDescription
        {
            get { return _loadDescription; }
            set
            {
                // The text is validated first. A ValidationException leaves the previous text in
                // the field and skips the notification.
                Validator.ValidateProperty(this, "LoadDescription", value);
                _loadDescription = value;
                onPropertyChanged("LoadDescription");
            }
        }

        /// <summary>
        /// LoadTotalWeight carries no range attribute, and its setter stores any float, including
        /// zero or negative values.
        /// </summary>
        [DomainSignature]
        public virtual float LoadTotalWeight
        {
            get { return _loadTotalWeight; }
            set
            {
                _loadTotalWeight = value;
                onPropertyChanged("LoadTotalWeight");
            }
        }

        /// <summary>
        /// This and the following reference properties store whatever is assigned. Their setters do
        /// not call ValidateProperty, so assigning null stores null and still raises
        /// PropertyChanged.
        /// </summary>
        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Пункт отправления' обязательно для заполнения.")]
        public virtual RunPoint Departure
        {
            get { return _departure; }
            set
            {
                _departure = value;
                onPropertyChanged("Departure");
            }
        }

        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Пункт назначения' обязательно для заполнения.")]
        public virtual RunPoint Destination
        {
            get { return _destination; }
            set
            {
                _destination = value;
                onPropertyChanged("Destination");
            }
        }

        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Клиент' обязательно для заполнения.")]
        public virtual Client Client
        {
            get { return _client; }
            set
            {
                _client = value;
                onPropertyChanged("Client");
            }
        }

        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Водитель' обязательно для заполнения.")]
        public virtual Driver Driver
        {
            get { return _driver; }
            set
            {
                _driver = value;
                onPropertyChanged("Driver");
            }
        }

        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Машина' обязательно для заполнения.")]
        public virtual Truck Truck
        {
            get { return _truck; }
            set
            {
                _truck = value;
                onPropertyChanged("Truck");
            }
        }

        /// <summary>
        /// Like LoadTotalWeight, the cost is stored as any float without validation.
        /// </summary>
        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Цена за тонну' обязательно для заполнения.")]
        public virtual float CostPerTon
        {
            get { return _costPerTon; }
            set
            {
                _costPerTon = value;
                onPropertyChanged("CostPerTon");
            }
        }

        /// <summary>
        /// Status refers to a RunStatus entity, whose own Name is validated in that class; here the
        /// reference is stored without checks.
        /// </summary>
        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Статус' обязательно для заполнения.")]
        public virtual RunStatus Status
        {
            get { return _status; }
            set
            {
                _status = value;
                onPropertyChanged("Status");
            }
        }

        #endregion

        /// <summary>
        /// Formats as "- ", then the date as day.month.four-digit year, then the driver's
        /// ShortName, the truck's LicensePlate and LoadDescription, separated by commas. Driver and
        /// Truck must be set, because a null in either makes this throw NullReferenceException,
        /// while a null LoadDescription just prints as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("- {0:dd.MM.yyyy}, {1}, {2}, {3}", this.Date, this.Driver.ShortName, this.Truck.LicensePlate, this.LoadDescription);
        }
    }

    #endregion
}
