// Stand-in for TX Text Control's DocumentServer.MailMerge (third-party): replaces [column]
// placeholders of the loaded text with the first row's values. A block is the text between
// [#name] and [/name]; MergeBlocks writes it once per row of the table "name", or, inside another
// block, once per child row of the relation "name".
using System;
using System.Data;
using System.Text;
using TXTextControl.WPF;

namespace TXTextControl.DocumentServer
{
    public class MailMerge
    {
        public TextControl TextComponent { get; set; }

        /// <summary>
        /// Expands each block of the text with the rows of its table; no row, no copy.
        /// </summary>
        public void MergeBlocks(DataSet dataSet)
        {
            if (TextComponent == null || dataSet == null) return;
            TextComponent.Text = ExpandBlocks(TextComponent.Text, dataSet, null);
        }

        /// <summary>
        /// Replaces each [column] in the text with the value of the table's first row.
        /// </summary>
        public void Merge(DataTable table, bool append)
        {
            if (TextComponent == null || table == null || table.Rows.Count == 0) return;
            TextComponent.Text = FillFields(TextComponent.Text, table.Rows[0]);
        }

        /// <summary>
        /// Writes each block once per row: of the table of its name at the top level, of the parent
        /// row's child rows of the relation of its name inside a block. Inner blocks are filled
        /// before the row's own fields, so their fields take their own rows' values.
        /// </summary>
        private static string ExpandBlocks(string text, DataSet dataSet, DataRow parent)
        {
            StringBuilder result = new StringBuilder();
            int pos = 0;
            int start;
            while ((start = text.IndexOf("[#", pos, StringComparison.Ordinal)) >= 0)
            {
                int nameEnd = text.IndexOf(']', start);
                if (nameEnd < 0) break;
                string name = text.Substring(start + 2, nameEnd - start - 2);
                int end = text.IndexOf("[/" + name + "]", nameEnd, StringComparison.Ordinal);
                if (end < 0) break;
                result.Append(text, pos, start - pos);
                string body = text.Substring(nameEnd + 1, end - nameEnd - 1);
                DataRow[] rows = parent != null ? parent.GetChildRows(name)
                    : dataSet.Tables[name] != null ? dataSet.Tables[name].Select() : new DataRow[0];
                foreach (DataRow row in rows)
                {
                    result.Append(FillFields(ExpandBlocks(body, dataSet, row), row));
                }
                pos = end + name.Length + 3;
            }
            return result.Append(text, pos, text.Length - pos).ToString();
        }

        private static string FillFields(string text, DataRow row)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                text = text.Replace("[" + col.ColumnName + "]", Convert.ToString(row[col]));
            }
            return text;
        }
    }
}
