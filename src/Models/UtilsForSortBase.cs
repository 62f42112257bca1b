/*
 * Holds a three-state sort direction (none, ascending or descending) and turns it into one of the
 * three labels given to the constructor. Subclasses set the direction through SetSort, and
 * RemoveSortType resets it to none.
 */
namespace ObbeVan.Models
{
    public abstract class UtilsForSortBase
    {
        private readonly string _name;
        private readonly string _nameInc;
        private readonly string _nameDec;
        private bool? _isInc;

        protected UtilsForSortBase(string name, string nameInc, string nameDec)
        {
            _name = name;
            _nameInc = nameInc;
            _nameDec = nameDec;

            RemoveSortType();
        }

        public void RemoveSortType()
        {
            _isInc = null;
        }

        protected void SetSort(bool? isInc)
        {
            _isInc = isInc;
        }

        public string GetString()
        {
            if (!_isInc.HasValue)
            {
                return _name;
            }

            // A direction of false returns the descending label and true returns the ascending
            // one.
            return !_isInc.Value ? _nameDec : _nameInc; 
        }
    }
}
