// Stand-in for TX Text Control's DocumentServer.MailMerge (third-party): replaces [column]
// placeholders of the loaded text with the first row's values; blocks are not expanded.
using System;
using System.Data;
using TXTextControl.WPF;

namespace TXTextControl.DocumentServer
{
    public class MailMerge
    {
        public TextControl TextComponent { get; set; }

        /// <summary>
        /// Merge blocks are not expanded by the stand-in.
        /// </summary>
        public void MergeBlocks(DataSet dataSet)
        {
        }

        /// <summary>
        /// Replaces each [column] in the text with the value of the table's first row.
        /// </summary>
        public void Merge(DataTable table, bool append)
        {
            if (TextComponent == null || table == null || table.Rows.Count == 0) return;
            string text = TextComponent.Text;
            foreach (DataColumn col in table.Columns)
            {
                text = text.Replace("[" + col.ColumnName + "]", Convert.ToString(table.Rows[0][col]));
            }
            TextComponent.Text = text;
        }
    }
}
