/*
 * Base for named list entries backed by an IListItemWrapper, which supplies the name and decides
 * equality. Only derived types can construct it, and a null wrapper is rejected. Two items are
 * equal only when their runtime types match and their wrappers are equal.
 */
namespace OfficeApplication.MSExcel
{
    using System;

    using Microsoft.Office.Interop.Excel;

    public class ListItem
    {
        public IListItemWrapper Wrapper { get; private set; }

        public string Name
        {
            get { return Wrapper.Name; }
        }

        protected ListItem(IListItemWrapper wrapper)
        {
            if (wrapper == null)
            {
                throw new ArgumentNullException("wrapper");
            }

            Wrapper = wrapper;
        }

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The check is on the exact runtime type, so an item never equals an item of another
            // type, even with the same wrapper.
            if (other.GetType() != this.GetType())
            {
                return false;
            }

            return IsEquals((ListItem)other);
        }

        bool IsEquals(ListItem other)
        {
            return this.Wrapper.Equals(other.Wrapper);
        }

        public override int GetHashCode()
        {
            // The hash is derived from the wrapper's hash, so items whose wrappers are equal also
            // get equal hash codes, provided the wrapper keeps that rule itself.
            return this.Wrapper.GetHashCode() * 397;
        }

        public override string ToString()
        {
            return string.Format("({0})", Wrapper);
        }
    }
}
