/*
 * Holds the template rules as a typed DataSet with a single table, SrTemplate, of author, worktype
 * and template path strings, whose rows TemplateManager reads. A new instance builds the empty
 * typed table, while the serialization constructor takes the table the base class restored and
 * copies its rows into a fresh typed table by column name. The table's overrides make each row it
 * creates an SrTemplateRow, whose properties read and write cells by column name.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace Zentevik.GALNENIA.SpeechExec.Recognition.Data
{
    /// <summary>
    /// Typed data set of the template rules (setting Rules_UserTemplates holds it, serialized by
    /// BinaryFormatter and Base64-encoded).
    /// </summary>
    [Serializable]
    public class DSTemplates : DataSet
    {
        /// <summary>
        /// The one name shared by the table's constructor, the SrTemplate accessor and the
        /// deserializing constructor; if it changed, tables stored under the old name would no
        /// longer be found and their rules would not be loaded.
        /// </summary>
        private const string SrTemplateTableName = "SrTemplate";

        public DSTemplates()
        {
            DataSetName = nameof(DSTemplates);
            Tables.Add(new SrTemplateDataTable());
        }

        protected DSTemplates(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The base rebuilds the stored table as a plain DataTable; its rows move into a typed one.
            DataTable storedTable = Tables[SrTemplateTableName];
            if (storedTable != null)
                Tables.Remove(storedTable);

            var typedTable = new SrTemplateDataTable();
            Tables.Add(typedTable);
            // With no stored table the data set keeps an empty typed table, so after either
            // constructor SrTemplate is not null.
            if (storedTable == null)
                return;

            foreach (DataRow storedRow in storedTable.Rows)
            {
                DataRow row = typedTable.NewRow();
                foreach (DataColumn column in typedTable.Columns)
                {
                    // Columns are matched by name: a typed column that the stored table lacks
                    // stays unset and reads as null, and a stored column the typed table lacks is
                    // dropped.
                    if (storedTable.Columns.Contains(column.ColumnName))
                        row[column] = storedRow[column.ColumnName];
                }
                typedTable.Rows.Add(row);
            }
        }

        public SrTemplateDataTable SrTemplate => (SrTemplateDataTable)Tables[SrTemplateTableName];

        [Serializable]
        public class SrTemplateDataTable : DataTable
        {
            public SrTemplateDataTable() : base(SrTemplateTableName)
            {
                Columns.Add(nameof(SrTemplateRow.Author), typeof(string));
                Columns.Add(nameof(SrTemplateRow.Worktype), typeof(string));
                Columns.Add(nameof(SrTemplateRow.TemplatePath), typeof(string));
            }

            protected SrTemplateDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }

            protected override Type GetRowType()
            {
                return typeof(SrTemplateRow);
            }

            /// <summary>
            /// Together with GetRowType, this makes every row the table creates an SrTemplateRow,
            /// which TemplateManager's cast of Rows depends on.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new SrTemplateRow(builder);
            }

            /// <summary>
            /// DataTable.Clone and Copy create their copies through this method, so the copies stay
            /// typed.
            /// </summary>
            protected override DataTable CreateInstance()
            {
                return new SrTemplateDataTable();
            }
        }

        public class SrTemplateRow : DataRow
        {
            internal SrTemplateRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Author
            {
                // A DBNull cell gives null through as, so an unset author reads as null, which
                // TemplateManager's rule matching treats as matching any author.
                get { return this[nameof(Author)] as string; }
                set { this[nameof(Author)] = value; }
            }

            public string Worktype
            {
                get { return this[nameof(Worktype)] as string; }
                set { this[nameof(Worktype)] = value; }
            }

            public string TemplatePath
            {
                get { return this[nameof(TemplatePath)] as string; }
                set { this[nameof(TemplatePath)] = value; }
            }
        }
    }
}
