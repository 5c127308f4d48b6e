/*
 * Driver entity holding three name parts. Each part is validated in its setter and announced
 * through PropertyChanged once stored. ShortName and FullName are computed from the current parts
 * on every read, so they follow any change to a part, but no notification is raised for them.
 */
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using ProjectBase.Domain.DomainModel;
using ProjectBase.Util.DataAnnotation;
using Validator = ProjectBase.Util.DataAnnotation.Validator;

namespace TransportView.Core.Domain
{
    #region Driver

    public class Driver : Entity, INotifyPropertyChanged
    {
        private string _firstName;
        private string _lastName;
        private string _patronymic;

        #region PropertyChanged

        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only if a handler is subscribed. Each setter calls it after the
        /// field is written.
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
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Имя' обязательно для заполнения.")]
        [StringLength(100)]
        public virtual string FirstName
        {
            get { return _firstName; }
            set
            {
                // As in the other setters, the value is validated before it is stored, so a
                // rejected value never reaches the field.
                Validator.ValidateProperty(this, "FirstName", value);
                _firstName = value;
                onPropertyChanged("FirstName");
            }
        }

        [DomainSignature]
        [Required(AllowEmptyStrings = false, ErrorMessage = "Поле 'Фамилия' обязательно для заполнения.")]
        [StringLength(100)]
        public virtual string LastName
        {
            get { return _lastName; }
            set
            {
                Validator.ValidateProperty(this, "LastName", value);
                _lastName = value;
                onPropertyChanged("LastName");
            }
        }

        /// <summary>
        /// Patronymic has no Required attribute, so it may be null or empty, and ShortName and
        /// FullName then leave it out.
        /// </summary>
        [DomainSignature]
        [StringLength(100)]
        public virtual string Patronymic
        {
            get { return _patronymic; }
            set
            {
                Validator.ValidateProperty(this, "Patronymic", value);
                _patronymic = value;
                onPropertyChanged("Patronymic");
            }
        }

        /// <summary>
        /// Builds an abbreviated name from whichever parts are non-empty. With LastName "Smith",
        /// FirstName "John" and Patronymic "Paul" it gives "Smith J.P.", without the patronymic
        /// "Smith J.", and with only LastName just "Smith".
        /// </summary>
        public virtual string ShortName
        {
            get
            {
                if (!string.IsNullOrEmpty(LastName))
                {
                    if (!string.IsNullOrEmpty(FirstName))
                    {
                        return string.Format("{0} {1}.{2}",
                            LastName,
                            FirstName[0],
                            !string.IsNullOrEmpty(Patronymic) ? Patronymic[0] + "." : "");
                    }
                    else
                    {
                        return LastName;
                    }
                }
                else
                {
                    // Without a last name, the first name is kept whole and the patronymic follows
                    // it in full, e.g. "John Paul". If FirstName is also empty the result is "",
                    // even when a patronymic is set.
                    if (!string.IsNullOrEmpty(FirstName))
                    {
                        return string.Format("{0}{1}", 
                            FirstName,
                            !string.IsNullOrEmpty(Patronymic) ? (" " + Patronymic) : "");
                    }
                    else
                    {
                        return "";
                    }
                }                
            }
        }

        public virtual string FullName
        {
            get
            {                
                // Drops null, empty and whitespace-only parts before joining with single spaces.
                // LastName "Smith", FirstName null and Patronymic "Paul" gives "Smith Paul", and
                // no usable parts gives "".
                var names = new[] { LastName, FirstName, Patronymic }.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();
                return string.Join(" ", names);
            }
        }

        #endregion
    }

    #endregion
}
