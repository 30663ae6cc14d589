/*
 * Attribute on ItemProperty subclasses giving a display name and marking required properties;
 * ItemProperty.IsPropertyRequired reads IsRequired, which defaults to false.
 */
using System;

namespace Derelicts
{
    public class ItemPropertyAttribute : Attribute
    {
        public ItemPropertyAttribute()
        {
        }

        private bool _isRequired;

        public bool IsRequired
        {
            get { return _isRequired; }
            set { _isRequired = value; }
        }

        private string _displayName;

        public string Name
        {
            get { return _displayName; }
            set { _displayName = value; }
        }
    }
}
