/*
 * Defines SellFeatureItem, the value type that the repositories' Items properties return, and an
 * enumerable collection type whose enumerator throws. SellFeatureItem's getters turn null into
 * empty text, and its internal setters reject only null. Its constructor also rejects blank IDs
 * and names, so IsValid can be false only for default instances or ones given blank text through a
 * setter.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Tetra.FeatureRepository
{
    public struct SellFeatureItem
    {
        private string _featureName;
        private string _id;
        private string _factoryName;
        private int _itmFeatureId;

        /// <exception cref="System.ArgumentNullException"></exception>
        public string ID
        {
            get
            {
                return _id ?? string.Empty;
            }
            internal set
            {
                // Null is rejected, but empty or blank text is accepted; IsValid reports on those.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _id = value;
            }
        }

        /// <exception cref="System.ArgumentNullException"></exception>
        public string Name
        {
            get
            {
                return _featureName ?? string.Empty;
            }
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _featureName = value;
            }
        }

        /// <summary>
        /// The constructor leaves this null, so it reads as empty until it is set.
        /// </summary>
        public string FactoryName
        {
            get
            {
                return _factoryName ?? string.Empty;
            }
            internal set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _factoryName = value;
            }
        }

        public int ItmFeatureID
        {
            get { return _itmFeatureId; }
            internal set { _itmFeatureId = value; }
        }

        public bool IsValid
        {
            get
            {
                // The getters turn a default (null) field into an empty string, so a default
                // instance is not valid.
                return !(string.IsNullOrEmpty(ID.Trim()) || string.IsNullOrEmpty(Name.Trim()));
            }
        }

        /// <exception cref="System.ArgumentException">thrown if any one parameter is empty string</exception>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal SellFeatureItem(string id, string name, int itmFeatureID)
        {
            // Whitespace-only values count as empty, so an id of three spaces throws
            // ArgumentException.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                throw new ArgumentException("id is null or empty", "id");
            }

            if (string.IsNullOrEmpty(name.Trim()))
            {
                throw new ArgumentException("name is null or empty", "name");
            }

            // The untrimmed text is stored as given.
            _id = id;
            _featureName = name;
            _factoryName = null;
            _itmFeatureId = itmFeatureID;
        }
    }

    public class SellFeatureItemCollection : IEnumerable<SellFeatureItem>
    {
        #region IEnumerable<SellFeatureItem> Members

        public IEnumerator<SellFeatureItem> GetEnumerator()
        {
            // Enumeration throws NotSupportedException; the collection holds no items.
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator forwards here, so it throws as well.
            return GetEnumerator();
        }

        #endregion IEnumerable<SellFeatureItem> Members
    }
}
