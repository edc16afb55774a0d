/*
 * Carries a numeric sort position for properties, and defines a name/order pair whose comparison
 * sorts properties by that position.
 */
using System;

namespace Ralnevan.Drawing.Base
{
    /// <Summary>
    /// Set the Property grid sort order.
    /// </Summary>
    public class PropertyOrderAttribute : Attribute
    {
        private int _order;
        public PropertyOrderAttribute(int order)
        {
            _order = order;
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }
    }


    public class PropertyOrderPair : IComparable
    {
        private int _order;
        private string _name;

        public string Name
        {
            get { return _name; }
        } 

        public PropertyOrderPair(string name, int order)
        {
            _order = order;
             _name = name;
        }

        /// <summary>
        /// Orders ascending by number, then by name using string.Compare. For example, (B,1)
        /// precedes (A,2), and (A,1) precedes (B,1). An argument that is not a PropertyOrderPair
        /// throws InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            int nObjOrder = ((PropertyOrderPair)obj)._order;
            if (nObjOrder == _order)
            {
                string nObjName = ((PropertyOrderPair)obj)._name;
                return string.Compare(_name, nObjName);
            }
            else if (nObjOrder > _order) return -1;
            else return 1;
        }
    }

}
