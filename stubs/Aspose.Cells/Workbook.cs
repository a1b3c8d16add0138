/*
 * Replacement for Aspose.Cells, a paid library not used here: the members this program calls,
 * handing the workbook work on to NPOI. A WorkbookDesigner fills the &=DataTable.Column markers of
 * a template from a DataTable, one row below the other; cells take values, styles and merges; a
 * workbook is saved as xlsx content whatever name or format it is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Web;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    public enum FileFormatType
    {
        Default,
        Xlsx
    }

    public enum SaveType
    {
        OpenInExcel,
        OpenInBrowser
    }

    public enum TextAlignmentType
    {
        General,
        Left,
        Center,
        Right
    }

    public enum BorderType
    {
        LeftBorder,
        RightBorder,
        TopBorder,
        BottomBorder
    }

    public enum CellBorderType
    {
        None,
        Thin,
        Medium
    }

    public enum PrintingPageType
    {
        Default,
        IgnoreBlank
    }

    public class Workbook
    {
        private readonly Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();

        internal Workbook(IWorkbook book)
        {
            Book = book;
        }

        public Workbook(string file) : this(WorkbookFactory.Create(file))
        {
        }

        internal IWorkbook Book { get; private set; }

        public WorksheetCollection Worksheets
        {
            get { return new WorksheetCollection(this); }
        }

        internal void Save(Stream stream)
        {
            Book.Write(stream, true);
        }

        /// <summary>
        /// One NPOI style for each different Style, as the style stood when it was set.
        /// </summary>
        internal ICellStyle CellStyle(Style style)
        {
            string key = style.Key();
            ICellStyle cellStyle;
            if (!styles.TryGetValue(key, out cellStyle))
            {
                cellStyle = Book.CreateCellStyle();
                IFont font = Book.CreateFont();
                font.IsBold = style.Font.IsBold;
                if (font is XSSFFont && !style.Font.Color.IsEmpty)
                {
                    ((XSSFFont)font).SetColor(new XSSFColor(new[] { style.Font.Color.R, style.Font.Color.G, style.Font.Color.B }));
                }
                cellStyle.SetFont(font);
                cellStyle.Alignment = style.HorizontalAlignment == TextAlignmentType.Center ? HorizontalAlignment.Center
                    : style.HorizontalAlignment == TextAlignmentType.Left ? HorizontalAlignment.Left
                    : style.HorizontalAlignment == TextAlignmentType.Right ? HorizontalAlignment.Right : HorizontalAlignment.General;
                cellStyle.BorderLeft = BorderLine(style.Borders[BorderType.LeftBorder].LineStyle);
                cellStyle.BorderRight = BorderLine(style.Borders[BorderType.RightBorder].LineStyle);
                cellStyle.BorderTop = BorderLine(style.Borders[BorderType.TopBorder].LineStyle);
                cellStyle.BorderBottom = BorderLine(style.Borders[BorderType.BottomBorder].LineStyle);
                styles.Add(key, cellStyle);
            }
            return cellStyle;
        }

        private static NPOI.SS.UserModel.BorderStyle BorderLine(CellBorderType type)
        {
            return type == CellBorderType.Thin ? NPOI.SS.UserModel.BorderStyle.Thin
                : type == CellBorderType.Medium ? NPOI.SS.UserModel.BorderStyle.Medium : NPOI.SS.UserModel.BorderStyle.None;
        }
    }

    public class WorksheetCollection
    {
        private readonly Workbook workbook;

        internal WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public Worksheet this[int index]
        {
            get { return new Worksheet(workbook, workbook.Book.GetSheetAt(index)); }
        }
    }

    public class Worksheet
    {
        internal Worksheet(Workbook workbook, ISheet sheet)
        {
            Workbook = workbook;
            Sheet = sheet;
        }

        internal Workbook Workbook { get; private set; }

        internal ISheet Sheet { get; private set; }

        public Cells Cells
        {
            get { return new Cells(this); }
        }

        public PageSetup PageSetup
        {
            get { return new PageSetup(Sheet); }
        }
    }

    /// <summary>
    /// Margins in centimetres, as Aspose gives them; the sheet keeps inches.
    /// </summary>
    public class PageSetup
    {
        private readonly ISheet sheet;

        internal PageSetup(ISheet sheet)
        {
            this.sheet = sheet;
        }

        public double LeftMargin
        {
            get { return sheet.GetMargin(MarginType.LeftMargin) * 2.54; }
            set { sheet.SetMargin(MarginType.LeftMargin, value / 2.54); }
        }

        public double RightMargin
        {
            get { return sheet.GetMargin(MarginType.RightMargin) * 2.54; }
            set { sheet.SetMargin(MarginType.RightMargin, value / 2.54); }
        }

        public double TopMargin
        {
            get { return sheet.GetMargin(MarginType.TopMargin) * 2.54; }
            set { sheet.SetMargin(MarginType.TopMargin, value / 2.54); }
        }

        public double BottomMargin
        {
            get { return sheet.GetMargin(MarginType.BottomMargin) * 2.54; }
            set { sheet.SetMargin(MarginType.BottomMargin, value / 2.54); }
        }
    }

    public class Cells
    {
        private readonly Worksheet worksheet;

        internal Cells(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Cell this[int row, int column]
        {
            get
            {
                IRow sheetRow = worksheet.Sheet.GetRow(row) ?? worksheet.Sheet.CreateRow(row);
                return new Cell(worksheet.Workbook, sheetRow.GetCell(column) ?? sheetRow.CreateCell(column));
            }
        }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            worksheet.Sheet.AddMergedRegion(new CellRangeAddress(firstRow, firstRow + totalRows - 1, firstColumn, firstColumn + totalColumns - 1));
        }
    }

    public class Cell
    {
        private readonly Workbook workbook;
        private readonly ICell cell;

        internal Cell(Workbook workbook, ICell cell)
        {
            this.workbook = workbook;
            this.cell = cell;
        }

        /// <summary>
        /// Numbers become numeric cells, dates their yyyy-MM-dd HH:mm:ss text, null a blank cell.
        /// </summary>
        public void PutValue(object value)
        {
            if (value == null || value is DBNull)
            {
                cell.SetBlank();
            }
            else if (value is bool)
            {
                cell.SetCellValue((bool)value);
            }
            else if (value is DateTime)
            {
                cell.SetCellValue(((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss"));
            }
            else if (value is IConvertible && !(value is string) && !(value is char))
            {
                cell.SetCellValue(Convert.ToDouble(value));
            }
            else
            {
                cell.SetCellValue(value.ToString());
            }
        }

        public void SetStyle(Style style)
        {
            cell.CellStyle = workbook.CellStyle(style);
        }
    }

    public class Style
    {
        public Style()
        {
            Font = new Font();
            Borders = new BorderCollection();
        }

        public Font Font { get; private set; }

        public TextAlignmentType HorizontalAlignment { get; set; }

        public BorderCollection Borders { get; private set; }

        internal string Key()
        {
            return Font.Color.ToArgb() + "|" + Font.IsBold + "|" + HorizontalAlignment + "|" + Borders[BorderType.LeftBorder].LineStyle + "|"
                + Borders[BorderType.RightBorder].LineStyle + "|" + Borders[BorderType.TopBorder].LineStyle + "|" + Borders[BorderType.BottomBorder].LineStyle;
        }
    }

    public class Font
    {
        public Color Color { get; set; }

        public bool IsBold { get; set; }
    }

    public class Border
    {
        public CellBorderType LineStyle { get; set; }
    }

    public class BorderCollection
    {
        private readonly Dictionary<BorderType, Border> borders = new Dictionary<BorderType, Border>();

        public Border this[BorderType type]
        {
            get
            {
                Border border;
                if (!borders.TryGetValue(type, out border))
                {
                    border = new Border();
                    borders.Add(type, border);
                }
                return border;
            }
        }
    }

    public class WorkbookDesigner
    {
        private DataTable dataSource;

        public Workbook Workbook { get; private set; }

        public void Open(string file)
        {
            Workbook = new Workbook(file);
        }

        public void SetDataSource(DataTable table)
        {
            dataSource = table;
        }

        public void ClearDataSource()
        {
            dataSource = null;
        }

        /// <summary>
        /// Each cell of the sheet holding &amp;=Table.Column gets that column's value of the first
        /// row, the cells below it those of the next rows, all in the marker's style. A marker
        /// naming another table or an unknown column is left when isPreserved, else emptied.
        /// </summary>
        public void Process(int sheetIndex, bool isPreserved)
        {
            ISheet sheet = Workbook.Book.GetSheetAt(sheetIndex);
            List<ICell> markers = new List<ICell>();
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null)
                {
                    continue;
                }
                foreach (ICell cell in row.Cells)
                {
                    if (cell.CellType == CellType.String && cell.StringCellValue.StartsWith("&="))
                    {
                        markers.Add(cell);
                    }
                }
            }
            foreach (ICell marker in markers)
            {
                string[] parts = marker.StringCellValue.Substring(2).Replace("[", "").Replace("]", "").Split('.');
                bool known = dataSource != null && parts.Length == 2 && parts[0] == dataSource.TableName && dataSource.Columns.Contains(parts[1]);
                if (!known)
                {
                    if (!isPreserved)
                    {
                        marker.SetBlank();
                    }
                    continue;
                }
                marker.SetBlank();
                for (int i = 0; i < dataSource.Rows.Count; i++)
                {
                    IRow row = sheet.GetRow(marker.RowIndex + i) ?? sheet.CreateRow(marker.RowIndex + i);
                    ICell cell = row.GetCell(marker.ColumnIndex) ?? row.CreateCell(marker.ColumnIndex);
                    cell.CellStyle = marker.CellStyle;
                    new Cell(Workbook, cell).PutValue(dataSource.Rows[i][parts[1]]);
                }
            }
        }

        public void Save(string file, FileFormatType format)
        {
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                Workbook.Save(stream);
            }
        }

        /// <summary>
        /// Writes the workbook into the response as an attachment named file.
        /// </summary>
        public void Save(string file, SaveType saveType, FileFormatType format, HttpResponse response)
        {
            response.AddHeader("Content-Disposition", (saveType == SaveType.OpenInExcel ? "attachment" : "inline") + "; filename=" + file);
            Workbook.Save(response.OutputStream);
        }
    }
}
