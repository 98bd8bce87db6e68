using System;
using System.Collections.Generic;

namespace CopyDb
{
    /// <summary>
    /// Schemas is a list of Schema.
    /// </summary>
    public class Schemas : List<Schema>
    {
        /// <summary>
        /// Displays list of tables
        /// </summary>
        public void Display()
        {
            // Tables are numbered from 1 and listed in their current order. After GetSchemas, that
            // is the foreign-key order.
            for(int i=0;i<Count;i++)
            {
                System.Console.WriteLine(string.Format("{0}){1}", (i+1), this[i].TableName));
            }
        }
    }
    /// <summary>
    /// Schema
    /// </summary>
    public class Schema
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public Schema()
        {
            SchemaLines = new List<string>();
            HasForeignKey = false;
        }
        /// <summary>
        /// List(string) of schema lines
        /// </summary>
        /// <returns></returns>
        public List<string> SchemaLines { get; set; }
        /// <summary>
        /// ForeignKeyConstraint keeps every FOREIGN KEY line of the table, joined with ADD.
        /// ForeignKeyTable names the table that the last one references.
        /// </summary>
        public string TableName { get; set; }
        public bool HasForeignKey { get; set; }
        public string ForeignKeyTable { get; set; }
        public string ForeignKeyConstraint { get; set; }
    }
} // namespace CopyDb
