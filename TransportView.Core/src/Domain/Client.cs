/*
 * Client entity with a single validated Name that raises PropertyChanged whenever a new name is
 * accepted, so bound views can refresh. The same setter-then-notify pattern is used by the other
 * domain classes here.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using ProjectBase.Domain.DomainModel;
using ProjectBase.Util.DataAnnotation;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace TransportView.Core.Domain
{
    #region Client

    public class Client : Entity, INotifyPropertyChanged
    {
        private string _name;
        
        #region PropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name, and does nothing when no handler is
        /// subscribed.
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

        /// <summary>
        /// By these attributes, Name must be non-empty and at most 250 characters long.
        /// </summary>
        [DomainSignature]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Название' обязательно для заполнения.")]
        [StringLength(250)]
        public virtual string Name
        {
            get { return _name; }
            set
            {
                // The value is validated before it is stored, so if ValidateProperty throws, the
                // field keeps its previous value and no PropertyChanged is raised.
                Validator.ValidateProperty(this, "Name", value);
                _name = value;
                onPropertyChanged("Name");
            }
        }

        #endregion
    }

    #endregion
}
