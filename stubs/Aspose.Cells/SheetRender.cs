/*
 * Plain stand-in for the Aspose.Cells renderer, which is not rebuilt: ToImage writes a PNG that
 * draws the sheet's used cells as a grid of their texts (merged cells as one box), whatever image
 * format the options name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace Aspose.Cells.Rendering
{
    public class ImageOrPrintOptions
    {
        public ImageFormat ImageFormat { get; set; }

        public bool OnePagePerSheet { get; set; }

        public PrintingPageType PrintingPage { get; set; }
    }

    public class SheetRender
    {
        private const int RowHeight = 28;
        private const int Padding = 8;
        private readonly ISheet sheet;

        public SheetRender(Worksheet worksheet, ImageOrPrintOptions options)
        {
            sheet = worksheet.Sheet;
        }

        public void ToImage(int pageIndex, string fileName)
        {
            DataFormatter formatter = new DataFormatter();
            List<CellRangeAddress> merges = Enumerable.Range(0, sheet.NumMergedRegions).Select(sheet.GetMergedRegion).ToList();
            List<ICell> cells = new List<ICell>();
            for (int r = 0; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row != null)
                {
                    cells.AddRange(row.Cells.Where(c => formatter.FormatCellValue(c) != ""));
                }
            }
            int rows = Math.Max(1, cells.Select(c => c.RowIndex + 1).Concat(merges.Select(m => m.LastRow + 1)).DefaultIfEmpty(1).Max());
            int columns = Math.Max(1, cells.Select(c => c.ColumnIndex + 1).Concat(merges.Select(m => m.LastColumn + 1)).DefaultIfEmpty(1).Max());
            using (System.Drawing.Font font = new System.Drawing.Font("WenQuanYi Micro Hei", 11))
            using (Bitmap measure = new Bitmap(1, 1))
            using (Graphics measureGraphics = Graphics.FromImage(measure))
            {
                int[] widths = Enumerable.Repeat(60, columns).ToArray();
                // Single cells first, then a cell across columns widens its last column if it needs more.
                foreach (ICell cell in cells.OrderBy(c => Merge(merges, c.RowIndex, c.ColumnIndex) != null))
                {
                    CellRangeAddress merge = Merge(merges, cell.RowIndex, cell.ColumnIndex) ?? new CellRangeAddress(cell.RowIndex, cell.RowIndex, cell.ColumnIndex, cell.ColumnIndex);
                    int width = (int)measureGraphics.MeasureString(formatter.FormatCellValue(cell), font).Width + 2 * Padding;
                    widths[merge.LastColumn] += Math.Max(0, width - widths.Skip(merge.FirstColumn).Take(merge.LastColumn - merge.FirstColumn + 1).Sum());
                }
                int[] lefts = new int[columns + 1];
                for (int c = 0; c < columns; c++)
                {
                    lefts[c + 1] = lefts[c] + widths[c];
                }
                using (Bitmap bitmap = new Bitmap(lefts[columns] + 1, rows * RowHeight + 1))
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.White);
                    StringFormat centre = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
                    for (int r = 0; r < rows; r++)
                    {
                        for (int c = 0; c < columns; c++)
                        {
                            CellRangeAddress merge = Merge(merges, r, c);
                            if (merge != null && (merge.FirstRow != r || merge.FirstColumn != c))
                            {
                                continue;
                            }
                            int lastRow = merge == null ? r : merge.LastRow;
                            int lastColumn = merge == null ? c : merge.LastColumn;
                            Rectangle box = new Rectangle(lefts[c], r * RowHeight, lefts[lastColumn + 1] - lefts[c], (lastRow + 1 - r) * RowHeight);
                            graphics.DrawRectangle(Pens.Gray, box);
                            ICell cell = sheet.GetRow(r) == null ? null : sheet.GetRow(r).GetCell(c);
                            if (cell != null)
                            {
                                graphics.DrawString(formatter.FormatCellValue(cell), font, Brushes.Black, box, centre);
                            }
                        }
                    }
                    bitmap.Save(fileName, ImageFormat.Png);
                }
            }
        }

        private static CellRangeAddress Merge(List<CellRangeAddress> merges, int row, int column)
        {
            return merges.FirstOrDefault(m => m.IsInRange(row, column));
        }
    }
}
