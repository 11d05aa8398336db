using System.Web.UI.HtmlControls;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// An HTML table created with all its rows and cells, so they can be filled by index.
    /// </summary>
    public class HtmlTableEx : HtmlTable
    {
        public HtmlTableEx(int rows, int cols)
        {
            for (int r = 0; r < rows; r++)
            {
                HtmlTableRow row = new HtmlTableRow();
                for (int c = 0; c < cols; c++)
                {
                    row.Cells.Add(new HtmlTableCell());
                }
                Rows.Add(row);
            }
        }
    }
}
