using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CopyDb
{
    /// <summary>
    /// NVPDictionary definition
    /// </summary>
    public class NVPDictionary : Dictionary<string, NVP>
    {
        public NVPDictionary() { }
    }
    /// <summary>
    /// NVPCollections definition
    /// </summary>
    public class NVPCollections : List<NVPCollection>
    {
        /// <summary>
        /// Each string in the list becomes one NVPCollection.
        /// </summary>
        public NVPCollections() { }
        /// <summary>
        /// Constructor with list of strings.
        /// </summary>
        /// <param name="nvpCollections">List<string></param>
        public NVPCollections(List<string> nvpCollections)
        {
            foreach (string nvpCollection in nvpCollections)
                this.Add(new NVPCollection(nvpCollection));
        }
        /// <summary>
        /// Convert NVPCollections to List<string>
        /// </summary>
        /// <returns>List<string></returns>
        public List<string> ToList()
        {
            List<string> list = new List<string>();
            foreach (NVPCollection nvpCollection in this)
                list.Add(nvpCollection.ToString());
            return list;
        }
    }
    /// <summary>
    /// NVPCollection defintion.
    /// </summary>
    public class NVPCollection : List<NVP>
    {
        public NVPCollection() { }
        
        /// <summary>
        /// Constructor parses the nvpCollectionString into a list of NVP objects.
        /// </summary>
        /// <param name="nvpCollectionString"></param>
        public NVPCollection(String nvpCollectionString)
        {
            // A null string gives an empty collection. An empty string gives one NVP whose Name
            // and Value are null.
            if (null == nvpCollectionString) return;
            // "a=1|b=2" becomes two pairs. A value containing '|' or '=' cannot round-trip through
            // ToString.
            String[] list = nvpCollectionString.Split(new char[] { '|' });
            if (null == list) return;
            for(int i=0; i<list.Length; i++)
            {
                this.Add(new NVP(list[i]));
            }
        }

        /// <summary>
        /// Convert this collection to dictionary of NVP.
        /// </summary>
        /// <returns>NVPDictionary</returns>
        public NVPDictionary ToDictionary()
        {
            NVPDictionary dictionary = new NVPDictionary();
            // Dictionary.Add throws on a repeated name ("a=1|a=2") and on a null name, such as one
            // left by an item without '='.
            foreach (NVP nvp in this)
                dictionary.Add(nvp.Name, nvp);
            return dictionary;
        }

        /// <summary>
        /// Static method returning instance of NVPCollection converted from string.
        /// </summary>
        /// <param name="strNVPCollection">string</param>
        /// <returns>NVPCollection</returns>
        public static NVPCollection FromString(string strNVPCollection)
        {
            return new NVPCollection(strNVPCollection);
        }

        /// <summary>
        /// Overiden ToString() method.
        /// </summary>
        /// <returns>string</returns>
        public override String ToString()
        {
            // This rebuilds the "a=1|b=2" form, with no trailing separator.
            StringBuilder sb = new StringBuilder();
            for(int i=0;i<this.Count;i++)
            {
                NVP nvp = this[i];
                sb.Append(nvp.ToString());
                if (i < this.Count - 1) sb.Append("|");
            }
            return sb.ToString();
        }
    }
    /// <summary>
    /// NVP Object
    /// </summary>
    public class NVP
    {
        /// <summary>
        /// NVP constructor
        /// </summary>
        /// <param name="name">string</param>
        /// <param name="value">string</param>
        public NVP(string name, String value)
        {
            this.Name = name;
            this.Value = value;
        }
        /// <summary>
        /// NVP constructor.  nvpString is in format name=value.
        /// </summary>
        /// <param name="nvpString">string</param>
        public NVP(String nvpString)
        {
           // Name and Value stay null unless the string has exactly one '='. Both "x" and "a=b=c"
           // leave them null.
           if (null == nvpString) return;
           String[] list = nvpString.Split(new char[]{'='});
           if (2 != list.Length) return;
           this.Name = list[0].Trim();
           this.Value = list[1].Trim();
        }
        /// <summary>
        /// Get the NVP value converted into Type T
        /// </summary>
        /// <typeparam name="T">Type T</typeparam>
        /// <returns>T</returns>
        public T Get<T>()
        {
            T returnValue = default(T);

            try
            {
                // A failed conversion yields default(T) rather than throwing.
                returnValue = (T)Convert.ChangeType(this.Value, typeof(T));
            }
            catch
            {
                returnValue = default(T);
            }
            return returnValue;
        }
        /// <summary>
        /// Name of NVP
        /// </summary>
        /// <value>string</value>
        public string Name { get; set; }
        /// <summary>
        /// Value of NVP
        /// </summary>
        /// <value>string</value>
        public string Value { get; set; }
        /// <summary>
        /// Overriden ToString Method.
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // If Name and Value are null, this prints just "=".
            sb.Append(this.Name).Append("=").Append(this.Value);
            return sb.ToString();
        }
    }
} // namespace CopyDb
