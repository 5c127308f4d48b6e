using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ProjectBase.Util.DataAnnotation;
using ProjectBase.Domain.DomainModel;

namespace TransportView.Core.Domain
{
    /// <summary>
    /// Ставка НДС.
    /// </summary>
    public class ValueAddedTax : Entity, INotifyPropertyChanged, IComparable<ValueAddedTax>, IEditableObject
    {
        #region Fields

        /// <summary>
        /// A struct, so assigning it copies both fields, and the snapshot in BeginEdit relies on
        /// this. Before any set, BeginDate is DateTime.MinValue and Value is 0.
        /// </summary>
        private ValueAddedTaxData _data;
        private ValueAddedTaxData _dataBackup;
        private bool _inTransaction = false;

	    #endregion

		#region Properties

		/// <summary>
		/// Дата начала действия.
		/// </summary>
		[DomainSignature]
        [Required(ErrorMessage = "Поле 'Дата начала действия' обязательно для заполнения.")]
		public virtual DateTime BeginDate
		{
            get { return _data.BeginDate; }
			set
			{
				_data.BeginDate = value;
				onPropertyChanged("BeginDate");
			}
		}

        /// <summary>
        /// Ставка.
        /// </summary>
        [DomainSignature]
        [Required(ErrorMessage = "Поле 'Ставка' обязательно для заполнения.")]
        public virtual float Value
		{
            get { return _data.Value; }
			set
			{
				_data.Value = value;
				onPropertyChanged("Value");
			}
		}

		#endregion

		public virtual event PropertyChangedEventHandler PropertyChanged;

		private void onPropertyChanged(string propertyName)
		{
			// Notifications are held back while an edit is open: EndEdit raises them for what the
			// edit changed, and CancelEdit, which restores the values, raises none.
			if (PropertyChanged != null && !_inTransaction)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        public override bool Equals(object obj) 
        {
            // An exact type match is required, so a subclass instance never equals a base one.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var dataObj = (ValueAddedTax)obj;
            // Rates within 0.01 count as equal, for example 20.0 and 20.005.
            return (BeginDate == dataObj.BeginDate && Math.Abs(Value - dataObj.Value) < 0.01);
        }

        public override int GetHashCode() 
        {
            // Only the date: rates that Equals takes as equal may differ in Value.
            return BeginDate.GetHashCode();
        }

		public virtual int CompareTo(ValueAddedTax other)
		{
            if (other == null)
            {
                // Null sorts before any rate.
                return 1;
            }
            // Different rates that share a BeginDate also compare as 0 in the date comparison
            // below.
            if (Equals(other))
            {
                return 0;
            }
            //Если два объекта различаются, то сортируем по дате начала действия ставки по увеличению.
            return BeginDate.CompareTo(other.BeginDate);
		}

        //снапшот объекта
        public virtual void BeginEdit() 
        {
            if (_inTransaction)
            {
                // A repeated BeginEdit keeps the first snapshot.
                return;
            }
            _dataBackup = _data;
            _inTransaction = true;
        }

        //Завершение транзакции. В данном случае - сброс снапшота и сброс флага транзакции.
        public virtual void EndEdit()
        {
            if (!_inTransaction)
            {
                return;
            }
            var backup = _dataBackup;
            _dataBackup = new ValueAddedTaxData();
            _inTransaction = false;
            if (backup.BeginDate != _data.BeginDate)
            {
                onPropertyChanged("BeginDate");
            }
            if (backup.Value != _data.Value)
            {
                onPropertyChanged("Value");
            }
        }

        //Отмена транзакции. Данные объекта восстанавливаются, и флаг транзакции опускается.
        public virtual void CancelEdit() 
        {
            if (!_inTransaction)
            {
                return;
            }
            _data = _dataBackup;
            _inTransaction = false;
        }

        private struct ValueAddedTaxData 
        {
            public DateTime BeginDate;
            public float Value;
        }
    }
}
