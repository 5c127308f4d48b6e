/*
 * RunPoint entity naming a place that Run uses as its departure or destination, together with a
 * default cost per ton. Its setters store values and raise PropertyChanged, and only Name is
 * validated first.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using ProjectBase.Domain.DomainModel;
using ProjectBase.Util.DataAnnotation;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace TransportView.Core.Domain
{
    #region RunPoint

    public class RunPoint : Entity, INotifyPropertyChanged
    {
        private string _name;
        private float _defaultCostPerTon;

        #region PropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged when a handler is subscribed, and is a no-op otherwise.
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

        [DomainSignature]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Название' обязательно для заполнения.")]
        [StringLength(250)]
        public virtual string Name
        {
            get { return _name; }
            set
            {
                // The name is validated before it is stored, so a rejected name never reaches the
                // field and raises no change notification.
                Validator.ValidateProperty(this, "Name", value);
                _name = value;
                onPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Stored as any float with no ValidateProperty call, so zero or negative values are
        /// accepted. Run.CostPerTon is a separate field, and nothing here copies this value into
        /// it.
        /// </summary>
        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Цена за тонну' обязательно для заполнения.")]
        public virtual float DefaultCostPerTon
        {
            get { return _defaultCostPerTon; }
            set
            {
                _defaultCostPerTon = value;
                onPropertyChanged("DefaultCostPerTon");
            }
        }        

        #endregion
    }

    #endregion
}
