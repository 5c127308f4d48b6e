/*
 * RunStatus entity holding just a validated Name, referenced by Run.Status. A new name is checked
 * first, then stored, then announced through PropertyChanged.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using ProjectBase.Domain.DomainModel;
using ProjectBase.Util.DataAnnotation;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace TransportView.Core.Domain
{
    #region RunStatus
    
    public class RunStatus : Entity, INotifyPropertyChanged
    {
        private string _name;

        #region PropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes subscribed handlers, and only when there are any.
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
        /// Name must be non-empty and at most 255 characters long, a higher limit than the 250 used
        /// for Client and RunPoint names.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Название' обязательно для заполнения.")]
        [DomainSignature]
        [StringLength(255)]
        public virtual string Name
        {
            get { return _name; }
            set
            {
                Validator.ValidateProperty(this, "Name", value);
                _name = value;
                onPropertyChanged("Name");
            }
        }

        #endregion 
    }
    
    #endregion
}
